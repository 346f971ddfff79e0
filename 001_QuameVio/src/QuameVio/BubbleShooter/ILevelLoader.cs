/*
 * Level data can come from a TextAsset, raw bytes, Resources or a download manager, and can go
 * back out as bytes or a saved file. The Try methods report failure through their bool result and
 * out value; the Load methods return the ILevelData directly.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Reads and writes level files of one format.
	/// </summary>
	public interface ILevelLoader
	{
		string DataPath { get; }
		string ResourcesPath { get; }
		string FileExtension { get; }

		bool TryLoad(TextAsset levelTextAsset, out ILevelData levelData);
		bool TryLoad(byte[] bytes, out ILevelData levelData);
		bool TryLoadFromResources(string filename, out ILevelData levelData);
		bool TryLoadFromDownloadManager(string filename, out ILevelData levelData);
		bool TryToBytes(ILevelData levelData, out byte[] bytes);
		void Save(string filenameWithoutExtension, ILevelData levelData);

		ILevelData LoadFromResources(string assetName);
		ILevelData LoadFromDownloadManager(string filenameWithoutExtension);
	}
}
