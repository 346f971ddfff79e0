/*
 * Static helpers read files by name from Application.temporaryCachePath as text, bytes, a texture
 * or an audio clip, and return null when the file is missing. The audio clip comes through a
 * coroutine on the singleton. The singleton is created at startup and kept across scenes. It
 * raises DownloadCompleteEvent with true five seconds after Start, then every ten seconds while
 * its object exists. DeleteEverything recursively removes both the temporary cache folder and the
 * persistent data folder.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;



namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Manages the download of some assets
	/// </summary>
	public class ContentDownloadManagerOld : MonoBehaviour
	{
		/// <summary>
		/// Set by CreateInstance; GetAudioClip needs it to run its coroutine.
		/// </summary>
		private static ContentDownloadManagerOld instance = null;

		/// <summary>The download directory name</summary>
		public const string downloadDirectoryName = "DownloadedContents";

		/// <summary>The download directory path</summary>
		public static string downloadDirectoryPath
		{
			// File names are joined to this path with "/".
			get { return Application.temporaryCachePath; }
		}

		/// <summary>Return a string file that has been downloaded</summary>
		public static string GetText(string filename)
		{
			// A missing file gives null rather than an exception.
			if ( !File.Exists(downloadDirectoryPath +"/"+ filename) )
				return null;

			return File.ReadAllText(downloadDirectoryPath +"/"+ filename);
		}

		/// <summary>Return a byte file that has been downloaded</summary>
		public static byte[] GetBytes(string filename)
		{
			if ( !File.Exists(downloadDirectoryPath +"/"+ filename) )
				return null;

			return File.ReadAllBytes(downloadDirectoryPath +"/"+ filename);
		}

		/// <summary>Return a Texture2D file that has been downloaded</summary>
		public static Texture2D GetTexture(string filename)
		{
			if ( !File.Exists(downloadDirectoryPath +"/"+ filename) )
				return null;

			byte[] data = File.ReadAllBytes(downloadDirectoryPath +"/"+ filename);

			// The 2x2 size is only a starting size; LoadImage replaces it with the PNG or JPG
			// data's own dimensions.
			Texture2D texture = new Texture2D(2, 2);
			texture.LoadImage(data);

			return texture;
		}

		/// <summary>Return an AudioClip file that has been downloaded</summary>
		public static void GetAudioClip(string filename, Action<AudioClip> callback)
		{
			// Without an instance, the callback gets null immediately; a null callback is allowed
			// in every branch.
			if(instance)
				instance.StartCoroutine(instance.GetAudioClipCoroutine(filename, callback));
			else if(callback != null)
				callback(null);
		}

		private IEnumerator GetAudioClipCoroutine(string filename, Action<AudioClip> callback)
		{
			WWW www = new WWW("file://" + downloadDirectoryPath +"/"+ filename);
			
			while ( !www.isDone )
				yield return null;

			// An empty error yields the clip; any error yields null.
			if (string.IsNullOrEmpty(www.error))
			{
				if(callback != null)
					callback(www.audioClip);
			}
			else
			{
				if(callback != null)
					callback(null);
			}
			
		}

		/// <summary>Check if we have a file on the download folder</summary>
		public static bool IsDownloaded(string filename)
		{
			return File.Exists(downloadDirectoryPath +"/"+ filename);
		}


		/// <summary>Delete all the downloaded assets</summary>
		public static void DeleteEverything()
		{
			Debug.Log ("Removing local cache");

			// Remove cache
            if (Directory.Exists (Application.temporaryCachePath)) {
                // Recursive, so every file and subfolder under the path is removed.
                Directory.Delete(Application.temporaryCachePath, true);
            }
			
			Debug.Log ("Removing local downloads");
			
			// Remove downloads
            if (Directory.Exists(Application.persistentDataPath)) {
                Directory.Delete(Application.persistentDataPath, true);
            }
        }

		/// <summary>Monitoring a file download</summary>
		public static event Action<bool> DownloadCompleteEvent;


		[RuntimeInitializeOnLoadMethod]
		private static void CreateInstance()
		{
			// A duplicate only logs a warning; a new object is still created and replaces the
			// static reference.
			if(instance != null)
				LogIt.Warn ("ContentDownloadManagerOld", "Duplicate ContentDownloadManagerOld");

			GameObject gameObject = new GameObject("ContentDownloadManagerOld");
			instance = gameObject.AddComponent<ContentDownloadManagerOld>();
			
			DontDestroyOnLoad(gameObject);
		}
		
		void Start()
		{
			StartCoroutine(FireDoneEventOverTime());
		}

		private IEnumerator FireDoneEventOverTime()
		{
			yield return new WaitForSeconds(5.0f);

			if(DownloadCompleteEvent != null)
				DownloadCompleteEvent(true);
			

			// Keeps a second call on the same instance from starting another ten-second loop; the
			// flag is reset if the loop ever exits.
			if( !m_isRunning )
			{
				m_isRunning = true;

				while ( gameObject != null )
				{
					yield return new WaitForSeconds(10.0f);

					if(DownloadCompleteEvent != null)
						DownloadCompleteEvent(true);
				}

				m_isRunning = false;
			}
		}

		private bool m_isRunning = false;
	}
}
