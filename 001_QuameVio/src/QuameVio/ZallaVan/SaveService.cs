/*
 * Keeps the PlayerData save up to date: every quit, focus change or pause handler recomputes
 * unlockedDaily and saves. Init publishes the static instance, switches to the backend saver when
 * a facebookid is present, then syncs. SyncPlayerData fetches the remote copy for that facebookid
 * and merges it into the local data, and a static flag makes overlapping requests fail at once.
 */
using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class SaveService : BaseSaveService<PlayerData>
    {
		public static SaveService instance = null;
		
		/// <summary>
		/// Daily unlocks once highestLevelCompletedIndex is 2 or more.
		/// </summary>
		private const int dailyUnlockLevel = 2;
       
		private void OnApplicationQuit()
        {
			playerData.unlockedDaily = playerData.highestLevelCompletedIndex >= dailyUnlockLevel;
            Save();
        }

	    /// <summary>
	    /// Saves on both focus loss and focus gain, since hasFocus is ignored.
	    /// </summary>
	    private void OnApplicationFocus(bool hasFocus) 
	    {
			playerData.unlockedDaily = playerData.highestLevelCompletedIndex >= dailyUnlockLevel;
			Save();
	    }

		private void OnApplicationPause(bool pauseStatus)
		{
			playerData.unlockedDaily = playerData.highestLevelCompletedIndex >= dailyUnlockLevel;
			Save();
		}
		
		
		/// <summary>
		/// playerData is read only after base.Init; the saver is replaced only when a facebookid
		/// exists, so other players keep the base saver.
		/// </summary>
		protected override void Init()
        {
			instance = this;
			base.Init();

			if (!String.IsNullOrEmpty(playerData.facebookid))
			{
				saver = new SonyBackendSaver();	
			}
			
			SyncPlayerData();
        }

		public override PlayerData GetNewSave()
        {
            PlayerData saveFile = new PlayerData();

            // Goes through the life setter, which clamps only while the replenish timer is
            // running.
            saveFile.life = GameConstants.ints["NEW_USER_HEARTS"];
            saveFile.highestLevelCompletedIndex = -1;

			saveFile.hasReceivedFreeCoins = false;
            saveFile.hasUnlockedStella = false;

            saveFile.inventory.Clear();
            saveFile.bubblesSeen.Clear();
            saveFile.levelResults.Clear();
            saveFile.ClearTreasuresEarned();

            return saveFile;
        }
		
		static bool s_isSyncing = false;
		/// <summary>
		/// Invokes the callback on every path it reaches: false when busy or the fetch fails, and
		/// true with no facebookid or after a merge.
		/// </summary>
		public void SyncPlayerData(Action<bool> callback = null)
		{
			if (s_isSyncing)
			{
				DebugLogger.Log("Still processing last request. Failing this request.");
				
				if (callback != null)
					callback(false);
				return;
			}
			
			s_isSyncing = true;
			
			if (String.IsNullOrEmpty(playerData.facebookid))
			{
				if (callback != null)
					callback(true);

				s_isSyncing = false;
				return;
			}
			
			// The merge runs inside the fetch callback and does not save; the flag is cleared only
			// once that callback runs.
			SonyBackendRunner.GetPlayerData(playerData.facebookid, (success, notFound, isCorrupted, fetchedPlayerData, facebookId) =>
			{
				if (success)
				{
					playerData.SyncPlayerData(fetchedPlayerData);

					if (callback != null)
						callback(true);
				}
				else
				{
					if (notFound)
					{
						DebugLogger.Log("Cannot find this facebookid from the server: " + facebookId + ".");
					}
					else if (isCorrupted)
					{
						DebugLogger.Log("File from the server is corrupted: " + facebookId + ".");
					}
					else
					{
						DebugLogger.Log("An error occured while trying to fetch data from the server.");
					}
					
					if (callback != null)
						callback(false);
				}

				s_isSyncing = false;
			});
		}

    }
}
