using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using QuameVio.Frameworks.Analytics;
using QuameVio.ServerService;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
    /// <summary>
    /// This is used for localization in the game.
    /// This dynamically reads from resources Localization.csv
    /// </summary>
    public class Localization
    {
        private const string CSV_FILENAME_GAME = "Localization";
        private const string CSV_FILENAME_CINEMA = "ApprovalLocalization";

        private const string EXTENSION_ON_CDN = @".csv";

        /// <summary>
        /// Outer key is a language column name from the CSV header, inner map goes from text key to
        /// translated value. Both CSVs add into this same table, so a later file overwrites or
        /// extends an earlier one.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> localizationTable;
        /// <summary>
        /// Set only by SetupKeys once at least one CSV loads. While it is false, duplicate keys are
        /// logged instead of overwritten.
        /// </summary>
        private static bool isInitialized = false;

        /// <summary>
        /// Note that GetText never returns this value for a missing key; it returns a space
        /// followed by the id.
        /// </summary>
        public const string keyNotFoundString = "";

        // This is used to initialized our localization dictionaries to the appropriate size.
        private static string[] s_headerLine = null;

        /// <summary>
        /// Must match a header column name exactly, for example "English", because lookups use it
        /// as the outer table key.
        /// </summary>
        private static string s_language = "English";


        /// <summary>
        /// Names must match the CSV header columns, since SetLanguage stores the enum name as the
        /// table key.
        /// </summary>
        public enum Language
        {
            English,
            French,
            Italian,
            German,
            Spanish,
            Dutch,
            LATAM,
            Portuguese,
            Meow,
            UNDEFINED
        }
        

        [RuntimeInitializeOnLoadMethod]
        static void Initializer()
        {
            Initialize();
        }

        /// <summary>
        /// Event to listen to for language changes
        /// </summary>
        public static event System.Action LanguageChangeEvent;

        /// <summary>
        /// Initializes the Localization, loading the csv into a dictionary.
        /// </summary>
        public static void Initialize()
        {
            if (isInitialized)
                return;

            string systemLanguage = Application.systemLanguage.ToString();
            if (Application.systemLanguage == UnityEngine.SystemLanguage.Unknown)
                systemLanguage = UnityEngine.SystemLanguage.English.ToString();
            
            // The language is set before the table exists, so listeners raised here run before any
            // keys are loaded.
            SetLanguage(systemLanguage);
            localizationTable = new Dictionary<string, Dictionary<string, string>>();

            // Empty paths force both tables to load from bundled Resources.
            SetupKeys(string.Empty, string.Empty);
            // Needs s_headerLine from the parse above. If the system language has no column, the
            // language falls back to English.
            CheckWeActuallyHaveKeysForOurLanguage();
        }

        private static void CheckWeActuallyHaveKeysForOurLanguage()
        {
            string s_currentLanguage = s_language;

            if (string.IsNullOrEmpty(s_currentLanguage))
            {
                LogIt.Error(CSV_FILENAME_GAME, "null or empty currentLanguage");
                return;
            }

            List<string> activeLanguages = GetActiveLanguages();

            bool doesContainCurrentLanguage = activeLanguages.Contains(s_currentLanguage);
            if (!doesContainCurrentLanguage)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Cannot find any keys for language :" + s_currentLanguage + ".So defaulting to English.");
                SetLanguage(Language.English);
            }
        }

        /// <summary>
        /// Asks our Download Manager for our CDN Downloaded localization files and reads from them.
        /// If we don't have CDN files, then it loads from default resources files.
        /// </summary>
        public static void CdnRefresh()
        {
            string gameCdnPath = GetLocalizationFilePath(CSV_FILENAME_GAME + EXTENSION_ON_CDN);
            string cinemaCdnPath = GetLocalizationFilePath(CSV_FILENAME_CINEMA + EXTENSION_ON_CDN);

            SetupKeys(cinemaCdnPath, gameCdnPath);
        }
        
        /// <summary>
        /// Applies the local server file.
        /// </summary>
        /// <param name="localFilePath">Local file path.</param>
        public static void ApplyServerFile(string localFilePath)
        {
            // A missing file is ignored silently and the current table stays as it is.
            if (System.IO.File.Exists(localFilePath))
            {
                // Replaces the whole table, so keys that only the other CSV held are lost until
                // the next SetupKeys.
                localizationTable = new Dictionary<string, Dictionary<string, string>>();
                ParseCSV(System.IO.File.ReadAllText(localFilePath));

                if (LanguageChangeEvent != null)
                    LanguageChangeEvent.Invoke();
            }
        }
        
        /// <summary>
        /// Asks our Download Manager for the local path of a CDN localization .csv.
        /// </summary>
        /// <returns>The localization file path, or null if there is none.</returns>
        private static string GetLocalizationFilePath(string csvFilenameWithExtension)
        {
            if (string.IsNullOrEmpty(csvFilenameWithExtension))
            {
                LogIt.Error(CSV_FILENAME_GAME, "Cannot GetLocalizationFilePath of a null or empty filename");
                return null;
            }

            IDownloadManager downloadManager = DownloadManager.Instance;
            string localeFilePath = downloadManager.GetLocalPath(csvFilenameWithExtension);
            if (!string.IsNullOrEmpty(localeFilePath))
                return localeFilePath;

            return null;
        }
        
        /// <summary>
        /// Raises LanguageChangeEvent after every successful parse, so one SetupKeys can notify
        /// listeners twice, once per CSV.
        /// </summary>
        private static void ParseCSV(string csv)
        {
            fgCSVReader.ReadLineDelegate lineReader = MyReader;
            try
            {
                fgCSVReader.LoadFromString(csv, lineReader);
            } catch (KeyNotFoundException keyException)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Got " + keyException + ": " + keyException.Message + " lineReadDel: " + lineReader + ". csv: " + csv);
                return;
            }

            if (LanguageChangeEvent != null)
                LanguageChangeEvent.Invoke();
        }

        /// <summary>
        /// Setups the localization keys/strings from files in our pipeline.
        /// </summary>
        private static void SetupKeys(string cineLocalFilePath = "", string gameLocalFilePath = "")
        {
            // Cinema
            bool cinemaSetupCorrectly = false;

            if (string.IsNullOrEmpty(cineLocalFilePath))
            {
                if (AddKeysFromResourceFile(CSV_FILENAME_CINEMA))
                    cinemaSetupCorrectly = true;
            }
            else
            {
                if (AddKeysFromLocalFile(cineLocalFilePath))
                    cinemaSetupCorrectly = true;

                else
                {
                    if (AddKeysFromResourceFile(CSV_FILENAME_CINEMA))
                        cinemaSetupCorrectly = true;
                }
            }
            
            // Game
            bool gameSetupCorrectly = false;

            if (string.IsNullOrEmpty(gameLocalFilePath))
            {
                if (AddKeysFromResourceFile(CSV_FILENAME_GAME))
                    gameSetupCorrectly = true;
            }
            else
            {
                if (AddKeysFromLocalFile(gameLocalFilePath))
                    gameSetupCorrectly = true;

                else
                {
                    if (AddKeysFromResourceFile(CSV_FILENAME_GAME))
                        gameSetupCorrectly = true;
                }
            }

            // One file loading is enough to count as initialized.
            if (gameSetupCorrectly || cinemaSetupCorrectly)
                isInitialized = true;

            if (!isInitialized)
                LogIt.Error(CSV_FILENAME_GAME, "Localization has failed to init().  Must be bad data. gameSetupCorrectly is " + gameSetupCorrectly + ". cineSetupCorrectly is " + cinemaSetupCorrectly);
        }

        /// <summary>
        /// Loads the localization dictionary from resource file.
        /// </summary>
        /// <returns><c>true</c>, if keys from resource file was added, <c>false</c> otherwise.</returns>
        /// <param name="fileNameNoExt">File name without extension, e.g. "Localization"</param>
        private static bool AddKeysFromResourceFile(string fileNameNoExt)
        {
            TextAsset databaseAsset = Resources.Load<TextAsset>(fileNameNoExt);
            if (databaseAsset != null)
            {
                ParseCSV(databaseAsset.text);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads and appends the keys from a locally stored file.
        /// </summary>
        /// <returns><c>true</c>, if keys from local file was added, <c>false</c> otherwise.</returns>
        /// <param name="fullFilePath">Full file path.</param>
        private static bool AddKeysFromLocalFile(string fullFilePath)
        {
            try
            {
                if (string.IsNullOrEmpty(fullFilePath))
                {
                    LogIt.Error(CSV_FILENAME_GAME, "AddKeysFroMLocalFile received a null or empty fullFilePath");
                    return false;
                }

                bool fileExists = false;
                try
                {
                    fileExists = System.IO.File.Exists(fullFilePath);
                } catch (Exception e)
                {
                    LogIt.Error(CSV_FILENAME_GAME, "AddKeysFromLocalFile ran File.Exists and received " + e + ": " + e.Message);
                    fileExists = false;
                }

                if (fileExists)
                {
                    string csvFileAsString = null;
                    try
                    {
                        csvFileAsString = System.IO.File.ReadAllText(fullFilePath);
                    }
                    catch (Exception e)
                    {
                        LogIt.Error(CSV_FILENAME_GAME, "Got " + e + ": " + e.Message);
                    }

                    // An empty file counts as a failure as well as a read error, so the caller
                    // falls back to the bundled copy.
                    if (string.IsNullOrEmpty(csvFileAsString))
                    {
                        LogIt.Error(CSV_FILENAME_GAME, "Failed to load and parse localization file - " + fullFilePath);
                        return false;
                    }

                    try
                    {
                        ParseCSV(csvFileAsString);
                    }
                    catch (KeyNotFoundException keyException)
                    {
                        LogIt.Error(CSV_FILENAME_GAME, "keyException " + keyException + ": " + keyException.Message);
                        return false;
                    }

                    return true;
                }

                else
                {
                    string filename = Path.GetFileName(fullFilePath);
                    LogIt.Error(CSV_FILENAME_GAME, "Localization thinks a file " + filename + " should exist but we cannot find it.");
                    return false;
                }
            }
            catch (Exception e)
            {
                LogIt.Error(CSV_FILENAME_GAME, "AddKeysFromLocalFile received " + e + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads a single line of the CSV, and adds that appropriately to our localization dictionary.
        /// </summary>
        /// <param name="lineIndex">Index of line being read.</param>
        /// <param name="line">line values being read.</param>
        private static void MyReader(int lineIndex, List<string> line)
        {
            if (line == null || line.Count <= 0)
            {
                LogIt.Error(CSV_FILENAME_GAME, "MyReader is missing line");
                return;
            }

            // Grab the header to start the dictionaries.
            if (lineIndex == 0)
            {
                // PARSEHEADER
                ParseHeaderRow(line);
            }

            else
            {
                // Column 0 is the text key, and each later column i belongs to language
                // s_headerLine[i].
                string key = line[0];
                if (string.IsNullOrEmpty(key))
                {
                    // PARSE KEY BUT SPECIAL CASE
                    string lineValues = string.Empty;
                    bool isSoloNewLine = true;
                    for (int i = 0; i < line.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(line[i]))
                            isSoloNewLine = false;

                        lineValues += line[i];
                        if (i < line.Count - 1)
                            lineValues += ", ";
                    }

                    // There is one issue where we can end up with a null or empty string but that is because our CSVs have rows that are empty besides translations.
                    // So if we have any value besides "" then show the error.
                    if (!isSoloNewLine)
                        LogIt.Error(CSV_FILENAME_GAME, "null or empty key on line " + lineIndex + " with value " + lineValues);
                }

                else
                {
                    // We can sometimes have rows with a key but no other language. 
                    // For instance if a key is "EBola" and we don't want to translate ebola.
                    // We don't need to parse these because we can automatically fall back on a file's key if it is missing from the data.
                    if (line.Count > 1)
                    {                    
                        // PARSE KEY
                        for (int i = 1; i < line.Count; i++)
                        {
                            if (i < s_headerLine.Length)
                            {
                                try
                                {
                                    string language = s_headerLine[i];
                                    if (string.IsNullOrEmpty(language))
                                    {
                                        LogIt.Error(CSV_FILENAME_GAME, "Received an empty or null language on lineIndex " + lineIndex + ", col " + i + ". There is probably a blank spot in the column where the language id should be.");
                                        continue;
                                    }

                                    Dictionary<string, string> languageDict;
                                    bool hadLanguage = localizationTable.TryGetValue(language, out languageDict);
                                    if (!hadLanguage)
                                    {
                                        LogIt.Error(CSV_FILENAME_GAME, "Could not find a Localization Key and Value dictionary for language " + language);
                                        continue;
                                    }

                                    string value = line[i];
                                    // Empty cells are not stored, so that language misses the key
                                    // and GetText returns " " plus the id for it.
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        if (languageDict.ContainsKey(key))
                                        {
                                            // ( Potentially hit an error first time loading from resources so this might come up multiple times. ).
                                            // But every time we load from files on our server or locals we should have it right so we just overwrite it.
                                            if (isInitialized)
                                                languageDict[key] = value;

                                            else
                                                LogIt.Error(CSV_FILENAME_GAME, "Repeat key found in localization doc - " + key);
                                        }

                                        else
                                            languageDict[key] = value;
                                    }
                                }
                                catch (KeyNotFoundException keyException)
                                {
                                    LogIt.Error(CSV_FILENAME_GAME, "On key " + key + " on col " + i + ", MyReader received a " + keyException + ": " + keyException.Message + " ");
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This is in charge of making sure that our localization data objects we parse into have our languages prepopulated.
        /// </summary>
        /// <param name="headerLine">Header line.</param>
        private static void ParseHeaderRow(List<string> headerLine)
        {
            // An empty header returns without changing s_headerLine, so the previous file's header
            // stays in effect.
            if (headerLine == null || headerLine.Count <= 0)
            {
                LogIt.Error(CSV_FILENAME_GAME, "No header row to parse");
                return;
            }

            // COLUMN TITLES  (we're going to skip the first column.)
            s_headerLine = headerLine.ToArray();
            for (int i = 1; i < headerLine.Count; ++i)
            {
                if (string.IsNullOrEmpty(headerLine[i]))
                {
                    LogIt.Error(CSV_FILENAME_GAME, "A localization file had a null or empty headerline with index " + i + ". There is probably a blank spot where a language id is supposed to be.");
                    continue;
                }

                // Only adds dictionaries and never clears them, so keys from an earlier file
                // survive when a new header is parsed.
                if (localizationTable != null && !localizationTable.ContainsKey(headerLine[i]))
                    localizationTable.Add(headerLine[i], new Dictionary<string, string>());
            }
        }

        /// <summary>
        /// Get text id of key.
        /// </summary>
        /// <returns><c>String, </c> Return id if no text</returns> 
        /// <param name="id">Key id of text, e.g. "menu_sound_text".</param>
        public static string GetText(string id)
        {
            if (!isInitialized)
                Initialize();

            if (string.IsNullOrEmpty(id))
                return string.Empty;

            if (!localizationTable.ContainsKey(s_language))
                return " " + id;

            if (!localizationTable[s_language].ContainsKey(id))
                return " " + id;

            string textValue = localizationTable[s_language][id];

            textValue = textValue.Replace("\\n", "\n");
            return textValue;
        }

        /// <summary>
        /// Below 100000, returns the plain localized integer. Otherwise it divides by 1000 until
        /// the value is under 100000, then adds K, M or B. For example, 2500000 becomes 2500 with
        /// "M" and the format "2,500.00", which is trimmed to "2,500.0M".
        /// </summary>
        public static string ConvertLargeInt(int amount)
        {
            if (!isInitialized)
                Initialize();

            //// The id for the format we use for big currencies is 'Numerical'
            string id = "Numerical";
            if (!localizationTable.ContainsKey(s_language))
                return " " + s_language;

            if (!localizationTable[s_language].ContainsKey(id))
                return " " + id;

            string letter = string.Empty;
            float convertedAmount = amount;
            // The checks run in order, so each step only divides a value that is still 100000 or
            // more. An int can reach at most "B".
            if (convertedAmount >= 100000)
            {
                convertedAmount /= 1000;
                letter = "K";
            }

            if (convertedAmount >= 100000)
            {
                convertedAmount /= 1000;
                letter = "M";
            }

            if (convertedAmount >= 100000)
            {
                convertedAmount /= 1000;
                letter = "B";
            }

            if (string.IsNullOrEmpty(letter))
                return ConvertInt(amount);

            string convertedString = ConvertFloat(convertedAmount, "N2");

            // Drops one decimal digit for values 1000 or more, and two more at 10000 or more (the
            // digits plus the separator). For example, "12,345.00" becomes "12,345".
            if (convertedAmount >= 1000)
            {
                convertedString = convertedString.Substring(0, convertedString.Length - 1);
            }

            if (convertedAmount >= 10000)
            {
                convertedString = convertedString.Substring(0, convertedString.Length - 2);
            }

            convertedString = convertedString + letter;
            return convertedString;
        }
        public static string ConvertInt(int amount)
        {
            if (!isInitialized)
                Initialize();

            //// The id for the format we use for big currencies is 'Numerical'
            
            string id = "Numerical";
            if (!localizationTable.ContainsKey(s_language))
                return " " + s_language;

            if (!localizationTable[s_language].ContainsKey(id))
                return " " + id;

            // The "Numerical" row holds a culture name for each language. That culture sets the
            // group and decimal separators.
            var culture = CultureInfo.CreateSpecificCulture(localizationTable[s_language][id]);
            return amount.ToString("N0", culture);
        }

        public static string ConvertFloat(float amount, string format)
        {
            if (!isInitialized)
                Initialize();

            //// The id for the format we use for big currencies is 'Numerical'

            string id = "Numerical";
            if (!localizationTable.ContainsKey(s_language))
                return " " + s_language;

            if (!localizationTable[s_language].ContainsKey(id))
                return " " + id;

            var culture = CultureInfo.CreateSpecificCulture(localizationTable[s_language][id]);
            return amount.ToString(format, culture);
        }

        /// <summary>
        /// Returns early when the name is unchanged, so listeners only hear about real changes. A
        /// device culture of es-MX or es_MX turns Spanish into LATAM.
        /// </summary>
        public static void SetLanguage(string newLanguage)
        {
            if (newLanguage == s_language)
                return;

            if (newLanguage == Language.Spanish.ToString())
            {
                try
                {
                    var culture = CultureInfo.CurrentUICulture;
                    if (!string.IsNullOrEmpty(culture.Name))
                    {
                        if (culture.Name.Length != 5)
                        {
                            LogIt.Error(CSV_FILENAME_GAME, "Culture name does not have a length of five. It has a length of " + culture.Name.Length);
                        }
                        else
                        {
                            if (culture.Name == "es_MX" || culture.Name.ToLower().Replace('-', '_') == "es_mx")
                                newLanguage = Language.LATAM.ToString();
                        }

                        // This only runs when the culture name is not empty.
                        Analytics.Analytics.CrashResearch(new Dictionary<string, object>()
                        {
                            { "cultureName", culture.Name }
                        });
                    }
                }
                catch (AndroidJavaException)
                {
                    LogIt.Error(CSV_FILENAME_GAME, "Unable to use PreciseLocale.");
                    newLanguage = Language.Spanish.ToString();
                }
            }

            LogIt.Log("Localization::SetLanguage(" + newLanguage + ")");

            s_language = newLanguage;

            if (LanguageChangeEvent != null)
                LanguageChangeEvent.Invoke();
        }

        public static void SetLanguage(Language language)
        {
            SetLanguage(language.ToString());
        }

        public static string GetLanguage()
        {
            return s_language;
        }

        /// <summary>
        /// Returns English when the stored name is not an enum member, for example a header column
        /// the enum lacks.
        /// </summary>
        public static Language GetLanguageEnum()
        {
            try
            {
                if (string.IsNullOrEmpty(s_language))
                {
                    LogIt.Error(CSV_FILENAME_GAME, "null or empty s_language");
                    return Language.English;
                }

                Language lang = (Language)Enum.Parse(typeof(Language), s_language);
                return lang;
            } catch (Exception e)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Received " + e + ": " + e.Message);
                return Language.English;
            }
        }

        /// <summary>
        /// Returns a copy of the header without the key column, so callers can change it freely.
        /// </summary>
        public static List<string> GetActiveLanguages()
        {
            if (s_headerLine == null)
            {
                LogIt.Error(CSV_FILENAME_GAME, "Cannot get languages. null s_headerLine.");
                return new List<string>();
            }
            List<string> clonedHeaderLine = new List<string>(s_headerLine);
            if (clonedHeaderLine.Count > 0)             // We need to remove our first line because that is a key header and not actually a language.
                clonedHeaderLine.RemoveAt(0);
            return clonedHeaderLine;
        }
        
        public static bool HasTextId(string id)
        {
            if (!isInitialized)
                Initialize();

            if (string.IsNullOrEmpty(id))
                return false;

            if (!localizationTable.ContainsKey(s_language))
                return false;

            if (!localizationTable[s_language].ContainsKey(id))
                return false;

            return true;
        }
    }
}
