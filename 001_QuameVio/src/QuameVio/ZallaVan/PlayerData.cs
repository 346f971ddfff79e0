/*
 * Holds one player's persistent save state: lives, level results, item and booster inventories,
 * coin ledgers, treasures, popup flags, and daily, minimap and mission progress. Newtonsoft.Json
 * serializes it, and [JsonProperty] pulls selected private fields in as well. The coin balance is
 * never stored; GetUnadjustedCoins derives it from the free-coin counters plus every device's
 * purchase ledger, and PurchaseCoins and SpendCoins update those ledgers. SyncPlayerData merges
 * another copy into this one, mostly keeping the larger value or OR-ing flags. It routes level
 * results through SaveLevelResult in syncing mode and minimap state through SyncMinimapPlayerData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	[Serializable]
	public class PlayerData : IPlayerData
	{
		#region Instantiation

		private const string s_version = "0.1";

		/// <summary>
		/// Runs ClearAllData before a deserializer fills in anything, so the collections start
		/// non-null and any field missing from stored JSON keeps these defaults.
		/// </summary>
		public PlayerData()
		{
			ClearAllData();
		}

		#endregion

		public string version
		{
			get { return s_version; }
		}

		private int m_life;

		/// <summary>
		/// The setter clamps to 0..HEART_LIMIT only while HeartReplenishTimer.IsRunning; otherwise
		/// any value, including one above the limit, is stored as given.
		/// </summary>
		public int life
		{
			get { return m_life; }
			set
			{
				int previousLife = m_life;

				if (HeartReplenishTimer.IsRunning)
					m_life = Mathf.Clamp(value, 0, GameConstants.ints["HEART_LIMIT"]);
				else
					m_life = value;

				// Stamps the replenish time only when life leaves exactly the limit. With a limit
				// of 5, going from 5 to 4 stamps the time, while 4 to 3 or 5 to 5 does not.
				if (previousLife == GameConstants.ints["HEART_LIMIT"] && previousLife > m_life)
					lastLifeReplenished = ServerTime.GetCurrentServerTime();
			}
		}

		public List<string> swrveids;
		public Dictionary<string,DateTimeOffset> heartsSent;
		public Dictionary<string,DateTimeOffset> heartsRecieved;
		
		public Dictionary<string,int> bubblesSeen;
		public Dictionary<string,int> wedgesSeen;
		/// <summary>
		/// Keyed by level index; SaveLevelResult keeps the best score and stars per level here.
		/// </summary>
		public Dictionary<int,LevelResult> levelResults;
		
		public DateTimeOffset lastPushedFacebook;
		/// <summary>
		/// Both indexes use -1 for "no level yet", as set in ClearAllData.
		/// </summary>
		public int highestLevelCompletedIndex;
		public int highestLevelAttemptedIndex;		
		
	    public Preferences playerPrefs;
		
		public bool hasReceivedFacebookCoins;
		public bool hasReceivedFreeCoins;
		public bool hasUnlockedStella;
		public bool hasShownRescueStellaPopup;
		public bool hasShownCollectedTreasurePopup;
		public bool hasShownVowelPopup;
		public bool hasShownSolvePopup;
		public bool hasShownMegaSpinPopup;
		public bool hasShownLowBubblesPopup;
		public bool hasShownSuperSwapPopup;
		
		// Daily
		public bool unlockedDaily;
		public DateTimeOffset nextDailySpin;
		public bool hasSeenDailySpin;
		public bool hasSeenFTUEForDaily;
		public bool shouldPesterForGoldDaily;

		// StarChest
		public bool hasSeenFTUEForStarChest;

		// EventTab
		public bool hasSeenFTUEForEventTab;
		
	    public int hardCurrencyPurchases;
		
		/// <summary>
		/// Stars gained by the latest SaveLevelResult over the previous best, or 0 while the star
		/// chest is locked or disabled.
		/// </summary>
		public int starsAboutToBeShown;
		public int currentStarCountForChest = 0;
		public int totalCollectedStarChests = 0;
		
		/// <summary>
		/// Server time written by the life setter; SyncPlayerData compares it to decide whose life
		/// count wins.
		/// </summary>
		public long lastLifeReplenished;
		public DateTime lastRewardedAdViewed;

        public Inventory<ItemType>    inventory;

		/// <summary>
		/// Serialized under the name "boosterStoreInventory"; the getter creates an empty inventory
		/// if a loaded save left this null.
		/// </summary>
		[JsonProperty(PropertyName = "boosterStoreInventory")] 
		private Inventory<BoosterType> m_boosterInventory;

		public Inventory<BoosterType> boosterInventory
		{
			get 
			{
				if (m_boosterInventory == null)
					m_boosterInventory = new Inventory<BoosterType>();

				return m_boosterInventory;
			}
		}

		public int freeCoinsReceived;
		public int freeCoinsSpent;
        /// <summary>
        /// Keyed by SystemInfo.deviceUniqueIdentifier; each entry counts the coins bought on that
        /// device and the coins spent beyond the free allowance.
        /// </summary>
        public Dictionary<string, DeviceCoin> deviceCoins;

		/// <summary>
		/// Keyed by transaction id; entries are added as Initiated and replaced in place when
		/// resolved, never removed here.
		/// </summary>
		public Dictionary<string, TransactionInfo> unresolvedPurchases;

	    [Obsolete("Facebook Id should be used instead")]
        public string playerid = string.Empty;
		public string facebookid = string.Empty;
	    
	    /// <summary>
	    /// Private but serialized through [JsonProperty]; kept in insertion order, so the last
	    /// entry is the most recent treasure.
	    /// </summary>
	    [JsonProperty]
	    private List<string> treasuresEarned;
	    
        [JsonProperty(PropertyName = "collectedTreasureReward")] 
	    private List<int> m_collectedTreasureReward;

	    public bool isTester;

	    /// <summary>
	    /// Indexed by the (int) value of TrackedBoosterType; None and Total are never stored, and
	    /// the setters pad the list with zeros to at least 8 slots.
	    /// </summary>
	    public List<int> m_trackedBoosterInventory;
	    public DateTimeOffset m_unlimitedHeartsTimer;

	    public string MinimapActiveEventId;
	    public string MinimapLastLevelOutcome;
	    public bool MinimapRewardsGivenForActiveEvent;
	    public bool MinimapFtuePopupShown;
	    public long MinimapLastLevelOutcomeTimeTicks;
	    public bool MinimapRunningOutOfTimePopupShown;
	    public bool MinimapHasVisitedScene;
	    public long MinimapTimeEventStartedTicks;
	    public string[] MinimapCompletedEventIds;
	    public int MinimapLevelNumberCompleted;
	    public LevelResult[] MinimapLevelResults;

	    public List<MissionSaveData> UserMissionSaveData;
	    public long LastTimeWeSpawnedMissions;
	    public long WhenActiveMissionsExpire;
	    public bool DidUserMakeASwapYet;
	    public bool EventTabBadgeIconStatus;
	    public bool MissionCompletedFlag;

	    /// <summary>
	    /// Slots past the end of the list read as 0, the same value None and Total return.
	    /// </summary>
	    public int GetTrackedBoosterQuantity(TrackedBoosterType whichOne)
	    {
		    switch (whichOne)
		    {
		    case TrackedBoosterType.None:
		    case TrackedBoosterType.Total:
			    return 0;
		    }
			    
		    int asInt = (int)whichOne;

		    if (m_trackedBoosterInventory.Count > asInt)
			    return m_trackedBoosterInventory[asInt];


		    return 0;
	    }

    
	    /// <summary>
	    /// A missing slot triggers padding: the do-while adds at least one zero and stops at 8
	    /// entries. For example, an empty list with slot 3 becomes eight zeros, and then index 3 is
	    /// set.
	    /// </summary>
	    public void SetTrackedBoosterQuantity(TrackedBoosterType whichOne, int newValue)
	    {
		    switch (whichOne)
		    {
		    case TrackedBoosterType.None:
		    case TrackedBoosterType.Total:
			    return;
		    }
			    
		    int asInt = (int)whichOne;

		    if (m_trackedBoosterInventory.Count > asInt)
			    m_trackedBoosterInventory[asInt] = newValue;
		    else
		    {
			    do
			    {
				    m_trackedBoosterInventory.Add(0);
			    } while (m_trackedBoosterInventory.Count < 8);
                
                m_trackedBoosterInventory[asInt] = newValue;
		    }
	    }
    
	    /// <summary>
	    /// Adds the adjustment to an existing slot, or pads and stores the adjustment for a missing
	    /// one, which is the same as adding to 0. The result is floored at 0 and returned. A slot
	    /// holding 2 with an adjustment of -5 ends at 0.
	    /// </summary>
	    public int ModifyTrackedBoosterQuantity(TrackedBoosterType whichOne, int adjustment)
	    {
		    switch (whichOne)
		    {
		    case TrackedBoosterType.None:
		    case TrackedBoosterType.Total:
			    return 0;
		    }
			    
		    int asInt = (int)whichOne;

		    if (m_trackedBoosterInventory.Count > asInt)
			    m_trackedBoosterInventory[asInt] += adjustment;
		    else
		    {
			    do
			    {
				    m_trackedBoosterInventory.Add(0);
			    } while (m_trackedBoosterInventory.Count < 8);

			    m_trackedBoosterInventory[asInt] = adjustment;
		    }

		    if (m_trackedBoosterInventory[asInt] < 0)
			    m_trackedBoosterInventory[asInt] = 0;

		    return m_trackedBoosterInventory[asInt];
	    }
    
	    /// <summary>
	    /// Allowed when the current count plus the adjustment stays at or above 0. A missing slot
	    /// is allowed only a positive adjustment, so 0 is refused there even though it passes on an
	    /// existing slot.
	    /// </summary>
	    public bool CanModifyTrackedBoosterQuantity(TrackedBoosterType whichOne, int adjustment)
	    {
		    switch (whichOne)
		    {
		    case TrackedBoosterType.None:
		    case TrackedBoosterType.Total:
			    return false;
		    }
			    
		    int asInt = (int)whichOne;

		    if (m_trackedBoosterInventory.Count > asInt)
		    {
			    int check = m_trackedBoosterInventory[asInt] + adjustment;

			    if ( check >= 0)
				    return true;

			    return false;
		    }
		    
		    if (adjustment > 0)
			    return true;
		    
		    return false;
	    }

	    /// <summary>
	    /// Also resets mission state through the MissionManager singleton, so that instance must
	    /// exist when this is called.
	    /// </summary>
	    public void DebugClearSave()
	    {
		    ClearAllData();
			MissionManager.Instance.SetMissionsToDefault();
	    }
	    /// <summary>
	    /// Resets fields to new-player values; swrveids, facebookid and playerid are left
	    /// untouched.
	    /// </summary>
	    private void ClearAllData()
	    {
		    this.heartsSent = new Dictionary<string, DateTimeOffset>();
		    this.heartsRecieved = new Dictionary<string,DateTimeOffset>();
		    lastPushedFacebook = DateTimeOffset.MinValue;
		    this.bubblesSeen = new Dictionary<string,int>();
		    this.wedgesSeen = new Dictionary<string,int>();
		    
		    this.levelResults = new Dictionary<int,LevelResult>();
		    
		    this.highestLevelCompletedIndex = -1;
		    this.highestLevelAttemptedIndex = -1;
		    
		    // Writes the backing field directly, which skips the setter's clamp and the replenish
		    // timestamp.
		    this.m_life = 0;
		    this.hasReceivedFacebookCoins = false;
		    this.hasReceivedFreeCoins = false;
		    this.hasUnlockedStella = false;
		    this.hasShownRescueStellaPopup = false;
		    this.hasShownCollectedTreasurePopup = false;
		    this.hasShownVowelPopup = false;
		    this.hasShownSuperSwapPopup = false;
		    this.hasShownSolvePopup = false;
		    this.hasShownMegaSpinPopup = false;
		    this.hasShownLowBubblesPopup = false;
		    
		    this.inventory = new Inventory<ItemType>();
            m_boosterInventory = new Inventory<BoosterType>();
			m_trackedBoosterInventory = new List<int>();

		    this.deviceCoins = new Dictionary<string, DeviceCoin>();

			this.unresolvedPurchases = new Dictionary<string, TransactionInfo>();
		    
		    unlockedDaily = false;
		    nextDailySpin = DateTimeOffset.MinValue;
		    hasSeenDailySpin = false;
		    hasSeenFTUEForDaily = false;
		    shouldPesterForGoldDaily = false;
			
		    hasSeenFTUEForStarChest = false;
		    hasSeenFTUEForEventTab = false;
		    
		    hardCurrencyPurchases = 0;

		    this.currentStarCountForChest = 0;
		    this.totalCollectedStarChests = 0;
		    this.starsAboutToBeShown = 0;

		    freeCoinsSpent = 0;
		    freeCoinsReceived = 0;
		    
		    treasuresEarned = new List<string>();
		    m_collectedTreasureReward = new List<int>();	
		    
		    this.lastRewardedAdViewed = DateTime.MinValue;

		    lastLifeReplenished = 0;
		    playerPrefs = new Preferences();
		    isTester = false;
		    m_unlimitedHeartsTimer = DateTimeOffset.MinValue;
		    
		    MinimapActiveEventId = null;
		    MinimapFtuePopupShown = false;
		    MinimapHasVisitedScene = false;
		    MinimapLastLevelOutcome = string.Empty;
		    MinimapLastLevelOutcomeTimeTicks = 0;
		    MinimapLevelResults = new LevelResult[0];
		    MinimapRewardsGivenForActiveEvent = false;
		    MinimapTimeEventStartedTicks = 0;
		    MinimapLevelNumberCompleted = 0;
		    MinimapRunningOutOfTimePopupShown = false;
		    MinimapCompletedEventIds = new string[0];

			//Mission indexes for all missions that this user has currently available, this is used to save and track progress on missions.
			UserMissionSaveData = new List<MissionSaveData>();
			LastTimeWeSpawnedMissions = 0;
			WhenActiveMissionsExpire = 0;
			DidUserMakeASwapYet = false;
			// The only flag here that starts true.
			EventTabBadgeIconStatus = true;
			MissionCompletedFlag = false;
	    }

        /// <summary>
        /// For a known level, keeps the higher score and stars and sets starsAboutToBeShown to the
        /// gain, for example 1 stored star and a new result of 3 gives 2. A new level stores its
        /// result and counts all of its stars.
        /// </summary>
        public void SaveLevelResult(LevelResult levelResult, bool syncingValues = false)
	    {
		    if (levelResults.ContainsKey(levelResult.levelIndex))
		    {
			    var existingLevelResult = levelResults[levelResult.levelIndex];
				
				//make sure to update the score only if it's higher (should not have lowered score!)
				existingLevelResult.score = levelResult.score > existingLevelResult.score
					    ? levelResult.score
					    : existingLevelResult.score;
				
			    starsAboutToBeShown = levelResult.stars > existingLevelResult.stars ? levelResult.stars - existingLevelResult.stars : 0;
				//make sure to update the star if it's higher
				existingLevelResult.stars = levelResult.stars > existingLevelResult.stars
					    ? levelResult.stars
					    : existingLevelResult.stars;
		    }
		    else
		    {
                levelResults.Add(levelResult.levelIndex, levelResult);
				starsAboutToBeShown = levelResult.stars;
			}
			
			// Missions hear about the stars before the chest gate below zeroes them, so missions
			// count stars even while the chest is locked.
			if (false == syncingValues)
				MissionManager.Instance.ReportNewStarsWon(starsAboutToBeShown);
			
			// The chest stays locked until highestLevelCompletedIndex reaches
			// STARCHEST_UNLOCK_LEVEL - 2, for example index 8 when that value is 10, or always
			// when STARCHEST_ENABLED_BOOL is 0.
			if (highestLevelCompletedIndex < GameConstants.ints["STARCHEST_UNLOCK_LEVEL"]-2 || GameConstants.ints["STARCHEST_ENABLED_BOOL"] == 0)
			    starsAboutToBeShown = 0;
		    
		    // During a sync, stars are recomputed but never added to the chest count, so merging a
		    // save does not grant chest progress twice.
		    if (false == syncingValues)
			    currentStarCountForChest += starsAboutToBeShown;
		    
		    LogIt.Tom("Gained stars : " + starsAboutToBeShown + "  Total Stars : " + currentStarCountForChest);
        }

        /// <summary>
        /// A negative balance is paid off first: with a balance of -20, buying 100 records 120
        /// purchased, which leaves a balance of 100; the analytics event also reports 120.
        /// </summary>
        public void PurchaseCoins(int amount, string reason, CoinEffector coinEffectorReason)
	    {
			int unadjustedCoins = GetUnadjustedCoins();

			if (unadjustedCoins < 0)
				amount -= unadjustedCoins;

			if (deviceCoins.ContainsKey(SystemInfo.deviceUniqueIdentifier))
			{
				deviceCoins[SystemInfo.deviceUniqueIdentifier].totalPurchased += amount;	
			}
			else
			{
				DeviceCoin newCoin = new DeviceCoin();	
				
				newCoin.totalPurchased = amount;
				
				deviceCoins.Add(SystemInfo.deviceUniqueIdentifier, newCoin);
			}

			Sony.Analytics.Coins_Event(coinEffectorReason, amount, reason);
	    }
        
	    /// <summary>
	    /// Only records non-empty ids whose status is Initiated; Dictionary.Add throws if that id
	    /// is already present.
	    /// </summary>
	    public void AddUnresolvePurchase(TransactionInfo transactionInfo)
		{
			var transactionId = transactionInfo.transactionId;

			if (!string.IsNullOrEmpty(transactionId) && transactionInfo.status == TransactionStatus.Initiated)
			{
				unresolvedPurchases.Add(transactionId, transactionInfo);
			}

		}

		/// <summary>
		/// Replaces the stored entry only when its id is already known and the incoming status is
		/// None.
		/// </summary>
		public void ResolveUnresolvedPurchase(TransactionInfo transactionInfo)
		{
			var transactionId = transactionInfo.transactionId;

			if (!string.IsNullOrEmpty(transactionId) && transactionInfo.status == TransactionStatus.None && unresolvedPurchases.ContainsKey(transactionId))
			{
				unresolvedPurchases[transactionId] = transactionInfo;
			}
		}

		/// <summary>
		/// Draws on free coins first and charges only the overflow to this device. Example: 100
		/// received, 80 spent, spending 50 gives an overflow of 30; freeCoinsSpent is capped at 100
		/// and the device's totalSpent grows by 30. No balance check happens here.
		/// </summary>
		public void SpendCoins(int amount, string reason, CoinEffector coinEffectorReason)
	    {
			int spentCoinDelta = freeCoinsSpent + amount - freeCoinsReceived;
			spentCoinDelta = Mathf.Max(0, spentCoinDelta);
			
			// Max spent coin to freeReceived coin
			freeCoinsSpent = Mathf.Min(freeCoinsSpent + amount, freeCoinsReceived);
			
			if (spentCoinDelta > 0)
			{
				if (deviceCoins.ContainsKey(SystemInfo.deviceUniqueIdentifier))
					deviceCoins[SystemInfo.deviceUniqueIdentifier].totalSpent += spentCoinDelta;
				else
				{
					DeviceCoin newCoin = new DeviceCoin();	
				
					newCoin.totalSpent = spentCoinDelta;
						
					deviceCoins.Add(SystemInfo.deviceUniqueIdentifier, newCoin);
				}
			}
			
		    Sony.Analytics.Coins_Event(coinEffectorReason, -amount, reason);
	    }

		/// <summary>
		/// Balance = (freeCoinsReceived - freeCoinsSpent) plus the sum of every device's
		/// (totalPurchased - totalSpent), and it can be negative; for example 100 - 100 + (50 - 70)
		/// = -20.
		/// </summary>
		public int GetUnadjustedCoins()
		{
			int delta = freeCoinsReceived - freeCoinsSpent;

			int totalDevicePurchasedCoins = 0;
			foreach (var deviceCoin in deviceCoins)
			{
				totalDevicePurchasedCoins += deviceCoin.Value.totalPurchased;
				totalDevicePurchasedCoins -= deviceCoin.Value.totalSpent;
			}

			return totalDevicePurchasedCoins + delta;
		}
	    /// <summary>
	    /// Floors the derived balance at 0 for display and spending checks, while PurchaseCoins
	    /// still sees the raw negative value.
	    /// </summary>
	    public int GetCoins()
	    {
		    return Mathf.Max(0, GetUnadjustedCoins());
	    }

	    #region Treasure

	    public bool HasTreasure(string treasureId)
	    {
		    return treasuresEarned.Contains(treasureId);
	    }

	    /// <summary>
	    /// Appends only ids not already present, so the list holds no duplicates when filled
	    /// through this method.
	    /// </summary>
	    public void AddTreasure(string treasureId)
	    {
		    if (!treasuresEarned.Contains(treasureId))
		    {
			    treasuresEarned.Add(treasureId);
		    }
	    }

	    public void RemoveTreasure(string treasureId)
	    {
		    if (treasuresEarned.Contains(treasureId))
		    {
			    treasuresEarned.Remove(treasureId);
		    }
	    }

	    /// <summary>
	    /// Returns the most recently appended id, or an empty string when none has been earned.
	    /// </summary>
	    public string GetLastCollectedTreasure()
	    {
		    if (treasuresEarned.Count > 0)
		    {
			    return treasuresEarned[treasuresEarned.Count - 1];	
		    }

		    return string.Empty;
	    }

	    public string[] GetTreasures()
	    {
		    return treasuresEarned.ToArray();
	    }

	    public void ClearTreasuresEarned()
	    {
		    this.treasuresEarned.Clear();
	    }

	    /// <summary>
	    /// Either source counts: the serialized world list, or a PlayerPrefs integer under
	    /// "world{index}claimed" equal to 1.
	    /// </summary>
	    public bool IsTreasureRewardCollected(int worldIndex)
	    {
		    bool rewardCollected = m_collectedTreasureReward.Contains(worldIndex);

		    string collectKey = "world" + worldIndex + "claimed";

		    bool oldVersionRewardCollected = (PlayerPrefs.GetInt(collectKey, 0) == 1);

		    rewardCollected = rewardCollected || oldVersionRewardCollected;
		    
		    return rewardCollected;
	    }

	    public void CollectTreasureReward(int worldIndex)
	    {
		    if (!m_collectedTreasureReward.Contains(worldIndex))
		    {
			    m_collectedTreasureReward.Add(worldIndex);
		    }
	    }
		
        #endregion
		
		/// <summary>
		/// Creates the list lazily and adds the SDK user id with an "android:" prefix, once.
		/// </summary>
		public void AddLocalSwrveID()
		{
			if (this.swrveids == null)
			{
				this.swrveids = new List<string>();
			}
			
			var swrveId = "android:" + SwrveComponent.Instance.SDK.UserId;

			if (!swrveids.Contains(swrveId))
				swrveids.Add(swrveId);
		}
		
        /// <summary>
        /// Merges another copy into this one in place; the order matters because life, stars and
        /// missions read values written by earlier steps.
        /// </summary>
        public virtual void SyncPlayerData(PlayerData otherPlayerData)
	    {
			this.highestLevelCompletedIndex = Math.Max(this.highestLevelCompletedIndex, otherPlayerData.highestLevelCompletedIndex);
		    
			if (this.inventory == null)
			{
				this.inventory = new Inventory<ItemType>();
			}

			// For each item type the larger quantity wins; when both are 0 the entry is left
			// alone.
			foreach (ItemType itemType in Enum.GetValues(typeof(ItemType)))
			{
				int quantity = Math.Max(this.inventory.GetQuantity(itemType), otherPlayerData.inventory.GetQuantity(itemType));

				if (quantity > 0)
				{
					this.inventory.RemoveAll(itemType);
					this.inventory.Add(itemType, quantity);
				}
			}
	
			foreach (BoosterType booster in Enum.GetValues(typeof(BoosterType)))
			{
				int quantity = Math.Max(this.boosterInventory.GetQuantity(booster), otherPlayerData.boosterInventory.GetQuantity(booster));

				if (quantity > 0)
				{
					this.boosterInventory.RemoveAll(booster);
					this.boosterInventory.Add(booster, quantity);
				}
			}
			
			// Starts at 1 because slot 0 is None. A missing slot is created from the other save's
			// value, padding earlier slots with zeros.
			for (int i = 1; i < 8; ++i)
			{
				// Example: this list has 3 entries and the other has 6; i = 3..5 append the
				// other's values and i = 6 and 7 append zeros, ending at 8 entries.
				int other = 0;
				
				if (otherPlayerData.m_trackedBoosterInventory.Count > i)
					other = otherPlayerData.m_trackedBoosterInventory[i];
				
				if (this.m_trackedBoosterInventory.Count > i)
				{
					int newQ = Math.Max(this.m_trackedBoosterInventory[i], other);
					this.m_trackedBoosterInventory[i] = newQ;
				}
				else
				{
					while (this.m_trackedBoosterInventory.Count < i)
						this.m_trackedBoosterInventory.Add(0);
					this.m_trackedBoosterInventory.Add(other);
				}
			}
		    
		    // The copy that replenished later wins its life count, and a tie keeps the smaller
		    // count; assigning life to itself re-runs the setter's clamp.
		    if (this.lastLifeReplenished > otherPlayerData.lastLifeReplenished)
		    {
				// Sync to itself
				// Simulate replenish
				this.life = this.life;
			}
			else if (this.lastLifeReplenished < otherPlayerData.lastLifeReplenished)
			{
				// Life is set before the timestamp because the setter may stamp the current time,
				// which the next line then overwrites with the other copy's value.
				this.life = otherPlayerData.life;
				this.lastLifeReplenished = otherPlayerData.lastLifeReplenished;
			}
			else 
			{
				this.life = Math.Min(this.life, otherPlayerData.life);
			}

		    

            // The other copy's list replaces this one wholesale, and the local id is then added
            // back.
            if (otherPlayerData.swrveids != null)
            {
                this.swrveids = otherPlayerData.swrveids;
            }
	        
			AddLocalSwrveID();

		    this.freeCoinsReceived = Mathf.Max(this.freeCoinsReceived, otherPlayerData.freeCoinsReceived);

		    // If only one copy has received the free coins, received is reset to NEW_USER_COINS,
		    // and freeCoinsSpent below is capped to it.
		    if (hasReceivedFreeCoins != otherPlayerData.hasReceivedFreeCoins)
		    {
			    if (hasReceivedFreeCoins || otherPlayerData.hasReceivedFreeCoins)
			    {
				    freeCoinsReceived = GameConstants.ints["NEW_USER_COINS"];
				    // Max free coins Received
			    }
		    }

		    this.freeCoinsSpent = Mathf.Min(Mathf.Max(this.freeCoinsSpent, otherPlayerData.freeCoinsSpent), freeCoinsReceived);
		    
		    // User can never get rid of this prized prize;
		    this.hasReceivedFreeCoins = this.hasReceivedFreeCoins || otherPlayerData.hasReceivedFreeCoins;
		    this.hasUnlockedStella = this.hasUnlockedStella || otherPlayerData.hasUnlockedStella;
		    this.hasShownRescueStellaPopup = this.hasShownRescueStellaPopup || otherPlayerData.hasShownRescueStellaPopup;
		    this.hasShownCollectedTreasurePopup = this.hasShownCollectedTreasurePopup || otherPlayerData.hasShownCollectedTreasurePopup;
		    this.hasShownVowelPopup = this.hasShownVowelPopup || otherPlayerData.hasShownVowelPopup;
		    this.hasShownSolvePopup = this.hasShownSolvePopup || otherPlayerData.hasShownSolvePopup;
		    this.hasShownMegaSpinPopup = this.hasShownMegaSpinPopup || otherPlayerData.hasShownMegaSpinPopup;
            this.hasShownLowBubblesPopup = this.hasShownLowBubblesPopup || otherPlayerData.hasShownLowBubblesPopup;
		    this.hasShownSuperSwapPopup = this.hasShownSuperSwapPopup || otherPlayerData.hasShownSuperSwapPopup;
		    
		    // Ad Happy hour time
		    this.lastRewardedAdViewed = otherPlayerData.lastRewardedAdViewed;	
		    
			// The copy with more chests wins both counters. On a tie, the higher current count
			// wins, and the other copy's pending stars are taken only when its count is higher.
			if (this.totalCollectedStarChests < otherPlayerData.totalCollectedStarChests)
			{
				this.currentStarCountForChest = otherPlayerData.currentStarCountForChest;
				this.totalCollectedStarChests = otherPlayerData.totalCollectedStarChests;
				this.starsAboutToBeShown = otherPlayerData.totalCollectedStarChests;
			}
			else if (this.totalCollectedStarChests == otherPlayerData.totalCollectedStarChests)
			{
				if (this.currentStarCountForChest < otherPlayerData.currentStarCountForChest)
					this.starsAboutToBeShown = otherPlayerData.starsAboutToBeShown;
				
				this.currentStarCountForChest = Mathf.Max(this.currentStarCountForChest, otherPlayerData.currentStarCountForChest);				
			}

			// Each remote result goes through SaveLevelResult in syncing mode: best score and
			// stars are kept, with no mission report or chest increment, and starsAboutToBeShown
			// ends up reflecting the last result merged.
			foreach (KeyValuePair<int, LevelResult> pair in otherPlayerData.levelResults)
			{
				LevelResult levelResult = pair.Value;

				this.SaveLevelResult(levelResult, true);
			}

		    // Union of treasures: local order is kept and remote-only ids are appended.
		    string[] otherPlayerTreasures = otherPlayerData.GetTreasures();

		    foreach (string otherTreasure in otherPlayerTreasures)
		    {
			    if (!this.HasTreasure(otherTreasure))
			    {
				    this.AddTreasure(otherTreasure);
			    }
		    }
			SyncMinimapPlayerData(otherPlayerData);

			
			foreach (string otherTreasure in otherPlayerData.treasuresEarned)
			{
				if (!treasuresEarned.Contains(otherTreasure))
				{
					treasuresEarned.Add(otherTreasure);
				}
			}
			// Union of world indexes whose treasure reward was collected.
			foreach (int newWorldRewardIndex in otherPlayerData.m_collectedTreasureReward)
			{
				if (!m_collectedTreasureReward.Contains(newWorldRewardIndex))
				{
					m_collectedTreasureReward.Add(newWorldRewardIndex);
				}
			}
			
			
			// Without a facebookid, per-device totals from the other copy are added; with one, the
			// larger of each is kept. Device 100/20 here and 50/10 there gives 150/30 in the first
			// case and 100/20 in the second.
			if (String.IsNullOrEmpty(this.facebookid))
		    {
				foreach (KeyValuePair<string, DeviceCoin> pair in otherPlayerData.deviceCoins)
				{
				    if (this.deviceCoins.ContainsKey(pair.Key))
				    {
					    this.deviceCoins[pair.Key].totalPurchased += pair.Value.totalPurchased;
					    this.deviceCoins[pair.Key].totalSpent += pair.Value.totalSpent;
				    }
				    else
				    {
					    this.deviceCoins.Add(pair.Key, pair.Value);
				    }
				}
			}
			
			//depends on the priority
			else
			{
				foreach (KeyValuePair<string, DeviceCoin> pair in otherPlayerData.deviceCoins)
				{
					if (this.deviceCoins.ContainsKey(pair.Key))
					{
						this.deviceCoins[pair.Key].totalPurchased = Mathf.Max(pair.Value.totalPurchased, this.deviceCoins[pair.Key].totalPurchased);
						this.deviceCoins[pair.Key].totalSpent = Mathf.Max(pair.Value.totalSpent, this.deviceCoins[pair.Key].totalSpent);
					}
					else
					{
						this.deviceCoins.Add(pair.Key, pair.Value);
					}
				}
			}

			// Remote entries overwrite local ones with the same id, and local-only entries stay.
			foreach (KeyValuePair<string, TransactionInfo> pair in otherPlayerData.unresolvedPurchases)
			{
				string transactionId = pair.Key;

				if (this.unresolvedPurchases.ContainsKey(transactionId))
				{
					this.unresolvedPurchases[transactionId] = pair.Value;
				}
				else
				{
					this.unresolvedPurchases.Add(pair.Key, pair.Value);
				}
			}			

		    // Audio and character settings come from the other copy; knownTreasures keeps the
		    // larger value.
		    this.playerPrefs.isBgmOn = otherPlayerData.playerPrefs.isBgmOn;
		    this.playerPrefs.isSfxOn = otherPlayerData.playerPrefs.isSfxOn;
		    this.playerPrefs.isUsingStella = otherPlayerData.playerPrefs.isUsingStella;
		    this.playerPrefs.knownTreasures = Mathf.Max(this.playerPrefs.knownTreasures, otherPlayerData.playerPrefs.knownTreasures);

			// Mission data is merged only when the other copy has some. Where both lists have the
			// same MissionId at the same index, the higher local progress is written into a clone
			// inside the other copy's list, and that list is then copied over this one.
			if (otherPlayerData.UserMissionSaveData.Count != 0)
		    {
			    if (this.UserMissionSaveData.Count > 0)
			    {
					//if the savedata is not the same between either of these two users, we need to take the highest one, so we can
					//correctly update our mission progress and complection status. THIS doesnt hande completed missions that havent been removed yet, those will be resynced on initialization
					//because they are considered to not have progress still.
					for (int i = 0; i < this.UserMissionSaveData.Count; i++)
					{
						if (i < otherPlayerData.UserMissionSaveData.Count)
						{
							if (this.UserMissionSaveData[i].MissionId == otherPlayerData.UserMissionSaveData[i].MissionId)
							{
								if (this.UserMissionSaveData[i].Progress > otherPlayerData.UserMissionSaveData[i].Progress)
								{
									var tempMissionSav = MissionSaveData.GetClone(otherPlayerData.UserMissionSaveData[i]);
									tempMissionSav.Progress = this.UserMissionSaveData[i].Progress;
									otherPlayerData.UserMissionSaveData[i] = MissionSaveData.GetClone(tempMissionSav);
								}
							}
						}
					}
			    }
				 
				//now you just need to set the user save data to whatever the other users data is set to and call this before you check that anything finished.
				this.UserMissionSaveData = new List<MissionSaveData>(otherPlayerData.UserMissionSaveData);
				// These mission timers and flags are taken from the other copy as they are.
				this.LastTimeWeSpawnedMissions = otherPlayerData.LastTimeWeSpawnedMissions;
				this.WhenActiveMissionsExpire = otherPlayerData.WhenActiveMissionsExpire;
				this.DidUserMakeASwapYet = otherPlayerData.DidUserMakeASwapYet;
				this.EventTabBadgeIconStatus = otherPlayerData.EventTabBadgeIconStatus;
				this.MissionCompletedFlag = otherPlayerData.MissionCompletedFlag;
		    }
	    }

	    #region - Sync Minimap Data -

	    /// <summary>
	    /// Reused between calls to avoid allocating a new set; cleared at the start of each merge.
	    /// </summary>
	    private readonly HashSet<string> m_minimapSyncCachedHashSet = new HashSet<string>();

	    /// <summary>
	    /// Makes the completed-event ids a union, whose array order follows HashSet enumeration.
	    /// Clears the active event if it is already completed. Other fields merge only when both
	    /// copies have the same non-empty active event.
	    /// </summary>
	    private void SyncMinimapPlayerData(PlayerData remoteData)
	    {
		    m_minimapSyncCachedHashSet.Clear();
		    
		    if (MinimapCompletedEventIds != null)
				foreach (string localEventId in MinimapCompletedEventIds)
					m_minimapSyncCachedHashSet.Add(localEventId);
		    if (remoteData.MinimapCompletedEventIds != null)
				foreach (string remoteEventId in remoteData.MinimapCompletedEventIds)
					m_minimapSyncCachedHashSet.Add(remoteEventId);
		    MinimapCompletedEventIds = new string[m_minimapSyncCachedHashSet.Count];
		    int i = 0;
		    foreach (string compEventId in m_minimapSyncCachedHashSet)
					MinimapCompletedEventIds[i++] = compEventId;


		    //clear data if we have completed
		    if (!string.IsNullOrEmpty(MinimapActiveEventId) && m_minimapSyncCachedHashSet.Contains(MinimapActiveEventId))
		    {
			    MinimapActiveEventId = null;
			    MinimapFtuePopupShown = false;
			    MinimapHasVisitedScene = false;
			    MinimapLastLevelOutcome = string.Empty;
			    MinimapLastLevelOutcomeTimeTicks  = 0;
			    MinimapLevelResults = new LevelResult[0];
			    MinimapRewardsGivenForActiveEvent = false;
			    MinimapTimeEventStartedTicks  = 0;
			    MinimapLevelNumberCompleted = 0;
		    }
		    
		    //merge data
		    if (string.IsNullOrEmpty(MinimapActiveEventId) 
		        || MinimapActiveEventId != remoteData.MinimapActiveEventId)
		    {
			    return;
		    }

		    //this only works if we never edit previous values
		    if (remoteData.MinimapLevelNumberCompleted > MinimapLevelNumberCompleted)
		    {
			    MinimapLevelNumberCompleted = remoteData.MinimapLevelNumberCompleted;
			    MinimapLastLevelOutcome = remoteData.MinimapLastLevelOutcome;
			    MinimapLastLevelOutcomeTimeTicks = remoteData.MinimapLastLevelOutcomeTimeTicks;
			    MinimapRewardsGivenForActiveEvent = remoteData.MinimapRewardsGivenForActiveEvent;
		    }
		    
		    if (MinimapLevelResults == null)
				MinimapLevelResults = new LevelResult[0];
		    
		    //technically stellaPoints and others could change, so we need to good to get the best values
		    if (remoteData.MinimapLevelResults != null)
		    {
			    // Matches results by levelIndex and keeps the higher score and stars; remote-only
			    // levels are appended.
			    List<LevelResult> newList = new List<LevelResult>(MinimapLevelResults);
			    foreach (LevelResult remoteResult in remoteData.MinimapLevelResults)
			    {
				    int indexToFind = remoteResult.levelIndex;

				    bool hasBeenAdded = false;
				    foreach (LevelResult localResult in newList)
				    {
					    if (localResult.levelIndex != indexToFind)
						    continue;
					    
					    //if it exists add the normal result by combining them
					    localResult.score = Mathf.Max(localResult.score, remoteResult.score);
					    localResult.stars = Mathf.Max(localResult.stars, remoteResult.stars);
					    hasBeenAdded = true;
					    break;
				    }

				    if (!hasBeenAdded)
				    {
					    newList.Add(remoteResult);
				    }
			    }
			    MinimapLevelResults = newList.ToArray();
		    }
	    }

	    
	    #endregion
    }
	
	

	/// <summary>
	/// Per-device ledger; totalPurchased - totalSpent adds to the balance in GetUnadjustedCoins.
	/// </summary>
	[Serializable]
	public class DeviceCoin
	{
		public int totalPurchased;
		public int totalSpent;
	}

	/// <summary>
	/// All settings start off or at zero; SyncPlayerData copies or merges them from a remote copy.
	/// </summary>
	[Serializable]
	public class Preferences
	{
		public bool isUsingStella;
	    public bool isSfxOn;
	    public bool isBgmOn;
	    public int knownTreasures;
		
	    public Preferences()
	    {
		    isUsingStella = false;
		    isSfxOn = false;
		    isBgmOn = false;
		    knownTreasures = 0;
	    }
	}
}
