/*
 * Loads a Unity object of type T from a bundle by path.
 */
namespace I2.Loc
{
	using System;
	using UnityEngine;
	public interface IResourceManager_Bundles
	{
		T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
	}
}
