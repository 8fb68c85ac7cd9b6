using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host {
	/// <summary>
	/// The editor's inspector wiring, done the plain way: each public reference a script has that the
	/// scene leaves empty gets a blank placeholder child named after the field, holding the component
	/// the field asks for (whose own references are filled the same way). Rules, keyed "Type.field",
	/// say where a field needs more: "n=3" an array's length, "+TweenAlpha,TweenScale" the components
	/// the scripts look up beside it, "@other" the object of another field of the same script, "-"
	/// left empty (the code sets it).
	/// </summary>
	public static class Wire {
		public static readonly Dictionary<string, string> rules = new Dictionary<string, string> {
			// a toggle is in a group only where the scene puts it in one
			{ "Toggle.group", "-" },
		};

		/// <summary>Script types the code itself sets in fields (never made as placeholders).</summary>
		public static readonly HashSet<Type> setByCode = new HashSet<Type> {
			typeof(BaseCharacter), typeof(GameManager), typeof(ConfigManager), typeof(GUIManager)
		};

		public static void Rule(string key, string rule) { rules[key] = rule; }

		public static GameObject Child(Transform parent, string name, params Type[] types) {
			var g = new GameObject(name, types);
			if (parent != null) g.transform.SetParent(parent, false);
			return g;
		}

		public static T Child<T>(Transform parent, string name) where T : Component {
			return Child(parent, name, typeof(T)).GetComponent<T>();
		}

		public static Button ButtonOn(GameObject g, UnityAction call) {
			Button b = g.GetComponent<Button>() ?? g.AddComponent<Button>();
			b.onClick.AddListener(call);
			return b;
		}

		public static Toggle ToggleOn(GameObject g, UnityAction<bool> call) {
			Toggle t = g.GetComponent<Toggle>() ?? g.AddComponent<Toggle>();
			t.onValueChanged.AddListener(call);
			return t;
		}

		public static void OnFinished(UITweener t, EventDelegate.Callback call) { t.onFinished.Add(new EventDelegate(call)); }

		/// <summary>A pop-up whose fade (PopUpBase's own tween) drives its own canvas group.</summary>
		public static P PopUp<P>(Transform parent, string name) where P : PopUpBase {
			P p = Child<P>(parent, name);
			p._twnAlpha_cg = p.GetComponent<TweenAlpha>();
			p._cnvGrp = p.GetComponent<CanvasGroup>();
			return p;
		}

		/// <summary>A message box: Yes and No, or the single button, which closes it.</summary>
		public static P Message<P>(Transform parent, string name) where P : PopUpMisc {
			P p = PopUp<P>(parent, name);
			ButtonOn(p.singleButtonObj = Child(p.transform, "singleButtonObj"), p.Close);
			return p;
		}

		/// <summary>
		/// A list whose items are copies of a blank prefab holding the item script; with a click, the
		/// prefab's root is a button calling it on the item (each copy calls its own).
		/// </summary>
		public static ListBase List(Transform parent, string name, string itemName, Type itemScript, Func<Component, UnityAction> click = null) {
			ListBase list = Child<ListBase>(parent, name);
			list.itemPrefab = Engine.BuildAsset(() => {
				GameObject item = new GameObject(itemName, itemScript);
				Component script = item.GetComponent(itemScript);
				Fill(script);
				if (click != null) ButtonOn(item, click(script));
				return item;
			});
			return list;
		}

		/// <summary>Fills the empty public references of a script (and of the placeholders made for it).</summary>
		public static void Fill(Component c) {
			Type t = c.GetType();
			if (filling.Contains(t)) return;
			filling.Add(t);
			try { FillFields(c, t); } finally { filling.Remove(t); }
		}

		/// <summary>Scripts being filled: a reference back to one of them is left for the code to set.</summary>
		static readonly HashSet<Type> filling = new HashSet<Type>();

		static void FillFields(Component c, Type t) {
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public)) FillOne(c, f);
		}

		static void FillOne(Component c, FieldInfo f) {
			if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) return;
			string rule = RuleFor(c.GetType(), f.Name);
			if (rule == "-") return;
			Type ft = f.FieldType;
			object cur = f.GetValue(c);
			if (ft.IsArray) {
				Type et = ft.GetElementType();
				if (!Wireable(et)) return;
				Array a = cur as Array;
				if (a != null && a.Length > 0) return;
				int n = Size(rule, et);
				a = Array.CreateInstance(et, n);
				for (int i = 0; i < n; i++) a.SetValue(Make(c, f.Name + i, et, rule), i);
				f.SetValue(c, a);
			} else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) {
				if (cur == null && Wireable(ft.GetGenericArguments()[0])) f.SetValue(c, Activator.CreateInstance(ft));
			} else if (Wireable(ft) && (cur == null || (cur is UnityEngine.Object o && o == null))) {
				f.SetValue(c, Make(c, f.Name, ft, rule));
			}
		}

		static string RuleFor(Type t, string field) {
			for (Type x = t; x != null && x != typeof(MonoBehaviour); x = x.BaseType) {
				string r;
				if (rules.TryGetValue(x.Name + "." + field, out r)) return r;
			}
			return "";
		}

		static bool Wireable(Type t) {
			if (!typeof(UnityEngine.Object).IsAssignableFrom(t) || filling.Contains(t)) return false;
			return !setByCode.Any(s => s.IsAssignableFrom(t));
		}

		static int Size(string rule, Type et) {
			foreach (string part in rule.Split(' '))
				if (part.StartsWith("n=")) return int.Parse(part.Substring(2));
			return typeof(Component).IsAssignableFrom(et) || et == typeof(GameObject) ? 0 : 1;
		}

		static object Make(Component owner, string name, Type type, string rule) {
			if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject)) {
				var asset = (UnityEngine.Object)Activator.CreateInstance(type);
				asset.name = name;
				return asset;
			}
			GameObject g = null;
			foreach (string part in rule.Split(' ')) {
				if (part.StartsWith("@")) {
					FieldInfo of = owner.GetType().GetField(part.Substring(1));
					FillOne(owner, of);
					object other = of.GetValue(owner);
					g = other as GameObject ?? ((Component)other).gameObject;
				}
			}
			if (g == null) g = Child(owner.transform, name);
			foreach (string part in rule.Split(' '))
				if (part.StartsWith("+"))
					foreach (string extra in part.Substring(1).Split(','))
						if (g.GetComponent(extra) == null && g.AddComponent(FindType(extra)) is UITweener extraTween) extraTween.enabled = false;
			if (type == typeof(GameObject)) return g;
			if (type == typeof(Transform) || type == typeof(RectTransform)) return g.transform;
			Component c = g.GetComponent(type);
			if (c == null) {
				if (type.IsAbstract) type = type == typeof(UITweener) ? typeof(TweenAlpha) : type == typeof(Collider2D) ? typeof(BoxCollider2D) : type;
				c = g.AddComponent(type);
				if (c is UITweener tw) tw.enabled = false;
				Fill(c);
			}
			return c;
		}

		public static Type FindType(string name) {
			Type t = typeof(GameManager).Assembly.GetTypes().FirstOrDefault(x => x.Name == name);
			if (t == null) throw new ArgumentException("no type " + name);
			return t;
		}
	}
}
