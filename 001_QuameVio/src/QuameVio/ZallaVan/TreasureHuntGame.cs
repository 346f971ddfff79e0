/*
 * Variant of the regular game that awards a level's treasure on a three-star win and shows the
 * matching reward popups. Win runs first: it records the treasure in player data, saves, and sends
 * an analytics event. It then opens the treasure popup before the base win flow continues. That
 * base flow calls the GetWinPopup and OpenOtherPopups overrides, which choose the treasure win
 * popup and may stack a collection-complete popup when the world's set becomes complete.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan {
    /// Modifications for TreasureHunt game
    public class TreasureHuntGame : RegularGame {
        // public members
        public string treasureCollected { get; protected set; }

        // Private members
        private bool m_wonATreasure = false;
        private bool m_goToNextLevel = true;

        /// <summary>
        /// Uses the mission variant of the win popup when the mission snapshot shows any change
        /// since it was taken.
        /// </summary>
        protected override WinPopup GetWinPopup() {
            List<MissionSaveData> missionDifferences = MissionManager.Instance.GetSnapShotDifferences();
            if (missionDifferences.Count > 0) {
                return popupService.GetPopup<WinPopup>("TreasureWinPopupMissions");    
            }
            
            return popupService.GetPopup<WinPopup>("TreasureWinPopup");
        }

        private void HandleTreasureReward() {
            if (m_wonATreasure) {
                OpenTreasurePopup();
            }
        }

        /// <summary>
        /// The collection popup is shown only on a first clear of the level that also earned a
        /// treasure, and only once every treasure in the level's world is owned.
        /// </summary>
        protected override void OpenOtherPopups() {
            base.OpenOtherPopups();
            string[] removedInvalidTreasures = m_treasureHuntItemDatabase.RemoveInvalidTreasures(saveService.playerData.GetTreasures());
            int worldIndex = LocalLevelDatabase.GetWorldIndex(levelIndex);
            if (!hasBeatenBefore && HasCollectedAllTreasuresInWorld(worldIndex) && m_wonATreasure == true) {
                OpenCollectionRewardPopup(worldIndex);
            }
        }

        /// <summary>
        /// Rolls a random reward from the customizable treasure chest table and grants it
        /// immediately, before the popup is even opened. The coin amount is shown as the popup
        /// label and the level's treasure data as the earned item.
        /// </summary>
        protected virtual void OpenTreasurePopup() {
            MissionManager.Instance.ReportTreasureCollected();

            TreasureRewardPopup popup = popupService.GetPopup<TreasureRewardPopup>("TreasureRewardPopup");
            popup.ConfirmEvent += OnTreasureButtonClicked;

            // set prizes
            GenericRewardJSONList rewards = GenericRewardJSONList.PerformRandomRoll(GameConstants.customizedRewards["TREASURE_CHEST_ITEM_REWARD_CUSTOMIZABLE"], true);
            popup.SetAdditionalNonCoinRewards(rewards);
            GenericRewardManager.GivePlayerRewards(rewards);

            popup.prizeLabel = string.Empty + rewards.coins;

            TreasureData treasureEarned = m_treasureHuntItemDatabase.GetTreasureData(levelIndex);
            popup.treasureEarned = treasureEarned;

            popupService.OpenPopup(popup);
        }

        protected virtual void OnTreasureButtonClicked() {
            CloseTreasurePopup();
        }

        /// <summary>
        /// Removes the confirm handler added in OpenTreasurePopup so a later open does not fire it
        /// twice.
        /// </summary>
        protected virtual void CloseTreasurePopup() {
            TreasureRewardPopup popup = popupService.GetPopup<TreasureRewardPopup>("TreasureRewardPopup");
            popup.ConfirmEvent -= OnTreasureButtonClicked;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Stacks rather than opens, so the popup sits above whatever popup is already showing.
        /// </summary>
        private void OpenCollectionRewardPopup(int worldIndex) {
            CollectionCompletePopup popup = popupService.GetPopup<CollectionCompletePopup>("CollectionRewardFTUE");
            popup.SetWorldName(levelManager.localLevelDatabase.GetWorldSettings(worldIndex).worldName);
            popup.ConfirmEvent += OnCollectionRewardPopupConfirmClicked;
            popupService.StackPopup(popup);
        }

        private void OnCollectionRewardPopupConfirmClicked() {
            CloseCollectionRewardPopup();
        }

        /// <summary>
        /// Looks the popup up again by the same key it was opened with, as a ConfirmPopup, to
        /// unhook the confirm handler and close it.
        /// </summary>
        private void CloseCollectionRewardPopup() {
            ConfirmPopup popup = popupService.GetPopup<ConfirmPopup>("CollectionRewardFTUE");
            popup.ConfirmEvent -= OnCollectionRewardPopupConfirmClicked;
            popupService.ClosePopup(popup);
        }

        /// <summary>
        /// Returns true at the first check only if every treasure in the world is owned; an empty
        /// treasure list also counts as complete.
        /// </summary>
        private bool HasCollectedAllTreasuresInWorld(int worldIndex) {
            TreasureData[] treasures = m_treasureHuntItemDatabase.GetTreasures(worldIndex);
            bool hasCollectedAll = true;
            foreach (TreasureData treasureData in treasures) {
                if (!saveService.playerData.HasTreasure(treasureData.treasureId)) {
                    hasCollectedAll = false;
                    break;
                }
            }
            return hasCollectedAll;
        }

        /// <summary>
        /// The award is skipped in testing and when any needed data is missing, logging an error
        /// instead. A treasure counts only if it is not yet owned and the level ended with exactly
        /// 3 stars.
        /// </summary>
        protected override void Win() {
            // Adding new treasure
            if (!isTesting) {
                if (m_treasureHuntItemDatabase == null) {
                    LogIt.Error(this, "null m_treasureHuntItemDatabase");
                } else {
                    TreasureData currentLevelTreasureData = m_treasureHuntItemDatabase.GetTreasureData(levelIndex);
                    string currentLevelTreasureID = currentLevelTreasureData == null ? null : currentLevelTreasureData.treasureId;
                    if (string.IsNullOrEmpty(currentLevelTreasureID)) {
                        LogIt.Error(this, "missing treasureId");
                    } else if (saveService == null || saveService.playerData == null) {
                        LogIt.Error(this, "saveService or playerData is null. saveService is null: " + (saveService == null));
                    } else if (bubbleShooter == null) {
                        LogIt.Error(this, "null bubbleShooter");
                    } else {
                        if (!saveService.playerData.HasTreasure(currentLevelTreasureID) && bubbleShooter.stars == 3) {
                            m_wonATreasure = true;
                            saveService.playerData.AddTreasure(currentLevelTreasureID);
                            saveService.Save();

                            var data = new Dictionary<string, object>();
                            string treasureName = currentLevelTreasureData == null ? string.Empty : currentLevelTreasureData.name;
                            if (!string.IsNullOrEmpty(treasureName)) {
                                treasureName = treasureName.Replace(" ", string.Empty);
                            }
                            // The event name is the one-based level number joined to the treasure
                            // name with spaces removed, e.g. level index 4 with "Gold Ring" gives
                            // "5_GoldRing".
                            string customEventName = (levelIndex + 1) + "_" + treasureName;
                            data.Add("itemName", customEventName);
                            Sony.Analytics.Custom_Event("treasureItemEarned", data);
                                
                            // Stores the UTC time of the award and the one-based level number in
                            // PlayerPrefs.
                            PlayerPrefs.SetString(Sony.Analytics.TREASURE_PREF_TIMESTAMP, DateTime.UtcNow.ToString());
                            PlayerPrefs.SetInt(Sony.Analytics.TREASURE_PREF_LEVELNUM, levelIndex + 1);
                        }
                    }
                }
            }
            // Must run before base.Win so m_wonATreasure, set above, decides whether the treasure
            // popup opens.
            HandleTreasureReward();
            base.Win();
        }
    }
}
