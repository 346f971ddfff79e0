/*
 * Shows one mission slot: its text, progress, reward art and icon, plus a countdown while the slot
 * is coming soon. SetData takes the save data and looks up the mission definition, and Open
 * redraws the slot through UpdateArt and then picks an animator state. A completed mission is
 * marked collected and saved, then after further delays it is removed from the player's saved
 * missions, reported to MissionManager, and its reward is handed out through
 * TriggerRewardPopupEvent with the slot index. The go button raises a navigation event by mission
 * type, and the swap button replaces the slot's mission and reopens it. Save writes are skipped
 * when SaveEnabled is false.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using QuameVio.Frameworks.Localization;


using System;


namespace QuameVio.ZallaVan
{
    public class MissionDisplayObject : MonoBehaviour
    {
        [System.Serializable]
        public struct RewardArtwork // Which reward... Which icon
        {
            public GenericRewardType RewardType; // the reward we want to give
            public GameObject Artwork; // the icon 
        }

        [SerializeField]
        Animator m_animator;
        [SerializeField]
        Text m_missionText;
        [SerializeField]
        Text m_goalText;
        [SerializeField]
        Text m_rewardText;
        [SerializeField]
        Image m_progressBar;
        /// <summary>
        /// UpdateArt activates the Artwork of each entry whose RewardType matches the saved reward
        /// type and hides the rest; entries with null Artwork are skipped there.
        /// </summary>
        [SerializeField]
        List<RewardArtwork> m_rewardArtwork;

        // To swap out the mission 
        [SerializeField]
        Button m_goButton; // to go to the respective win method 

        /// <summary>
        /// UpdateArt, SetFillAmountExternally and the go button read Goal and Type from here.
        /// </summary>
        MissionData m_myData = MissionData.GetDefault(); // defautlt data until config defines data
        /// <summary>
        /// Holds the slot's save data as returned by GetClone; ForceMyDataToSave writes it back
        /// into the player's saved list by matching MissionId.
        /// </summary>
        MissionSaveData m_mySaveData = MissionSaveData.GetDefault(); // default save data until something real loads up

        // how long until the missions refresh
        [SerializeField]
        Text m_timerText; // what shows off the countdown timer 
        [SerializeField]
        Button m_swapButton; // to trash the current mission and get a new one  -- only available until the user swaps out the first swap


        [SerializeField]
        Button m_debugWinButton;

        /// <summary>
        /// Set only through SetData; when true, Update drives the countdown text and Open plays
        /// ComingSoon instead of Empty for an empty slot.
        /// </summary>
        bool m_isComingSoon;
        public bool IsComingSoon { get { return m_isComingSoon; } private set { m_isComingSoon = value; } }

        /// <summary>
        /// Slot index passed to SwapMissionSlot and sent along with TriggerRewardPopupEvent.
        /// </summary>
        int m_myIndex = 0;
        public int MyIndex { get { return m_myIndex; } set { m_myIndex = value; } }

        /// <summary>
        /// When false, UpdateArt does not reload from saved data, and neither the reward sequence
        /// nor ForceMyDataToSave touches or saves the player's mission list.
        /// </summary>
        bool m_saveEnabled = true;
        public bool SaveEnabled { get { return m_saveEnabled; } set { m_saveEnabled = value; } }

        public event Action<GenericRewardJSONList, int> TriggerRewardPopupEvent;
        public event Action ReturnToSagaMapEvent;
        public event Action OpenInboxEvent;
        public event Action OpenTreasureChestEvent;

        [SerializeField]
        GameObject m_iconSpawnGO;
        /// <summary>
        /// SpawnMissionIcon instantiates, under m_iconSpawnGO, the Artwork of the first entry whose
        /// MissionType equals the current mission type.
        /// </summary>
        [SerializeField]
        List<MissionIconArtwork> m_missionIconArtwork;
        /// <summary>
        /// The single live icon clone; DeSpawnMissionIcon destroys it before each respawn and on
        /// disable.
        /// </summary>
        GameObject m_missionIconInstance;

        [System.Serializable]
        public struct MissionIconArtwork
        {
            public MissionTypeEnum MissionType;
            public GameObject Artwork;
        }

        #region Unity methods

        /// <summary>
        /// Listeners are added here and removed in OnDisable, so re-enabling does not stack
        /// handlers; the debug button is hidden on every enable.
        /// </summary>
        void OnEnable()
        {
            if (m_goButton)
            {
                m_goButton.onClick.AddListener(HandleGoButtonClicked);
            }
            if (m_swapButton)
            {
                m_swapButton.onClick.AddListener(HandleSwapButtonClicked);
            }
            if (m_debugWinButton)
            {
                m_debugWinButton.onClick.AddListener(DebugWinButtonClicked);
                m_debugWinButton.gameObject.SetActive(false);
            }
        }

        void OnDisable()
        {
           
            if (m_goButton)
            {
                m_goButton.onClick.RemoveListener(HandleGoButtonClicked);
            }
            if (m_swapButton)
            {
                m_swapButton.onClick.RemoveListener(HandleSwapButtonClicked);
            }
            if (m_debugWinButton)
            {
                m_debugWinButton.onClick.RemoveListener(DebugWinButtonClicked);
            }
            // Disabling also destroys the spawned mission icon; the next UpdateArt with a valid
            // mission spawns it again.
            DeSpawnMissionIcon();
        }

        /// <summary>
        /// Runs every frame: refreshes the countdown only for coming-soon slots that have a timer
        /// label, and shows the swap button only until the player's first swap.
        /// </summary>
        void Update()
        {
            if (m_timerText && IsComingSoon)
            {
                TimeSpan countdown = MissionManager.Instance.GetTimeLeftForCurrentMissions;
                // Minutes are rounded, e.g. 125.4 minutes become 125, which is over 60 and shows
                // as "2h 5m".
                int mins = Mathf.RoundToInt((float)countdown.TotalMinutes);
                if (mins > 60)
                {
                    int hours = mins / 60;
                    int missingMins = mins - (60 * hours);
                    m_timerText.text = hours.ToString() + "h " + missingMins.ToString() +"m";
                }
                else
                {
                    // At 60 rounded minutes or fewer the text switches to minutes and seconds:
                    // 45.6 minutes is 2736 s, shown as "45m 36s"; exactly 60 minutes shows as "60m
                    // 0s".
                    int timeLeftSeconds = Mathf.RoundToInt((float)countdown.TotalSeconds);
                    if (timeLeftSeconds > 60)
                    {
                        int minSmall = timeLeftSeconds / 60;
                        int missingSecs = timeLeftSeconds - (60 * minSmall);
                        m_timerText.text = minSmall.ToString() + "m " + missingSecs.ToString() + "s";
                    }
                    else
                    {
                        // At 60 seconds or fewer, e.g. 42 s, the text is "0m 42s".
                        m_timerText.text = "0m " + timeLeftSeconds.ToString() + "s";
                    }
                }
            }
            if (m_swapButton)
            {
                m_swapButton.gameObject.SetActive(!SaveService.instance.playerData.DidUserMakeASwapYet);
            }
            

        }
        #endregion
        /// <summary>
        /// Stores the caller's save data and its mission definition, falls back to defaults when
        /// they do not describe the same mission or the id is negative, then redraws. It plays no
        /// animation; Open does that.
        /// </summary>
        public void SetData(MissionSaveData data, bool isComingSoon, int myindex, bool saveEnabled = true)
        {
            SaveEnabled = saveEnabled;
            
            m_mySaveData = MissionSaveData.GetClone(data);
            m_myData = MissionManager.Instance.GetMissionData(data.MissionId);
            // An id mismatch means the lookup did not return this mission, so both halves are
            // reset together to keep them consistent.
            if (m_mySaveData.MissionId != m_myData.MissionId || data.MissionId < 0)
            {
                m_myData = MissionData.GetDefault();
                m_mySaveData = MissionSaveData.GetDefault();
            }
            
            IsComingSoon = isComingSoon;
            MyIndex = myindex;
            UpdateArt();
        }
        /// <summary>
        /// Draws either the empty state, when either id is negative, or the full mission: text,
        /// progress against goal, reward amount, bar fill, reward icon and mission icon.
        /// </summary>
        void UpdateArt()
        {
            
            if (m_myData.MissionId < 0 || m_mySaveData.MissionId < 0)
            {
                // Default state ivar to be empty and not loaded

                DeSpawnMissionIcon();

                m_missionText.text = string.Empty;
                m_goalText.text = string.Empty;
                m_rewardText.text = string.Empty;
                m_progressBar.fillAmount = 0f;
                for(int i = 0; i < m_rewardArtwork.Count; i++)
                {
                    m_rewardArtwork[i].Artwork.SetActive(false);
                }
            }
            else
            {
                // With saving on, the local data is first refreshed from the player's saved entry
                // with the same MissionId, so progress stored there is shown; the definition is
                // looked up again afterwards.
                if (SaveEnabled && SaveService.instance.playerData.UserMissionSaveData.Count > 0)
                {
                    for (int i = 0; i < SaveService.instance.playerData.UserMissionSaveData.Count; i++)
                    {
                        if (SaveService.instance.playerData.UserMissionSaveData[i].MissionId == m_mySaveData.MissionId)
                        {
                            m_mySaveData = MissionSaveData.GetClone(SaveService.instance.playerData.UserMissionSaveData[i]);
                            // Setting i past Count ends the loop at the first match.
                            i = SaveService.instance.playerData.UserMissionSaveData.Count + 1;
                        }
                    }
                    m_myData = MissionManager.Instance.GetMissionData(m_mySaveData.MissionId);
                }

                m_missionText.text = GetLocalizationKey();
                // e.g. progress 7 and goal 20 give "7 / 20" here and a bar fill of 0.35 below.
                m_goalText.text = m_mySaveData.Progress.ToString() + " / " + m_myData.Goal.ToString();
                m_rewardText.text = "+" +m_mySaveData.RewardQuantity.ToString();
                m_progressBar.fillAmount = (float)m_mySaveData.Progress / (float)m_myData.Goal;
                for (int i = 0; i < m_rewardArtwork.Count; i++)
                {
                    if (m_rewardArtwork[i].Artwork != null)
                    {
                        if (m_mySaveData.RewardType == m_rewardArtwork[i].RewardType)
                        {
                            m_rewardArtwork[i].Artwork.SetActive(true);
                        }
                        else
                        {
                            m_rewardArtwork[i].Artwork.SetActive(false);
                        }
                    }
                }
                SpawnMissionIcon();
            }
        }

        /// <summary>
        /// Lets a caller animate the bar without changing saved data; the fraction is clamped to
        /// 0..1 and the goal text is derived from it, e.g. 0.5 with goal 20 shows "10 / 20" and 1.3
        /// shows "20 / 20".
        /// </summary>
        public void SetFillAmountExternally(float percent)
        {
            m_progressBar.fillAmount = Mathf.Clamp01(percent);
            m_goalText.text = Mathf.RoundToInt(m_progressBar.fillAmount * m_myData.Goal).ToString() + " / " + m_myData.Goal.ToString();
           
        }

        #region Animator stuff
        /// <summary>
        /// Redraws first so the state checks below see the refreshed save data. A slot with a
        /// negative id or progress plays ComingSoon or Empty; a complete mission starts the reward
        /// sequence; an ongoing one gets no animation call.
        /// </summary>
        public void Open()
        {
            // No animations for open yet... just update the art
            UpdateArt(); // move this down if we add animations
            if (m_mySaveData.MissionId < 0 || m_mySaveData.Progress < 0) // not completed yet or available yet. no anim needed
            {
                if (IsComingSoon)
                {
                    StartCoroutine(PlayAniamtion("ComingSoon"));
                }
                else
                {
                    StartCoroutine(PlayAniamtion("Empty"));
                }
            }
            else
            {
                if (m_mySaveData.IsMissionComplete()) // if the mission is complete, show that they can claim their reward.
                {
                    StartCoroutine(WaitThenTriggerRewardSequence());
                    
                }
            }
           
        }

        /// <summary>
        /// After 1 s, plays Completed and schedules the reward for 1.8 s later, so the reward
        /// arrives about 2.8 s after Open; CollectedReward is set and saved right away, before that
        /// delayed step removes the entry.
        /// </summary>
        IEnumerator WaitThenTriggerRewardSequence()
        {
            yield return new WaitForSeconds(1f);
            StartCoroutine(PlayAniamtion("Completed"));
            StartCoroutine(TriggerRewardSequence(1.8f));
            m_mySaveData.CollectedReward = true;
            ForceMyDataToSave();
            
        }
        public void Close()
        {
        }

        /// <summary>
        /// The reward is read from the local data before the saved entry is removed, so it is still
        /// available for the popup event.
        /// </summary>
        IEnumerator TriggerRewardSequence(float delay)
        {

            yield return new WaitForSeconds(delay);


            GenericRewardJSONList reward = m_mySaveData.GetRewardAsGenericReward();

            // time to throw out this mission data, it has been completed and we are getting the reward 
            if (SaveEnabled && SaveService.instance.playerData.UserMissionSaveData.Count > 0)
            {
                // Walks backwards so RemoveAt does not skip entries; every entry with this
                // MissionId is logged to analytics with its saved progress and definition goal,
                // then removed.
                for (int i = SaveService.instance.playerData.UserMissionSaveData.Count-1; i >= 0; i--)
                {
                    if (SaveService.instance.playerData.UserMissionSaveData[i].MissionId == m_mySaveData.MissionId)
                    {
                        MissionSaveData msd = MissionSaveData.GetClone(SaveService.instance.playerData.UserMissionSaveData[i]);
                        MissionData md = MissionManager.Instance.GetMissionData(msd.MissionId);
                        Sony.Analytics.Mission_Event(Sony.Effector.REWARDED, msd.MissionId, md.RewardType.ToString(), msd.RewardQuantity.ToString() + " "+msd.RewardType.ToString(), msd.MinsSinceStart, msd.Progress, md.Goal);
                        SaveService.instance.playerData.UserMissionSaveData.RemoveAt(i); // remove this one        
                    }
                }
                // A single save runs after all removals.
                SaveService.instance.Save();
            }

            // MissionManager is told of the completion even when SaveEnabled is false.
            MissionManager.Instance.ReportMissionCompleted();
            
            if (TriggerRewardPopupEvent != null)
            {
                TriggerRewardPopupEvent(reward, MyIndex);
            }
        }

        // Localization for the description of the mission
        /// <summary>
        /// Missions strings have to be unique because of the int reference... for heart accpets and heart sends, etc...
        /// </summary>
        /// <returns></returns>
        string GetLocalizationKey()
        {
            // Returns finished display text rather than a key: each mission type's localized
            // template is formatted with Goal as its first argument; one type uses its text
            // unformatted, and an unknown type yields the literal "Mission".
            switch (m_myData.Type)
            {
                case MissionTypeEnum.PopOrDropAnyBubbles:
                    return string.Format(Localization.GetText("Mission - PopBubbles"), m_myData.Goal);
                case MissionTypeEnum.PopOrDropRedBubbles:
                    return string.Format(Localization.GetText("Mission - PopRed"), m_myData.Goal);
                case MissionTypeEnum.PopOrDropBlueBubbles:
                    return string.Format(Localization.GetText("Mission - PopBlue"), m_myData.Goal);
                case MissionTypeEnum.PopOrDropGreenBubbles:
                    return string.Format(Localization.GetText("Mission - PopGreen"), m_myData.Goal);
                case MissionTypeEnum.PopOrDropYellowBubbles:
                    return string.Format(Localization.GetText("Mission - PopYellow"), m_myData.Goal);
                case MissionTypeEnum.PopOrDropPurpleBubbles:
                    return string.Format(Localization.GetText("Mission - PopPurple"), m_myData.Goal);
                case MissionTypeEnum.PopOrDropPinkBubbles:
                    return string.Format(Localization.GetText("Mission - PopPink"), m_myData.Goal);
                case MissionTypeEnum.CollectAnyLetters:
                    return string.Format(Localization.GetText("Mission - Letters"), m_myData.Goal);
                case MissionTypeEnum.CollectVowels:
                    return string.Format(Localization.GetText("Mission - Vowels"), m_myData.Goal);
                case MissionTypeEnum.CollectConsonants:
                    return string.Format(Localization.GetText("Mission - Consonants"), m_myData.Goal);
                case MissionTypeEnum.ScorePoints:
                    return string.Format(Localization.GetText("Mission - Points"), m_myData.Goal);
                case MissionTypeEnum.CompleteLevels:
                    return string.Format(Localization.GetText("Mission - Win"), m_myData.Goal);
                case MissionTypeEnum.EarnNewStars:
                    return string.Format(Localization.GetText("Mission - Stars"), m_myData.Goal);
                case MissionTypeEnum.UseSupers:
                    return string.Format(Localization.GetText("Mission - SpinWheel"), m_myData.Goal);
                case MissionTypeEnum.SendHearts:
                    return string.Format(Localization.GetText("Mission - Hearts"), m_myData.Goal);
                case MissionTypeEnum.ConnectToFacebook:
                    return Localization.GetText("Mission - FacebookConnect");
                case MissionTypeEnum.CollectTreasures:
                    return string.Format(Localization.GetText("Mission - CollectTreasures"), m_myData.Goal);
                case MissionTypeEnum.CompleteActiveMissions:
                    return string.Format(Localization.GetText("CompleteMissions - Text"), m_myData.Goal);
                default:
                    return "Mission";
            }
        }

        /// <summary>
        /// Overwrites the first saved entry with the same MissionId with a clone of the local data
        /// and saves; if no entry matches, Save still runs with the list unchanged.
        /// </summary>
        void ForceMyDataToSave()
        {
            if (SaveEnabled && SaveService.instance.playerData.UserMissionSaveData.Count > 0)
            {
                for (int i = 0; i < SaveService.instance.playerData.UserMissionSaveData.Count; i++)
                {
                    if (SaveService.instance.playerData.UserMissionSaveData[i].MissionId == m_mySaveData.MissionId)
                    {
                        SaveService.instance.playerData.UserMissionSaveData[i] = MissionSaveData.GetClone(m_mySaveData);
                        i = SaveService.instance.playerData.UserMissionSaveData.Count + 1;
                    }
                }

                SaveService.instance.Save();
            }
        }
        #endregion

        #region Buttons and Button Methods
        /// <summary>
        /// Routes by mission type: play-related types raise ReturnToSagaMapEvent, the heart and
        /// account types raise OpenInboxEvent, CollectTreasures raises OpenTreasureChestEvent, and
        /// any other type, such as CompleteActiveMissions, does nothing.
        /// </summary>
        void HandleGoButtonClicked()
        {
            switch (m_myData.Type)
            {
                // these take the user off that screen and onto the sagamap
                case MissionTypeEnum.PopOrDropAnyBubbles:
                case MissionTypeEnum.PopOrDropRedBubbles:
                case MissionTypeEnum.PopOrDropBlueBubbles:
                case MissionTypeEnum.PopOrDropGreenBubbles:
                case MissionTypeEnum.PopOrDropYellowBubbles:
                case MissionTypeEnum.PopOrDropPurpleBubbles:
                case MissionTypeEnum.PopOrDropPinkBubbles:
                case MissionTypeEnum.CollectAnyLetters:
                case MissionTypeEnum.CollectVowels:
                case MissionTypeEnum.CollectConsonants:
                case MissionTypeEnum.ScorePoints:
                case MissionTypeEnum.CompleteLevels:
                case MissionTypeEnum.EarnNewStars:
                case MissionTypeEnum.UseSupers:
                    if(ReturnToSagaMapEvent != null)
                    {
                        ReturnToSagaMapEvent();
                    }
                    
                    break;
                case MissionTypeEnum.SendHearts:
                case MissionTypeEnum.ConnectToFacebook:
                    if(OpenInboxEvent != null)
                    {
                        OpenInboxEvent();
                    }
                    break;
                case MissionTypeEnum.CollectTreasures:
                    if (OpenTreasureChestEvent != null)
                    {
                        OpenTreasureChestEvent();

                    }
                    break;
            }
        }

        /// <summary>
        /// The Trashed animation is applied at once since it has no delay; the slot's save data is
        /// replaced by the manager's new mission for this index, and the redraw waits for
        /// WaitTheReOpen.
        /// </summary>
        void HandleSwapButtonClicked()
        {
            // Trigger trashed animation
            StartCoroutine(PlayAniamtion("Trashed"));
            // throw away our current data
            m_mySaveData = MissionSaveData.GetClone(MissionManager.Instance.SwapMissionSlot(MyIndex));
            StartCoroutine(WaitTheReOpen());


        }
        /// <summary>
        /// After 1.2 s, clears Trashed itself, because Open plays no animation for an ongoing
        /// mission and would otherwise leave that state set, then redraws and animates through
        /// Open.
        /// </summary>
        IEnumerator WaitTheReOpen()
        {
            yield return new WaitForSeconds(1.2f);
            m_animator.SetBool("Trashed", false);
            Open();
        }
        /// <summary>
        /// Clears all four state bools, then sets the chosen one. With no delay it finishes before
        /// its first yield, so StartCoroutine applies it immediately; with a delay it waits,
        /// clears, waits for the end of the frame and then sets, leaving the animator with no state
        /// set in between.
        /// </summary>
        IEnumerator PlayAniamtion(string whichOne, float delay = 0)
        {
            if (delay > 0)
            {
                yield return new WaitForSeconds(delay);
            }
            string[] animationsNames = new string[4] { "Completed", "Trashed", "Empty", "ComingSoon" };

            foreach (string item in animationsNames)
            {
                m_animator.SetBool(item, false);
            }
            if (delay > 0)
            {
                yield return new WaitForEndOfFrame();
            }
            m_animator.SetBool(whichOne, true);
            yield break;
        }

        void DebugWinButtonClicked()
        {
        }
        #endregion

        /// <summary>
        /// Destroys the old icon first, so at most one icon exists; nothing is spawned if the list
        /// or the spawn parent is missing, or if no entry matches the type.
        /// </summary>
        void SpawnMissionIcon()
        {
            DeSpawnMissionIcon();

            if (m_missionIconArtwork != null && m_missionIconArtwork.Count > 0 && m_iconSpawnGO != null)
            {
                for (int i = 0; i < m_missionIconArtwork.Count; i++)
                {
                    if (m_missionIconArtwork[i].MissionType == m_myData.Type)
                    {
                        m_missionIconInstance = GameObject.Instantiate(m_missionIconArtwork[i].Artwork) as GameObject;
                        // Passing false keeps the prefab's local transform values relative to the
                        // new parent.
                        m_missionIconInstance.transform.SetParent(m_iconSpawnGO.transform, false); // just for scaling
                        i = m_missionIconArtwork.Count + 1; // end for loop
                    }
                }
            }
        }

        void DeSpawnMissionIcon()
        {
            if (m_missionIconInstance != null)
            {
                Destroy(m_missionIconInstance);
                m_missionIconInstance = null;
            }
        }

    }
}
