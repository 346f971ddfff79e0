using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	// One run of the program as the Player starts it: the scene table, the engine, the start-up methods.
	public static class Session
	{
		public static readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);

		static Session()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
		}

		public static void Start(string scene = "Title")
		{
			EngineHost.Reset();
			Player.SceneTable.RegisterAll();
			EngineHost.Boot(scene);
			EngineHost.Step(1);
		}

		// A first start on this machine: no saved data.
		public static void StartFresh(string scene)
		{
			EngineHost.Reset();
			if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
			Player.SceneTable.RegisterAll();
			EngineHost.Boot(scene);
			EngineHost.Step(1);
		}

		public static string Run(params string[] lines)
		{
			TextWriter old = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try { foreach (string line in lines) Player.Program.Run(line); }
			finally { Console.SetOut(old); }
			return output.ToString();
		}
	}
}
