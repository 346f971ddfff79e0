/*
 * Keeps a local cache of content files listed in a JSON manifest on a CDN, and downloads one file
 * at a time in priority order. Awake seeds FileInfoDictionary from persisted timestamps, then
 * starts a coroutine that fetches the manifest and fetches it again every hour. Each result goes
 * to OnManifestDownloaded, which records download URIs and server timestamps and queues a request
 * for each valid file. ProcessDownloadQueue sorts DownloadQueue and starts DoDownload for the
 * front entry. DoDownload refreshes or reuses the local copy, reports a CdnResult, and then calls
 * ProcessDownloadQueue again, so IsDownloading keeps a single download in flight.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

namespace QuameVio.ServerService
{
	public class PriorityDownloadManager : MonoBehaviour, IDownloadManager, IPriorityDownloadManager, IService
	{
		/// <summary>
		/// One manifest entry. JsonUtility maps JSON keys to fields by name, so these field names
		/// must match the manifest keys exactly. lastModifiedOn holds seconds since 1970 UTC as a
		/// string and is parsed later with Convert.ToInt32.
		/// </summary>
		[System.Serializable]
		public struct TaltetroElement
		{
			public string CDNURL;
			public string fileName;
			public string lastModifiedOn;
			public string VersionedCDNURL;
		}

		/// <summary>
		/// Top-level manifest object. If the JSON has no TALTETRO key, the list stays null, and
		/// GetUrlsFromCDNCoroutine treats that as a failed fetch.
		/// </summary>
		[System.Serializable]
		public struct TaltetroResponse
		{
			public List<TaltetroElement> TALTETRO;
		}

		/// <summary>
		/// Assigned by CreateInstance before the first scene loads.
		/// </summary>
		public static PriorityDownloadManager Instance;

		/// <summary>
		/// Makes a second call to GetUrlsFromCDNCoroutine do nothing while a fetch loop is already
		/// active.
		/// </summary>
		private bool m_isRunning;
		private FileTimestamps FileTimestamps;
		/// <summary>
		/// The last manifest that parsed successfully, or null until one arrives.
		/// ProcessDownloadQueue, CleanFileInfoNotOnCdn and FallbackToUnversioned all depend on it.
		/// </summary>
		private static TaltetroElement[] Taltetro;

		/// <summary>
		/// Keyed by file name with extension. The Set* and ChangeClientFileSize calls return the
		/// updated value, and the code always stores that value back into the dictionary.
		/// </summary>
		protected Dictionary<string, FileInfo> FileInfoDictionary = new Dictionary<string, FileInfo>();
		/// <summary>
		/// Pending requests. The list is sorted before each dispatch, and the front entry is
		/// removed once its coroutine starts.
		/// </summary>
		protected List<DownloadRequest> DownloadQueue = new List<DownloadRequest>();

		/// <summary>
		/// Chooses the CDN base folder from Application.bundleIdentifier. The common identifier and
		/// unknown identifiers both return null, and GetUrlsFromCDNCoroutine then stops without
		/// fetching anything.
		/// </summary>
		private string serverUri
		{
			get
			{
				string result = null;
				switch (Application.bundleIdentifier)
				{
				case "com.tictocgames.lannodex":
				case "com.sonypicturestelevision.smurfslostvillage":
					result = "https://cdn.games.example/games/lannodex/en-us/content/prod/";
					break;
				case "com.tictocgames.emojipop":
				case "com.sonypicturestelevision.emojigame":
					result = "https://cdn.games.example/games/emoji/en-us/content/prod/";
					break;
				case "com.sonypicturestelevision.WheelPop":
				case "com.sonypicturestelevision.WheelPopEnt":
					result = "https://cdn.games.example/games/wheelpop/en-us/content/prod/";
					break;
				case "com.tictocgames.WheelPop":
				case "com.sonypicturestelevision.wofpuzzlepop":
					result = "http://cdn.games.example/games/wheelpop2/en-us/content/prod/";
					break;
                case "com.tictocgames.common":
					LogIt.Warn(this, "No CDN available for com.tictocgames.common");
					break;
				default:
					LogIt.Error(this, "Unrecognized bundle id. Returning a bad URI.");
					break;
				}
				return result;
			}
		}

		/// <summary>
		/// Order matters here. FileTimestamps must be initialized before
		/// InitializeFileInfoDictionary reads it. The dictionary must be seeded before the manifest
		/// arrives, so that CreateFileInfo keeps these entries instead of replacing them.
		/// </summary>
		private void Awake()
		{
			FileTimestamps = new FileTimestamps();
			FileTimestamps.Initialize();

			InitializeFileInfoDictionary();

			StartCoroutine(GetUrlsFromCDNCoroutine(OnManifestDownloaded));
		}
		private void InitializeFileInfoDictionary()
		{
			if (FileTimestamps == null)
			{
				LogIt.Error(this, "FileTimestamps should exist.");
				return;
			}

			foreach (string filename in FileTimestamps.GetFilenames())
			{
				DateTimeOffset timestamp = FileTimestamps.GetTimestamp(filename);
				// Each persisted name becomes an UnverifiedLocal entry whose path is under the
				// cache folder, with the stored timestamp passed twice. It has no download URI
				// until the manifest supplies one.
				var fileInfo = new FileInfo(filename, null, GenerateLocalPath(filename), FileStateEnum.UnverifiedLocal, timestamp, timestamp, -1, -1);
				FileInfoDictionary[filename] = fileInfo;
			}
		}

		public bool HasFileInfo(string filenameWithExtension)
		{
			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot check for FileInfo of a null or empty filename.");
				return false;
			}

			return FileInfoDictionary.ContainsKey(filenameWithExtension);
		}

		/// <summary>
		/// Returns a path only when the entry is Ready or UnverifiedLocal and the file exists on
		/// disk. Any other case returns null. An UnverifiedLocal file counts, so the path may point
		/// to a copy that has not yet been checked against the manifest.
		/// </summary>
		public string GetLocalPath(string filenameWithExtension)
		{
			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot get the local path of a null or empty filename");
				return null;
			}

			FileInfo fileInfo = new FileInfo();
			if (FileInfoDictionary.TryGetValue(filenameWithExtension, out fileInfo))
			{
				if (fileInfo.FileState == FileStateEnum.Ready || fileInfo.FileState == FileStateEnum.UnverifiedLocal)
				{
					if (File.Exists(fileInfo.LocalPath))
					{
						return fileInfo.LocalPath;
					}

					string errorMessage = filenameWithExtension + " has not been downloaded to the local device.";
					if (Application.isEditor)
					{
						LogIt.Warn(this, errorMessage);
					}
					else
					{
						LogIt.Error(this, errorMessage);
					}
				}
			}

			return null;
		}

		/// <summary>
		/// For a null, empty or unknown name, this returns a default FileInfo instead of null. Call
		/// HasFileInfo first to tell those cases apart from a real entry.
		/// </summary>
		public FileInfo GetFileInfo(string filenameWithExtension)
		{
			FileInfo fileInfo = new FileInfo();

			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot GetFileInfo of a null or empty filename.");
				return fileInfo;
			}

			if (FileInfoDictionary.TryGetValue(filenameWithExtension, out fileInfo))
			{
				return fileInfo;
			}

			LogIt.Error(this, "Cannot find FileInfo for " + filenameWithExtension);
			return fileInfo;
		}

		/// <summary>
		/// Set once DoDownload has a valid entry and cleared when it finishes. While it is set,
		/// ProcessDownloadQueue starts nothing new.
		/// </summary>
		private bool IsDownloading { get; set; }

		private string GetLocalStoragePath()
		{
			// The cache folder with a trailing slash. GenerateLocalPath appends the file name
			// unchanged, so any directory parts in the name flow into the path.
			return Application.temporaryCachePath + "/";
		}

		private string GenerateLocalPath(string filenameWithExtension)
		{
			return GetLocalStoragePath() + filenameWithExtension;
		}

		/// <summary>
		/// Resolves both paths and requires the file path to be strictly longer than the base and
		/// to start with it, compared ordinally. With base "/cache/", "a.json" gives
		/// "/cache/a.json" and passes. "../x" resolves outside the base and fails. An empty name
		/// gives a path of equal length and fails. If GetFullPath throws, the result is false.
		/// </summary>
		private bool IsInsideLocalStorage(string filenameWithExtension)
		{
			try
			{
				string basePath = Path.GetFullPath(GetLocalStoragePath());
				string fullPath = Path.GetFullPath(GenerateLocalPath(filenameWithExtension));
				return fullPath.Length > basePath.Length && fullPath.StartsWith(basePath, StringComparison.Ordinal);
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Loops while the GameObject exists, with one manifest fetch per hour. On each kind of
		/// failure the callback receives false with a null array, and the loop still waits the hour
		/// before trying again.
		/// </summary>
		private System.Collections.IEnumerator GetUrlsFromCDNCoroutine(Action<bool, TaltetroElement[]> callback)
		{
			if (!m_isRunning)
			{
				m_isRunning = true;
				while (this.gameObject != null)
				{
                    if (string.IsNullOrEmpty(serverUri))
					{
						LogIt.Error(this, "Missing serverUri. DownloadManager will not be downloading anything.");
						yield break;
					}
					else
					{
						string contentUri = serverUri + "TALTETRO.json";
						WWW request = new WWW(contentUri);
						yield return request;
						if (!string.IsNullOrEmpty(request.error))
						{
							// The failure is logged only when the network is reachable, so offline
							// failures stay quiet. The callback still fires either way.
							if (Application.internetReachability != NetworkReachability.NotReachable)
							{
								LogIt.Error(this, "Url: " + contentUri + " Failed to download CDN manifest. Error: " + request.error);
							}
							if (callback != null)
							{
								callback(false, null);
							}
							request.Dispose();
						}
						else if (string.IsNullOrEmpty(request.text))
						{
							LogIt.Error(this, "TalteTro response error: response text is either empty or null.");
							if (callback != null)
							{
								callback(false, null);
							}
							request.Dispose();
						}
						else
						{
							// Yields a frame before parsing and another after it, so this work is
							// spread across frames.
							yield return null;

							TaltetroResponse response;
							try
							{
								response = JsonUtility.FromJson<TaltetroResponse>(request.text);
							}
							catch (Exception e)
							{
								LogIt.Error(this, "Unable to parse TALTETRO json. Received " + e + ": " + e.Message);
								// After a parse exception, the empty response has a null list. The
								// missing-key branch below then handles it.
								response = new TaltetroResponse();
							}

							yield return null;

							if (response.TALTETRO != null)
							{
								var taltetro = response.TALTETRO;
								if (callback != null){ callback(true, taltetro.ToArray());}	
								request.Dispose();
							}
							else
							{
								if (callback != null)
								{
									LogIt.Error(this, "TalteTro response does not contain TALTETRO key.");
									request.Dispose();
									callback(false, null);
								}
								else
								{
									LogIt.Error(this, "Callback not registered.");
									yield break;
								}
							}
						}
					}

					// After this wait the loop fetches again, and OnManifestDownloaded re-queues
					// every listed file.
					yield return new WaitForSeconds(3600);
				}
				m_isRunning = false;
			}
		}

		/// <summary>
		/// Runs automatically before the first scene loads. The GameObject is kept across scene
		/// changes, and adding the component triggers Awake, which starts the manifest fetch
		/// immediately. If an instance already exists, this logs an error but still creates another
		/// one.
		/// </summary>
		[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
		private static void CreateInstance()
		{
			if (Instance != null)
			{
				LogIt.Error("Priority", "Instance already exists");
			}
			var obj = new GameObject("PriorityDownloadManager");
			Instance = obj.AddComponent<PriorityDownloadManager>();
			DontDestroyOnLoad(obj);
		}

		/// <summary>
		/// On success, replaces Taltetro and processes every entry. Entries with missing fields are
		/// only logged. An entry is skipped only when its file name is empty or resolves outside
		/// the cache.
		/// </summary>
		private void OnManifestDownloaded(bool success, TaltetroElement[] taltetro)
		{
			if (success)
			{
				if (taltetro == null)
				{
					LogIt.Error(this, "OnManifestDownloaded received success but no taltetro");
					return;
				}
				Taltetro = taltetro;
				for (int i = 0; i < taltetro.Length; i++)
				{
					if (string.IsNullOrEmpty(taltetro[i].CDNURL) || string.IsNullOrEmpty(taltetro[i].fileName) || string.IsNullOrEmpty(taltetro[i].lastModifiedOn))
					{
						LogIt.Error(this, "Missing data from the taltetro");
					}

					// Uses the versioned URL when present. FallbackToUnversioned can later switch
					// the entry to CDNURL.
					string downloadUri = string.IsNullOrEmpty(taltetro[i].VersionedCDNURL) ? taltetro[i].CDNURL : taltetro[i].VersionedCDNURL;
					string filename = taltetro[i].fileName;
					LogIt.Log(this, "Fetching " + filename + " - " + downloadUri);

					if (string.IsNullOrEmpty(filename))
					{
						LogIt.Error(this, "Manifest has a null or empty filename");
					}
					else if (!IsInsideLocalStorage(filename))
					{
						LogIt.Error(this, "Manifest filename resolves outside the local cache: " + filename);
					}
					else
					{
						// Adds an entry only for a new name, so entries seeded from disk keep
						// their state.
						CreateFileInfo(filename);

						// Convert.ToInt32 throws FormatException on text that is not numeric. It
						// returns 0 for null. For example, "86400" becomes 1970-01-02 00:00 UTC.
						int timestamp = Convert.ToInt32(taltetro[i].lastModifiedOn);
						DateTimeOffset updatedAt = ConvertServerUtcSeconds(timestamp);

						FileInfoDictionary[filename] = FileInfoDictionary[filename].SetDownloadUri(downloadUri).SetServerModifiedTimestamp(updatedAt);
						DownloadQueue.Add(new DownloadRequest(filename, null));
					}
				}
			}
			else
			{
				LogIt.Warn(this, "Unable to get TALTETRO");
			}

			// Both steps also run after a failed fetch. Before any successful manifest, Taltetro
			// is null and both return immediately.
			CleanFileInfoNotOnCdn();

			ProcessDownloadQueue();
		}

		/// <summary>
		/// Drops dictionary entries and persisted timestamps for names absent from the latest
		/// manifest. The names are collected first because removing entries while enumerating Keys
		/// would throw. This method does not touch files on disk.
		/// </summary>
		private void CleanFileInfoNotOnCdn()
		{
			if (Taltetro == null || Taltetro.Length <= 0 || FileInfoDictionary == null)
			{
				return;
			}

			var filesToRemove = new HashSet<string>();

			foreach (string filename in FileInfoDictionary.Keys)
			{
				if (!TaltetroContains(filename))
				{
					filesToRemove.Add(filename);
				}
			}

			foreach (string filename in filesToRemove)
			{
				if (!string.IsNullOrEmpty(filename))
				{
					if (FileInfoDictionary.ContainsKey(filename))
					{
						FileInfoDictionary.Remove(filename);
					}
				}

				FileTimestamps.ClearTimestamp(filename);
			}
		}

		/// <summary>
		/// Linear scan with an exact, case-sensitive name match.
		/// </summary>
		bool TaltetroContains(string filename)
		{
			if (Taltetro == null || string.IsNullOrEmpty(filename))
			{
				return false;
			}
			for (int i = 0; i < Taltetro.Length; i++)
			{
				if (Taltetro[i].fileName == filename)
				{
					return true;
				}
			}

			return false;
		}

		private DateTimeOffset ConvertServerUtcSeconds(int secondsSinceNinteenSeventy)
		{
			DateTimeOffset epoch = new DateTimeOffset(1970, 1, 1, 0, 0, 0, TimeSpan.Zero);

			// Adds the count as whole seconds to the Unix epoch at UTC offset zero.
			return epoch + new TimeSpan(0, 0, 0, secondsSinceNinteenSeventy);
		}

		private void ProcessDownloadQueue()
		{
			// Nothing is dispatched until a manifest with at least one entry has arrived. Requests
			// queued before that wait for the manifest callback, which calls this method.
			if (FileInfoDictionary == null || FileInfoDictionary.Count <= 0 || Taltetro == null || Taltetro.Length <= 0)
			{
				return;
			}

			if (!IsDownloading && DownloadQueue.Count > 0)
			{
                // Sorted on every dispatch, so requests added meanwhile compete with older ones.
                // List.Sort is unstable, so entries with equal priority may change order.
                DownloadQueue.Sort(PriorityComparison);
				StartCoroutine(DoDownload(DownloadQueue[0].Filename, DownloadQueue[0].ResultCallback));
				// The front entry is read before it is removed. This is sound because DoDownload
				// never re-enters this method before its first yield.
				DownloadQueue.RemoveAt(0);
			}
		}

        private int PriorityComparison(DownloadRequest a, DownloadRequest b)
        {
            // Sorts in descending priority. With a=1 and b=3 the result is 2, so b sorts ahead of
            // a.
            return (int)b.Priority - (int)a.Priority;
        }

		private System.Collections.IEnumerator DoDownload(string fileNameWithExt, System.Action<CdnResult> callback)
		{
			if (!FileInfoDictionary.ContainsKey(fileNameWithExt))
			{
				LogIt.Warn(this, "cannot find file info for " + fileNameWithExt);
				if (callback != null)
				{
					callback(new CdnResult(null, "file info not found for " + fileNameWithExt));
				}

				// The yield lets the caller's RemoveAt(0) finish before the queue is processed
				// again.
				yield return null;

				ProcessDownloadQueue();
				yield break;
			}

			FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Processing);

			IsDownloading = true;

			// Refreshes the path, and for a file on disk also its size and stored client
			// timestamp, before the staleness check.
			GetLocalFileInfo(fileNameWithExt);

			bool shouldDownload = true;
			// A download happens when the file is missing, has zero size, has a default server
			// timestamp, or has a server timestamp that differs from the client one. Example: the
			// file exists, is 2048 bytes, and both timestamps are 1000 s, so no download happens
			// and the entry becomes Ready.
			if (File.Exists(FileInfoDictionary[fileNameWithExt].LocalPath))
			{
				shouldDownload = false;
				if (FileInfoDictionary[fileNameWithExt].FileSizeOnClient == 0)
				{
					shouldDownload = true;
				}

				DateTimeOffset serverTimestamp = FileInfoDictionary[fileNameWithExt].LastModifiedOnServer;

				DateTimeOffset blank = new DateTimeOffset();
				if (serverTimestamp == blank)
				{
					LogIt.Error(this, "Why is server timestamp " + blank.ToString());
					shouldDownload = true;
				}

				if (serverTimestamp != FileInfoDictionary[fileNameWithExt].LastModifiedOnClient)
				{
					shouldDownload = true;
				}
			}

			if (shouldDownload)
			{
				WWW wwwRef = null;
				bool wwwError = false;
				string errorText = string.Empty;

				if (!string.IsNullOrEmpty(FileInfoDictionary[fileNameWithExt].DownloadUri))
				{
					FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Downloading);

					string downloadUri = FileInfoDictionary[fileNameWithExt].DownloadUri;
					// Only spaces are escaped; other characters are passed unchanged.
					downloadUri = downloadUri.Replace(" ", "%20");
					wwwRef = new WWW(downloadUri);
					wwwRef.threadPriority = ThreadPriority.Low;
					yield return wwwRef;

					wwwError = !string.IsNullOrEmpty(wwwRef.error);
					if (wwwError)
					{
						errorText = wwwRef.error;
					}
				}
				else
				{
					wwwError = true;
					errorText = "Invalid Download URL.";
					LogIt.Error(this, "no download URI for " + fileNameWithExt);
				}

				if (!wwwError)
				{
					// The old copy is deleted only after a successful download, so a failed
					// download leaves it in place.
					File.Delete(FileInfoDictionary[fileNameWithExt].LocalPath);

					yield return new WaitForEndOfFrame();

					// Writes 32768 bytes per frame. For 70000 bytes, that is 32768, 32768 and 4464
					// bytes over three frames. currentBytes grows by the full chunk each time, so
					// it ends at 98304 and the loop stops. A zero-byte response still runs the
					// loop once and writes nothing.
					int bytesPerFrame = 32768;
					int numberOfBytes = wwwRef.bytes.Length;
					int currentBytes = 0;

					FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.SavingLocally);

					FileStream fileStream = new FileStream(FileInfoDictionary[fileNameWithExt].LocalPath, FileMode.OpenOrCreate);
					do
					{
						int bytesToWrite = bytesPerFrame;
						if (currentBytes + bytesToWrite > numberOfBytes)
						{
							bytesToWrite = numberOfBytes - currentBytes;
						}
						try
						{
							fileStream.Write(wwwRef.bytes, currentBytes, bytesToWrite);
						}
						catch (IOException)
						{
							fileStream.Close();
							fileStream.Dispose();

							try
							{
								if (callback != null)
								{
									CdnResult result = new CdnResult(null, "IOException");
									callback(result);
								}
							}
							catch (Exception e)
							{
								LogIt.Error(this, "ioCallbackException " + e + ": " + e.Message);
							}

							IsDownloading = false;
							yield break;
						}

						currentBytes = currentBytes + bytesPerFrame;
						yield return new WaitForEndOfFrame();
					} while (currentBytes < numberOfBytes);

					fileStream.Close();
					fileStream.Dispose();

					FileInfo fileInfoToUpdate = FileInfoDictionary[fileNameWithExt];
					// Sets the client timestamp to the server value, so the next check sees them
					// as equal. FileTimestamps persists the value, so InitializeFileInfoDictionary
					// restores it on the next launch.
					fileInfoToUpdate = fileInfoToUpdate.SetClientModified(fileInfoToUpdate.LastModifiedOnServer);
					fileInfoToUpdate = fileInfoToUpdate.SetState(FileStateEnum.Ready);

					FileInfoDictionary[fileNameWithExt] = fileInfoToUpdate;

					FileTimestamps.SetTimestamp(fileInfoToUpdate.Filename, fileInfoToUpdate.LastModifiedOnServer);
					FileInfoDictionary[fileNameWithExt] = fileInfoToUpdate;

					try
					{
						if (callback != null)
						{
							CdnResult result = new CdnResult(FileInfoDictionary[fileNameWithExt].LocalPath);
							callback(result);
						}
					}
					catch (Exception e)
					{
						LogIt.Error(this, "cdnDownloadException " + e + ": " + e.Message);
					}
				}
				else
				{
					LogIt.Error(this, "Download has failed.\nFile - " + fileNameWithExt + "\nPath - " + FileInfoDictionary[fileNameWithExt].DownloadUri + "\nError - " + errorText + "\nUrl: " + (wwwRef != null ? wwwRef.url : string.Empty));
					yield return new WaitForSeconds(0.5f);
					// An older copy that survived the failed download marks the entry
					// UnverifiedLocal. Without a copy, the entry is marked Queued.
					if (File.Exists(FileInfoDictionary[fileNameWithExt].LocalPath))
					{
						FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
					}
					else
					{
						FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Queued);
					}

					string previousUri = FileInfoDictionary[fileNameWithExt].DownloadUri;
					FallbackToUnversioned(fileNameWithExt);

					// A changed URI means the versioned URL failed and an unversioned one exists,
					// so the same callback is queued again. After the switch the URI already
					// equals CDNURL, so a second failure cannot trigger another fallback.
					if (FileInfoDictionary[fileNameWithExt].DownloadUri != previousUri)
					{
						DownloadQueue.Add(new DownloadRequest(fileNameWithExt, callback));
					}
					else
					{
						try
						{
							if (callback != null)
							{
								string localPath = FileInfoDictionary[fileNameWithExt].LocalPath;
								// With no fallback available, the callback gets the surviving
								// older copy if one exists, or otherwise the error text.
								CdnResult result = File.Exists(localPath) ? new CdnResult(localPath) : new CdnResult(null, errorText);
								callback(result);
							}
						}
						catch (Exception e)
						{
							LogIt.Error(this, "cachedException " + e + ": " + e.Message);
						}
					}
				}

				if (wwwRef != null)
				{
					wwwRef.Dispose();
				}
			}
			else
			{
				// The local copy matches the server timestamp, so the callback gets its path
				// without any network use.
				FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.Ready);
				try
				{
					if (callback != null)
					{
						callback(new CdnResult(FileInfoDictionary[fileNameWithExt].LocalPath));
					}
				}
				catch (Exception e)
				{
					LogIt.Error(this, "cacheException " + e + ": " + e.Message);
				}

			}

			// Waits a frame before clearing IsDownloading and dispatching the next request.
			yield return new WaitForEndOfFrame();

			IsDownloading = false;
			ProcessDownloadQueue();
		}

		/// <summary>
		/// Switches the entry to the manifest's CDNURL only when its current URI equals
		/// VersionedCDNURL and CDNURL is non-empty. In every other case the URI is left unchanged,
		/// which DoDownload reads as meaning no fallback exists.
		/// </summary>
		private void FallbackToUnversioned(string fileNameWithExt)
		{
			if (FileInfoDictionary == null)
			{
				LogIt.Error(this, "Failed to download " + fileNameWithExt + " but these a null m_fileInfoDictionary");
				return;
			}

			FileInfo fileInfo;
			if (!FileInfoDictionary.TryGetValue(fileNameWithExt, out fileInfo))
			{
				LogIt.Error(this, "Unable to find FileInfo for " + fileNameWithExt);
				return;
			}

			if (Taltetro == null || Taltetro.Length <= 0)
			{
				LogIt.Error(this, "Unable to find Taltetro");
				return;
			}

			// Nullable, so that a missing match can be told apart from a default struct value.
			TaltetroElement? taltetroElement = null;
			for (int i = 0; i < Taltetro.Length; i++)
			{
				if (Taltetro[i].fileName == fileNameWithExt)
				{
					taltetroElement = Taltetro[i];
					break;
				}
			}

			if (taltetroElement == null)
			{
				LogIt.Error(this, "Fallback was not able to find a TaltetroElement.");
				return;
			}

			TaltetroElement taltetro = (TaltetroElement) taltetroElement;

			string fileInfoDownloadUri = fileInfo.DownloadUri;

			string taltetroUnversioned = taltetro.CDNURL;
			string taltetroVersioned = taltetro.VersionedCDNURL;
			if (!string.IsNullOrEmpty(fileInfoDownloadUri) && (fileInfoDownloadUri == taltetroVersioned) && !string.IsNullOrEmpty(taltetroUnversioned))
			{
				FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetDownloadUri(taltetroUnversioned);
			}
		}

		/// <summary>
		/// A new entry starts as NotQueued. GetLocalFileInfo is then called with isCreate, so a
		/// file already on disk promotes the entry to UnverifiedLocal.
		/// </summary>
		private void CreateFileInfo(string fileNameWithExt)
		{
			if (HasFileInfo(fileNameWithExt) == false)
			{
				FileInfo tempFileInfo = new FileInfo(fileNameWithExt, FileStateEnum.NotQueued);
				FileInfoDictionary[fileNameWithExt] = tempFileInfo;

				GetLocalFileInfo(fileNameWithExt, true);
			}
		}

		/// <summary>
		/// Requires an existing entry, because the indexer throws KeyNotFoundException for an
		/// unknown name. When no file exists, the size and client timestamp are left unchanged.
		/// </summary>
		void GetLocalFileInfo(string fileNameWithExt, bool isCreate=false)
		{
			string path = GetLocalStoragePath() + fileNameWithExt;
			FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetLocalPath(path);

			if (File.Exists(path))
			{
				System.IO.FileInfo info = new System.IO.FileInfo(path);
				FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].ChangeClientFileSize(info.Length);

				if (FileTimestamps.HasTimestamp(fileNameWithExt))
				{
					FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetClientModified(FileTimestamps.GetTimestamp(fileNameWithExt));
				}
				else
				{
					LogIt.Error(this, "How do we have a downloaded file from the server, but no associated server timestamp? (Ignore if you just cleared PlayerPrefs!)");
				}

				if (isCreate)
				{
					FileInfoDictionary[fileNameWithExt] = FileInfoDictionary[fileNameWithExt].SetState(FileStateEnum.UnverifiedLocal);
				}
			}
		}

		/// <summary>
		/// If a usable local path exists and a callback is set, the callback runs immediately and
		/// nothing is queued. If the path exists but the callback is null, this logs a warning and
		/// still queues the request. Requests with no usable local path are queued and dispatched
		/// once the manager is idle and a manifest is present.
		/// </summary>
		public void GetLocalPathAsync(DownloadRequest request)
		{
			if (string.IsNullOrEmpty(request.Filename))
			{
				LogIt.Error(this, "Cannot download a null or empty filename.");
				return;
			}

			string localPath = GetLocalPath(request.Filename);
			if (!string.IsNullOrEmpty(localPath))
			{
				if (request.ResultCallback == null)
				{
					LogIt.Warn(this, "null request.ResultCallback for " + request.Filename);
				}
				else
				{
					// This is fast -> request the local file
					LogIt.Garth(this, "fastResult for " + request.Filename);
					CdnResult result = new CdnResult(localPath);

					try
					{
						request.ResultCallback(result);
					}
					catch (Exception e)
					{
						LogIt.Error(this, "Received " + e + ": " + e.Message);
					}
					return;
				}
			}

			// Getting the local path is slow -> handle the request in the coroutine
			LogIt.Garth(this, "Adding request " + request.Filename + " with Priority " + request.Priority);
			DownloadQueue.Add(request);
			ProcessDownloadQueue();
		}

		/// <summary>
		/// Returns only Ready entries. UnverifiedLocal copies from earlier sessions are excluded
		/// until DoDownload checks them.
		/// </summary>
		public List<string> GetAllDownloadedFiles()
		{
			var results = new List<string>();

			foreach (var kp in FileInfoDictionary)
			{
				if (kp.Value.FileState == FileStateEnum.Ready)
				{
					results.Add(kp.Key);
				}
			}
			return results;
		}

		/// <summary>
		/// Returns every tracked name, including names seeded from disk that have not yet been
		/// confirmed or removed by a manifest. The order follows dictionary enumeration.
		/// </summary>
		public string[] GetAllFilesOnCdn()
		{
			if (FileInfoDictionary == null)
			{
				return new string[0];
			}

			string[] results = new string[FileInfoDictionary.Count];

			int idx = 0;
			foreach (string key in FileInfoDictionary.Keys)
			{
				results[idx++] = key;
			}
			return results;
		}

		/// <summary>
		/// The same cache folder used for local paths, including the trailing slash.
		/// </summary>
		public string CachePath { get { return GetLocalStoragePath(); } }
	}
}
