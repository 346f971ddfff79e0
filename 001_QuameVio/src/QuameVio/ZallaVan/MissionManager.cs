/*
 * Runs a daily mission system as a single persistent Unity component: it loads mission, reward and
 * slot definitions, picks up to four active missions for the player, counts game events toward
 * them, and replaces them when the stored expiry passes. Start-up is staged across coroutines: a
 * few frames in, the embedded data loads; the code then waits for constants and server time,
 * starts watching for a downloadable data file, and after one more second checks the saved
 * missions and sets IsRunning. Only after that does Update poll the expiry and count minutes on
 * each mission. The active missions live in SaveService.instance.playerData, which every method
 * here reads and rewrites. Changes from progress reports go through a delayed save, while mission
 * picking and swapping save at once.
 */
namespace QuameVio.ZallaVan {

    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using Utils;
    using QuameVio.BubbleShooter;

    /// <summary>
    /// One instance is made at load by CreateInstance and kept across scene loads; every other
    /// public method works through that instance and the shared player save data.
    /// </summary>
    public class MissionManager : MonoBehaviour {

        /// <summary>
        /// Cap on active missions, including the CompleteActiveMissions entry that PickNewMissions
        /// always puts in slot 0; the other three slots take their difficulties from the current
        /// slot config.
        /// </summary>
        public const int MAX_ACTIVE_MISSIONS = 4;

        /// <summary>
        /// Counts frames only while the system is not running; Update starts set-up when it reaches
        /// 3.
        /// </summary>
        int m_frameCounter = 0;
        /// <summary>
        /// Seconds left before the pending save is written; it is set only when SaveRequested turns
        /// from false to true.
        /// </summary>
        float m_saveTimer = 0.0f;
        /// <summary>
        /// Holds the leftover part of the current minute for UpdateActiveMissionTime, so minute
        /// counting does not drift with frame length.
        /// </summary>
        float m_activeMissionsTimer;
        /// <summary>
        /// Backing field for SaveRequested; read it only through the property, so the timer is
        /// reset only on the rising edge.
        /// </summary>
        bool m_saveRequested;
        /// <summary>
        /// Static, so IsRunning can be read without touching Instance; it is set only by
        /// WaitThenFinishSetup.
        /// </summary>
        static bool m_isRunning = false;

        /// <summary>
        /// Raised after PickNewMissions or SetMissionsToDefault has rewritten the saved missions
        /// and saved them.
        /// </summary>
        public event System.Action NewMissionsPickedEvent;

        /// <summary>
        /// Set once by CreateInstance; the Instance getter creates it on demand if it is read
        /// before the load-time hook has run.
        /// </summary>
        static MissionManager m_instance = null;
        public static MissionManager Instance {
            get {
                if( m_instance == null ) {
                    CreateInstance();
                }
                return m_instance;
            }
        }

        /// <summary>
        /// Index-aligned with m_defaultMissionDifficulty: entry i of each list together define the
        /// default mission for slot i + 1. SwrveDefaultMissionsSync can overwrite entries in place,
        /// but never adds or removes any, so both lists keep three entries.
        /// </summary>
        List<MissionTypeEnum> m_defaultMissionTypes = new List<MissionTypeEnum>( 
            new MissionTypeEnum[] { MissionTypeEnum.ConnectToFacebook, 
                                    MissionTypeEnum.CompleteLevels, 
                                    MissionTypeEnum.PopOrDropAnyBubbles });

        /// <summary>
        /// Difficulties for the default missions, matched by index to m_defaultMissionTypes; for
        /// example, index 2 pairs PopOrDropAnyBubbles with Hard.
        /// </summary>
        List<MissionDifficultyEnum> m_defaultMissionDifficulty = new List<MissionDifficultyEnum>(
            new MissionDifficultyEnum[] {   MissionDifficultyEnum.Easy,
                                            MissionDifficultyEnum.Easy,
                                            MissionDifficultyEnum.Hard});



        /// <summary>
        /// Mission definitions keyed by MissionId; LoadMissions replaces the whole dictionary. A
        /// duplicate id in the data overwrites the earlier entry.
        /// </summary>
        Dictionary<int, MissionData> m_missionsDict = new Dictionary<int, MissionData>();
        /// <summary>
        /// Reward definitions keyed by reward type; a duplicate type in the data keeps only the
        /// last one loaded.
        /// </summary>
        Dictionary<MissionRewardEnum, MissionRewardData> m_rewardsDict = new Dictionary<MissionRewardEnum, MissionRewardData>();
        /// <summary>
        /// Weighted slot configs; each entry gives the difficulty for slots 1 to 3, and
        /// PickNewSlotConfig chooses among them by Weight.
        /// </summary>
        List<MissionSlotConfig> m_slotConfigs = new List<MissionSlotConfig>();
        /// <summary>
        /// Index into m_slotConfigs chosen by PickNewSlotConfig; -1 means none has been chosen yet.
        /// The first weighted roll is therefore always accepted, because no real index equals -1.
        /// </summary>
        int m_slotConfigIndex = -1;

        /// <summary>
        /// Delay in seconds between the first save request and the write; further requests made
        /// during the wait do not extend it.
        /// </summary>
        float m_saveInterval = 3.0f;
        /// <summary>
        /// Copies of the saved missions taken by CreateSnapShot, used as the baseline for
        /// GetSnapShotDifferences.
        /// </summary>
        List<MissionSaveData> m_snapShotData = new List<MissionSaveData>();

        /// <summary>
        /// Unity calls this once at load, so the singleton exists before any scene code asks for
        /// Instance. DontDestroyOnLoad keeps it alive across scene changes.
        /// </summary>
        [RuntimeInitializeOnLoadMethod()]
        static void CreateInstance() {

            // Guards against a second GameObject when both the load hook and the lazy Instance
            // getter reach this method.
            if( m_instance != null ) {
                LogIt.Jones( "MissionManager", "Duplicate MissionManager" );
                return;
            }
            LogIt.Log( "MissionManager", "Creating MissionManager singleton GameObject." );
            GameObject go = new GameObject( "MissionManager" );
            m_instance = go.AddComponent<MissionManager>();
            DontDestroyOnLoad( go );
        }

        /// <summary>
        /// Becomes true only after WaitThenFinishSetup has validated the player's missions. Until
        /// then, Update only counts frames and GetTimeLeftForCurrentMissions does not pick
        /// missions.
        /// </summary>
        public static bool IsRunning {
            get {
                return m_isRunning;
            }
            private set {
                m_isRunning = value;
            }
        }

        /// <summary>
        /// Progress reports are ignored until this is true; ReportMissionProgress checks it on
        /// every call.
        /// </summary>
        public bool IsUnlocked {
            get {
                // The stored index is compared against the configured unlock level minus one. For
                // example, with MISSION_SYSTEM_UNLOCK_LEVEL 10, an index of 9 or more unlocks the
                // system.
                if (SaveService.instance.playerData.highestLevelCompletedIndex >= GameConstants.ints["MISSION_SYSTEM_UNLOCK_LEVEL"] - 1) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Acts as a debounce flag: setting it to true starts a m_saveInterval countdown only if it
        /// was false before, and Update writes the save when the countdown ends.
        /// </summary>
        bool SaveRequested {
            get {
                return m_saveRequested;
            }
            set {
                // Example: a request at t=0 sets the timer to 3 s; another request at t=1 leaves
                // it alone, because the flag is already true, so the save still happens near t=3.
                bool didChange = m_saveRequested != value;
                m_saveRequested = value;
                if( didChange && m_saveRequested ) {
                    m_saveTimer = m_saveInterval;
                }
            }
        }

        /// <summary>
        /// Resets the counter so the three-frame delay in Update counts from this component's first
        /// frame.
        /// </summary>
        void Start() {
            m_frameCounter = 0;
        }

        /// <summary>
        /// Before set-up finishes, this only counts frames. After that, it runs the delayed save,
        /// re-picks missions once the stored expiry has passed, and advances the per-mission minute
        /// counters.
        /// </summary>
        void Update() {

            if( IsRunning ) {
                // Time.deltaTime is subtracted each frame, so the save lands on the first frame
                // after the interval runs out; clearing the flag then lets the next request start
                // a fresh interval.
                if (SaveRequested) {
                    m_saveTimer -= Time.deltaTime;
                    if (m_saveTimer < 0) {
                        SaveService.instance.Save();
                        SaveRequested = false;
                    }
                }

                // check if time is up for current missions and fetch new missions.
                if (ServerTime.GetCurrentServerDateTime().Ticks > WhenActiveMissionsExpire) {
                    LogIt.Jones( "PickNewMissions() - 165",null );
                       PickNewMissions();
                }
                // Runs every frame while the system is running, even on a frame where missions
                // were just re-picked, so the new missions start counting minutes at once.
                UpdateActiveMissionTime();



            } else {

                // The counter keeps rising past 3 while set-up is pending, so the equality test
                // below starts WaitThenCheck exactly once.
                m_frameCounter++;
                if (m_frameCounter == 3) {
                    StartCoroutine( WaitThenCheck() );
                }
            }

        }

        /// <summary>
        /// Loads the embedded data at once, waits up to TIME_OUT seconds for both GameConstants and
        /// server time, then either starts the file watch or defers it to ConstantsLoadedEvent. In
        /// both cases it goes on to WaitThenFinishSetup.
        /// </summary>
        IEnumerator WaitThenCheck () {

            // unless the data fails to load we should never hit the 5 second timeout.  
            const float TIME_OUT = 5.0f;

            // load the embedded missions data
            LoadMissions (true, string.Empty);
            // Counts frame time instead of using a real-time clock, so the 5-second limit is
            // measured in game time.
            float timePassed = 0;
            // server time and constants need to be set to continue.
            do {
                // Yields once per frame and re-tests both readiness flags; the loop ends as soon
                // as both are set or the time runs out.
                yield return new WaitForEndOfFrame();
                timePassed += Time.deltaTime;
            } while ( timePassed < TIME_OUT && (GameConstants.ConstantsLoaded == false || ServerTime.isServerTimeFetched == false) );
               
            // if server is not connected for some reason, delay IsFileDownloadedChecker from registering.
            if (timePassed >= TIME_OUT) {
                // On a timeout, the file watch is set up later from ConstantsLoadedEvent, while
                // WaitThenFinishSetup below still runs after its one-second delay.
                LogIt.Jones ("MissionManager::WaitThenCheck() server time and Swrve connection did not finish before limit.", null);

                // this sets up a listener to set up a setup for when server is connected.
                GameConstants.ConstantsLoadedEvent += SetupDLCCheck;


            } else {
                // Constants are loaded here, so the downloadable file's name from MissionDataJSON
                // can be watched at once.
                SetupDLCCheck ();

            }

            // continue set up and then mark system as runnign.
            StartCoroutine( WaitThenFinishSetup() );
                
        }

        /// <summary>
        /// Runs one second after the readiness wait. It validates the saved missions against the
        /// loaded definitions before setting IsRunning, so Update never sees missions whose ids are
        /// unknown.
        /// </summary>
        IEnumerator WaitThenFinishSetup () {

            yield return new WaitForSeconds( 1.0f );
            // Must run before IsRunning is set, because CheckPlayerData may call PickNewMissions
            // and SwapMissionSlot, which read the slot configs and mission dictionary that
            // LoadMissions has filled.
            CheckPlayerData();
            IsRunning = true;

        }


        /// <summary>
        /// Registers UpdateDLCFile as the callback for the downloadable mission file. The two
        /// numbers are passed through to IsFileDownloadedChecker unchanged.
        /// </summary>
        void SetupDLCCheck () {

            IsFileDownloadedChecker.AddFileToWatch( MissionDataJSON.GetDLCFileName, UpdateDLCFile, 2.0f, 0.5f );

        }
            
        /// <summary>
        /// Called by the file watcher with the path of the downloaded file; it reloads all
        /// definitions from that file.
        /// </summary>
        void UpdateDLCFile (string filePath) {

            LoadMissions (false, filePath);
        }

        /// <summary>
        /// Replaces all three definition collections from either the embedded resource (when
        /// isEmbedded is set or path is empty) or a JSON file at path. Any section that is empty
        /// gets one default entry and marks the data invalid. Invalid file data triggers a reload
        /// from the embedded resource, which overwrites everything again. Because that reload
        /// passes isEmbedded true, the recursion is never more than one level deep.
        /// </summary>
        void LoadMissions (bool isEmbedded, string path) {
        
            bool canContinue = true;
            MissionDataJSON data = MissionDataJSON.GetDefault();
            bool isValidData = true;


            // An empty path is treated like an embedded load, so it never reaches
            // LoadFromJsonFile.
            if (isEmbedded || string.IsNullOrEmpty (path)) {
                string fileToLoad = MissionDataJSON.MISSION_DATA_FILE;
                TextAsset textAsset = Resources.Load<TextAsset>( fileToLoad );
                if( textAsset != null ) {
                    data = MissionDataJSON.LoadFromJsonString(textAsset.text);
                
                } else {
                    LogIt.Error( this, "Failed to load resource - " + fileToLoad );
                    data = MissionDataJSON.GetDefault();
                }

            } else {
                // File data replaces the defaults only through this call; its sections are checked
                // below like the embedded ones.
                data = MissionDataJSON.LoadFromJsonFile(path);

            }

            // exit because data file did not load.
            if( canContinue == false ) {
                return;
            }


            //
            // Step 2 - check if data file has Missions Dict and convert them to internal collections
            //
            m_missionsDict = new Dictionary<int, MissionData>();
            // Each definition is added through MissionData.GetClone, so later edits to the loaded
            // JSON objects do not go through these entries.
            if (data.Missions.Count > 0) {
                for( int i = 0; i < data.Missions.Count; i++ ) {
                    m_missionsDict[data.Missions[i].MissionId] = MissionData.GetClone(data.Missions[i]);
                }
                
            } else {
                // The fallback mission is keyed as id 0, so an empty missions section still leaves
                // one entry that lookups can find.
                LogIt.Error( this, "Data file had no Missions Data.  Adding a default one." );
                MissionData temp = MissionData.GetDefault();
                temp.MissionId = 0;
                m_missionsDict[temp.MissionId] = temp;
                isValidData = false;
            }

            //
            // Step 3 - check if data file has Rewards Dict and convert them to internal collections
            //
            m_rewardsDict = new Dictionary<MissionRewardEnum, MissionRewardData>( );
            // Rewards are keyed by RewardType, so two rewards with the same type keep only the
            // last one.
            if (data.Rewards.Count > 0) {
                for( int i = 0; i < data.Rewards.Count; i++ ) {
                    m_rewardsDict[data.Rewards[i].RewardType] = MissionRewardData.GetClone(data.Rewards[i]);
                }
                
            } else {
                LogIt.Error( this, "Data file had no Rewards Data.  Adding a default one." );
                MissionRewardData temp = MissionRewardData.GetDefault();
                temp.RewardType = MissionRewardEnum.EasyReward;
                m_rewardsDict[temp.RewardType] = temp;
                isValidData = false;
            }

            //
            // Step 4 - check if data file has SlotConfigs Dict and convert them to internal collections
            //
            m_slotConfigs = new List<MissionSlotConfig>();
            // Slot configs are kept in file order; PickNewSlotConfig relies on this list having at
            // least one entry, which the fallback below makes sure of.
            if (data.SlotConfigs.Count > 0) {
                for( int i = 0; i < data.SlotConfigs.Count; i++ ) {
                    m_slotConfigs.Add( MissionSlotConfig.GetClone(data.SlotConfigs[i]) );
                }
                
            } else {
                LogIt.Error( this, "Data file had no SlotConfigs Data.  Adding a default one." );
                MissionSlotConfig temp = MissionSlotConfig.GetDefault();
                m_slotConfigs.Add( temp );
                isValidData = false;
            }

            // if the data we got from json file is not ok, reload from embedded.
            if( isValidData == false && isEmbedded == false ) {
                // Only file loads get here. The embedded reload replaces the collections built
                // above, so defaults added for an empty section do not survive.
                LogIt.Error( this, "The data we got from the file has issue.  Using embedded." );
                LoadMissions( true, string.Empty );
            
            } else {
                LogIt.Jones("**** LoadMissions() ****",null);
                LogIt.Jones(data.ToString(),null);

            }
        }

        /// <summary>
        /// Expiry of the current missions, stored in the player save as DateTime ticks, so it
        /// survives restarts.
        /// </summary>
        long WhenActiveMissionsExpire {
            get {
                return SaveService.instance.playerData.WhenActiveMissionsExpire;
            }
        }


        /// <summary>
        /// Returns the time until expiry. If the stored expiry is more than 24 hours ahead or
        /// already past, it picks new missions (only while running) and reports 5 seconds. Reading
        /// this property can therefore rewrite and save the missions and raise
        /// NewMissionsPickedEvent.
        /// </summary>
        public System.TimeSpan GetTimeLeftForCurrentMissions {
            get {
                System.DateTime now = ServerTime.GetCurrentServerDateTime ();
                System.DateTime expiry = new System.DateTime (WhenActiveMissionsExpire);
            
                System.TimeSpan t = expiry - now;
            
                // With a reset hour of 4, missions picked at 02:00 expire at 04:00 the same day.
                // That is 2 hours away, which is within the 24-hour limit here.
                if (t > new System.TimeSpan (24, 0, 0) || now > expiry) {
                    // Before set-up is finished, the property does not re-pick; Update or
                    // CheckPlayerData does that once the system is running.
                    if (IsRunning == true) {
                        PickNewMissions ();
                    }
                    // A short placeholder value shown while the fresh missions, and their new
                    // expiry, take effect.
                    return new System.TimeSpan (0, 0, 5);
                } else {
                    return t;
                }
            
            }
        }


        /// <summary>
        /// Fills an empty save with the default missions, or re-picks if the stored expiry has
        /// passed. It then replaces any saved mission whose id is missing from the loaded
        /// definitions.
        /// </summary>
        void CheckPlayerData () {

            // if the missions are empty we will step in and start the missions
            if (SaveService.instance.playerData.UserMissionSaveData.Count == 0) {
                // SetMissionsToDefault fills four entries, so PickNewMissions then finds nothing
                // to add. It only sets a new slot config, spawn time and expiry, resets the swap
                // flag and saves.
                SetMissionsToDefault();
                PickNewMissions ();
            } else if (ServerTime.GetCurrentServerDateTime ().Ticks > WhenActiveMissionsExpire) {
                // Expired missions keep their saved entries: PickNewMissions fills only the empty
                // slots up to MAX_ACTIVE_MISSIONS, and otherwise just renews the expiry.
                PickNewMissions ();
            }

            // validate current missions against defintion file.
            if( SaveService.instance.playerData.UserMissionSaveData.Count > 0) {

                // Tracks whether any slot was replaced, so the extra save below happens only then.
                bool hadMissionSwapped = false;

                // Keeps the player's own swap state, because the forced swaps below must not use
                // up or grant the player's daily swap.
                bool temp = SaveService.instance.playerData.DidUserMakeASwapYet;

                for( int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++) {

                    // A saved id that no longer exists in the definitions is swapped for a valid
                    // mission of the same difficulty. GetMissionData returns the default for the
                    // unknown id, so the difficulty used is the default's.
                    if( m_missionsDict.ContainsKey( SaveService.instance.playerData.UserMissionSaveData[index].MissionId ) == false ) {
                        hadMissionSwapped = true;
                        // force the game to allow us to swap out the missions.
                        SaveService.instance.playerData.DidUserMakeASwapYet = false;

                        // swap out
                        SwapMissionSlot(index);
                    }
                }

                // Puts back the player's swap flag; SwapMissionSlot sets it to true after each
                // forced swap.
                if( hadMissionSwapped ) {
                    SaveService.instance.playerData.DidUserMakeASwapYet = temp;
                    SaveService.instance.Save();
                }

            }

        }


        /// <summary>
        /// Picks a slot config by cumulative weight and re-rolls until it differs from the previous
        /// choice, so consecutive mission sets use different configs when there are two or more.
        /// With a single config, it always uses index 0.
        /// </summary>
        void PickNewSlotConfig() {
            if (m_slotConfigs.Count > 1) {

                // On the first call this is -1, so the first roll is always accepted.
                int previousSlotConfigIndex = m_slotConfigIndex;

                // Cumulative weights: weights 2, 5, 3 become 2, 7, 10, and a roll in [0, 10) maps
                // 0–1 to index 0, 2–6 to index 1 and 7–9 to index 2.
                int totalRandomWeight = 0;
                List<int> listOfRange = new List<int>();
                for (int index = 0; index < m_slotConfigs.Count; index++) {
                    totalRandomWeight += m_slotConfigs [index].Weight;
                    listOfRange.Add (totalRandomWeight);
                }
                // Limits the re-roll loop to 1000 tries, in case one config holds all the weight
                // and keeps repeating.
                int crashGuard = 1000;
                do {
                    // Unity's integer Random.Range excludes the upper bound, so the roll is 0 to
                    // totalRandomWeight - 1, which fits the cumulative bounds exactly.
                    int randomNum = Random.Range (0, totalRandomWeight);
                    for (int index = 0; index < listOfRange.Count; index++) {
                        if (randomNum < listOfRange [index]) {
                            m_slotConfigIndex = index;
                            // Setting the index past the end ends the for loop after the first
                            // bound the roll falls under.
                            index = listOfRange.Count + 1;
                        }
                    }
                    crashGuard--;
                } while (m_slotConfigIndex == previousSlotConfigIndex && crashGuard > 0);

                // After 1000 rolls the last choice is kept, even if it equals the previous one.
                if (crashGuard <= 0) {
                    // it shouldn't trigger this.
                    LogIt.Error (this, "crashGuard was triggered for PickNewSlotConfig()");
                }
                LogIt.Jones("Active slot info = " + m_slotConfigs [m_slotConfigIndex].ToString(),null);

            
            } else {
                // With one config (LoadMissions makes sure there is at least one), index 0 is the
                // only choice.
                m_slotConfigIndex = 0;
            }
        }



        /// <summary>
        /// Renews the mission set: it picks a slot config, stamps spawn and expiry times, and
        /// resets the swap flag. It then sorts every definition into weighted buckets by category
        /// and difficulty, rolls candidates (the CompleteActiveMissions mission plus one mission
        /// from each of three shuffled categories), and fills the save. It repeats the roll until
        /// enough missions are found, moves the CompleteActiveMissions entry to index 0, saves, and
        /// raises NewMissionsPickedEvent.
        /// </summary>
        void PickNewMissions() {

            // Runs first, because the slot difficulties read in the candidate loop come from
            // m_slotConfigIndex.
            PickNewSlotConfig();
            System.DateTime time = ServerTime.GetCurrentServerDateTime ();
            SaveService.instance.playerData.LastTimeWeSpawnedMissions = time.Ticks;

            // The expiry is recomputed from the current server time each time missions are picked;
            // see GenerateActiveMissionExpireTime.
            SaveService.instance.playerData.WhenActiveMissionsExpire = GenerateActiveMissionExpireTime();
            // Each new mission set gives the player a fresh swap.
            SaveService.instance.playerData.DidUserMakeASwapYet = false;


            // Candidate ids for one roll; index 0 is always the CompleteActiveMissions mission,
            // which the merge branch below relies on.
            List<int> possibleMissionIds = new List<int>();
            // The six categories that can fill the non-fixed slots; after shuffling, the first
            // three are used, so the slots of one roll never share a category.
            List<MissionCategoryEnum> possibleCategories = new List<MissionCategoryEnum>(
                new MissionCategoryEnum[] {
                    MissionCategoryEnum.Bubbles,
                    MissionCategoryEnum.Letters,
                    MissionCategoryEnum.Levels,
                    MissionCategoryEnum.Mastery,
                    MissionCategoryEnum.Social,
                    MissionCategoryEnum.Supers
                });

            // Looked up with the default Easy difficulty. The -1 test treats the GetDefault result
            // as "not found".
            MissionData alwaysInStompDuty = GetMissionDataForType (MissionTypeEnum.CompleteActiveMissions);
            if (alwaysInStompDuty.MissionId == -1) {
                LogIt.Error( this, "Mission Data does not have a misison type for " + MissionTypeEnum.CompleteActiveMissions.ToString() );
            }

            // Used as the Social pick when the player is not logged in to the social service.
            MissionData alwaysInStompFacebook = GetMissionDataForType (MissionTypeEnum.ConnectToFacebook);
            if (alwaysInStompFacebook.MissionId == -1) {
                LogIt.Error( this, "Mission Data does not have a misison type for " + MissionTypeEnum.ConnectToFacebook.ToString() );
            }

            // Each category and difficulty has three parallel values: mission ids, running
            // cumulative weights, and the total weight. Together they are the inputs
            // GetRandomMissionId expects.
            List<int> easyBubbleMissions = new List<int>();
            List<int> easyBubbleMissionsWeights = new List<int>();
            int easyBubbleMissionTotalWeight = 0;

            List<int> medBubbleMissions = new List<int>();
            List<int> medBubbleMissionsWeights = new List<int>();
            int medBubbleMissionTotalWeight = 0;

            List<int> hardBubbleMissions = new List<int>();
            List<int> hardBubbleMissionsWeights = new List<int>();
            int hardBubbleMissionTotalWeight = 0;


            List<int> easyLetterMissions = new List<int>();
            List<int> easyLetterMissionsWeights = new List<int>();
            int easyLetterMissionTotalWeight = 0;

            List<int> medLetterMissions = new List<int>();
            List<int> medLetterMissionsWeights = new List<int>();
            int medLetterMissionTotalWeight = 0;

            List<int> hardLetterMissions = new List<int>();
            List<int> hardLetterMissionsWeights = new List<int>();
            int hardLetterMissionTotalWeight = 0;


            List<int> easyCategoryMissions = new List<int>();
            List<int> easyCategoryMissionsWeights = new List<int>();
            int easyCategoryMissionTotalWeight = 0;

            List<int> medCategoryMissions = new List<int>();
            List<int> medCategoryMissionsWeights = new List<int>();
            int medCategoryMissionTotalWeight = 0;

            List<int> hardCategoryMissions = new List<int>();
            List<int> hardCategoryMissionsWeights = new List<int>();
            int hardCategoryMissionTotalWeight = 0;


            List<int> easyMasteryMissions = new List<int>();
            List<int> easyMasteryMissionsWeights = new List<int>();
            int easyMasteryMissionTotalWeight = 0;

            List<int> medMasteryMissions = new List<int>();
            List<int> medMasteryMissionsWeights = new List<int>();
            int medMasteryMissionTotalWeight = 0;

            List<int> hardMasteryMissions = new List<int>();
            List<int> hardMasteryMissionsWeights = new List<int>();
            int hardMasteryMissionTotalWeight = 0;


            List<int> easyConnectionMissions = new List<int>();
            List<int> easyConnectionMissionsWeights = new List<int>();
            int easyConnectionMissionTotalWeight = 0;

            List<int> medConnectionMissions = new List<int>();
            List<int> medConnectionMissionsWeights = new List<int>();
            int medConnectionMissionTotalWeight = 0;

            List<int> hardConnectionMissions = new List<int>();
            List<int> hardConnectionMissionsWeights = new List<int>();
            int hardConnectionMissionTotalWeight = 0;


            List<int> easySuperMissions = new List<int>();
            List<int> easySuperMissionsWeights = new List<int>();
            int easySuperMissionTotalWeight = 0;

            List<int> medSuperMissions = new List<int>();
            List<int> medSuperMissionsWeights = new List<int>();
            int medSuperMissionTotalWeight = 0;

            List<int> hardSuperMissions = new List<int>();
            List<int> hardSuperMissionsWeights = new List<int>();
            int hardSuperMissionTotalWeight = 0;


            // Buckets every definition. The Missions category and any category not listed in this
            // switch are left out, so they can only appear through the fixed lookups above.
            foreach( var keyPair in m_missionsDict ) {

                //Only pick possible missions for these categories.
                switch (keyPair.Value.Category) {

                // Missions-category definitions, such as CompleteActiveMissions, are never rolled;
                // that mission is added separately as slot 0.
                case MissionCategoryEnum.Missions:
                    break;

                case MissionCategoryEnum.Social: // social could be Swrve or FB connected so we add missions if they are connected
                    // ConnectToFacebook stays out of the social buckets; it is added only as the
                    // fallback when the player is not logged in.
                    if( keyPair.Value.Type != MissionTypeEnum.ConnectToFacebook ) {
                        switch (keyPair.Value.Difficulty) {
                        case MissionDifficultyEnum.Easy:
                            easyConnectionMissions.Add (keyPair.Value.MissionId);
                            easyConnectionMissionTotalWeight += keyPair.Value.Weight;
                            easyConnectionMissionsWeights.Add (easyConnectionMissionTotalWeight);
                            break;

                        case MissionDifficultyEnum.Medium:
                            medConnectionMissions.Add (keyPair.Value.MissionId);
                            medConnectionMissionTotalWeight += keyPair.Value.Weight;
                            medConnectionMissionsWeights.Add (medConnectionMissionTotalWeight);
                            break;

                        case MissionDifficultyEnum.Hard:
                            hardConnectionMissions.Add (keyPair.Value.MissionId);
                            hardConnectionMissionTotalWeight += keyPair.Value.Weight;
                            hardConnectionMissionsWeights.Add (hardConnectionMissionTotalWeight);
                            break;
                        }
                    }
                    break;

                // Each added id extends the cumulative weight list. For example, weights 4 then 6
                // give bounds 4 and 10, with a total of 10.
                case MissionCategoryEnum.Bubbles:  
                    switch (keyPair.Value.Difficulty) {
                    case MissionDifficultyEnum.Easy:
                        easyBubbleMissions.Add (keyPair.Value.MissionId);
                        easyBubbleMissionTotalWeight += keyPair.Value.Weight;
                        easyBubbleMissionsWeights.Add (easyBubbleMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Medium:
                        medBubbleMissions.Add (keyPair.Value.MissionId);
                        medBubbleMissionTotalWeight += keyPair.Value.Weight;
                        medBubbleMissionsWeights.Add (medBubbleMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Hard:
                        hardBubbleMissions.Add (keyPair.Value.MissionId);
                        hardBubbleMissionTotalWeight += keyPair.Value.Weight;
                        hardBubbleMissionsWeights.Add (hardBubbleMissionTotalWeight);
                        break;
                    }
                    break;

                case MissionCategoryEnum.Letters:  
                    switch (keyPair.Value.Difficulty) {
                    case MissionDifficultyEnum.Easy:
                        easyLetterMissions.Add (keyPair.Value.MissionId);
                        easyLetterMissionTotalWeight += keyPair.Value.Weight;
                        easyLetterMissionsWeights.Add (easyLetterMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Medium:
                        medLetterMissions.Add (keyPair.Value.MissionId);
                        medLetterMissionTotalWeight += keyPair.Value.Weight;
                        medLetterMissionsWeights.Add (medLetterMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Hard:
                        hardLetterMissions.Add (keyPair.Value.MissionId);
                        hardLetterMissionTotalWeight += keyPair.Value.Weight;
                        hardLetterMissionsWeights.Add (hardLetterMissionTotalWeight);
                        break;
                    }
                    break;

                case MissionCategoryEnum.Levels: 
                    switch (keyPair.Value.Difficulty) {
                    case MissionDifficultyEnum.Easy:
                        easyCategoryMissions.Add (keyPair.Value.MissionId);
                        easyCategoryMissionTotalWeight += keyPair.Value.Weight;
                        easyCategoryMissionsWeights.Add (easyCategoryMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Medium:
                        medCategoryMissions.Add (keyPair.Value.MissionId);
                        medCategoryMissionTotalWeight += keyPair.Value.Weight;
                        medCategoryMissionsWeights.Add (medCategoryMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Hard:
                        hardCategoryMissions.Add (keyPair.Value.MissionId);
                        hardCategoryMissionTotalWeight += keyPair.Value.Weight;
                        hardCategoryMissionsWeights.Add (hardCategoryMissionTotalWeight);
                        break;
                    }
                    break;

                case MissionCategoryEnum.Mastery: 
                    switch (keyPair.Value.Difficulty) {
                    case MissionDifficultyEnum.Easy:
                        easyMasteryMissions.Add (keyPair.Value.MissionId);
                        easyMasteryMissionTotalWeight += keyPair.Value.Weight;
                        easyMasteryMissionsWeights.Add (easyMasteryMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Medium:
                        medMasteryMissions.Add (keyPair.Value.MissionId);
                        medMasteryMissionTotalWeight += keyPair.Value.Weight;
                        medMasteryMissionsWeights.Add (medMasteryMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Hard:
                        hardMasteryMissions.Add (keyPair.Value.MissionId);
                        hardMasteryMissionTotalWeight += keyPair.Value.Weight;
                        hardMasteryMissionsWeights.Add (hardMasteryMissionTotalWeight);
                        break;
                    }
                    break;
                case MissionCategoryEnum.Supers: 
                    switch (keyPair.Value.Difficulty) {
                    case MissionDifficultyEnum.Easy:
                        easySuperMissions.Add (keyPair.Value.MissionId);
                        easySuperMissionTotalWeight += keyPair.Value.Weight;
                        easySuperMissionsWeights.Add (easySuperMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Medium:
                        medSuperMissions.Add (keyPair.Value.MissionId);
                        medSuperMissionTotalWeight += keyPair.Value.Weight;
                        medSuperMissionsWeights.Add (medSuperMissionTotalWeight);
                        break;

                    case MissionDifficultyEnum.Hard:
                        hardSuperMissions.Add (keyPair.Value.MissionId);
                        hardSuperMissionTotalWeight += keyPair.Value.Weight;
                        hardSuperMissionsWeights.Add (hardSuperMissionTotalWeight);
                        break;
                    }
                    break;
                }
            }

            // The roll below repeats until the save has at least MAX_ACTIVE_MISSIONS entries or is
            // filled from empty; each pass reshuffles the categories and re-rolls every bucket.
            bool foundEnoughMissions = false;
            do {
                // Starts from four slots, one of which is taken by the CompleteActiveMissions
                // mission added just below.
                int numMissions = MAX_ACTIVE_MISSIONS;        

                // if we don't have enough missions to randomly pick from add a default mission to take up
                // empty space.
                if (numMissions > m_missionsDict.Count) {
                    // With fewer definitions than four, the number of candidate slots shrinks to
                    // the definition count, so a small data file still yields one candidate per
                    // definition at most.
                    numMissions = m_missionsDict.Count;
                }

                // Cleared each pass, because a failed pass leaves behind candidates from its own
                // roll.
                possibleMissionIds.Clear ();
                // Always the first candidate; the merge branch later reads and removes
                // possibleMissionIds[0] on the assumption that this entry comes first.
                possibleMissionIds.Add (alwaysInStompDuty.MissionId);
                numMissions--;

                // Shuffling the category list in place is what makes slots 1 to 3 differ in
                // category from one set to the next.
                MiscUtils.ShuffleList (possibleCategories);
                MissionDifficultyEnum curDifficulty = MissionDifficultyEnum.Easy;
                // Loop index 0 fills slot 2 of the save list (slot 1 holds the fixed mission) and
                // takes Slot1Difficulty through the default case. Index 1 uses Slot2Difficulty and
                // index 2 uses Slot3Difficulty.
                for (int index = 0; index < numMissions; index++) {
                    switch (index) {
                    case 1:
                        MissionSlotConfig temp = m_slotConfigs [m_slotConfigIndex];
                        curDifficulty = temp.Slot2Difficulty;
                        break;

                    case 2:
                        MissionSlotConfig temp2 = m_slotConfigs [m_slotConfigIndex];
                        curDifficulty = temp2.Slot3Difficulty;
                        break;

                    default:
                        // Reached for index 0 and, if numMissions were ever larger, for any index
                        // above 2.
                        curDifficulty = m_slotConfigs [m_slotConfigIndex].Slot1Difficulty;
                        break;
                    }

                    // the resulting missions are random based on the array of possibel categories
                    LogIt.Jones ("Picking category = " + possibleCategories [index].ToString(),null);

                    // possibleCategories[index] is the category at this slot's position after
                    // shuffling, so slots 1 to 3 use three different categories.
                    switch (possibleCategories [index]) {

                    case MissionCategoryEnum.Bubbles:
                        switch (curDifficulty) {
                        case MissionDifficultyEnum.Easy:
                            possibleMissionIds.Add (GetRandomMissionId (easyBubbleMissions, easyBubbleMissionsWeights, easyBubbleMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Medium:
                            possibleMissionIds.Add (GetRandomMissionId (medBubbleMissions, medBubbleMissionsWeights,   medBubbleMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Hard:
                            possibleMissionIds.Add (GetRandomMissionId (hardBubbleMissions, hardBubbleMissionsWeights, hardBubbleMissionTotalWeight));
                            break;

                        }
                        break;

                    case MissionCategoryEnum.Letters:
                        switch (curDifficulty) {
                        case MissionDifficultyEnum.Easy:
                            possibleMissionIds.Add (GetRandomMissionId (easyLetterMissions, easyLetterMissionsWeights, easyLetterMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Medium:
                            possibleMissionIds.Add (GetRandomMissionId (medLetterMissions, medLetterMissionsWeights, medLetterMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Hard:
                            possibleMissionIds.Add (GetRandomMissionId (hardLetterMissions, hardLetterMissionsWeights, hardLetterMissionTotalWeight));
                            break;
                        }
                        break;

                    case MissionCategoryEnum.Levels:
                        switch (curDifficulty) {
                        case MissionDifficultyEnum.Easy:
                            possibleMissionIds.Add (GetRandomMissionId (easyCategoryMissions, easyCategoryMissionsWeights, easyCategoryMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Medium:
                            possibleMissionIds.Add (GetRandomMissionId (medCategoryMissions, medCategoryMissionsWeights, medCategoryMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Hard:
                            possibleMissionIds.Add (GetRandomMissionId (hardCategoryMissions, hardCategoryMissionsWeights, hardCategoryMissionTotalWeight));
                            break;
                        }
                        break;

                    case MissionCategoryEnum.Mastery:
                        switch (curDifficulty) {
                        case MissionDifficultyEnum.Easy:
                            possibleMissionIds.Add (GetRandomMissionId (easyMasteryMissions, easyMasteryMissionsWeights, easyMasteryMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Medium:
                            possibleMissionIds.Add (GetRandomMissionId (medMasteryMissions, medMasteryMissionsWeights, medMasteryMissionTotalWeight));
                            break;

                        case MissionDifficultyEnum.Hard:
                            possibleMissionIds.Add (GetRandomMissionId (hardMasteryMissions, hardMasteryMissionsWeights, hardMasteryMissionTotalWeight));
                            break;
                        }
                        break;

                    case MissionCategoryEnum.Social:
                        // A logged-in player gets a rolled social mission; anyone else gets the
                        // ConnectToFacebook mission, whatever the slot difficulty is.
                        if( MBZallaVanSocialService.Instance.isLoggedIn ) {
                            switch (curDifficulty) {
                            case MissionDifficultyEnum.Easy:
                                possibleMissionIds.Add (GetRandomMissionId (easyConnectionMissions, easyConnectionMissionsWeights, easyConnectionMissionTotalWeight));
                                break;
                                
                            case MissionDifficultyEnum.Medium:
                                possibleMissionIds.Add (GetRandomMissionId (medConnectionMissions, medConnectionMissionsWeights,   medConnectionMissionTotalWeight));
                                break;
                                
                            case MissionDifficultyEnum.Hard:
                                possibleMissionIds.Add (GetRandomMissionId (hardConnectionMissions, hardConnectionMissionsWeights, hardConnectionMissionTotalWeight));
                                break;
                                
                            }

                        } else {
                            // If the data has no ConnectToFacebook mission, this adds the default
                            // lookup result's id, which the ContainsKey checks below then skip.
                            possibleMissionIds.Add(alwaysInStompFacebook.MissionId);
                        }
                        break;

                    case MissionCategoryEnum.Supers:
                        switch (curDifficulty) {
                            case MissionDifficultyEnum.Easy:
                            possibleMissionIds.Add (GetRandomMissionId (easySuperMissions, easySuperMissionsWeights, easySuperMissionTotalWeight));
                            break;
                            
                        case MissionDifficultyEnum.Medium:
                            possibleMissionIds.Add (GetRandomMissionId (medSuperMissions, medSuperMissionsWeights, medSuperMissionTotalWeight));
                            break;
                            
                        case MissionDifficultyEnum.Hard:
                            possibleMissionIds.Add (GetRandomMissionId (hardSuperMissions, hardSuperMissionsWeights, hardSuperMissionTotalWeight));
                            break;
                            
                        }
                        break;
                    }
                }

                // if save data is not populated populate all of it
                if( SaveService.instance.playerData.UserMissionSaveData.Count == 0 ) {
                    // Only this first fill takes every candidate, skipping ids not in the
                    // dictionary, such as the 0 that GetRandomMissionId returns for an empty
                    // bucket. The pass counts as done even if fewer than four were added.
                    SaveService.instance.playerData.UserMissionSaveData.Clear();
                    for (int index = 0; index < possibleMissionIds.Count; index++) {
                        // Guards against candidate ids with no definition, so the dictionary
                        // indexer below never throws.
                        if( m_missionsDict.ContainsKey( possibleMissionIds[index] ) ) {
                            LogIt.Jones( GetMissionData( possibleMissionIds[index] ).ToString (),null );
                            MissionSaveData missionSaveData = MissionSaveData.GetDefault();
                            missionSaveData.AssignAsNewSave( m_missionsDict[possibleMissionIds[index]].MissionId, true );
                            SaveService.instance.playerData.UserMissionSaveData.Add( missionSaveData );
                        }
                    }
                    // An empty save ends the roll loop after one pass, whatever the number of
                    // entries added.
                    foundEnoughMissions = true;

                    // if we already have some missions in the data add missions as needed.
                } else {

                    // find out how many missions we need to add.
                    int remainingMissions = MAX_ACTIVE_MISSIONS - SaveService.instance.playerData.UserMissionSaveData.Count;
                    // The save already has entries, so only the missing slots are filled. New
                    // entries go to tempSaveData first and are committed only if every missing
                    // slot can be filled.
                    if( remainingMissions > 0 ) {

                        // Set when any saved mission already has the CompleteActiveMissions id.
                        bool foundStompDuty = false;
                        List<MissionSaveData> tempSaveData = new List<MissionSaveData>();

                        // check if our current missions has stomp duty
                        for (int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++) {
                            if (SaveService.instance.playerData.UserMissionSaveData [index].MissionId == alwaysInStompDuty.MissionId ) {
                                foundStompDuty = true;
                            }
                        }

                        // if our current missions are missing stomp duty add it.
                        if ( foundStompDuty == false && m_missionsDict.ContainsKey( possibleMissionIds[0] ) ) {
                            // Adds the CompleteActiveMissions mission from candidate 0 when the
                            // save lacks it, using up one missing slot.
                            LogIt.Jones( GetMissionData( possibleMissionIds[0]).ToString(),null );
                            MissionSaveData missionSaveData = MissionSaveData.GetDefault();
                            missionSaveData.AssignAsNewSave( m_missionsDict[possibleMissionIds[0]].MissionId, true );
                            tempSaveData.Add( missionSaveData );
                            remainingMissions--;
                        }
                        // Candidate 0 is removed whether or not it was used, so only the three
                        // category candidates remain for the matching step below.
                        possibleMissionIds.RemoveAt( 0 );

                        // If we are still missing missions we need to try to add them.
                        if (remainingMissions > 0) {

                            // look at current save data for missions and put the categories in a list
                            List<MissionCategoryEnum> userMissionCategories = new List<MissionCategoryEnum> ();
                            // Collects the categories already in the save, so new missions avoid
                            // them. Unknown ids give the default mission's category.
                            for (int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++) {
                                MissionData tempMissionData = GetMissionData (SaveService.instance.playerData.UserMissionSaveData [index].MissionId);
                                userMissionCategories.Add (tempMissionData.Category);
                            }

                            // get possible missions and shuffle
                            MiscUtils.ShuffleList (possibleMissionIds);

                            // add as many missions we need to reach 4 missions.
                            for (int missionsToAdd = remainingMissions, i = 0; i < missionsToAdd; i++) {
                                // For each missing slot, takes the first shuffled candidate whose
                                // category is not already in the save. Newly added missions are
                                // not added to userMissionCategories, so two additions in one pass
                                // are checked only against the saved categories.
                                for (int index = 0; index < possibleMissionIds.Count; index++) {

                                    // check the possible mission's category against current saved missions's.  Then add if none are found to match.
                                    MissionData comparedMission = GetMissionData (possibleMissionIds [index]);
                                    // Searches the whole category list; a single match rules the
                                    // candidate out.
                                    bool foundMatchingCategory = false;
                                    for (int y = 0; y < userMissionCategories.Count; y++) {
                                        if (comparedMission.Category == userMissionCategories [y]) {
                                            foundMatchingCategory = true;
                                        }
                                    }
                                    // A mission can be added only if its category is new to the
                                    // save and its id exists in the definitions.
                                    if (foundMatchingCategory == false && m_missionsDict.ContainsKey (possibleMissionIds [index])) {
                                        LogIt.Jones (GetMissionData (possibleMissionIds [index]).ToString (),null);
                                        MissionSaveData missionSaveData = MissionSaveData.GetDefault ();
                                        missionSaveData.AssignAsNewSave (m_missionsDict [possibleMissionIds [index]].MissionId, true);
                                        tempSaveData.Add (missionSaveData);
                                        remainingMissions--;
                                        // Removing the used candidate keeps it from being chosen
                                        // again for the next missing slot.
                                        possibleMissionIds.RemoveAt (index);
                                        // Pushing the index past the end stops the scan after one
                                        // mission is added for this slot.
                                        index = possibleMissionIds.Count + 5;
                                    }
                                }
                            }
                        }

                        // we found all the firstmissions we need then all the missions are complete, so copy the temp instances to the save data.
                        if (remainingMissions < 1) {
                            // Committed only when every missing slot was filled; on a partial
                            // result nothing is added and the roll starts over.
                            for (int index = 0; index < tempSaveData.Count; index++) {
                                SaveService.instance.playerData.UserMissionSaveData.Add (tempSaveData [index]);
                            }
                            // Ends the do-while loop; a failed pass instead loops back and rolls
                            // new candidates.
                            foundEnoughMissions = true;

                        // we failed to find enough missions for what we need in the save.
                        } else {
                            // No entries are written on this path, so the next pass again starts
                            // from the unchanged save.
                            LogIt.Jones ("Mission system failed to find replacement missions.  Trying again.",null);
                        }
                    } else {
                        // The save already holds four or more missions, so nothing is added and
                        // only the times and swap flag set above change.
                        foundEnoughMissions = true;

                    }
                

                }

            } while ( foundEnoughMissions == false );

            // reassign the stomp missions to be at position 0.
            if( SaveService.instance.playerData.UserMissionSaveData.Count > 0 ) {
                // Moves the CompleteActiveMissions entry to index 0 by swapping it with whatever
                // is there, so the UI order keeps it first even after merges add it at the end.
                for( int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++ ) {
                    MissionData tempMissionData = GetMissionData (SaveService.instance.playerData.UserMissionSaveData [index].MissionId);
                    // Index 0 is skipped because the fixed mission is already in place there.
                    if( index != 0 && tempMissionData.MissionId == alwaysInStompDuty.MissionId ) {

                        // Copies of both entries are written into the two swapped positions, so
                        // each slot gets its own instance.
                        MissionSaveData mDStomp = MissionSaveData.GetClone( SaveService.instance.playerData.UserMissionSaveData[index] );
                        SaveService.instance.playerData.UserMissionSaveData[index] = MissionSaveData.GetClone( SaveService.instance.playerData.UserMissionSaveData[0] );
                        SaveService.instance.playerData.UserMissionSaveData[0] = MissionSaveData.GetClone( mDStomp );

                    }
                }
            }

            LogIt.Jones("Mission system picked new missions.",null);
            // Saved at once instead of through SaveRequested, because the expiry and mission set
            // must persist even if the app closes right away.
            SaveService.instance.Save();

            // Raised only after the save, so listeners read the final mission list.
            if (NewMissionsPickedEvent != null) {
                NewMissionsPickedEvent.Invoke ();
            }

        }


        /// <summary>
        /// Function that move down possible missions until we find which one is the one we rolled on.
        /// </summary>
        int GetRandomMissionId(List<int> possibleIds, List<int> weightsOfIds, int totalWeight) {
            // Weighted pick. It rolls in [0, totalWeight) and returns the first id whose
            // cumulative bound is above the roll. For example, cumulative bounds 3, 8, 10 with a
            // roll of 5 give the second id. It returns 0 when the lists are empty or differ in
            // length.
            int pickedMissionId = 0;

            // data needs to be populated and valid
            if (possibleIds.Count == weightsOfIds.Count && possibleIds.Count > 0) {

                // totalWeight must equal the last cumulative bound; the buckets in PickNewMissions
                // and SwapMissionSlot build both values together to keep this true.
                int temp = Random.Range (0, totalWeight);
                for (int i = 0; i < possibleIds.Count; i++) {
                    // Bounds are tested in order, so a zero-weight entry (equal to the previous
                    // bound) can never be picked.
                    if (temp < weightsOfIds [i]) {
                        pickedMissionId = possibleIds [i];
                        // Moving i past the end stops the scan at the first bound that matches.
                        i = possibleIds.Count + 1;
                    }
                }

            } else {
                // Callers still get 0, which PickNewMissions filters out with ContainsKey.
                LogIt.Error (this, "Bad data for Random roll.");
            }

            return pickedMissionId;

        }

        /// <summary>
        /// Get mission data for a specific missionId
        /// </summary>
        public MissionData GetMissionData(int missionIdNum) {
            // Returns MissionData.GetDefault when the id is unknown. Callers, as in
            // PickNewMissions, test MissionId == -1 to spot that case.
            MissionData data = MissionData.GetDefault ();
            // The Count test only skips the lookup on an empty dictionary; ContainsKey alone
            // decides the result.
            if (m_missionsDict.Count > 0 && m_missionsDict.ContainsKey (missionIdNum)) {
                data = MissionData.GetClone (m_missionsDict [missionIdNum]);
            }
            return data;
        }

        /// <summary>
        /// Get reward data for a specific reward type
        /// </summary>
        public MissionRewardData GetRewardData(MissionRewardEnum rewardType) {
            // An unknown reward type returns MissionRewardData.GetDefault instead of failing.
            MissionRewardData data = MissionRewardData.GetDefault ();
            if (m_rewardsDict.Count > 0 && m_rewardsDict.ContainsKey (rewardType)) {
                data = MissionRewardData.GetClone (m_rewardsDict [rewardType]);
            }
            return data;
        }

        /// <summary>
        /// Function that looks up missions definitions for a specific mission type
        /// </summary>
        MissionData GetMissionDataForType(MissionTypeEnum missionType, MissionDifficultyEnum missionDifficulty = MissionDifficultyEnum.Easy) {
            // Returns the first definition that matches both type and difficulty. If there are
            // several, which one wins depends on dictionary enumeration order; with none, the
            // default is returned.
            MissionData foundData = MissionData.GetDefault ();

            if (m_missionsDict.Count > 0) {
                foreach (var keyPair in m_missionsDict) {
                    // Type alone is not enough; a mission of the right type but another difficulty
                    // is skipped.
                    if( keyPair.Value.Type == missionType) {
                        if( (keyPair.Value.Difficulty == missionDifficulty) ) {
                            foundData = MissionData.GetClone( keyPair.Value );
                            break;
                        }
                    }
                }
            }

            return foundData;
        }
            
        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        /// <param name="bubbleColor">Bubble color.</param>
        public void ReportBubblePopped( BubbleColorMask bubbleColor ) {

            // Every popped bubble counts toward PopOrDropAnyBubbles; one of the six listed colors
            // also counts toward its colour-specific type.
            ReportMissionProgress (MissionTypeEnum.PopOrDropAnyBubbles, 1);

            // A colour not listed here adds only to the any-bubble total.
            switch (bubbleColor) {
                
            case BubbleColorMask.BLUE:
                ReportMissionProgress (MissionTypeEnum.PopOrDropBlueBubbles, 1);
                break;
                
            case BubbleColorMask.GREEN:
                ReportMissionProgress (MissionTypeEnum.PopOrDropGreenBubbles, 1);
                break;
                
            case BubbleColorMask.PURPLE:
                ReportMissionProgress (MissionTypeEnum.PopOrDropPurpleBubbles, 1);
                break;
                
            case BubbleColorMask.RED:
                ReportMissionProgress (MissionTypeEnum.PopOrDropRedBubbles, 1);
                break;
                
            case BubbleColorMask.PINK:
                ReportMissionProgress (MissionTypeEnum.PopOrDropPinkBubbles, 1);
                break;
                
            case BubbleColorMask.YELLOW:
                ReportMissionProgress (MissionTypeEnum.PopOrDropYellowBubbles, 1);
                break;
                
            }

        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        /// <param name="bubbleColor">Bubble color.</param>
        public void ReportBubbleDropped( BubbleColorMask bubbleColor ) {

            // Dropped bubbles count toward the same pop-or-drop types as popped ones, so the two
            // kinds of mission share progress.
            ReportMissionProgress (MissionTypeEnum.PopOrDropAnyBubbles, 1);
            switch (bubbleColor) {

            case BubbleColorMask.BLUE:
                ReportMissionProgress (MissionTypeEnum.PopOrDropBlueBubbles, 1);
                break;

            case BubbleColorMask.GREEN:
                ReportMissionProgress (MissionTypeEnum.PopOrDropGreenBubbles, 1);
                break;

            case BubbleColorMask.PURPLE:
                ReportMissionProgress (MissionTypeEnum.PopOrDropPurpleBubbles, 1);
                break;

            case BubbleColorMask.RED:
                ReportMissionProgress (MissionTypeEnum.PopOrDropRedBubbles, 1);
                break;

            case BubbleColorMask.PINK:
                ReportMissionProgress (MissionTypeEnum.PopOrDropPinkBubbles, 1);
                break;

            case BubbleColorMask.YELLOW:
                ReportMissionProgress (MissionTypeEnum.PopOrDropYellowBubbles, 1);
                break;

            }

        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        /// <param name="whichLetter">Which letter.</param>
        public void ReportLetterCollected( int whichLetter ) {

            // whichLetter is compared as a character code; for example, 65 matches 'A' and counts
            // as a vowel. Only uppercase A–Z match.
            char[] vowels = new char[] {'A', 'E', 'I', 'O', 'U'};
            char[] consonants = new char[] {'B','C','D','F','G','H','J','K','L','M','N','P','Q','R','S','T','V','W','X','Y','Z'};

            // Every call counts toward CollectAnyLetters, even for a code that matches neither
            // array.
            ReportMissionProgress( MissionTypeEnum.CollectAnyLetters, 1 );
            for( int index = 0; index < vowels.Length; index++ ) {
                // The two arrays share no letters, so a letter adds at most one to either vowels
                // or consonants.
                if( vowels[index] == whichLetter ) {
                    ReportMissionProgress( MissionTypeEnum.CollectVowels, 1 );
                }
            }

            for( int index = 0; index < consonants.Length; index++ ) {
                if( consonants[index] == whichLetter ) {
                    ReportMissionProgress( MissionTypeEnum.CollectConsonants, 1 );
                }
            }
        
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        public void ReportScore( int score ) {
            // The whole score is added as progress, so one report can push a mission past its goal
            // in a single step.
            ReportMissionProgress( MissionTypeEnum.ScorePoints, score );
        }
            
        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        public void ReportLevelWon( ) {
            ReportMissionProgress( MissionTypeEnum.CompleteLevels, 1 );
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        /// <param name="howMany">How many.</param>
        public void ReportNewStarsWon( int howMany ) {
            ReportMissionProgress( MissionTypeEnum.EarnNewStars, howMany );
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        public void ReportUseSuper() {
            ReportMissionProgress (MissionTypeEnum.UseSupers, 1);
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        /// <param name="howMany">How many.</param>
        public void ReportHeartsSent( int howMany ) {
            ReportMissionProgress( MissionTypeEnum.SendHearts, howMany );
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        public void ReportConnectToFB() {
            ReportMissionProgress (MissionTypeEnum.ConnectToFacebook, 1);
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        public void ReportTreasureCollected() {
            ReportMissionProgress (MissionTypeEnum.CollectTreasures, 1);
        }

        /// <summary>
        /// A notifier that other classes can call into updating certain category of missions.
        /// </summary>
        public void ReportMissionCompleted() {
            ReportMissionProgress( MissionTypeEnum.CompleteActiveMissions, 1 );
        }




        /// <summary>
        /// Function goes through all user's missions save data and find missions that are the same missionType 
        /// and adds to the missionProgress.
        /// </summary>
        void ReportMissionProgress( MissionTypeEnum progressType, int amountOfProgress ) {

            // Progress is ignored while the system is locked or no missions are saved; nothing is
            // queued for later.
            if( IsUnlocked && SaveService.instance.playerData.UserMissionSaveData.Count > 0) {

                for( int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++ ) {
                    
                    // Works on a copy and writes the updated copy back to the same index.
                    MissionSaveData tempData = MissionSaveData.GetClone( SaveService.instance.playerData.UserMissionSaveData[index] );
                    MissionData missionData = GetMissionData( tempData.MissionId );

                    // ignore missions that are complete and only do mission that matches what we want to report.
                    if (tempData.Progress < missionData.Goal) {
                        // Every incomplete saved mission of the reported type gets the same
                        // amount. Two missions of the same type both advance.
                        if (missionData.Type == progressType) { 

                            // Progress can pass the goal. For example, progress 800 plus a score
                            // report of 500 against a goal of 1000 stores 1300.
                            tempData.Progress += amountOfProgress;
                            SaveService.instance.playerData.UserMissionSaveData[index] = MissionSaveData.GetClone (tempData);

                            // if progress is greater than goal then that mission is complete.
                            if (tempData.Progress >= missionData.Goal) {
                                // Completion sets the save flags once per mission, because a
                                // mission with Progress at or above Goal is skipped on later
                                // reports.
                                SaveService.instance.playerData.MissionCompletedFlag = true;
                                // if badge isn't permanetly on and we won a mission
                                if (SaveService.instance.playerData.EventTabBadgeIconStatus == false) {
                                    SaveService.instance.playerData.EventTabBadgeIconStatus = true;

                                }
                                // Records the completion as an analytics event with the mission
                                // id, reward details, minutes since start, progress and goal.
                                Sony.Analytics.Mission_Event(Sony.Effector.WON, tempData.MissionId, missionData.RewardType.ToString(), tempData.RewardQuantity+" "+tempData.RewardType.ToString(), tempData.MinsSinceStart, tempData.Progress, missionData.Goal);

                            }

                            // Uses the delayed save, so a burst of reports in one level is written
                            // once, about m_saveInterval seconds after the first.
                            SaveRequested = true;

                        }
                    }


                }
            }
        }



        /// <summary>
        /// The expiry is the next occurrence of the configured reset hour: today's if it is still
        /// ahead, else tomorrow's. For example, at 22:00 with a reset hour of 4, missions expire at
        /// 04:00 the next day, 6 hours later.
        /// </summary>
        long GenerateActiveMissionExpireTime() {

            // An hour equal to the reset hour counts as past. At 04:30 with a reset hour of 4,
            // current.Hour is not below 4, so the expiry is 04:00 the next day.
            System.DateTime current = ServerTime.GetCurrentServerDateTime ();

            // we make the active mission reset at the next occurrence of the configured reset hour
            System.DateTime local = current.Hour < GameConstants.ints["MISSION_SYSTEM_RESET_HOUR"] ? current : current.AddDays (1);

            // Create a DateTime object for the miussion reset time
            return new System.DateTime (local.Year, local.Month, local.Day, GameConstants.ints["MISSION_SYSTEM_RESET_HOUR"], 0, 0).Ticks;

        }

        /// <summary>
        /// Replaces one saved mission with a random mission of the same difficulty, once per
        /// mission set. It returns the new save entry, or MissionSaveData.GetDefault when the swap
        /// is refused or the slot is out of range.
        /// </summary>
        public MissionSaveData SwapMissionSlot( int slot ) {

            MissionSaveData returnValue = MissionSaveData.GetDefault();
            // The swap is allowed only while DidUserMakeASwapYet is false; PickNewMissions resets
            // it, and this method sets it after a swap.
            bool validSwap = !SaveService.instance.playerData.DidUserMakeASwapYet;

            // Only the upper bound of slot is checked here.
            if (validSwap && slot < SaveService.instance.playerData.UserMissionSaveData.Count) {
                int currentId = SaveService.instance.playerData.UserMissionSaveData [slot].MissionId;

                //find the type of mission we are replacing and grabbing a new one of the same difficulty.      
                MissionData curMissionData = GetMissionData (currentId);
                // Read before the slot is overwritten, so the analytics event records the
                // discarded mission's progress and time.
                MissionSaveData mS = SaveService.instance.playerData.UserMissionSaveData [slot];

                // Logs the replaced mission as discarded, with its reward details, minutes since
                // start, progress and goal.
                Sony.Analytics.Mission_Event (Sony.Effector.TRASHED, mS.MissionId, curMissionData.RewardType.ToString (), mS.RewardQuantity + " " + mS.RewardType.ToString (), mS.MinsSinceStart, mS.Progress, curMissionData.Goal);

                // Candidate pool, using the same cumulative weight layout as the buckets in
                // PickNewMissions.
                List<int> possibleMissionIds = new List<int> ();
                List<int> possibleMissionWeights = new List<int> ();
                int totalPossibleMissionWeights = 0;


                // Includes the category of the mission being replaced, so the replacement always
                // comes from a category the player doesn't currently hold.
                List<MissionCategoryEnum> userMissionCategories = new List<MissionCategoryEnum> ();
                for (int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++) {
                    int possibleId = SaveService.instance.playerData.UserMissionSaveData [index].MissionId;
                    MissionData possibleMissionData = GetMissionData (possibleId);
                    userMissionCategories.Add (possibleMissionData.Category);
                }

                // Candidates are every definition of the replaced mission's difficulty except
                // CompleteActiveMissions; the other rules are applied per roll below.
                foreach (var keyPair in m_missionsDict) {
                    if (keyPair.Value.Type != MissionTypeEnum.CompleteActiveMissions) {
                        if (keyPair.Value.Difficulty == curMissionData.Difficulty ) {
                            possibleMissionIds.Add (keyPair.Value.MissionId);
                            totalPossibleMissionWeights += keyPair.Value.Weight;
                            possibleMissionWeights.Add (totalPossibleMissionWeights);
                        }
                    }
                }

                // switch missions until it is not the one we already have but the same type and not the daily stomp duty
                bool isConnected = MBZallaVanSocialService.Instance.isLoggedIn;
                // The loop rolls from the same weighted pool until a candidate passes every rule
                // or the guard runs out.
                bool foundMission = false;
                bool foundEnoughMissions = false;
                // Keeps the last rolled id, so a value is always assigned after the loop.
                int newID = -1;
                // Allows up to 2000 rolls; with strict rules and a small pool, each roll may be
                // rejected.
                int crashGuard = 2000;
                do {
                    // Assumed valid each roll; any rule below can clear it.
                    foundEnoughMissions = true;
                    newID = GetRandomMissionId (possibleMissionIds, possibleMissionWeights, totalPossibleMissionWeights);
                    MissionData newMissionData = GetMissionData (newID);

                    // Rejects the current mission itself, and below, any mission of the same type.
                    if( currentId == newID ) {
                        foundEnoughMissions = false;
                    }

                    // A same-type mission with another id is also rejected, so the player always
                    // gets a different kind of task.
                    if (newMissionData.Type == curMissionData.Type) {
                        foundEnoughMissions = false;
                    }

                    if (newMissionData.Type == MissionTypeEnum.CompleteActiveMissions) {
                        foundEnoughMissions = false;
                    }

                    // make sure that if player is connected that they don't get that mission or if they are not connected that they don't get
                    // mission for sending heart.
                    if (isConnected == true && newMissionData.Type == MissionTypeEnum.ConnectToFacebook) {
                        foundEnoughMissions = false;
                    }

                    if (isConnected == false && newMissionData.Type == MissionTypeEnum.SendHearts) {
                        foundEnoughMissions = false;
                    }

                    // make sure the category is not already in use.
                    if (userMissionCategories.Count > 0) {
                        // Any category already among the saved missions rejects the candidate,
                        // including the one being replaced.
                        for( int index = 0; index < userMissionCategories.Count; index++ ) {
                                if( userMissionCategories[index] == newMissionData.Category ) {
                                    foundEnoughMissions = false;
                                }
                            }
                        }


                    // foundMission is the loop's exit condition; it is set only when the roll
                    // passes every rule.
                    if( foundEnoughMissions ) {
                        foundMission = true;
                    }
                    crashGuard--;
                } while (!foundMission && crashGuard > 0);


                // When the guard runs out, the last rolled id is still assigned below, even if it
                // broke a rule.
                if (crashGuard <= 0) {
                    // it shouldn't trigger this.
                    LogIt.Error (this, "crashGuard was triggered for SwapMissionSlot()");
                }

                // assign the new mission.
                returnValue.AssignAsNewSave (newID, true);
                // AssignAsNewSave gives the slot a fresh entry for the new id; a copy of it is
                // stored in the slot and the original is returned to the caller.
                SaveService.instance.playerData.UserMissionSaveData[slot] = MissionSaveData.GetClone (returnValue);
                // Uses up the swap for this mission set; CheckPlayerData restores the earlier
                // value after its forced swaps.
                SaveService.instance.playerData.DidUserMakeASwapYet = true;
                SaveService.instance.Save ();
            
            }

            // Callers can test the returned entry against GetDefault to tell a refused swap from a
            // real one.
            return returnValue;

        }


        /// <summary>
        /// Builds the fixed starting set: the CompleteActiveMissions mission followed by the three
        /// default type and difficulty pairs. It then overwrites the saved missions, saves, and
        /// raises NewMissionsPickedEvent.
        /// </summary>
        public void SetMissionsToDefault () {

            LogIt.Jones("Setting Missions to default missions.",null);
            List<int> missionIds = new List<int> ();
            // The CompleteActiveMissions mission goes first, in the same slot-0 position that
            // PickNewMissions uses.
            missionIds.Add (GetMissionDataForType (MissionTypeEnum.CompleteActiveMissions).MissionId);
            for( int index = 0; index < m_defaultMissionTypes.Count; index++ ) {
                // A logged-in player gets SendHearts at the same difficulty in place of the
                // ConnectToFacebook default.
                if( m_defaultMissionTypes[index] == MissionTypeEnum.ConnectToFacebook && MBZallaVanSocialService.Instance.isLoggedIn ) {
                    missionIds.Add(GetMissionDataForType(MissionTypeEnum.SendHearts, m_defaultMissionDifficulty[index]).MissionId);

                } else {
                    missionIds.Add( GetMissionDataForType( m_defaultMissionTypes[index], m_defaultMissionDifficulty[index] ).MissionId );
                }
            }

            // Clears the previous missions, so progress on them is lost.
            SaveService.instance.playerData.UserMissionSaveData.Clear ();
            for( int index = 0; index < missionIds.Count; index++ ) {
                LogIt.Jones( GetMissionData( missionIds[index] ).ToString (),null );
                MissionSaveData missionSaveData = MissionSaveData.GetDefault();
                // Precondition: the loaded data must hold a mission for every looked-up type and
                // difficulty; this dictionary indexer has no fallback for a missing id.
                missionSaveData.AssignAsNewSave( m_missionsDict[missionIds[index]].MissionId, true );
                SaveService.instance.playerData.UserMissionSaveData.Add( missionSaveData );
            }
            // Saved at once so the starting set persists before anything else runs.
            SaveService.instance.Save();
            if (NewMissionsPickedEvent != null) {
                NewMissionsPickedEvent.Invoke ();
            }
        }

        /// <summary>
        /// Update the active mission time in minutes.
        /// </summary>
        void UpdateActiveMissionTime() {

            // Adds frame time; one minute is counted each time the sum passes 60 seconds.
            m_activeMissionsTimer += Time.deltaTime;
            if( m_activeMissionsTimer > 60.0f ) {
                // Subtracting 60 keeps the remainder. For example, 60.4 s becomes 0.4 s instead of
                // 0, so the minutes stay accurate over time.
                m_activeMissionsTimer -= 60.0f;

                if (SaveService.instance.playerData.UserMissionSaveData.Count > 0) {

                    for( int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++ ) {
                        // Each entry is read, increased and written back to its index, so the
                        // updated count is stored in the list.
                        MissionSaveData tempData = SaveService.instance.playerData.UserMissionSaveData[index];
                        tempData.MinsSinceStart++;
                        SaveService.instance.playerData.UserMissionSaveData[index] = tempData;
                    }

                    // A minute tick uses the delayed save instead of writing at once.
                    SaveRequested = true;

                }
            }


        }
            

        /// <summary>
        /// Validate a default mission type and difficulty and store them into our system.
        ///
        /// Important! the index is needed because there are 3 default missions that we will need to check.
        /// </summary>
        /// <param name="missionType">Mission type.</param>
        /// <param name="missionDifficulty">Mission difficulty.</param>
        public void SwrveDefaultMissionsSync( string missionType, string missionDifficulty, int index ) {

            LogIt.Jones("MissionManager::SwrveDefaultMissionsSync(" + missionType + ", " +missionDifficulty + ", "+ index +"). Called.",null);

            // Applies a type and difficulty from strings to default slot index, which must be 0 to
            // 2 given the three default entries. It changes nothing if either string or the index
            // is invalid. The new values take effect the next time SetMissionsToDefault runs.
            bool isValidData = true;
            MissionDifficultyEnum tempDifficulty = MissionDifficultyEnum.Easy;
            MissionTypeEnum tempType = MissionTypeEnum.PopOrDropAnyBubbles;
            // Negative and too-large indexes are rejected before the index is used on the lists.
            if (index < m_defaultMissionTypes.Count && index >= 0 ) {


                // validate difficulty
                tempDifficulty = global::MiscUtils.ToEnum<MissionDifficultyEnum>(missionDifficulty, MissionDifficultyEnum.Easy);
                // ToEnum returns Easy both for "Easy" and for text it cannot parse. The text is
                // therefore checked against the name: "Medium" is accepted, while "Meduim" falls
                // back to Easy, fails this test and is rejected.
                if (tempDifficulty == MissionDifficultyEnum.Easy) {
                    if (missionDifficulty != MissionDifficultyEnum.Easy.ToString ()) {
                        LogIt.Jones("Invalid difficulty.",null);
                        isValidData = false;
                    }
                }

                // validate types
                tempType = global::MiscUtils.ToEnum<MissionTypeEnum>(missionType, MissionTypeEnum.PopOrDropAnyBubbles);
                // Same fallback check for the type: only the literal name "PopOrDropAnyBubbles"
                // may produce that value.
                if (tempType == MissionTypeEnum.PopOrDropAnyBubbles) {
                    if (missionType != MissionTypeEnum.PopOrDropAnyBubbles.ToString ()) {
                        LogIt.Jones("Invalid type.",null);
                        isValidData = false;
                    }
                }

            } else {
                LogIt.Jones("Index out of range.",null);
                isValidData = false;
            }

            // Both lists are updated together, so the type and difficulty at an index always come
            // from the same call.
            if (isValidData) {
                m_defaultMissionDifficulty[index] = tempDifficulty;
                m_defaultMissionTypes[index] = tempType;

            }
        }


        /// <summary>
        /// Stores copies of the current saved missions as a baseline; call it before play, then
        /// compare with GetSnapShotDifferences afterwards.
        /// </summary>
        public void CreateSnapShot() {
            
            // make empty
            m_snapShotData.Clear();

            // make a copy of current mdata for reference
            if( SaveService.instance.playerData.UserMissionSaveData.Count > 0) {
                // Entries are copied with GetClone, so later progress writes to the save do not
                // change the baseline.
                for (int index = 0; index < SaveService.instance.playerData.UserMissionSaveData.Count; index++) {
                    m_snapShotData.Add(MissionSaveData.GetClone(SaveService.instance.playerData.UserMissionSaveData[index]));
                }
            }
        }

        /// <summary>
        /// Returns the manager's own snapshot list, not a copy, so callers that change it change
        /// the baseline; an empty snapshot gives a new empty list.
        /// </summary>
        public List<MissionSaveData> GetSnapShot(){


            if (m_snapShotData.Count > 0)
                return m_snapShotData;
            else
                return new List<MissionSaveData>();
        }

        /// <summary>
        /// Lists the progress gained since CreateSnapShot, one entry for each mission whose
        /// progress changed. Missions replaced since the snapshot, or with no change, are left out.
        /// </summary>
        public List<MissionSaveData> GetSnapShotDifferences() {

            List<MissionSaveData> difference = new List<MissionSaveData>();

            // Without a snapshot there is no baseline, so the result is empty.
            if( m_snapShotData.Count > 0 ) {

                // Matches missions by id, so the comparison still works if the saved order changed
                // since the snapshot.
                for( int y = 0; y < SaveService.instance.playerData.UserMissionSaveData.Count; y++ ) {       
                    for( int i = 0; i < m_snapShotData.Count; i++ ) {
                        // Only a difference in progress counts; a mission whose minutes changed
                        // but whose progress did not is left out.
                        if( SaveService.instance.playerData.UserMissionSaveData[y].MissionId == m_snapShotData[i].MissionId ) {
                            if( SaveService.instance.playerData.UserMissionSaveData[y].Progress != m_snapShotData[i].Progress ) {
                                // The entry holds the progress delta. For example, snapshot
                                // progress 3 and current progress 7 give 4. The reward values
                                // passed here are fixed and do not come from the mission.
                                difference.Add( MissionSaveData.GetInstance( m_snapShotData[i].MissionId, 
                                    SaveService.instance.playerData.UserMissionSaveData[y].Progress - m_snapShotData[i].Progress,
                                    GenericRewardType.COINS, 0, true, 0 ) );
                            }
                        }
                    }
                }

            }
                

            // Entries follow the order of the saved missions.
            return difference;
        }


    }





}
