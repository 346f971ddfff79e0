using System.IO;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Shared part of the level loaders: loading from Resources and from the download manager by
	/// name, on top of each format's TryLoad.
	/// </summary>
	public abstract class BaseLevelLoader : ILevelLoader
	{
		public abstract string DataPath { get; }
		public abstract string ResourcesPath { get; }
		public abstract string FileExtension { get; }

		public abstract bool TryLoad(TextAsset levelTextAsset, out ILevelData levelData);
		public abstract bool TryLoad(byte[] bytes, out ILevelData levelData);
		public abstract bool TryLoadFromDownloadManager(string filename, out ILevelData levelData);
		public abstract bool TryToBytes(ILevelData levelData, out byte[] bytes);
		public abstract void Save(string filenameWithoutExtension, ILevelData levelData);

		/// <summary>
		/// Loads ResourcesPath + the file name (directory and extension stripped) as a TextAsset.
		/// </summary>
		public virtual bool TryLoadFromResources(string filename, out ILevelData levelData)
		{
			levelData = null;
			if (string.IsNullOrEmpty(filename))
			{
				LogIt.Error(this, "Cannot load a level without a name.");
				return false;
			}

			string resourcesPath = ResourcesPath + Path.GetFileNameWithoutExtension(filename);
			TextAsset levelTextAsset = Resources.Load<TextAsset>(resourcesPath);
			if (levelTextAsset == null)
			{
				LogIt.Warn(this, "Unable to find a TextAsset at resourcesPath " + resourcesPath);
				return false;
			}

			bool loaded = TryLoad(levelTextAsset, out levelData);
			Resources.UnloadAsset(levelTextAsset);
			if (!loaded)
			{
				levelData = null;
			}
			return loaded;
		}

		/// <summary>
		/// The level, or null when it is not in Resources.
		/// </summary>
		public ILevelData LoadFromResources(string assetName)
		{
			ILevelData levelData;
			return TryLoadFromResources(assetName, out levelData) ? levelData : null;
		}

		/// <summary>
		/// The downloaded level, or null when it is not there.
		/// </summary>
		public ILevelData LoadFromDownloadManager(string filenameWithoutExtension)
		{
			ILevelData levelData;
			return TryLoadFromDownloadManager(filenameWithoutExtension, out levelData) ? levelData : null;
		}

		/// <summary>
		/// Makes a file name end with FileExtension: ".txt" and ".*" endings are dropped first, e.g.
		/// "lvl" and "lvl.txt" become "lvl" + FileExtension.
		/// </summary>
		protected string CorrectFileExtension(string filename)
		{
			if (string.IsNullOrEmpty(filename))
			{
				LogIt.Error(this, "Cannot fix a missing filename.");
				return null;
			}

			string corrected = filename;
			if (corrected.EndsWith(".txt") || corrected.EndsWith(".*"))
			{
				corrected = Path.Combine(Path.GetDirectoryName(corrected), Path.GetFileNameWithoutExtension(corrected));
			}
			if (!corrected.EndsWith(FileExtension))
			{
				corrected += FileExtension;
			}
			return corrected;
		}
	}
}
