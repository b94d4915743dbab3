using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using GameServer;
using UnityEngine;

namespace Games.Tests
{
	/// <summary>The game server stand-in with the tests' own data, and the player's back key.</summary>
	public static class TestServer
	{
		private static Server server;

		/// <summary>No test reaches the server that the code names by default: from the start, a stand-in with no data.</summary>
		[ModuleInitializer]
		internal static void PointAtThisMachine()
		{
			Start("None");
		}

		/// <summary>
		/// A fresh server answering from these folders of ServerData (the first that holds a file
		/// answers), with the game pointed at it.
		/// </summary>
		public static Server Start(params string[] folders)
		{
			if (server != null) server.Dispose();
			server = new Server(folders.Select(f => Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "ServerData", f))).ToArray());
			Const.Urls.SERVER_URL = server.Url;
			return server;
		}

		public static void PressBack()
		{
			Engine.Run(0.6f);
			Input.Press(KeyCode.Escape);
			Engine.Step();
			Input.Release(KeyCode.Escape);
			Engine.Step();
		}
	}
}
