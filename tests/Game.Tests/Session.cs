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

		// A new process holds none of the popups that the game keeps in PopupService's static tables.
		public static void Start(string scene = "Title")
		{
			EngineHost.Reset();
			ProgramStatics.Clear();
			Player.SceneTable.RegisterAll();
			EngineHost.Boot(scene);
			EngineHost.Step(1);
		}

		// A first start on this machine: no saved data.
		public static void StartFresh(string scene)
		{
			EngineHost.Reset();
			ProgramStatics.Clear();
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

		// A new start of the program begins with no popups, no level chosen, no level table or event
		// database read, no server time, no service running and an analytics SDK not yet started: the game
		// and the SDK keep them in statics, which a new program starts without and the engine stand-in's
		// reset does not clear.
		class ProgramStatics : QuameVio.BubbleShooter.PopupService
		{
			public static void Clear()
			{
				s_keyPopupTable = null;
				s_popupKeyTable = null;
				s_dimPopup = null;
				Reset(typeof(QuameVio.BubbleShooter.BaseGameInitializer), "s_levelConfiguration", null);
				Reset(typeof(QuameVio.ZallaVan.LevelManager), "isInitialized", false);
				Reset(typeof(QuameVio.Minimap.MinimapEventManager), "m_minimapEventDatabase", null);
				Reset(typeof(DeltaDNA.DDNA), "s_Instance", null);
				QuameVio.ZallaVan.ServerTime.isServerTimeFetched = QuameVio.ZallaVan.ServerTime.isFetchingServerTime = false;
				// The services that start once a program (missions, lives, unlimited hearts) mark it in a static.
				foreach (Type type in typeof(QuameVio.ZallaVan.MissionManager).Assembly.GetTypes().Where(t => t.GetField("m_isRunning", Statics) != null))
					Reset(type, "m_isRunning", false);
			}

			const System.Reflection.BindingFlags Statics = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

			static void Reset(Type type, string field, object value)
			{
				type.GetField(field, Statics).SetValue(null, value);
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
