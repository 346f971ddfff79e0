using System;
using System.Collections.Generic;
using FullInspector;
using System.IO;

namespace QuameVio.ZallaVan
{

	// The JSON is also its own class, just to differentiate between JSON members and their
	// non-JSON cousins
	[Serializable]
	public struct MissionDataJSON
	{
		// CONSTANTS
		public static readonly string MISSION_DATA_FILE = "MissionDataFile_1.3";
		public static readonly string MISSION_DATA_FILE_EXTENSION = ".json";

		// The Members
		public string Version;
		public List<MissionData> Missions;
		public List<MissionRewardData> Rewards;
		public List<MissionSlotConfig> SlotConfigs;

		// STATIC

		public static MissionDataJSON LoadFromJsonFile (string filePath)
		{
			// A missing file yields the defaults instead of throwing.
			if (File.Exists (filePath)) {
				// then our parsing may proceed as normal
				string json = File.ReadAllText (filePath);

				return LoadFromJsonString (json);
			}
				
			return GetDefault ();
		}

		/// <summary>
		/// The content is decrypted before it is parsed. A result with no version or with an empty
		/// missions, rewards or slot list is replaced as a whole by the defaults, never merged with
		/// them.
		/// </summary>
		public static MissionDataJSON LoadFromJsonString (string json)
		{
			MissionDataJSON retVal = GetDefault ();

			if (!String.IsNullOrEmpty (json)) {
				json = Encryption.Decrypt (json);

				retVal = SerializationHelpers.DeserializeFromContent
					<MissionDataJSON, JsonNetSerializer> (json);
				// validate that things parsed correctly
				if (String.IsNullOrEmpty (retVal.Version) ||
					retVal.Missions == null || retVal.Missions.Count == 0 ||
				    retVal.Rewards == null || retVal.Rewards.Count == 0 ||
				    retVal.SlotConfigs == null || retVal.SlotConfigs.Count == 0) {
					retVal = GetDefault ();
				}
			}
			
			return retVal;
		}
		public static string GetDLCFileName {
			get {
				// This indexer throws if MISSION_SYSTEM_COHORT is absent. Example: cohort "B"
				// gives MissionDataFile_1.3B.json, while CONTROL gives MissionDataFile_1.3.json.
				string currentCohort = GameConstants.strings ["MISSION_SYSTEM_COHORT"];

				if (currentCohort == "CONTROL" || currentCohort == "UNASSIGNED") {
					LogIt.Jones ("Using CONTROL for Mission System Cohort.");
					currentCohort = string.Empty; // empty string results in the default file
				} else {
					LogIt.Jones ("Using " + currentCohort + " for Mission System Cohort.");
				}
							
				return MISSION_DATA_FILE + currentCohort + MISSION_DATA_FILE_EXTENSION;
			}
		}

		// this will take the place of the static constructor, and return something
		// useful when the actual parsing of a file fails
		public static MissionDataJSON GetDefault ()
		{
			MissionDataJSON retVal = new MissionDataJSON ();
			retVal.Version = "1.0";
			retVal.Missions = new List<MissionData> ();
			retVal.Missions.Add (MissionData.GetDefault ());
			retVal.Rewards = new List<MissionRewardData> ();
			retVal.Rewards.Add (MissionRewardData.GetDefault ());
			retVal.SlotConfigs = new List<MissionSlotConfig> ();
			retVal.SlotConfigs.Add (MissionSlotConfig.GetDefault ());

			return retVal;
		}

		/// <summary>
		/// This assumes all three lists are non-null, which holds for values produced by the
		/// loaders above.
		/// </summary>
		public override string ToString ()
		{
			string retVal = "[MissionDataJSON] Version = " + Version + "\n";

			retVal += "Missions.Count == " + Missions.Count + "\n";
			if (Missions.Count > 0) {
				for (int i = 0; i < Missions.Count; i++) {
					retVal += Missions [i].ToString () + "\n";
				}
			}

			retVal += "Rewards.Count == " + Rewards.Count + "\n";
			if (Rewards.Count > 0) {
				for (int i = 0; i < Rewards.Count; i++) {
					retVal += Rewards [i].ToString () + "\n";
				}
			}

			retVal += "SlotConfigs.Count == " + SlotConfigs.Count + "\n";
			if (SlotConfigs.Count > 0) {
				for (int i = 0; i < SlotConfigs.Count; i++) {
					retVal += SlotConfigs [i].ToString () + "\n";
				}
			}

			return retVal;
		}
	} // end MissionDataJSON


} // end namespace
