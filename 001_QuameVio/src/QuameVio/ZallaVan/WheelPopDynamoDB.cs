using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	// The cloud save of Facebook players. Here the backend is a local replacement: one JSON file per
	// Facebook id under Application.persistentDataPath/backend/players, shared by every user of this
	// machine's data folder. Callbacks are answered at once.
	public class WheelPopDynamoDB : MonoBehaviour
	{
		private const string PlayersFolder = "backend/players";

		private static string GetPlayerPath(string playerId)
		{
			string name = playerId;
			foreach (char c in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(c, '_');
			}
			return Path.Combine(Path.Combine(Application.persistentDataPath, PlayersFolder), name + ".json");
		}

		// The record is keyed by the save's facebookid; a save without one is refused.
		public void SavePlayer(Action<bool> callback, PlayerData playerData)
		{
			bool success = false;
			if (playerData != null && !string.IsNullOrEmpty(playerData.facebookid))
			{
				try
				{
					string path = GetPlayerPath(playerData.facebookid);
					Directory.CreateDirectory(Path.GetDirectoryName(path));
					File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(playerData));
					File.Move(path + ".tmp", path, true);
					success = true;
				}
				catch (Exception e)
				{
					LogIt.Error(this, "SavePlayer failed: " + e.Message);
				}
			}

			if (callback != null)
			{
				callback(success);
			}
		}

		// Answers (success, notFound, isCorrupted, playerData).
		public void LoadPlayerByPlayerId(Action<bool, bool, bool, PlayerData> callback, string playerId)
		{
			if (callback == null)
			{
				return;
			}
			if (string.IsNullOrEmpty(playerId))
			{
				callback(false, true, false, null);
				return;
			}

			string path = GetPlayerPath(playerId);
			if (!File.Exists(path))
			{
				callback(false, true, false, null);
				return;
			}

			PlayerData playerData = null;
			try
			{
				playerData = JsonConvert.DeserializeObject<PlayerData>(File.ReadAllText(path));
			}
			catch (Exception e)
			{
				LogIt.Error(this, "Player " + playerId + " is corrupted: " + e.Message);
			}

			if (playerData == null)
			{
				callback(false, false, true, null);
			}
			else
			{
				callback(true, false, false, playerData);
			}
		}
	}
}
