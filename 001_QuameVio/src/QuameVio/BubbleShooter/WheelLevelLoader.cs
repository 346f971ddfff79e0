/*
 * Reads levels stored as FullInspector Json.NET text, which may be encrypted and, for byte input,
 * compressed, and turns a LevelData back into encrypted JSON bytes. Each load path ends in
 * TryLoadFromDecryptedString. That method deserializes and converts the legacy OldLevelData schema
 * when the JSON states version 0.0.2, and deserializes LevelData directly otherwise. A TextAsset
 * is tried as bytes, then as encrypted text, then as plain JSON. Saving always fails with a logged
 * error.
 */
using System;
using System.IO;
using QuameVio.ServerService;
using QuameVio;
using QuameVio.ZallaVan;
using UnityEngine;
using LogWriter = LogIt;

namespace QuameVio.BubbleShooter
{
    public class WheelLevelLoader : BaseLevelLoader
    {

        public WheelLevelLoader() { }

        #region Overrides

        public override void Save(string filenameWithoutExtension, ILevelData levelData)
        {
            // LevelLoader.Save forwards to every implementation, so this error is logged on each
            // save made through it.
            LogWriter.Error(this, "Only supported in the Editor");
        }

        /// <summary>
        /// Downloaded files are read as plain JSON only. A missing local path, empty content or a
        /// failed parse each logs and returns false with null output.
        /// </summary>
        public override bool TryLoadFromDownloadManager(string filename, out ILevelData levelData)
        {
            filename = CorrectFileExtension(filename);
            var loadedPath = DownloadManager.Instance.GetLocalPath(filename);
            if (string.IsNullOrEmpty(loadedPath))
            {
                LogWriter.Warn(this, "Could not find a downloaded file for " + filename);
                levelData = null;
                return false;
            }

            // Exceptions from reading the file are not caught here and reach the caller.
            var levelJsonString = File.ReadAllText(loadedPath);

            if (string.IsNullOrEmpty(levelJsonString))
            {
                LogWriter.Error(this, "Unable to find any content for levelName " + filename);
                levelData = null;
                return false;
            }

            if (TryLoadFromDecryptedString(levelJsonString, out levelData))
                return true;

            LogWriter.Error(this, "Unable to load level " + filename);
            levelData = null;
            return false;
        }

        /// <summary>
        /// Any exception from serializing or encrypting is logged and becomes false with null
        /// bytes; the JSON is encrypted but not compressed.
        /// </summary>
        public override bool TryToBytes(ILevelData level, out byte[] bytes)
        {
            try
            {
                LevelData oldLevelData = level as LevelData;

                var json = FullInspector.SerializationHelpers.SerializeToContent<LevelData, FullInspector.JsonNetSerializer>(oldLevelData);

                bytes = Encryption.EncryptStringToBytes(json);
            }
            catch (Exception e)
            {
                LogWriter.Error(this, "TryToBytes received " + e + ": " + e.Message);
                bytes = null;
                return false;
            }

            return true;
        }

        public override bool TryLoad(TextAsset levelTextAsset, out ILevelData wheelLevel)
        {
            if (levelTextAsset == null)
            {
                LogWriter.Error(this, "Cannot load a null levelTextAsset");
                wheelLevel = null;
                return false;
            }

            // A failed byte load does not return; it falls through to the two text parsers below.
            if (levelTextAsset.bytes != null)
            {
                if (TryLoad(levelTextAsset.bytes, out wheelLevel))
                {
                    LogIt.Garth(this, "success: TryLoad(levelTextAsset.bytes, out wheelLevel)");
                    return true;
                }
            }

            var levelJsonString = levelTextAsset.text;
            // Short or empty text is only logged. Both parsers below reject null or empty input
            // themselves, so text of length 3, for example, still reaches the decryption attempt.
            if (string.IsNullOrEmpty(levelJsonString) || levelJsonString.Length < 5)
            {
                LogWriter.Error(this, "Error loading levelTextAsset " + levelTextAsset.name + ".");
                var len = levelJsonString == null ? "null" : levelJsonString.Length.ToString();
                LogIt.Log(this, "levelJsonString.Length is " + len);
            }

            // Encrypted text is tried before plain JSON; a failed decryption returns false
            // quietly, leaving the plain parse to run next.
            if (TryLoadFromEncryptedString(levelJsonString, out wheelLevel))
            {
                LogIt.Garth(this, "success: TryLoadFromEncryptedString(levelJsonString, out wheelLevel)");
                return true;
            }

            if (TryLoadFromDecryptedString(levelJsonString, out wheelLevel))
            {
                LogIt.Garth(this, "success: TryLoadFromDecryptedString(levelJsonString, out wheelLevel)");
                if (wheelLevel != null)
                    return true;

                LogIt.Error(this, "Received success even though wheelLevel is null");
                return false;
            }

            LogWriter.Error(this, "Unable to process level data for " + levelTextAsset.name);
            wheelLevel = null;
            return false;
        }

        public override bool TryLoad(byte[] binary, out ILevelData levelData)
        {
            if (binary == null || binary.Length <= 0)
            {
                LogWriter.Error("LocalLevelLoader", "null or empty binary byte array");
                levelData = null;
                return false;
            }

            byte[] decryptedBytes = null;
            try
            {
                // Decryption is optional: if it throws, the raw bytes are unzipped instead, but if
                // it returns null or empty the load fails at once.
                var decrypted = Encryption.Decrypt(binary);
                
                if (decrypted == null || decrypted.Length <= 0)
                {
                    LogWriter.Error("LocalLevelLoader", "null or empty byte array");
                    levelData = null;
                    return false;
                }

                decryptedBytes = decrypted;
            }
            catch
            {
                decryptedBytes = null;
            }

            string unzippedString;
            try
            {
                // The decrypted bytes if decryption worked, else the raw ones; a failure to
                // decompress either returns false.
                unzippedString = StringCompression.Unzip(decryptedBytes ?? binary);
            }
            catch (Exception e)
            {
                LogWriter.Error("LocalLevelLoader", "Error decompressing. Received " + e + ": " + e.Message);
                levelData = null;
                return false;
            }

            // An empty decompressed string fails without logging.
            if (!string.IsNullOrEmpty(unzippedString))
            {
                return TryLoadFromDecryptedString(unzippedString, out levelData);
            }
            else
            {
                levelData = null;
                return false;
            }
        }


        #endregion

        #region Interface

        public override String DataPath
        {
            get
            {
                return "/ZallaVan/DynamicAssets/Resources/WheelLevelData/";
            }
        }

        public override String ResourcesPath
        {
            get
            {
                // Equals the part of DataPath after its Resources/ segment.
                return "WheelLevelData/";
            }
        }

        public override string FileExtension
        {
            get
            {
                // The .txt extension makes Unity import these files as TextAssets, the form
                // TryLoad(TextAsset) receives.
                return ".txt";
            }
        }

        #endregion

        #region Private TryLoad(..) Methods

        private bool TryLoadFromDecryptedString(string jsonLevelData, out ILevelData loadedLevel)
        {
            if (string.IsNullOrEmpty(jsonLevelData))
            {
                LogWriter.Error("LocalLevelLoader", "Unable to parse a null or empty jsonLevelData");
                loadedLevel = null;
                return false;
            }

            // A plain substring test that accepts no space or one space after the colon. For
            // example, "version":  "0.0.2" with two spaces does not match and is parsed as current
            // LevelData.
            var oldWay = (jsonLevelData.Contains("\"version\":\"0.0.2\"") || jsonLevelData.Contains("\"version\": \"0.0.2\""));

            if (oldWay)
            {

                LogIt.Garth("LocalLevelLoader", "oldWay");
                LogIt.Error(this, "Old format still being used!");
                OldLevelData oldLevelData;

                oldLevelData = FullInspector.SerializationHelpers.DeserializeFromContent<OldLevelData,
                    FullInspector.JsonNetSerializer>(jsonLevelData);

                // ConvertToNewLevelData copies the legacy fields into a new LevelData and parses
                // each bubble's JSON string.
                loadedLevel = oldLevelData.ConvertToNewLevelData();

                if (loadedLevel != null)
                    return true;

                return false;
            }
            else
            {
                LogIt.Garth("LocalLevelLoader", "newWay");
                LevelData oldLevelData;

                oldLevelData = FullInspector.SerializationHelpers.DeserializeFromContent<LevelData,
                    FullInspector.JsonNetSerializer>(jsonLevelData);

                loadedLevel = oldLevelData;

                // A deserializer that returns null makes this false, with loadedLevel null.
                if (loadedLevel != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Any decryption exception returns false without logging, so TryLoad(TextAsset) can go on
        /// to plain JSON.
        /// </summary>
        private bool TryLoadFromEncryptedString(string encryptedJson, out ILevelData levelData)
        {
            levelData = null;
            if (string.IsNullOrEmpty(encryptedJson))
            {
                return false;
            }

            string jsonLevelData;
            try
            {
                jsonLevelData = Encryption.Decrypt(encryptedJson);
            }
            catch (Exception)
            {
                return false;
            }

            return TryLoadFromDecryptedString(jsonLevelData, out levelData);
        }

        #endregion
    }
}
