/*
 * Keeps a map from filename to DateTimeOffset and persists it in PlayerPrefs as encrypted JSON.
 * Initialize decrypts and parses the stored container into the dictionary. Each public method
 * calls Initialize first if it has not yet run. SetTimestamp and ClearTimestamp rewrite the whole
 * stored container after each change. Timestamps are kept as strings: they are written with
 * DateTimeOffset.ToString and read back with TryParse.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio
{
	public class FileTimestamps
	{
		/// <summary>
		/// Set by Initialize even when loading fails, so a bad store is not reloaded on every call.
		/// </summary>
		bool Initialized = false;

		/// <summary>
		/// Stores the parsed timestamps and is kept in sync with PlayerPrefs by WriteToPlayerPrefs.
		/// </summary>
		Dictionary<string, System.DateTimeOffset> FileTimestampDictionary =
			new Dictionary<string, System.DateTimeOffset>();

		const string TimestampsKey = "CdnFileServerTimestamps";

		/// <summary>
		/// JsonUtility cannot serialize a Dictionary, so entries are flattened into this struct and
		/// the list in TimestampContainer.
		/// </summary>
		[System.Serializable]
		public struct FileTimestamp
		{
			public string Filename;
			public string Timestamp;

			public FileTimestamp(string filename, string timestamp)
			{
				Filename = filename;
				Timestamp = timestamp;
			}

			public FileTimestamp(string filename, System.DateTimeOffset timestamp)
			{
				this.Filename = filename;
				// Uses the same ToString format as WriteToPlayerPrefs, so Initialize can parse it
				// back.
				this.Timestamp = timestamp.ToString();
			}
		}

		[System.Serializable]
		public struct TimestampContainer
		{
			public List<FileTimestamp> Timestamps;
		}

		public void Initialize()
		{
			// If no key is stored, the empty default leads to an empty map.
			string encodedTimestamps = PlayerPrefs.GetString(TimestampsKey, string.Empty);
			if (string.IsNullOrEmpty(encodedTimestamps))
			{
				FileTimestampDictionary.Clear();
			}
			else
			{
				// The stored value is encrypted and must be decrypted before it can be parsed as
				// JSON.
				encodedTimestamps = Encryption.Decrypt(encodedTimestamps);

				try
				{
					var decoded = JsonUtility.FromJson<TimestampContainer>(encodedTimestamps);
					// JSON without a "Timestamps" field, such as "{}", yields a container whose
					// list is null.
					if (decoded.Timestamps == null)
					{
						LogIt.Log(this, $"Error loading json {encodedTimestamps}");
						FileTimestampDictionary.Clear();
					}
					else
					{
						// Invalid entries are skipped one by one. A duplicate filename keeps the
						// last value, because the indexer overwrites.
						for (int i = 0; i < decoded.Timestamps.Count; i++)
						{
							string filename = decoded.Timestamps[i].Filename;
							if (string.IsNullOrEmpty(filename))
							{
								LogIt.Error(this, "Received null or empty filename");
								continue;
							}

							string timestampString = decoded.Timestamps[i].Timestamp;
							if (string.IsNullOrEmpty(timestampString))
							{
								LogIt.Error(this, "null or empty timestampString");
								continue;
							}

							System.DateTimeOffset timestamp;
							if (!System.DateTimeOffset.TryParse(timestampString, out timestamp))
							{
								LogIt.Error(this, "Unable to parse timestampString " + timestampString);
								continue;
							}

							FileTimestampDictionary[filename] = timestamp;
						}
					}
				}
				catch (System.Exception ex)
				{
					LogIt.Error(this, $"Parsing json caused {ex}: {ex.Message}");
					// Also discards any entries added before the exception.
					FileTimestampDictionary.Clear();
				}
			}

			Initialized = true;
		}

		/// <summary>
		/// Checks if the version information exists for a named file.
		/// </summary>
		/// <param name="filenameWithExtension">Name of the file for which you wish to check the version information, including extension.</param>
		/// <returns>True if this class has version information for the specified file.</returns>
		public bool HasTimestamp(string filenameWithExtension)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				this.Initialize();
			}

			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot check if we have a timestamp for a null or empty filename");
				return false;
			}
			return FileTimestampDictionary.ContainsKey(filenameWithExtension);
		}

		/// <summary>
		/// Retrieves the version information for a specified file, if it exists
		/// </summary>
		/// <param name="filenameWithExtension">Name of the file for which you wish to retrieve the version information, including extension.</param>
		/// <returns>Timestamp for the file, if it exists.  Returns a default timestamp if no version information is found.</returns>
		public System.DateTimeOffset GetTimestamp(string filenameWithExtension)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				this.Initialize();
			}

			// default(DateTimeOffset) equals DateTimeOffset.MinValue. It cannot be told apart from
			// a real stored value, so callers should check HasTimestamp first.
			System.DateTimeOffset timeStamp = new System.DateTimeOffset();
			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "null filenameWithExtension");
				return timeStamp;
			}

			// On a miss, TryGetValue sets timeStamp back to default, so the final return also
			// yields the default value.
			if (FileTimestampDictionary.TryGetValue(filenameWithExtension, out timeStamp))
			{
				return timeStamp;
			}

			LogIt.Error(this, "Could not find a timestamp for " + filenameWithExtension);
			return timeStamp;
		}

		public void SetTimestamp(string filenameWithExtension, System.DateTimeOffset timestamp)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				this.Initialize();
			}

			if (string.IsNullOrEmpty(filenameWithExtension))
			{
				LogIt.Error(this, "Cannot set timestamp on a null or empty filename.");
				return;
			}

			FileTimestampDictionary[filenameWithExtension] = timestamp;

			// Each call re-serializes and re-encrypts every entry.
			WriteToPlayerPrefs();
		}

		public string[] GetFilenames()
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				this.Initialize();
			}

			if (FileTimestampDictionary == null || FileTimestampDictionary.Count <= 0)
			{
				return new string[0];
			}

			// Keys come out in dictionary enumeration order, which is not sorted.
			string[] filenames = new string[FileTimestampDictionary.Count];
			int fileIndex = 0;
			foreach (string filename in FileTimestampDictionary.Keys)
			{
				filenames[fileIndex++] = filename;
			}

			return filenames;
		}

		public void ClearTimestamp(string fileToRemove)
		{
			if (!Initialized)
			{
				LogIt.Error(this, "Need to initialize!");
				this.Initialize();
			}

			if (string.IsNullOrEmpty(fileToRemove) || FileTimestampDictionary == null)
			{
				return;
			}

			if (FileTimestampDictionary.ContainsKey(fileToRemove))
			{
				FileTimestampDictionary.Remove(fileToRemove);
			}

			// Writes even when the file was not present.
			WriteToPlayerPrefs();
		}

		void WriteToPlayerPrefs()
		{
			TimestampContainer container = new TimestampContainer();
			container.Timestamps = new List<FileTimestamp>();
			foreach (var pair in FileTimestampDictionary)
			{
				string filename = pair.Key;
				// DateTimeOffset.ToString never returns empty, so in practice only the filename
				// check can skip an entry.
				string timestampString = pair.Value.ToString();
				if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(timestampString))
				{
					LogIt.Error(this, "didn't get filename or timestampString");
					continue;
				}

				container.Timestamps.Add(new FileTimestamp(filename, timestampString));
			}

			string encodedTimestamps = JsonUtility.ToJson(container);
			// Mirrors Initialize, which decrypts before parsing.
			encodedTimestamps = Encryption.Encrypt(encodedTimestamps);

			PlayerPrefs.SetString(FileTimestamps.TimestampsKey, encodedTimestamps);
		}
	}
}
