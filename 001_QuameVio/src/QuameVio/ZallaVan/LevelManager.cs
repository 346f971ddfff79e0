using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// This attempts to load level from an online server.  If that fails we fall back and load local data.
	/// </summary>
	public class LevelManager : MonoBehaviour
	{
		// Used to tell us if there is a higher max level or not.
		public static int levelCap = 60;
		// Used to tell us if the mapHeight has changed
		public static int mapHeight = 18318;
		/// <summary>
		/// Set only when one header row raised both levelCap and mapHeight above their current
		/// values; never reset to false here.
		/// </summary>
		public static bool HasSetLevels = false;
		/// <summary>
		/// Keeps "Local" until a downloaded spreadsheet parses, and keeps the last good name if a
		/// later parse fails.
		/// </summary>
		public static string loadedSpreadsheetFilename = "Local";

		// Control which directory we search when finding level data.
		public enum DirectorySearchVariant
		{
			Normal = 0, // There is no A/B test information in the filename.
			ABTestOnly = 1, // There is A/B test information in the filename.
			VersionControlled = 2, // The filename contains _1.2 or similar.
		}

		/// <summary>
		/// Per-level overrides read from one spreadsheet row; a null field means "keep the value in
		/// the level file".
		/// </summary>
		public class SpreadsheetLevelData
		{
			/// <summary>
			/// Must equal the second header cell of the spreadsheet exactly, or the whole file is
			/// rejected, and it also forms part of a cohort's spreadsheet filename.
			/// </summary>
			public const string version = "1.3";
			public int? levelIndex { get; set; }
			public int? bubbleCount { get; set; }
			public int? star1 { get; set; }
			public int? star2 { get; set; }
			public int? star3 { get; set; }
			public float? fillRate { get; set; }
			public float? drainRate { get; set; }
			public float?[] introValues;
			public float?[] boosterValues;
			public float?[] iapValues;

			public SpreadsheetLevelData()
			{
				// 24 slots per wheel, matching the column spacing of the index constants: 31 - 7 =
				// 24 and 55 - 31 = 24.
				introValues = new float?[24];
				boosterValues = new float?[24];
				iapValues = new float?[24];
			}

			public void SetIntroValue(int index, float? val)
			{
				// Columns outside the 24-slot range are dropped without an error.
				if (index < 0 || index >= introValues.Length) return;
				introValues[index] = val;
			}

			public void SetBoosterValue(int index, float? val)
			{
				if (index < 0 || index >= boosterValues.Length) return;
				boosterValues[index] = val;
			}

			public void SetIAPValue(int index, float val)
			{
				if (index < 0 || index >= iapValues.Length) return;
				iapValues[index] = val;
			}
		}

		public LocalLevelDatabase localLevelDatabase;

		/// <summary>
		/// Static, so only the first LevelManager parses the spreadsheet and subscribes to
		/// downloads; later instances share that state.
		/// </summary>
		static bool isInitialized = false;

		static Dictionary<int, SpreadsheetLevelData> spreadsheetLevelDatabase;

		void Awake()
		{
			Init();
		}

		LevelData LoadLocal(int levelIndex)
		{
			// go and find all the files and look to see if one is the same ABTest group
			// so to get correct level pack, get base filename, search for "base name".*
			// go through results, if name is referencing correct ABTest, then make that filename current to load (if version is correct)

			string majorVersion = "1";
			string minorVersion = "1";
			// A version with fewer than two dot-separated parts keeps the default 1.1; extra parts
			// such as a patch number are ignored.
			string[] versionParts = global::CurrentBundleVersion.version.Split('.');
			if (versionParts.Length >= 2)
			{
				majorVersion = versionParts[0];
				minorVersion = versionParts[1];
			}

			var fileName = localLevelDatabase.GetLevelInfo(levelIndex: levelIndex).levelFileNameWithoutExt;
			LogIt.Jones(text: "**** Looking for - " + fileName);
			LevelData levelData = null;
			var levelGroup = GameConstants.strings["LEVEL_LAYOUT_COHORT"];
			// Empty, UNASSIGNED and CONTROL all count as the control group, which has no suffix in
			// its filenames.
			if (string.IsNullOrEmpty(value: levelGroup) || levelGroup == "UNASSIGNED" || levelGroup == "CONTROL")
			{
				DoDLCLevelLoad(localFileNameNoExt: fileName, ABTestGroup: string.Empty, majorVersion: majorVersion, minorVersion: minorVersion, levelInfo: ref levelData); // Executes DLC portion for control group.
			}
			else
			{
				// If we have a specific ABTest, look for that first.
				DoDLCLevelLoad(fileName, levelGroup, majorVersion, minorVersion, ref levelData);
				// now try old style or control group (i.e. regular version)
				if (levelData == null)
				{
					// no such luck, load control group, i.e. no ABTest group
					DoDLCLevelLoad(fileName, string.Empty, majorVersion, minorVersion, ref levelData);
					// finally, try the embedded level for this group
					// is a bit convoluted, but protects us from old data
					if (levelData == null)
					{
						// Built-in fallback for a cohort is the base name with the cohort
						// appended, e.g. level_5 plus B gives level_5B.
						var lData = BubbleShooter.LevelLoader.Instance.LoadFromResources(assetName: fileName + levelGroup);
						if (!(lData is LevelData))
						{
							levelData = null; // Attempt fallback.
						}

						// A non-LevelData result becomes null here, which lets the plain built-in
						// level below take over.
						levelData = lData as LevelData;
					}
				}
			}

			// Last resort for every path: the built-in level without a cohort suffix. This can
			// still be null if the resource is missing.
			if (levelData == null)
			{
				LogIt.Jones(text: "**** Using embedded level, did not find a downloaded one.");
				var loadedLevel = BubbleShooter.LevelLoader.Instance.LoadFromResources(assetName: fileName);
				if (!(loadedLevel is LevelData))
				{
					LogIt.Error(sender: this, text: "loadedELevel is not type LevelData.");
				}

				levelData = loadedLevel as LevelData;

				if (levelData != null && levelData.bubbles != null && levelData.bubbles.Count > 0 && levelData.bubbles[index: 0].bubbleData == null)
				{
					LogIt.Error(sender: this, text: "null bubble data when loading from AB Test Control group.");
				}
			}

			return levelData;
		}

		/// <summary>
		/// This executes the full dlc load levle algorithm
		/// </summary>
		void DoDLCLevelLoad(string localFileNameNoExt, string ABTestGroup, string majorVersion, string minorVersion, ref LevelData levelInfo)
		{
			LogIt.Jones(text: "**** DoDLCLevelLoad() - FileName = " + localFileNameNoExt + ". Version = " + majorVersion + "." + minorVersion + ". ABTestGroup = " + ABTestGroup);
			// Downloaded level packs are looked up directly in the temporary cache folder by
			// filename.
			string searchPath = Application.temporaryCachePath; // This is where the downloaded file will be cached.
			var dlcDirectory = new DirectoryInfo(path: searchPath);
			var matchedFiles = new List<FileInfo>();
			var finalFileNameToUse = string.Empty; // If this has a value, then we found a good level
			var fileNameToLookFor = string.Empty; // The full name of the file we will be looking for.

			var extensionsToLookFor = new List<string> // standard file extensions for txt files
			{
				".txt",
				".bytes"
			};

			// 1st time through: look for best level data (will usually end up with this)
			matchedFiles = GetFilesInDLCDirectory(localFileNameNoExt: localFileNameNoExt, dlcDirectory: dlcDirectory, searchVariant: DirectorySearchVariant.VersionControlled);
			// Exact target, e.g. level_5 with version 1.3 and group B gives level_5_1.3B, tried
			// with both .txt and .bytes.
			fileNameToLookFor = localFileNameNoExt + "_" + majorVersion + "." + minorVersion + ABTestGroup;

			if (matchedFiles.Count > 0)
			{
				// File version and name matched correctly.
				for (var i = 0; i < matchedFiles.Count; i++)
				{
					for (var j = 0; j < extensionsToLookFor.Count; j++)
					{
						if (fileNameToLookFor + extensionsToLookFor[index: j] == matchedFiles[index: i].Name)
						{
							LogIt.Jones(text: "Found a Version Controlled DLC level - " + matchedFiles[index: i].Name);
							finalFileNameToUse = matchedFiles[index: i].Name;
							// Pushing both indices past their bounds ends both loops after the
							// first match.
							i = matchedFiles.Count + 1; // jump out of nested loop
							j = extensionsToLookFor.Count + 1;
						}
					}
				}

				if (string.IsNullOrEmpty(value: finalFileNameToUse))
				{
					// File version matched but, name did not match correctly.
					// since ABTEST group did not line up, now look for the "maxx version update for the ABTest group"
					var targetMajorVersion = "0";
					var targetMinorVersion = "0";
					// Parses the app's own version through a fake filename: level_1_1.3.txt yields
					// major 1 and minor 3.
					GetVersionInfoFromFile(fileNameWithExtension: "level_1_" + majorVersion + "." + minorVersion + ".txt", majorVersion: out targetMajorVersion, minorVersion: out targetMinorVersion);
					var bestSoFarName = string.Empty;
					var bestSoFarMajor = "0";
					var bestSoFarMinor = "0";

					for (var i = 0; i < matchedFiles.Count; i++)
					{
						var fileABTestSuffix = GetABTestValue(fileNameWithExtension: matchedFiles[index: i].Name);
						var fileMajorVersion = "0";
						var fileMinorVersion = "0";
						GetVersionInfoFromFile(fileNameWithExtension: matchedFiles[index: i].Name, majorVersion: out fileMajorVersion, minorVersion: out fileMinorVersion);

						// we need the version parts to not be the same as the original search that failed, but after that, we need the next highest version that matches the ABTest
						// if two versions are the same, they won't show up here, so don't worry about needing to check for that
						if (fileMajorVersion != targetMajorVersion || fileMinorVersion != targetMinorVersion)
						{
							// Version order is compared part by part as integers, so 1.10 ranks
							// above 1.9.
							if (fileABTestSuffix == ABTestGroup && CompareVersion(majorA: targetMajorVersion, minorA: targetMinorVersion, majorB: fileMajorVersion, minorB: fileMinorVersion) >= 0 &&
								(string.IsNullOrEmpty(value: bestSoFarName) || CompareVersion(majorA: fileMajorVersion, minorA: fileMinorVersion, majorB: bestSoFarMajor, minorB: bestSoFarMinor) > 0))
							{
								bestSoFarMajor = fileMajorVersion; // we like this version more than the others.
								bestSoFarMinor = fileMinorVersion;
								bestSoFarName = matchedFiles[index: i].Name;
							}
						}
					}

					// after going through them, if we found a value, we found a new "max version level pack fit for this ABtest cohort"
					if (!string.IsNullOrEmpty(value: bestSoFarName))
					{
						LogIt.Jones(text: "Found a Version Controlled DLC level - " + bestSoFarName);
						finalFileNameToUse = bestSoFarName;
					}
				}
			}

			LogIt.Garth(sender: this, text: "finalFileNameToUse: " + finalFileNameToUse + ". If this is not null, then we will attempt to load it.");

			// by now, regardless of path, we have a good levelfile to use,
			if (!string.IsNullOrEmpty(value: finalFileNameToUse))
			{
				// If loading fails, levelInfo is already null, so the caller moves on to its next
				// fallback.
				if (!TryLoadLevel(finalFileNameToUse: finalFileNameToUse, levelInfo: ref levelInfo))
				{
					LogIt.Garth(sender: this, text: "Unable to load finalFileNameToUse " + finalFileNameToUse);
					finalFileNameToUse = string.Empty; // Didn't work, so clear out the name.
				}
				else
				{
					LogIt.Garth(sender: this, text: "Successfully loaded finalFileNameToUse: " + finalFileNameToUse);
				}
			}
		}

		/// <summary>
		/// Does the work of actually loading the file
		/// </summary>
		bool TryLoadLevel(string finalFileNameToUse, ref LevelData levelInfo)
		{
			// loading level
			finalFileNameToUse = finalFileNameToUse.Replace(oldValue: ".txt", newValue: string.Empty); // Does not manage file extensions - have to do it manually here.
			finalFileNameToUse = finalFileNameToUse.Replace(oldValue: ".bytes", newValue: string.Empty);
			var loadedLevel = BubbleShooter.LevelLoader.Instance.LoadFromDownloadManager(finalFileNameToUse);
			if (loadedLevel != null)
			{
				if (!(loadedLevel is LevelData))
				{
					LogIt.Error(sender: this, text: "loadedLevel is not type LevelData. - " + finalFileNameToUse);
					levelInfo = null;
					return false;
				}

				// We can load the level info.
				levelInfo = loadedLevel as LevelData;
				// A level whose first bubble has no bubbleData is treated as a failed load, so the
				// next fallback is used.
				if (levelInfo != null && levelInfo.bubbles != null && levelInfo.bubbles.Count > 0 && levelInfo.bubbles[index: 0].bubbleData == null)
				{
					LogIt.Error(sender: this, text: "null bubble data when loading LevelData. - " + finalFileNameToUse);
					levelInfo = null;
					return false;
				}

				LogIt.Jones(text: "**** DLC level worked! - " + finalFileNameToUse);
				return true;
			}

			// null, so level not loaded, set to null
			LogIt.Jones(text: "**** DLC failed. Level did not load - " + finalFileNameToUse);
			levelInfo = null;
			return false;
		}

		/// <summary>
		/// Gets version data from a filename
		/// </summary>
		void GetVersionInfoFromFile(string fileNameWithExtension, out string majorVersion, out string minorVersion)
		{
			majorVersion = "0";
			minorVersion = "0";
			var fileVersionInfo = fileNameWithExtension.Split('.');
			// Only names with exactly two dots count, e.g. level_5_1.3B.txt; anything else keeps
			// version 0, 0.
			if (fileVersionInfo.Length == 3)
			{
				// the file is in version info
				var fileVersionNameInfo = fileVersionInfo[0].Split('_');
				// Major is taken only from a three-part underscore name such as level_5_1; a name
				// with more underscores leaves major at 0.
				if (fileVersionNameInfo.Length == 3)
				{
					// levels_1_1
					majorVersion = NumbersOnly(stringToUse: fileVersionNameInfo[2]); // index 0 - "levels", index 1 - "1", index 2 - "1"
				}

				// Digits after the first dot, e.g. "3B" gives minor "3".
				minorVersion = NumbersOnly(stringToUse: fileVersionInfo[1]); // abc.7.txt
			}
		}

		/// <summary>
		/// Compares two major.minor versions numerically, major part first.
		/// </summary>
		static int CompareVersion(string majorA, string minorA, string majorB, string minorB)
		{
			int a, b;
			int.TryParse(s: majorA, result: out a);
			int.TryParse(s: majorB, result: out b);
			if (a != b) return a.CompareTo(b);
			int.TryParse(s: minorA, result: out a);
			int.TryParse(s: minorB, result: out b);
			return a.CompareTo(b);
		}

		/// <summary>
		/// Strips extraneous chars from a string.
		/// </summary>
		string NumbersOnly(string stringToUse)
		{
			var newString = string.Empty;
			for (var i = 0; i < stringToUse.Length; i++)
			{
				switch (stringToUse[index: i])
				{
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9':
						newString += stringToUse[index: i];
						break;
				} // end case switch - isnum()
			}

			return newString;
		}

		/// <summary>
		/// Gets the A/B test portion of a filename.
		/// </summary>
		string GetABTestValue(string fileNameWithExtension)
		{
			var newString = string.Empty;

			var fileVersionInfo = fileNameWithExtension.Split('.');
			if (fileVersionInfo.Length > 0)
			{
				// Takes the second-to-last dot part, e.g. "3B" from level_5_1.3B.txt, and keeps
				// only its non-digits, giving "B". A name with no dot throws here, because the
				// index becomes -1.
				for (var i = 0; i < fileVersionInfo[fileVersionInfo.Length - 2].Length; i++)
				{
					switch (fileVersionInfo[fileVersionInfo.Length - 2][index: i])
					{
						case '0':
						case '1':
						case '2':
						case '3':
						case '4':
						case '5':
						case '6':
						case '7':
						case '8':
						case '9':
							break;
						default:
							// not num or underscore
							newString += fileVersionInfo[fileVersionInfo.Length - 2][index: i];
							break;
					} // end case switch - isnum()
				}
			}

			return newString;
		}

		/// <summary>
		/// Gets the files using DirectoryInfo.GetFiles
		/// </summary>
		List<FileInfo> GetFilesInDLCDirectory(string localFileNameNoExt, DirectoryInfo dlcDirectory, DirectorySearchVariant searchVariant)
		{
			var matchedFiles = new List<FileInfo>();
			var dlcFilesPresent = new FileInfo[0];
			switch (searchVariant)
			{
				case DirectorySearchVariant.Normal:
					// For Normal, the pattern is the base name followed by any extension.
					dlcFilesPresent = dlcDirectory.GetFiles(searchPattern: localFileNameNoExt + ".*"); // includes * for an ABTest group
					break;
				case DirectorySearchVariant.ABTestOnly:
					// For ABTestOnly, the pattern is the base name, exactly one extra character,
					// then any extension; names whose extra character is a digit are dropped
					// below.
					dlcFilesPresent = dlcDirectory.GetFiles(searchPattern: localFileNameNoExt + "?.*"); // has a ? for a single AB Test character following no filename
					break;
				case DirectorySearchVariant.VersionControlled:
					// For VersionControlled, the pattern matches anything that starts with base
					// name plus underscore. This can include other levels, e.g. level_1_ also
					// matches level_1_... only, but level_1 does not match level_10.
					dlcFilesPresent = dlcDirectory.GetFiles(searchPattern: localFileNameNoExt + "_*"); // Includes "_1_1" for versioning
					break;
			}

			if (dlcFilesPresent.Length > 0)
			{
				for (var i = 0; i < dlcFilesPresent.Length; i++)
				{
					// Unity .meta side files are never level data.
					if (!dlcFilesPresent[i].Name.Contains(value: ".meta"))
					{
						var addToList = true;
						switch (searchVariant)
						{
							case DirectorySearchVariant.Normal:
							case DirectorySearchVariant.VersionControlled:
								break; // For these two we don't need to do anything extra.
							case DirectorySearchVariant.ABTestOnly:
								addToList = false;
								// has a ? for a single AB Test character following no filename
								var fileParts = dlcFilesPresent[i].Name.Split('.');
								if (fileParts.Length > 0)
								{
									// Keeps a file only if the character just before its first dot
									// is not a digit, i.e. a cohort letter.
									switch (fileParts[0][index: fileParts[0].Length - 1])
									{
										// from GetABTestValue()
										case '0':
										case '1':
										case '2':
										case '3':
										case '4':
										case '5':
										case '6':
										case '7':
										case '8':
										case '9':
											addToList = false;
											break;
										default:
											addToList = true;
											break;
									}
								}

								break;
						}

						if (addToList)
						{
							matchedFiles.Add(item: dlcFilesPresent[i]);
						}
					}
				}
			}

			return matchedFiles;
		}

		public LevelData Load(int levelIndex)
		{
			// Throws if no level could be loaded, because LoadLocal can return null and bubbles[0]
			// is read straight away.
			var loadedLevelData = LoadLocal(levelIndex: levelIndex);
			// Make sure we are loading bubble data correctly.
			if (loadedLevelData.bubbles[index: 0].bubbleData == null)
			{
				LogIt.Error(sender: this, text: "Getting no bubble data from LoadLocal.");
			}

			// Spreadsheet values are written onto the loaded LevelData after loading, so they
			// always win over the file's values.
			ApplyOverride(levelData: loadedLevelData, levelIndex: levelIndex);

			return loadedLevelData;
		}

		void Init()
		{
			if (!isInitialized)
			{
				InitializeSpreadsheetData();
				// The subscription is static and happens once, matching the single removal on
				// quit.
				ContentDownloadManagerOld.DownloadCompleteEvent += OnDownloadComplete;
				isInitialized = true;
			}
		}

		void OnApplicationQuit()
		{
			if (isInitialized)
			{
				ContentDownloadManagerOld.DownloadCompleteEvent -= OnDownloadComplete;
			}
		}

		void OnDownloadComplete(bool hasNewContent)
		{
			DebugLogger.Log(text: "Downloaded told us to check our files as new content might appear.");
			if (hasNewContent)
			{
				// Re-parse only when the download brought something new; a failed parse keeps the
				// previous table.
				LoadSpreadsheet();
			}
		}

		void ApplyOverride(LevelData levelData, int levelIndex)
		{
			if (spreadsheetLevelDatabase != null && spreadsheetLevelDatabase.ContainsKey(key: levelIndex))
			{
				var spreadsheetData = spreadsheetLevelDatabase[key: levelIndex];
				if (spreadsheetData.bubbleCount != null)
				{
					// The cast to short truncates counts above 32767.
					levelData.bubbleCount = (short)spreadsheetData.bubbleCount;
				}

				if (spreadsheetData.star1 != null)
				{
					levelData.starScore1 = spreadsheetData.star1.Value;
				}

				if (spreadsheetData.star2 != null)
				{
					levelData.starScore2 = spreadsheetData.star2.Value;
				}

				if (spreadsheetData.star3 != null)
				{
					levelData.starScore3 = spreadsheetData.star3.Value;
				}

				if (spreadsheetData.fillRate != null)
				{
					levelData.levelSettings.gameBoard.superFillRate = spreadsheetData.fillRate.Value;
				}

				if (spreadsheetData.drainRate != null)
				{
					levelData.levelSettings.gameBoard.superDrainRate = spreadsheetData.drainRate.Value;
				}

				for (var i = 0; i < spreadsheetData.introValues.Length; ++i)
				{
					if (spreadsheetData.introValues[i] == null) continue;
					// segmentWeights must have at least as many entries as the highest non-null
					// slot, or this throws.
					levelData.levelSettings.wheelSettingsStart.segmentWeights[i] = spreadsheetData.introValues[i].Value;
				}

				for (var i = 0; i < spreadsheetData.boosterValues.Length; ++i)
				{
					if (spreadsheetData.boosterValues[i] == null) continue;
					levelData.levelSettings.wheelSettingsBoosters.segmentWeights[i] = spreadsheetData.boosterValues[i].Value;
				}

				for (var i = 0; i < spreadsheetData.iapValues.Length; ++i)
				{
					if (spreadsheetData.iapValues[i] == null) continue;
					levelData.levelSettings.wheelSettingsIAP.segmentWeights[i] = spreadsheetData.iapValues[i].Value;
				}
			}
		}

		void InitializeSpreadsheetData()
		{
			spreadsheetLevelDatabase = new Dictionary<int, SpreadsheetLevelData>();
			LoadSpreadsheet(); // Doing this to initialize our info.
		}

		void LoadSpreadsheet()
		{
			var spreadsheetFilename = "SpreadsheetLevelData_1.3.csv"; // This is just the one we've been using forever.
			// The spreadsheet cohort key (LEVEL_DATA_GROUP) is separate from the level layout
			// cohort key (LEVEL_LAYOUT_COHORT).
			var abTestCohort = GameConstants.strings["LEVEL_DATA_GROUP"];
			if (string.IsNullOrEmpty(value: abTestCohort) || abTestCohort == "UNASSIGNED" || abTestCohort == "CONTROL")
			{
				DebugLogger.LogWarning(text: "**** Using A / B test case - CONTROL");
			}
			else
			{
				DebugLogger.LogWarning(text: "**** Using A / B test case - " + abTestCohort); // Otherwise, use the cohort data.
				// Cohort file name example: SpreadsheetLevelData_1.3_B.csv.
				spreadsheetFilename = "SpreadsheetLevelData_" + SpreadsheetLevelData.version + "_" + abTestCohort + ".csv";
			}

			string spreadsheetString = null;
			if (!ContentDownloadManagerOld.IsDownloaded(filename: spreadsheetFilename))
			{
				DebugLogger.LogWarning(text: "**** " + spreadsheetFilename + " is not downloaded.");
			}
			else
			{
				spreadsheetString = ContentDownloadManagerOld.GetText(filename: spreadsheetFilename);
			}

			if (!string.IsNullOrEmpty(value: spreadsheetString) && ParseSpreadsheet(spreadsheetString: spreadsheetString))
			{
				loadedSpreadsheetFilename = spreadsheetFilename;
			}
		}

		static string s_previousCohort;

		void Update()
		{
			if (!isInitialized)
			{
				return; // If we aren't initialized don't do anything
			}

			var cohort = GameConstants.strings["LEVEL_DATA_GROUP"];
			// Reloads only on a change after the first frame; the first frame just records the
			// cohort.
			if (s_previousCohort != null && s_previousCohort != cohort)
			{
				LoadSpreadsheet();
			}

			s_previousCohort = cohort;
		}

		bool ParseSpreadsheet(string spreadsheetString)
		{
			// The result of Trim is discarded, so trailing newlines produce extra rows. Those rows
			// are skipped later because they have no Level value.
			spreadsheetString.Trim();
			var tableData = new Dictionary<int, SpreadsheetLevelData>();
			var rows = spreadsheetString.Split('\n');

			// verify basic structure
			if (rows.Length < 3)
			{
				DebugLogger.LogError(text: "Invalid data.");
				return false;
			}

			// verify version
			const char splitter = ',';
			var fields = rows[0].Split(splitter);
			if (fields.Length < 2)
			{
				DebugLogger.LogError(text: "Invalid data.");
				return false;
			}

			var version = fields[1].Trim();
			if (version != SpreadsheetLevelData.version)
			{
				DebugLogger.LogError(text: "Version: " + version + " does not match the one in the client - " + SpreadsheetLevelData.version + ".");
				return false;
			}

			if (fields.Length >= 5)
			{
				var numCorrect = 0;
				var outInt = 0;
				// Header cells 3 and 4 can only raise levelCap and mapHeight, never lower them; an
				// unparsable cell reads as 0 and is ignored.
				int.TryParse(s: fields[3], result: out outInt);
				if (outInt > levelCap)
				{
					levelCap = outInt;
					numCorrect++;
				}

				int.TryParse(s: fields[4], result: out outInt);
				if (outInt > mapHeight)
				{
					mapHeight = outInt;
					numCorrect++;
				}

				if (numCorrect >= 2)
				{
					HasSetLevels = true;
				}
			}

			var types = rows[1].Split(splitter);
			// Fewer than 13 type columns rejects the whole file.
			if (types.Length < 13)
			{
				DebugLogger.LogError(text: "Invalid data.");
				return false;
			}

			for (var r = 2; r < rows.Length; ++r)
			{
				// Process all rows
				var row = rows[r].Trim();
				var columns = row.Split(splitter);
				if (columns.Length != types.Length)
				{
					// Ragged rows are still read; cells beyond the type columns are ignored.
					LogIt.Warn(sender: this, text: "Level data does not appear to be valid.  Trying to load it anyway.");
				}

				var item = new SpreadsheetLevelData();

				for (var c = 0; c < columns.Length && c < types.Length; ++c)
				{
					// Process all columns
					var column = columns[c].Trim();
					var type = types[c].Trim(); // This is row 1, column 
					// An empty cell leaves that field null, so the level's own value is kept.
					if (string.IsNullOrEmpty(value: column)) continue;

					int intResult;
					if (type == "Level")
					{
						if (int.TryParse(s: column, result: out intResult))
						{
							// Spreadsheet levels are 1-based; Level 1 is stored as index 0.
							item.levelIndex = intResult - 1; // On the spreadsheet, level 1 is at row 1 in excel, so subtract 1 here, but only for Levels.
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							// A single unparsable cell rejects the whole spreadsheet, and the
							// previous table stays active.
							return false;
						}
					}
					else if (type == "Bubble Count")
					{
						if (int.TryParse(s: column, result: out intResult))
						{
							item.bubbleCount = intResult;
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type == "Star 1")
					{
						if (int.TryParse(s: column, result: out intResult))
						{
							item.star1 = intResult;
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type == "Star 2")
					{
						if (int.TryParse(s: column, result: out intResult))
						{
							item.star2 = intResult;
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type == "Star 3")
					{
						if (int.TryParse(s: column, result: out intResult))
						{
							item.star3 = intResult;
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type == "Fill Rate")
					{
						float floatResult;
						if (float.TryParse(s: column, style: NumberStyles.Float, provider: CultureInfo.InvariantCulture, result: out floatResult))
						{
							item.fillRate = floatResult;
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type == "Drain Rate")
					{
						float floatResult;
						if (float.TryParse(s: column, style: NumberStyles.Float, provider: CultureInfo.InvariantCulture, result: out floatResult))
						{
							item.drainRate = floatResult;
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type.Contains(value: "INT -"))
					{
						// Intro value
						float floatResult;
						if (float.TryParse(s: column, style: NumberStyles.Float, provider: CultureInfo.InvariantCulture, result: out floatResult))
						{
							// Slot is the column position minus the first column for its wheel, so
							// intro data starts at column 7.
							var index = c - overrideIntroFirstIndex;
							item.SetIntroValue(index: index, val: floatResult);
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type.Contains(value: "SUP -"))
					{
						// Supply value
						float floatResult;
						if (float.TryParse(s: column, style: NumberStyles.Float, provider: CultureInfo.InvariantCulture, result: out floatResult))
						{
							var index = c - overrideBoosterFirstIndex;
							item.SetBoosterValue(index: index, val: floatResult);
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
					else if (type.Contains(value: "IAP -"))
					{
						// IAP value
						float floatResult;
						if (float.TryParse(s: column, style: NumberStyles.Float, provider: CultureInfo.InvariantCulture, result: out floatResult))
						{
							var index = c - overrideIAPFirstIndex;
							item.SetIAPValue(index: index, val: floatResult);
						}
						else
						{
							DebugLogger.LogError(text: "Cannot parse " + column + ".");
							return false;
						}
					}
				}

				// Store in database
				if (item.levelIndex == null || item.levelIndex == null)
				{
					// Rows without a Level value are skipped, including blank rows.
					continue;
				}

				if (tableData.ContainsKey(key: item.levelIndex.Value))
				{
					// A duplicate level index rejects the whole file.
					DebugLogger.LogError(text: "Invalid data.");
					return false;
				}

				tableData.Add(key: item.levelIndex.Value, value: item);
			}

			// The new table replaces the old one only after every row has parsed.
			spreadsheetLevelDatabase = tableData;
			DebugLogger.Log(text: "Parsing Spreadsheet Level Data Successful.");
			return true;
		}

		const int overrideIntroFirstIndex = 7;
		const int overrideBoosterFirstIndex = 31;
		const int overrideIAPFirstIndex = 55;
	}
}
