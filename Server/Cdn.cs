// Stand-in for the game's content delivery server: GET <any path>/<file name> answers that file from one flat folder (the folder's TALTETRO.json is the content list the game fetches first).
using System;
using System.IO;

namespace Server
{
	public sealed class Cdn
	{
		readonly string m_folder;

		public Cdn(string folder)
		{
			m_folder = Path.GetFullPath(folder);
		}

		public Reply Answer(string path)
		{
			string name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
			if (name.Length == 0 || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\' }) >= 0)
			{
				return Reply.NotFound();
			}
			string file = Path.Combine(m_folder, name);
			if (!File.Exists(file))
			{
				return Reply.NotFound();
			}
			return new Reply(200, ContentType(name), File.ReadAllBytes(file));
		}

		static string ContentType(string name)
		{
			switch (Path.GetExtension(name).ToLowerInvariant())
			{
				case ".json": return "application/json";
				case ".csv":
				case ".txt": return "text/plain; charset=utf-8";
				default: return "application/octet-stream";
			}
		}
	}
}
