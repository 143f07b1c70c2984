// Stand-in for the ObjectPool helper behind src/ObjectPoolExtensions.cs: pools instances of a prefab; recycled ones are taken off their parent, deactivated and handed out again by Spawn.
using System.Collections.Generic;
using UnityEngine;

public static class ObjectPool
{
	static readonly Dictionary<Component, List<Component>> pools = new Dictionary<Component, List<Component>>(ReferenceEqualityComparer.Instance);
	static readonly Dictionary<Component, Component> spawned = new Dictionary<Component, Component>(ReferenceEqualityComparer.Instance);

	public static void CreatePool<T>(T prefab, int initialCount) where T : Component
	{
		if (prefab == null || pools.ContainsKey(prefab))
			return;
		List<Component> list = new List<Component>();
		pools.Add(prefab, list);
		for (int i = 0; i < initialCount; i++)
		{
			T obj = Object.Instantiate(prefab);
			obj.gameObject.SetActive(false);
			list.Add(obj);
		}
	}

	// A prefab with no pool is simply instantiated.
	public static T Spawn<T>(T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		List<Component> list;
		if (!pools.TryGetValue(prefab, out list))
			return Object.Instantiate(prefab, position, rotation);
		T obj = null;
		while (obj == null && list.Count > 0)
		{
			obj = (T)list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		if (obj == null)
			obj = Object.Instantiate(prefab);
		obj.transform.position = position;
		obj.transform.rotation = rotation;
		obj.gameObject.SetActive(true);
		spawned[obj] = prefab;
		return obj;
	}

	// An object that did not come from a pool is destroyed.
	public static void Recycle<T>(T obj) where T : Component
	{
		Component prefab;
		if (!spawned.TryGetValue(obj, out prefab))
		{
			Object.Destroy(obj.gameObject);
			return;
		}
		spawned.Remove(obj);
		obj.transform.SetParent(null, false);
		obj.gameObject.SetActive(false);
		List<Component> list;
		if (pools.TryGetValue(prefab, out list))
			list.Add(obj);
	}

	public static void Recycle<T>(this GameObject obj) where T : Component
	{
		T component = obj.GetComponent<T>();
		if (component != null)
			Recycle(component);
	}

	// How many pooled instances of the prefab are waiting to be spawned.
	public static int Count<T>(T prefab) where T : Component
	{
		List<Component> list;
		if (!pools.TryGetValue(prefab, out list))
			return 0;
		list.RemoveAll(c => c == null);
		return list.Count;
	}
}
