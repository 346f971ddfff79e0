using System;
using System.IO;
using System.Linq;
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

		// Online as far as the game can tell: a server address on this machine where nothing listens,
		// so requests fail at once.
		public static void Online(bool online)
		{
			Environment.SetEnvironmentVariable("GAME_SERVER", online ? "http://127.0.0.1:9" : null);
		}

		// Each start gives the game fresh statics (EngineHost.Reset); handedOver sets what an earlier scene
		// would have left in them (e.g. the level configuration the map hands over) before the scene loads.
		public static void Start(string scene = "Title", Action handedOver = null)
		{
			EngineHost.Reset();
			ProgramStatics.Clear();
			handedOver?.Invoke();
			Player.SceneTable.RegisterAll();
			EngineHost.Boot(scene);
			EngineHost.Step(1);
		}

		// A first start on this machine: no saved data.
		public static void StartFresh(string scene, Action handedOver = null)
		{
			EngineHost.Reset();
			ProgramStatics.Clear();
			handedOver?.Invoke();
			if (Directory.Exists(DataDir)) Directory.Delete(DataDir, true);
			Player.SceneTable.RegisterAll();
			EngineHost.Boot(scene);
			EngineHost.Step(1);
		}

		// The Player as its own process, with a fresh data folder holding the given files (paths in it), or with
		// files null the data folder as the last Play left it (the next start on this machine).
		public static string Play(string scene, string seed, string[] files, params string[] lines)
		{
			string data = Path.Combine(DataDir, "play");
			if (files != null && Directory.Exists(data)) Directory.Delete(data, true);
			Directory.CreateDirectory(data);
			for (int i = 0; files != null && i + 1 < files.Length; i += 2)
			{
				string path = Path.Combine(data, files[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, files[i + 1]);
			}
			var start = new System.Diagnostics.ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Player.dll") + "\" " + scene)
			{
				RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
			};
			start.Environment["GAME_DATA_DIR"] = data;
			start.Environment["GAME_SEED"] = seed;
			start.Environment["GAME_SERVER"] = Environment.GetEnvironmentVariable("GAME_SERVER") ?? "";
			using (var player = System.Diagnostics.Process.Start(start))
			{
				player.StandardInput.Write(string.Join("\n", lines) + "\n");
				player.StandardInput.Close();
				string output = player.StandardOutput.ReadToEnd();
				player.WaitForExit();
				Assert.Equal(0, player.ExitCode);
				return output;
			}
		}

		// The analytics SDK stand-in keeps its instance in a static outside the game's assembly, which the
		// engine's reset of the game's statics does not reach; a new program starts without it.
		static class ProgramStatics
		{
			public static void Clear()
			{
				typeof(DeltaDNA.DDNA).GetField("s_Instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			}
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
