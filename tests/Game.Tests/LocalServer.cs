using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Game.Tests
{
	// The content server and backend (Server/) as its own process on a free port, serving a copy of
	// Server/cdn that a test may change; GAME_SERVER points at it until it is disposed.
	public sealed class LocalServer : IDisposable
	{
		public readonly string Folder = Session.DataDir + "-cdn";
		public readonly string Url;
		readonly Process m_process;

		public LocalServer()
		{
			string root = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(root, "Game.sln"))) root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			Directory.CreateDirectory(Folder);
			foreach (string file in Directory.GetFiles(Path.Combine(root, "Server", "cdn"))) File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Url = "http://127.0.0.1:" + port;
			m_process = Process.Start(new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Server.dll") + "\" " + port + " \"" + Folder + "\"")
			{
				RedirectStandardOutput = true, UseShellExecute = false
			});
			m_process.StandardOutput.ReadLine();
			System.Threading.Tasks.Task.Run(() => m_process.StandardOutput.ReadToEnd());
			Environment.SetEnvironmentVariable("GAME_SERVER", Url);
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("GAME_SERVER", null);
			m_process.Kill();
			m_process.Dispose();
		}
	}
}
