using FullInspector;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// This class stores all of the meta information for levels so we have quick access to it.
	/// </summary>
	[System.Serializable]
	public class LevelInfo
	{
		public int levelIndex = 0;
		public string levelFileNameWithoutExt;
		public string clue;
		public GameMode gameMode;
	}

	/// <summary>
	/// This class stores all of the information related to worlds.
	/// </summary>
	[System.Serializable]
	public class WorldSettings
	{
		public Texture2D background;
		public Texture2D vignette;
		public AudioClip music;

		public string worldName;
		public int numberOfLevels = 0;
	}

	/// <summary>
	/// This class contains data about what to do per level.
	/// </summary>
	public class LocalLevelDatabase : BaseScriptableObject
	{
		// No need for all the extra instances.  This will always be the same.
		static LocalLevelDatabase m_instance;

		[SerializeField] private TreasureHuntItemDatabase treasureHuntItemDatabase;

		Dictionary<int, LevelInfo> m_levelInfoDictionary;

		[SerializeField] private List<LevelInfo> levelInfoList;
		public List<WorldSettings> worldSettings;
		public AudioClip cruiseShipBgm;

		public int levelCount
		{
			get { return levelInfoDictionary.Count; }
		}

		private Dictionary<int, LevelInfo> levelInfoDictionary
		{
			get
			{
				if (m_levelInfoDictionary == null)
				{
					m_levelInfoDictionary = new Dictionary<int, LevelInfo>();
					foreach (var levelInfo in levelInfoList)
					{
						// Built on first use; a duplicate levelIndex in levelInfoList throws.
						m_levelInfoDictionary.Add(levelInfo.levelIndex, levelInfo);
					}
				}

				return m_levelInfoDictionary;
			}
		}

		public static LocalLevelDatabase instance
		{
			get
			{
				if (m_instance == null)
				{
					m_instance = Resources.Load("LocalLevelDatabase") as LocalLevelDatabase;
				}
				return m_instance;
			}
		}

		public LevelInfo GetLevelInfo(int levelIndex)
		{
			if (LevelExists(levelIndex))
			{
				return levelInfoDictionary[levelIndex];
			}
			// Unknown levels get a default entry whose file is level_N with N being 1-based, e.g.
			// index 4 gives level_5.
			var levelInfo = new LevelInfo()
			{
				clue = "Clue",
				gameMode = GameMode.regular,
				levelIndex = levelIndex,
				levelFileNameWithoutExt = "level_" + (levelIndex + 1)
			};
			return levelInfo;
		}

		public bool LevelExists(int levelIndex)
		{
			if (levelInfoDictionary.ContainsKey(levelIndex))
				return true;
			return false;
		}

		public WorldSettings GetWorldSettings(int worldIndex)
		{
			if (worldIndex >= 0 && worldIndex < worldSettings.Count)
				return worldSettings[worldIndex];
			return null;
		}

		public int WorldCount()
		{
			return worldSettings.Count;
		}

		public Texture2D GetBackground(int worldIndex)
		{
			if (worldIndex < 0 || worldIndex >= worldSettings.Count) return null;

			if (worldSettings[worldIndex].background != null) return worldSettings[worldIndex].background;

			// A background set in the inspector wins. After that the downloaded .jpg then .png is
			// used, then the background of world 0.
			var background = ContentDownloadManagerOld.GetTexture("Wide_Background_World" + (worldIndex + 1) + ".jpg");
			if (background != null) return background;
			
			background = ContentDownloadManagerOld.GetTexture("Wide_Background_World" + (worldIndex + 1) + ".png");
			if (background != null) return background;
			
			return worldSettings[0].background;
		}

		public void GetBackgroundMusic(int worldIndex, System.Action<AudioClip> callback)
		{
			if (worldIndex < 0 || worldIndex >= worldSettings.Count)
			{
				if (callback != null)
				{
					callback(null);
				}
				return;
			}

			if (worldSettings[worldIndex].music != null)
			{
				if (callback != null)
				{
					callback(worldSettings[worldIndex].music);
				}
				return;
			}

			string bgmFileName = GetBGMFilename(worldIndex);

			// Downloaded music arrives through the callback later; otherwise the callback runs
			// straight away.
			if (ContentDownloadManagerOld.IsDownloaded(bgmFileName))
			{
				ContentDownloadManagerOld.GetAudioClip(bgmFileName, callback);
				return;
			}

			if (callback != null)
			{
				callback(worldSettings[0].music);
			}
		}

		public static string GetBGMFilename(int worldIndex)
		{
			return "BackgroundMusic_World" + (worldIndex + 1) + ".mp3";
		}

		public AudioClip GetBackgroundMusic(int worldIndex)
		{
			if (worldIndex < 0 || worldIndex >= worldSettings.Count)  return null;

			if (worldSettings[worldIndex].music != null) return worldSettings[worldIndex].music;

			return worldSettings[0].music;
		}

		public AudioClip GetCruiseShipBackgroundMusic()
		{
			return cruiseShipBgm;
		}

		public static int GetWorldIndex(int levelIndex)
		{
			if (instance.worldSettings.Count > 0)
			{
				int startLevel = 0;
				int endLevel = 0;
				for (int i = 0; i < instance.WorldCount(); i++)
				{
					GetWorldLevelIndexes(i, out startLevel, out endLevel);
					// Returns the first world whose range holds the level; a level past every
					// world falls through to 0.
					if (levelIndex >= startLevel && levelIndex <= endLevel)
					{
						return i;
					}
				}
				Debug.LogWarning("**** World not found for this levelIndex index.  Returning 0.");
				return 0;
			}
			else
			{
				Debug.LogError("LocalLevelDatabase did not load correctly.  This is very bad.");
				return 0;
			}
		}

		/// <summary>
		/// Uses the worldIndex and gives you the first and last indexes associated with that world for LEVELS.
		/// 
		/// This does not translate into map indexes.  
		/// </summary>
		/// <returns><c>true</c>, if world level indexes was gotten, <c>false</c> otherwise.</returns>
		/// <param name="worldIndex">World index.</param>
		/// <param name="startLevel">Start level.</param>
		/// <param name="endLevel">End level.</param>
		public static bool GetWorldLevelIndexes(int worldIndex, out int startLevel, out int endLevel)
		{
			if (instance.worldSettings.Count > 0)
			{
				int levelCount = instance.worldSettings[0].numberOfLevels;
				// Starts at minus the first world's count so the first addition gives 0. For
				// counts 20 and 30, world 0 is 0–19 and world 1 is 20–49.
				startLevel = instance.worldSettings[0].numberOfLevels * -1; // set first start level correctly.
				endLevel = -1; // set first end level correctly.
				for (int i = 0; i < instance.worldSettings.Count; i++)
				{
					// simple addition to make startLevel and endLevel correct at every iteration.
					startLevel += levelCount; // <<-- have to add the previous worlds levels to make the sums work.
					endLevel += instance.worldSettings[i].numberOfLevels; // <<-- simply add the count of this world to make the sum work.
					levelCount = instance.worldSettings[i].numberOfLevels; // <<-- how many levels for next world
					if (i == worldIndex)
					{
						return true;
					}
				}
				// if worldIndex is invalid, we will get here, so default to world 1 and return false.
				startLevel = 0;
				// An invalid worldIndex gets world 0's range but returns false, so callers that
				// check the result read a count of 0.
				endLevel = instance.worldSettings[0].numberOfLevels - 1;
				Debug.LogWarning("**** World not found for this worldIndex index.  Returning world 1 data.");
				return false;
			}
			else
			{
				// This puts back to world 1.
				Debug.LogError("LocalLevelDatabase did not load correctly.  This is very bad.");
				startLevel = 0;
				endLevel = 0;
				return false;
			}
		}

		/// <summary>
		/// Gets the number of levels in world.
		/// </summary>
		/// <returns>The number of levels in world.</returns>
		/// <param name="worldIndex">World index.</param>
		public static int GetNumberOfLevelsInWorld(int worldIndex)
		{
			int numberOfLevels = 0;
			int startLevel = 0;
			int endLevel = 0;
			if (GetWorldLevelIndexes(worldIndex, out startLevel, out endLevel))
			{
				numberOfLevels = endLevel - startLevel + 1;
			}
			return numberOfLevels;
		}

		public static bool IsHardLevel(int levelIndex)
		{
			int levelNumber = levelIndex + 1;
			// Indices from 9000 upward are never hard.
			bool isAssetLevel = levelIndex >= 9000;

			// Hard means every fifth level from level 10, e.g. indices 9, 14 and 19.
			return levelNumber % 5 == 0 && levelNumber >= 10 && !isAssetLevel;
		}
	}
}
