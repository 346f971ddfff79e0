using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	// Keeps each user's save as a JSON file under Application.persistentDataPath/saves. The file is
	// written to a temporary name first and then moved, so a crash never leaves half a save behind.
	public class LocalSaver<T> where T : class
	{
		private const string SaveFolder = "saves";

		public static string GetSavePath(string userId)
		{
			string name = string.IsNullOrEmpty(userId) ? "default" : userId;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			return Path.Combine(Path.Combine(Application.persistentDataPath, SaveFolder), "save_" + name + ".json");
		}

		public virtual void Save(string userId, T data)
		{
			if (data == null)
			{
				return;
			}

			string path = GetSavePath(userId);
			try
			{
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				string json = JsonConvert.SerializeObject(data, Formatting.Indented);
				string temporaryPath = path + ".tmp";
				File.WriteAllText(temporaryPath, json);
				File.Move(temporaryPath, path, true);
			}
			catch (Exception e)
			{
				LogIt.Error(this, "Unable to save " + path + ": " + e.Message);
			}
		}

		// Null when the user has no save yet, or when the file cannot be read or parsed.
		public virtual T Load(string userId)
		{
			string path = GetSavePath(userId);
			if (!File.Exists(path))
			{
				return null;
			}

			try
			{
				return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
			}
			catch (Exception e)
			{
				LogIt.Error(this, "Unable to load " + path + ": " + e.Message);
				return null;
			}
		}
	}
}
