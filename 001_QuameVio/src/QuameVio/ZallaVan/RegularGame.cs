/*
 * Extends the base game with what happens after a regular level is won. The result is saved,
 * listeners are told, popups for free coins and a newly reached world are queued, and the win
 * popup opens only once no other popup is active. The class also holds paired open and close
 * handlers for several confirm popups, where each close removes the handlers its open added. A
 * buddy toggle persists the choice and refreshes the loading screen. GetWinPopup chooses between a
 * missions variant and the plain win popup.
 */
using System.Collections;
using QuameVio.BubbleShooter;
using Sony;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class RegularGame : Game
    {
        public static int STELLA_UNLOCK_LEVEL_INDEX = 1;

        /// <summary>
        /// Raised on every win, after any result is saved and before the extra popups are queued.
        /// </summary>
        public event System.Action WinEvent;

        #region Game

        protected override void Update()
        {
            base.Update();

            if (popupService == null || popupService.activePopup == null) return;
        }

        protected override void Win()
        {
            base.Win();

            // Testing and minimap runs record no progress. Otherwise score and stars are stored,
            // and the highest completed index only moves up: with highest 7, winning level 3
            // leaves it at 7, while winning level 9 sets it to 9.
            if (!isTesting && !isMinimap)
            {
                var levelResult = new LevelResult
                {
                    levelIndex = levelIndex,
                    score = bubbleShooter.score,
                    stars = bubbleShooter.stars
                };

                saveService.playerData.SaveLevelResult(levelResult, false);
                saveService.playerData.highestLevelCompletedIndex =
                    Mathf.Max(saveService.playerData.highestLevelCompletedIndex, levelIndex);
            }

            if (WinEvent != null)
            {
                WinEvent();
            }

            // Runs before the win popup coroutine starts, so popups queued here come ahead of the
            // win popup.
            OpenOtherPopups();

            // The coroutine's first step waits a frame, so the Save below runs before the win
            // popup can open.
            StartCoroutine(OpenWinPopupAfterNoPopups(OpenWinPopup));

            // Runs in testing and minimap runs too, and so also stores the free-coin flag set in
            // OpenOtherPopups.
            saveService.Save();
        }

        protected virtual void OpenOtherPopups()
        {
            // Called after the Win popup has been set up but BEFORE it is opened - these pop ups should be 
            // opened here because when they are closed, the game needs to restart
            if (saveService.playerData.highestLevelCompletedIndex >= 0 && !saveService.playerData.hasReceivedFreeCoins)
            {
                // The flag is set before the popup opens, so the coins are granted once. The
                // amount is added to freeCoinsReceived rather than replacing it.
                var freeCoinsAmount = GameConstants.ints["NEW_USER_COINS"];
                saveService.playerData.hasReceivedFreeCoins = true;
                saveService.playerData.freeCoinsReceived += freeCoinsAmount;

                OpenFreeCoinsPopup(freeCoinsAmount);
            }

            // Open new world popup
            var nextLevel = levelIndex + 1;

            // The new-world popup needs four things: the next level exists, its world differs from
            // the current one, this level was not beaten before, and the next world index is below
            // WorldCount. For example, if level index 9 is in world 0 and index 10 in world 1 with
            // three worlds, a first win of level 9 queues the popup for world 1.
            if (levelManager.localLevelDatabase.LevelExists(nextLevel))
            {
                var currentWorldIndex = LocalLevelDatabase.GetWorldIndex(levelIndex);
                var nextLevelWorldIndex = LocalLevelDatabase.GetWorldIndex(levelIndex + 1);
                if (currentWorldIndex != nextLevelWorldIndex && !hasBeatenBefore &&
                    levelManager.localLevelDatabase.WorldCount() > nextLevelWorldIndex)
                {
                    OpenNewWorldPopup(nextLevelWorldIndex);
                }
            }
        }

        private IEnumerator OpenWinPopupAfterNoPopups(System.Action openWinPopup)
        {
            // The first yield defers the check to the next frame. The loop then polls every frame
            // and calls openWinPopup only once activePopup is null.
            yield return null;

            while (popupService.activePopup != null)
            {
                yield return null;
            }

            openWinPopup();
        }

        protected override WinPopup GetWinPopup()
        {
            // Get the missions differences form the snapshot in the MissionManager and Open the Win Popup with all the missions details
            var missions = MissionManager.Instance.GetSnapShotDifferences();
            // Any mission change since the snapshot selects the missions variant; an empty
            // difference list gives the plain WinPopup.
            if (missions.Count > 0)
            {
                // Open the pop with with all the information
                return popupService.GetPopup<WinPopup>("WinPopupMissions");
            }
            else
            {
                // Open the Normal pop up
                return popupService.GetPopup<WinPopup>("WinPopup");
            }
        }
#endregion

        #region Popups
        // Open popup that asks if the user wants to play Stella
        private void OpenRescueStellaPopup()
        {
            var rescueStellaPopup = popupService.GetPopup<ConfirmCancelPopup>("RescueStellaPopup");

            // These handlers are removed in CloseRescueStellaPopup, which fetches the popup by the
            // same name; both buttons only close it.
            rescueStellaPopup.ConfirmEvent += OnRescueStellaPopupConfirmClicked;
            rescueStellaPopup.CancelEvent += OnRescueStellaPopupCancelClicked;

            popupService.QueuePopup(rescueStellaPopup);
        }

        private void OnRescueStellaPopupConfirmClicked()
        {
            CloseRescueStellaPopup();
        }

        private void OnRescueStellaPopupCancelClicked()
        {
            CloseRescueStellaPopup();
        }

        private void CloseRescueStellaPopup()
        {
            var rescueStellaPopup = popupService.GetPopup<ConfirmCancelPopup>("RescueStellaPopup");
            rescueStellaPopup.ConfirmEvent -= OnRescueStellaPopupConfirmClicked;
            rescueStellaPopup.CancelEvent -= OnRescueStellaPopupCancelClicked;

            popupService.ClosePopup(rescueStellaPopup);
        }

        private void OpenStellaRescuedPopup()
        {
            var stellaRescuedPopup = popupService.GetPopup<ConfirmCancelPopup>("StellaRescuedPopup");

            stellaRescuedPopup.ConfirmEvent += OnStellaRescuedPopupConfirmClicked;
            stellaRescuedPopup.CancelEvent += OnStellaRescuedPopupCancelClicked;

            popupService.QueuePopup(stellaRescuedPopup);
        }

        private void OnStellaRescuedPopupConfirmClicked()
        {
            CloseStellaRescuedPopup();
            // Both Stella confirm buttons swap the buddy and log stellaRescuePopup_tryNow, so the
            // rescued and available popups report under the same analytics names.
            ToggleBuddy();
            Analytics.Basic_Event("stellaRescuePopup_tryNow");
        }

        private void OnStellaRescuedPopupCancelClicked()
        {
            CloseStellaRescuedPopup();
            Analytics.Basic_Event("stellaRescuePopup_dismiss");
        }

        private void CloseStellaRescuedPopup()
        {
            var stellaRescuedPopup = popupService.GetPopup<ConfirmCancelPopup>("StellaRescuedPopup");
            stellaRescuedPopup.ConfirmEvent -= OnStellaRescuedPopupConfirmClicked;
            stellaRescuedPopup.CancelEvent -= OnStellaRescuedPopupCancelClicked;

            popupService.ClosePopup(stellaRescuedPopup);
        }

        private void OpenStellaAvailablePopup()
        {
            var stellaAvailablePopup = popupService.GetPopup<ConfirmCancelPopup>("StellaAvailablePopup");

            stellaAvailablePopup.ConfirmEvent += OnStellaAvailablePopupConfirmClicked;
            stellaAvailablePopup.CancelEvent += OnStellaAvailablePopupCancelClicked;

            popupService.QueuePopup(stellaAvailablePopup);
        }

        private void OnStellaAvailablePopupConfirmClicked()
        {
            CloseStellaAvailablePopup();
            ToggleBuddy();
            Analytics.Basic_Event("stellaRescuePopup_tryNow");
        }

        private void OnStellaAvailablePopupCancelClicked()
        {
            CloseStellaAvailablePopup();
            Analytics.Basic_Event("stellaRescuePopup_dismiss");
        }

        private void CloseStellaAvailablePopup()
        {
            var stellaAvailablePopup = popupService.GetPopup<ConfirmCancelPopup>("StellaAvailablePopup");
            stellaAvailablePopup.ConfirmEvent -= OnStellaAvailablePopupConfirmClicked;
            stellaAvailablePopup.CancelEvent -= OnStellaAvailablePopupCancelClicked;

            popupService.ClosePopup(stellaAvailablePopup);
        }

        private void OpenFreeCoinsPopup(int amount)
        {
            Analytics.Tutorial_Event(TutorialNames.freeCoins);
            // The popup is opened through the static helper first. It is then fetched by name so
            // its body text can be switched to the free-coin label and redrawn with PushRefresh.
            PurchaseSuccessfulPopup.Open(amount, false, GenericRewardType.COINS, TrackedBoosterType.None);

            var freeCoinsPopup = popupService.GetPopup<PurchaseSuccessfulPopup>("PurchaseSuccessfulPopup");
            freeCoinsPopup.descriptionLable.id = "Free Coin Popup - Body";
            freeCoinsPopup.descriptionLable.PushRefresh();
        }
        
        private void OpenTreasureHuntIntroPopup()
        {
            var hintPopup = popupService.GetPopup<ConfirmPopup>("TreasureHuntFTUE");

            hintPopup.ConfirmEvent += OnTreasureHuntIntroPopupConfirmClicked;

            popupService.QueuePopup(hintPopup);
        }

        private void OnTreasureHuntIntroPopupConfirmClicked()
        {
            CloseTreasureHuntIntroPopup();
        }

        private void CloseTreasureHuntIntroPopup()
        {
            var hintPopup = popupService.GetPopup<ConfirmPopup>("TreasureHuntFTUE");
            hintPopup.ConfirmEvent -= OnTreasureHuntIntroPopupConfirmClicked;

            popupService.ClosePopup(hintPopup);
        }

        // for booster store FTUE
        private void OpenBoosterStoreFTUEPopup()
        {
            var boosterstorePopup = popupService.GetPopup<ConfirmPopup>("BoosterFTUE");

            boosterstorePopup.ConfirmEvent += OnBoosterStoreFTUEPopupConfirmClick;

            popupService.QueuePopup(boosterstorePopup);
        }

        private void OnBoosterStoreFTUEPopupConfirmClick()
        {
            CloseBoosterStoreFTUEPopup();
        }

        private void CloseBoosterStoreFTUEPopup()
        {
            var boosterstorePopup = popupService.GetPopup<ConfirmPopup>("BoosterFTUE");
            boosterstorePopup.ConfirmEvent -= OnBoosterStoreFTUEPopupConfirmClick;

            popupService.ClosePopup(boosterstorePopup);
        }

        private void OpenNewWorldPopup(int newWorld)
        {
            var newWorldPopup = popupService.GetPopup<NewWorldPopup>("NewWorldPopup");
            newWorldPopup.ConfirmEvent += OnNewWorldPopupConfirmClicked;

            // The world name and vignette both come from the settings for newWorld, the next
            // level's world index computed in OpenOtherPopups.
            var worldTitle = levelManager.localLevelDatabase.GetWorldSettings(newWorld).worldName;
            Texture worldVignette = levelManager.localLevelDatabase.GetWorldSettings(newWorld).vignette;
            newWorldPopup.SetNewWorldPopup(worldTitle, worldVignette, newWorld);
            popupService.QueuePopup(newWorldPopup);
        }

        private void OnNewWorldPopupConfirmClicked()
        {
            CloseNewWorldPopup();
        }

        private void CloseNewWorldPopup()
        {
            var newWorldPopup = popupService.GetPopup<NewWorldPopup>("NewWorldPopup");
            newWorldPopup.ConfirmEvent -= OnNewWorldPopupConfirmClicked;

            popupService.ClosePopup(newWorldPopup);
        }
        #endregion
        
        private void ToggleBuddy()
        {
            BuddyManager.SwapBuddy();
            // After the swap, the saved flag is true only when the current buddy is named exactly
            // Stella, and it is written out at once.
            saveService.playerData.playerPrefs.isUsingStella = BuddyManager.currentBuddyName == "Stella";
            saveService.Save();
            
            // If a LoadingScreenSwapper is in the scene, its OnEnable is called directly so it
            // runs again after the swap; with none present, this step is skipped.
            var loadingScreenSwapper = FindObjectOfType<LoadingScreenSwapper>();
            if (loadingScreenSwapper != null)
                {
                loadingScreenSwapper.OnEnable();
            }
        }
    }
}
