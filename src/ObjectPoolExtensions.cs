/*
 * Lets a prefab component call the ObjectPool methods directly as extensions, filling in default
 * position and rotation.
 */
using UnityEngine;

// Extensions for beginners
public static class ObjectPoolExtensions
{
	public static void CreatePool<T>(this T prefab, int instances = 0) where T : Component 
	{
		ObjectPool.CreatePool<T>(prefab, instances);
	}

	public static T Spawn<T>(this T prefab, Vector3 position, Quaternion rotation) where T : Component
	{
		return ObjectPool.Spawn(prefab, position, rotation);
	}

	/// <summary>
	/// Spawns with no rotation; the overload below also places the object at the world origin.
	/// </summary>
	public static T Spawn<T>(this T prefab, Vector3 position) where T : Component
	{
		return ObjectPool.Spawn(prefab, position, Quaternion.identity);
	}

	public static T Spawn<T>(this T prefab) where T : Component
	{
		return ObjectPool.Spawn(prefab, Vector3.zero, Quaternion.identity);
	}

	public static void Recycle<T>(this T obj) where T : Component
	{
		// A null object is ignored instead of being passed to the pool.
		if (obj != null) ObjectPool.Recycle(obj);
	}

	public static int Count<T>(T prefab) where T : Component
	{
		return ObjectPool.Count(prefab);
	}
}
