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
}
