using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers for objects made from prefabs.
/// </summary>
public static class ObjectCreator
{
	/// <summary>
	/// Every object below root, children before their own children.
	/// </summary>
	public static List<GameObject> GetAll(GameObject root)
	{
		var all = new List<GameObject>();
		foreach (Transform child in root.transform)
		{
			all.Add(child.gameObject);
			all.AddRange(GetAll(child.gameObject));
		}
		return all;
	}

	/// <summary>
	/// A copy of prefab as the last child of parent, keeping the prefab's local position.
	/// </summary>
	public static GameObject CreateInObject(Transform parent, GameObject prefab)
	{
		return Object.Instantiate(prefab, parent, false);
	}

	public static GameObject CreateInObject(GameObject parent, GameObject prefab)
	{
		return CreateInObject(parent.transform, prefab);
	}

	/// <summary>
	/// A copy of obj beside it, under the same parent, keeping its local position, rotation and scale.
	/// </summary>
	public static GameObject Clone(GameObject obj)
	{
		return Object.Instantiate(obj, obj.transform.parent, false);
	}

	/// <summary>
	/// Destroys every child of parent; like Destroy, they go at the end of the frame.
	/// </summary>
	public static void DestroyAllChild(GameObject parent)
	{
		foreach (Transform child in parent.transform)
		{
			Object.Destroy(child.gameObject);
		}
	}
}
