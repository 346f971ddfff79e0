using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.ServerService
{
	/// <summary>
	/// Loads files that the download manager has cached. The callback gets null when the file is
	/// not cached or cannot be read.
	/// </summary>
	public static class ContentDownloadManager
	{
		public static void GetAudioClip(string filenameWithExtension, Action<AudioClip> callback)
		{
			IPriorityDownloadManager downloadManager = DownloadManager.Instance;
			string localPath = downloadManager == null ? null : downloadManager.GetLocalPath(filenameWithExtension);
			if (string.IsNullOrEmpty(localPath) || PriorityDownloadManager.Instance == null)
			{
				if (callback != null)
				{
					callback(null);
				}
				return;
			}

			PriorityDownloadManager.Instance.StartCoroutine(GetAudioClipRoutine(localPath, callback));
		}

		private static IEnumerator GetAudioClipRoutine(string localPath, Action<AudioClip> callback)
		{
			WWW www = new WWW("file://" + localPath);
			yield return www;

			AudioClip clip = string.IsNullOrEmpty(www.error) ? www.GetAudioClip(false, false) : null;
			if (callback != null)
			{
				callback(clip);
			}
		}
	}
}
