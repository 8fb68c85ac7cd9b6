using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Host {
	/// <summary>
	/// A new start of the player gives the scripts' statics their initial values again: the first
	/// start takes a copy of them, each later start puts the copy back.
	/// </summary>
	static class Statics {
		static Dictionary<FieldInfo, object> initial;

		public static void Reset() {
			if (initial == null) {
				initial = new Dictionary<FieldInfo, object>();
				foreach (FieldInfo f in Fields()) initial[f] = Copy(f.GetValue(null));
				return;
			}
			foreach (var kv in initial) kv.Key.SetValue(null, Copy(kv.Value));
		}

		static IEnumerable<FieldInfo> Fields() {
			return typeof(BufferManager).Assembly.GetTypes()
				.Where(t => !(t.Namespace ?? "").StartsWith("UnityEngine") && !t.Name.Contains("<") && !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly && !f.Name.Contains("<"));
		}

		static object Copy(object v) {
			if (v is Array a) return a.Clone();
			if (v is IList l && v.GetType().IsGenericType) {
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (var x in l) n.Add(x);
				return n;
			}
			if (v is IDictionary d && v.GetType().IsGenericType) {
				var n = (IDictionary)Activator.CreateInstance(v.GetType());
				foreach (DictionaryEntry e in d) n.Add(e.Key, e.Value);
				return n;
			}
			return v;
		}
	}
}
