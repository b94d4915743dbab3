using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace PlayerApp
{
	/// <summary>
	/// Starts the game at the PreStart scene and reads the player's commands from standard input or
	/// from a script file: call Type.Method [args], tap NAME, drag NAME X Y, type NAME TEXT (NAME#N: the Nth of that
	/// name; a name with spaces in quotes),
	/// wait SECONDS, tree, quit. One frame runs after each command. The game talks to the server named by
	/// GAME_SERVER_URL, else to the server stand-in, started here with the data beside the program.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
			if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
			{
				Const.Urls.SERVER_URL = new GameServer.Server(Path.Combine(AppContext.BaseDirectory, "GameServerData")).Url;
			}
			Console.WriteLine("game server: " + Const.Urls.SERVER_URL);
			Host.Init(Path.Combine(Path.GetTempPath(), "games-player-prefs.txt"));
			Host.Start(Monster.Utils.Scene.PreStart.ToString());
			string line;
			while ((line = input.ReadLine()) != null)
			{
				string[] w = Host.Words(line); // a name with spaces in quotes: tap "0 , 1"
				if (w.Length == 0 || w[0].StartsWith("#")) continue;
				Console.WriteLine("> " + line.Trim());
				try
				{
					switch (w[0])
					{
						case "call": Host.Call(w[1], w.Skip(2).ToArray()); break;
						case "tap": Host.Tap(w[1]); break;
						case "drag": Host.Drag(w[1], w.Skip(2).Select(float.Parse).ToArray()); break;
						case "type": Host.TypeText(w[1], string.Join(" ", w.Skip(2))); break;
						case "wait": Engine.Run(float.Parse(w[1], System.Globalization.CultureInfo.InvariantCulture)); break;
						case "tree": Console.Write(Host.Tree()); break;
						case "quit": return 0;
						default: Console.WriteLine("unknown command " + w[0]); break;
					}
					Engine.Step();
				}
				catch (Exception e)
				{
					Console.WriteLine("error: " + (e.InnerException ?? e).Message);
				}
				if (Application.QuitRequested) return 0;
			}
			return 0;
		}
	}
}
