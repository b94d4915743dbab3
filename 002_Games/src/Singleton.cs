using UnityEngine;

/// <summary>
/// One instance of T for the whole app: the one in the scene, else a new object that survives scene
/// loads. Both X.Instance and Singleton&lt;X&gt;.Instance reach it.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<T>();
				if (instance == null)
				{
					var go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					instance = go.AddComponent<T>();
				}
			}
			return instance;
		}
	}
}
