// Stand-in helper for the SDK stand-ins: a hidden MonoBehaviour that runs their callbacks in the game's frame loop, as the real SDKs call back on Unity's main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SdkStandIns
{
	internal class FrameQueue : MonoBehaviour
	{
		static readonly Queue<Action> pending = new Queue<Action>();
		static FrameQueue runner;

		// Called on the main thread; the action runs in the Update of a coming frame.
		public static void Post(Action action)
		{
			// A runner destroyed by Engine.Reset leaves callbacks meant for the old objects: drop them.
			if ((object)runner != null && runner == null) pending.Clear();
			pending.Enqueue(action);
			if (runner == null)
			{
				GameObject go = new GameObject("SdkCallbacks");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<FrameQueue>();
			}
		}

		// Runs what was queued before this frame; callbacks queued by these run next frame.
		void Update()
		{
			for (int n = pending.Count; n > 0 && pending.Count > 0; n--)
			{
				pending.Dequeue()();
			}
		}
	}
}
