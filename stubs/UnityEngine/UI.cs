// Stand-in for Unity's uGUI (UnityEngine.UI) and UnityEvents: widgets keep their values, buttons and toggles
// hold listeners as the inspector wiring would, and the host clicks them where uGUI's raycast reaches them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	public class UnityEventBase {

		/// <summary>
		/// The event as Instantiate copies it: a listener that is a method of an object being copied
		/// calls that method on the copy (remap gives the copy of an object, or the object itself).
		/// </summary>
		internal UnityEventBase CopyFor(Func<object, object> remap) {
			var copy = (UnityEventBase)Activator.CreateInstance(GetType());
			foreach (Delegate d in Calls()) {
				object target = d.Target == null ? null : remap(d.Target);
				copy.AddCall(target == d.Target ? d : Delegate.CreateDelegate(d.GetType(), target, d.Method));
			}
			return copy;
		}
		internal virtual IEnumerable<Delegate> Calls() { yield break; }
		internal virtual void AddCall(Delegate d) { }
	}
	public class UnityEvent : UnityEventBase {
		List<UnityAction> calls = new List<UnityAction>();
		internal override IEnumerable<Delegate> Calls() { return calls; }
		internal override void AddCall(Delegate d) { calls.Add((UnityAction)d); }
		public void AddListener(UnityAction a) { calls.Add(a); }
		/// <summary>Each listener in turn; one that throws is logged, as Unity does, and the rest still run.</summary>
		public void Invoke() { foreach (var c in calls.ToArray()) try { c(); } catch (Exception ex) { Engine.LogException(ex); } }
	}
	public class UnityEvent<T0> : UnityEventBase {
		List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		internal override IEnumerable<Delegate> Calls() { return calls; }
		internal override void AddCall(Delegate d) { calls.Add((UnityAction<T0>)d); }
		public void AddListener(UnityAction<T0> a) { calls.Add(a); }
		public void Invoke(T0 v) { foreach (var c in calls.ToArray()) try { c(v); } catch (Exception ex) { Engine.LogException(ex); } }
	}
}

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter }

	public class CanvasGroup : Behaviour {
		public float alpha = 1;
		public bool interactable = true, blocksRaycasts = true;
	}
	public class Canvas : Behaviour {
	}
}

namespace UnityEngine.UI {
	using UnityEngine.Events;

	public class UIBehaviour : MonoBehaviour { }

	public class Graphic : UIBehaviour {
		public Color color = Color.white;
		public bool raycastTarget = true;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { color.a = alpha; }
		public virtual void SetNativeSize() { }

		/// <summary>
		/// Whether this graphic takes the raycast meant for t: a raycast target stretched over its parent
		/// (a full-cover panel, such as a blocker), drawn after the branch that holds t.
		/// </summary>
		internal bool Covers(Transform t) {
			RectTransform r = rectTransform;
			if (!raycastTarget || !isActiveAndEnabled || r.parent == null || r.anchorMin != Vector2.zero || r.anchorMax != Vector2.one || !Selectable.GroupsLetThrough(r)) return false;
			Transform branch = t;
			while (branch != null && branch.parent != r.parent) branch = branch.parent;
			return branch != null && branch != r && r.GetSiblingIndex() > branch.GetSiblingIndex();
		}
	}
	public class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic {
		public Sprite sprite;
		public float fillAmount = 1;
		public override void SetNativeSize() {
			if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
		}
	}

	public class Text : MaskableGraphic {
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;
	}

	public class BaseMeshEffect : UIBehaviour { }
	public class Shadow : BaseMeshEffect {
		public Color effectColor = new Color(0, 0, 0, 0.5f);
		public Vector2 effectDistance = new Vector2(1, -1);
	}
	public class Outline : Shadow { }

	public class Selectable : UIBehaviour {
		public bool interactable = true;
		public Graphic targetGraphic;
		public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
		public bool IsInteractable() {
			if (!interactable) return false;
			foreach (var g in GetComponentsInParent<CanvasGroup>()) if (!g.interactable) return false;
			return true;
		}

		internal static bool GroupsLetThrough(Transform t) {
			foreach (var g in t.GetComponentsInParent<CanvasGroup>()) if (!g.blocksRaycasts) return false;
			return true;
		}

		/// <summary>What uGUI's raycast finds at the widget: it, unless a canvas group above stops raycasts or a panel covers it.</summary>
		protected bool Reached() {
			if (!GroupsLetThrough(transform)) return false;
			foreach (Graphic g in FindObjectsOfType<Graphic>()) if (g.Covers(transform)) return false;
			return true;
		}
	}

	public class Button : Selectable {
		public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
		/// <summary>What a player's click does: nothing when the button can't be used.</summary>
		public bool Click() {
			if (!isActiveAndEnabled || !IsInteractable() || !Reached()) return false;
			onClick.Invoke();
			return true;
		}
	}

	public class ToggleGroup : UIBehaviour { public bool allowSwitchOff; }
	public class Toggle : Selectable {
		public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;
		bool _isOn;
		/// <summary>Setting it fires onValueChanged when the value changes, as Unity's does.</summary>
		public bool isOn {
			get { return _isOn; }
			set {
				if (_isOn == value) return;
				_isOn = value;
				if (value && group != null)
					foreach (var t in group.transform.parent.GetComponentsInChildren<Toggle>(true))
						if (t != this && t.group == group) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}
		public bool Click() {
			if (!isActiveAndEnabled || !IsInteractable() || !Reached()) return false;
			if (isOn && group != null && !group.allowSwitchOff) return true;
			isOn = !isOn;
			return true;
		}
	}

	public class Dropdown : Selectable {
		public class DropdownEvent : UnityEvent<int> { }
		public DropdownEvent onValueChanged = new DropdownEvent();
		int _value;
		public int value {
			get { return _value; }
			set { if (_value == value) return; _value = value; onValueChanged.Invoke(value); }
		}
	}

	public class CanvasScaler : UIBehaviour {
	}
}

