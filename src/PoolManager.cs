using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Static object pool. Objects are pooled by prefab name and always keep that name (never
/// "(Clone)"), since scripts use the name as a config key. GetObject hands back an active object:
/// an inactive pooled one when there is one, otherwise a new instance.
/// </summary>
public class PoolManager : MonoBehaviour {

	/// <summary>Prefabs by Resources path, filled by GetObject(path) and by GameManager.InitObjectPool.</summary>
	public static Dictionary<string, GameObject> POOLprefab = new Dictionary<string, GameObject>();

	static Dictionary<string, List<GameObject>> pool = new Dictionary<string, List<GameObject>>();

	public static GameObject GetObject(string path, bool isUnique = false) {
		GameObject prefab;
		if (!POOLprefab.TryGetValue(path, out prefab) || prefab == null) {
			prefab = Resources.Load<GameObject>(path);
			POOLprefab[path] = prefab;
		}
		return GetObject(prefab, isUnique);
	}

	/// <summary>
	/// isUnique gives a new instance that the pool never hands out again, for objects a caller keeps
	/// for good (a character's slashes or notice effect).
	/// </summary>
	public static GameObject GetObject(GameObject prefab, bool isUnique = false) {
		GameObject go = null;
		if (!isUnique) {
			List<GameObject> list = GetList(prefab.name);
			// Destroyed entries (a scene change, Clear) are dropped on the way.
			list.RemoveAll(o => o == null);
			go = list.Find(o => !o.activeSelf);
		}
		if (go == null) {
			go = Create(prefab);
			if (!isUnique) {
				GetList(prefab.name).Add(go);
			}
		}
		go.SetActive(true);
		return go;
	}

	/// <summary>
	/// Adds a new instance to the pool ahead of use and returns it. It is left as instantiated;
	/// the caller deactivates it.
	/// </summary>
	public static GameObject InitObject(GameObject prefab) {
		GameObject go = Create(prefab);
		GetList(prefab.name).Add(go);
		return go;
	}

	/// <summary>
	/// Destroys every pooled object and forgets them and the prefabs, so the next GetObject gives
	/// fresh instances (a new match gets new characters).
	/// </summary>
	public static void Clear() {
		foreach (List<GameObject> list in pool.Values) {
			foreach (GameObject go in list) {
				if (go != null) {
					Destroy(go);
				}
			}
		}
		pool.Clear();
		POOLprefab.Clear();
	}

	static GameObject Create(GameObject prefab) {
		GameObject go = (GameObject)Instantiate(prefab);
		go.name = prefab.name;
		return go;
	}

	static List<GameObject> GetList(string name) {
		List<GameObject> list;
		if (!pool.TryGetValue(name, out list)) {
			list = new List<GameObject>();
			pool[name] = list;
		}
		return list;
	}
}
