/*
 * Drives the level-select map. It sizes the scroll area to the global level cap, sets each level
 * button's lock, stars and mode from save data, places the avatar, scrolls the view to it, and
 * shows leaderboard players on the levels they are up to. Init must run before ResetMap, since it
 * sets the services and may raise the cap and map height that ResetMap reads. When the highest
 * completed level is above the index stored in player prefs, the next button stays locked until
 * DoUnlockingSequence animates it open and stores the new index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Facebook.Unity;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class WorldMap2 : QuameVio.BubbleShooter.BaseWorldMap
	{
		/// <summary>
		/// Raised with the clicked level's index after lastSelectedLevelIndex has been updated.
		/// OpenHighestUnlockedLevel also raises it for the newly opened level.
		/// </summary>
		public event Action<int> MapLevelButtonClickedEvent;
		/// <summary>
		/// Raised when DoUnlockingSequence starts its animation. It is not raised when the next
		/// level is at or past the level cap.
		/// </summary>
		public event Action UnlockSequenceStartEvent;
		/// <summary>
		/// Raised at the end of OpenHighestUnlockedLevel, after the new highest index has been
		/// stored and hasDoneUnlockingSequence has been set.
		/// </summary>
		public event Action UnlockSequenceEndEvent;

		protected SaveService saveService;
		protected QuameVio.BubbleShooter.ISocialService socialService;

		[SerializeField]
		protected LocalLevelDatabase localLevelDatabase;
		[SerializeField]
		protected TreasureHuntItemDatabase treasureHuntItemDatabase;
		[SerializeField]
		protected PlayerAvatar playerAvatar;
		public ScrollRect scrollRect;
		public RectTransform scrollArea;

		[SerializeField]
		protected AudioClip unlockLevelSfx;

		[SerializeField]
		private Button m_mapUnlockCheatButton;
		[SerializeField]
		private Button m_mapUnlockEmbeddedCheatButton;

		/// <summary>
		/// Level cap and map height that DoUnlockMap applies when it is called with embedded true.
		/// The height is in scroll area units and also places m_endOfTheRoad.
		/// </summary>
		[SerializeField]
		private int m_embeddedLevelCap = 160;
		[SerializeField]
		private int m_embeddedMapHeight = 51200;

		/// <summary>
		/// Floors for LevelManager's cap and height, applied in Init only while
		/// LevelManager.HasSetLevels is false. Larger existing values are kept, so a cap of 120
		/// becomes 150 but a cap of 200 stays 200.
		/// </summary>
		[SerializeField]
		private int m_miniLevelCap = 150;
		[SerializeField]
		private int m_miniMapHeight = 47600;

		[SerializeField]
		private Button m_dailyGiftCheatButton;

        [SerializeField]
        private Transform m_endOfTheRoad;

        [SerializeField]
        private WheelWedgeDatabase m_dailyGiftWheelDatabase;

        [SerializeField]
        private Button m_worldUnlockCheatButton;
        private int m_targetWedge;

        private QuameVio.BubbleShooter.PopupService m_popupService;
		private QuameVio.BubbleShooter.PopupService PopupService
		{
			get
			{
				return m_popupService;
			}
            set
            {
                m_popupService = value;
            }
		}

		/// <summary>
		/// Maps a leaderboard user id to the button of the level that user is on. It is paired with
		/// playersOnMapReversed so that each button holds at most one player. Both maps are created
		/// on first access.
		/// </summary>
		protected Dictionary<string, MapLevelButton> m_playersOnMap;
		protected Dictionary<string, MapLevelButton> playersOnMap
		{
			get
			{
				if(m_playersOnMap == null)
				{
					m_playersOnMap = new Dictionary<string, MapLevelButton>();
				}
				return m_playersOnMap;
			}
		}

		protected Dictionary<MapLevelButton, string> m_playersOnMapReversed;
		protected Dictionary<MapLevelButton, string> playersOnMapReversed
		{
			get
			{
				if(m_playersOnMapReversed == null)
				{
					m_playersOnMapReversed = new Dictionary<MapLevelButton, string>();
				}
				return m_playersOnMapReversed;
			}
		}

		/// <summary>
		/// Cached selection. It stays null until the first read, when the getter loads or derives
		/// it.
		/// </summary>
		protected int? m_lastSelectedLevelIndex;
		protected virtual int lastSelectedLevelIndex
		{
			get
			{
				// On the first read with no stored key, the selection is the level after the
				// highest completed one if that button exists, otherwise the highest completed
				// one. A stored value is capped at that same limit, so it never points past the
				// next playable level. Example: with highest completed 9 and button 10 present, a
				// missing key gives 10 and a stored 14 is lowered to 10.
				if(m_lastSelectedLevelIndex == null)
				{
					string key = GetLastLevelSelectedKey();
					if(PlayerPrefs.HasKey(key) == false)
					{
						int highestLevelCompleted = GetHighestLevelCompletedIndex();
						m_lastSelectedLevelIndex = mapLevelButtons.ContainsKey(highestLevelCompleted + 1) ? highestLevelCompleted + 1: highestLevelCompleted;
					}
					else
					{
						m_lastSelectedLevelIndex = PlayerPrefs.GetInt(key, 0);
						int hlc = GetHighestLevelCompletedIndex();
						int maxLevel = mapLevelButtons.ContainsKey(hlc + 1) ? hlc + 1 :hlc;
						m_lastSelectedLevelIndex = Mathf.Min(m_lastSelectedLevelIndex.Value, maxLevel);
					}
				}
				
				// Clamped on every read to the button range, so a derived -1 still comes back as
				// at least 0.
				int safetyIndex = Mathf.Clamp(m_lastSelectedLevelIndex.Value, 0, mapLevelButtons.Count - 1);
				return safetyIndex;
				
			}
			set
			{
				// The value is clamped before it is cached and written to player prefs, so an
				// out-of-range index is stored as the nearest valid button index.
				m_lastSelectedLevelIndex = Mathf.Clamp(value, 0, mapLevelButtons.Count - 1);
				string key = GetLastLevelSelectedKey();
				PlayerPrefs.SetInt(key, m_lastSelectedLevelIndex.Value);
			}
		}

		protected bool hasDoneUnlockingSequence;

		/// <summary>
		/// Returns the selected level's button transform, or null when no button is registered
		/// under that index.
		/// </summary>
		public Transform GetLastSelectedLevelNode()
		{
			int highestCompletedLevel = GetHighestLevelCompletedIndex();
			int selectedLevel = lastSelectedLevelIndex;
			
			if(mapLevelButtons.ContainsKey(selectedLevel))
			{
				return (mapLevelButtons[selectedLevel] as BaseMapLevelButton).transform;
			}
			
			return null;
		}

		public static int DebugWorldUnlock = -1;


		/// <summary>
		/// Only raises LevelManager's cap and height to the minimum values. It then stores the
		/// services and resets DebugWorldUnlock, which DoUnlockMap sets again later.
		/// </summary>
		public virtual void Init(SaveService saveService, QuameVio.BubbleShooter.ISocialService socialService, QuameVio.BubbleShooter.PopupService popupService)
		{
			if(LevelManager.HasSetLevels == false)
			{
				if (LevelManager.levelCap < m_miniLevelCap)
				{
					LevelManager.levelCap = m_miniLevelCap;
				}
				if (LevelManager.mapHeight < m_miniMapHeight)
				{
					LevelManager.mapHeight = m_miniMapHeight;
				}
			}
			this.saveService = saveService;
			this.socialService = socialService;
			PopupService = popupService;
			base.Init();
			DebugWorldUnlock = -1;

			Sony.Analytics.SwrveNamedEvent("WorldMap_open", null);
			Sony.Analytics.Basic_Event("worldMap_open");

			// One past the highest completed index, so the loop checks indices 0 through the
			// highest completed level. With a highest index of -1, the loop body does not run.
			int highestLevelCompleted = GetHighestLevelCompletedIndex() + 1;

            // Grants the treasure of each treasure-hunt level finished with three or more stars
            // that the player does not yet own. The save runs once at the end, and only if
            // something was added.
            if (GameConstants.ints["TURN_OFF_TREASURE_LEVELS"] <= 0)
            {
                bool dataChanged = false;
                for (int i = 0; i < highestLevelCompleted; ++i)
                {
                    if (localLevelDatabase != null)
                    {
                        LevelInfo levelInfo = localLevelDatabase.GetLevelInfo(i);

                        if (levelInfo != null)
                        {
                            if ((localLevelDatabase.GetLevelInfo(i).gameMode == GameMode.treasureHunt) &&
                                saveService.playerData.levelResults.ContainsKey(i) &&
                                (saveService.playerData.levelResults[i].stars >= 3))
                            {
                                TreasureData treasure = treasureHuntItemDatabase.GetTreasureData(i);

                                if (treasure != null)
                                {
                                    if (!saveService.playerData.HasTreasure(treasure.treasureId))
                                    {
                                        saveService.playerData.AddTreasure(treasure.treasureId);
                                        dataChanged = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("Problem trying to get info from level.");
                        }
                    }
                    else
                    {
                        Debug.LogError("localLevelDatabase is null.");
                    }
                }

                if (dataChanged)
                {
                    saveService.Save();
                }
            }

			// The optional buttons are hidden here, but Bind still attaches their listeners.
			if(m_mapUnlockCheatButton != null)
			{
				m_mapUnlockCheatButton.gameObject.SetActive(false);
			}
			if (m_mapUnlockEmbeddedCheatButton != null)
			{
				m_mapUnlockEmbeddedCheatButton.gameObject.SetActive(false);
			}

			if (m_dailyGiftCheatButton != null)
			{
				m_dailyGiftCheatButton.gameObject.SetActive(false);
			}

			if (m_worldUnlockCheatButton != null)
			{
				m_worldUnlockCheatButton.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Storing the current highest completed index on destroy means a later visit will not
		/// replay the unlock for levels completed before this map closed.
		/// </summary>
		protected override void OnDestroy()
		{
			SetLastCompletedLevel();
			base.OnDestroy();
		}

		/// <summary>
		/// Each listener added here is removed in Unbind. The matching null checks keep the add and
		/// remove pairs in step.
		/// </summary>
		protected override void Bind()
		{
			base.Bind();
			if (m_mapUnlockCheatButton != null)
			{
				m_mapUnlockCheatButton.onClick.AddListener(UnlockMap);
			}
			if (m_mapUnlockEmbeddedCheatButton != null)
			{
				m_mapUnlockEmbeddedCheatButton.onClick.AddListener(UnlockMapEmbedded);
			}
			
			if (m_dailyGiftCheatButton != null)
			{
				m_dailyGiftCheatButton.onClick.AddListener(SetDailyGiftWheelReady);
			}

			if (m_worldUnlockCheatButton != null)
			{
				m_worldUnlockCheatButton.onClick.AddListener(CheatWorldUnlockTest);
			}
		}
		protected override void Unbind()
		{
			base.Unbind();
			if (m_mapUnlockCheatButton != null)
			{
				m_mapUnlockCheatButton.onClick.RemoveListener(UnlockMap);
			}
			if (m_mapUnlockEmbeddedCheatButton != null)
			{
				m_mapUnlockEmbeddedCheatButton.onClick.RemoveListener(UnlockMapEmbedded);
			}
			if (m_dailyGiftCheatButton != null)
			{
				m_dailyGiftCheatButton.onClick.RemoveListener(SetDailyGiftWheelReady);
			}
			if (m_worldUnlockCheatButton != null)
			{
				m_worldUnlockCheatButton.onClick.RemoveListener(CheatWorldUnlockTest);
			}
		}
		
		/// <summary>
		/// Rebuilds the map's visible state from save data. It reads saveService and the level
		/// databases, so it must run after Init.
		/// </summary>
		public virtual void ResetMap()
		{
			int highestLevelCompleted = GetHighestLevelCompletedIndex();

			// The scroll area height and the end marker both follow LevelManager.mapHeight, so a
			// cap change through DoUnlockMap moves them as well.
			scrollArea.sizeDelta = new Vector2(scrollArea.sizeDelta.x, LevelManager.mapHeight);
			m_endOfTheRoad.localPosition = Vector3.up * LevelManager.mapHeight;

			foreach(KeyValuePair<int, IMapLevelButton> kvp in mapLevelButtons)
			{
				MapLevelButton button = kvp.Value as MapLevelButton;
				// A button is locked when it is more than one past the highest completed level.
				// Buttons at or beyond the cap are hidden and skip the rest of the setup. Example:
				// with highest completed 4 and a cap of 150, level 5 is open, level 6 is locked
				// and level 150 is hidden.
				button.locked = button.levelIndex > highestLevelCompleted + 1;
				if (button.levelIndex >= LevelManager.levelCap)
				{
					button.gameObject.SetActive(false);
					continue;
				}
				button.gameObject.SetActive(true);

				// The next level is held locked while an unlock sequence is pending, so
				// DoUnlockingSequence can animate it open. When nothing is completed (-1), level 0
				// stays open.
				if(button.locked == false && button.levelIndex == highestLevelCompleted + 1)
				{
					button.locked = IsUnlockSequenceNeeded() && highestLevelCompleted >= 0;
				}
				
				button.isHardLevel = LocalLevelDatabase.IsHardLevel(button.levelIndex);
				button.gameMode = localLevelDatabase.GetLevelInfo(button.levelIndex).gameMode;

                // With treasure levels switched off, every button shows as a regular level, so the
                // isCollected check below cannot pass.
                if (GameConstants.ints["TURN_OFF_TREASURE_LEVELS"] > 0)
                {
                    button.gameMode = GameMode.regular;
                }

				// Levels without a saved result show zero stars. This method only ever sets
				// isCollected to true and never clears it.
				if(saveService.playerData.levelResults.ContainsKey(button.levelIndex))
				{
					int starCount = saveService.playerData.levelResults[button.levelIndex].stars;
					button.starCount = starCount;

					TreasureData treasure = treasureHuntItemDatabase.GetTreasureData(button.levelIndex);
					
					if (button.gameMode == GameMode.treasureHunt && treasure != null && 
					    saveService.playerData.HasTreasure(treasure.treasureId))
					{
						button.isCollected = true;
					}
				}
				else
				{
					button.starCount = 0;
				}
				// Every shown button's active state is stopped here. Only the selected button gets
				// PlayActive below.
				button.StopActive();
			}

			bool canOpenNewLevel = mapLevelButtons.ContainsKey(highestLevelCompleted + 1);
			MapLevelButton highestLevelCompletedButton;
			Transform target;

			// When an unlock is pending, the avatar waits on the highest completed level and the
			// view centres on the next one. Otherwise the avatar sits on the last selected level,
			// which is also marked active and centred.
			if(canOpenNewLevel && IsUnlockSequenceNeeded())
			{
				highestLevelCompletedButton = mapLevelButtons[highestLevelCompleted] as MapLevelButton;
				playerAvatar.transform.position = highestLevelCompletedButton.playerAvatarPlacement.position;
                target = ((MonoBehaviour)mapLevelButtons[highestLevelCompleted +1]).transform;
			}
			else
			{
				highestLevelCompletedButton = mapLevelButtons[lastSelectedLevelIndex] as MapLevelButton;
				playerAvatar.transform.position = highestLevelCompletedButton.playerAvatarPlacement.position;
				highestLevelCompletedButton.PlayActive();
				target = highestLevelCompletedButton.transform;
			} 
			
			CenterCameraToAvatar(target);
			SetPlayersOnMap();	
		}

		/// <summary>
		/// Moves the content so the target's world y becomes zero. It then measures the content's
		/// corners in the scroll rect's local space and pushes the content back if that move left a
		/// gap at the viewport's bottom or top.
		/// </summary>
		protected virtual void CenterCameraToAvatar(Transform target)
		{
			float delta = - target.position.y;

			RectTransform rect = scrollRect.content;
			rect.position += Vector3.up * delta;

			RectTransform rt = scrollRect.GetComponent<RectTransform>();
			Rect rect2 = rt.rect;
			// convert to bounds
			var bounds = new Bounds(rect2.center, rect2.size);
			// store some helper data
			Vector3 minLocal = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
			Vector3 maxLocal = new Vector3(float.MinValue, float.MinValue, float.MinValue);
			var m = rt.worldToLocalMatrix;
			// this is fairly simple: calculate position of every corner in local space
			var worldCorners = new Vector3[4];
			scrollRect.content.GetWorldCorners(worldCorners);
			for (int i = 0; i < 4; i++)
			{
				var local = m.MultiplyPoint3x4(worldCorners[i]);
				minLocal = Vector3.Min(local, minLocal);
				maxLocal = Vector3.Max(local, maxLocal);
			}
			Bounds realBounds = new Bounds(minLocal, Vector3.zero);
			realBounds.Encapsulate(maxLocal);

			// If the content's lower edge ends above the viewport's lower edge, the content shifts
			// down by the gap. Otherwise, if its upper edge is below the viewport's top, it shifts
			// up. Example: a content bottom at -300 with a viewport bottom at -400 gives dy of 100
			// and a downward shift of 100.
			if (realBounds.min.y > bounds.min.y)
			{
				float dy = realBounds.min.y - bounds.min.y;
				scrollRect.content.anchoredPosition -= Vector2.up * dy;
			}
			else if (realBounds.max.y < bounds.max.y)
			{
				float dy = bounds.max.y - realBounds.max.y;
				scrollRect.content.anchoredPosition += Vector2.up * dy;
			}
		}

        /// <summary>
        /// When logged in, rebuilds both player maps from the map leaderboard and requests each
        /// player's picture. When logged out, it clears every shown player and the avatar image.
        /// </summary>
        public virtual void SetPlayersOnMap()
        {
            if (socialService.isLoggedIn)
            {
                MapLeaderboardEntry[] mapLeaderboard = socialService.GetMapLeaderboard();
                playersOnMap.Clear();
                playersOnMapReversed.Clear();

                if (mapLeaderboard != null)
                {
                    for (int i = 0; i < mapLeaderboard.Length; ++i)
                    {
                        // Each entry is placed on the level after its highest completed one. A
                        // button already taken by an earlier entry is skipped, so on a tie the
                        // earlier array entry wins. Entries with no matching button are dropped.
                        if (mapLevelButtons.ContainsKey(mapLeaderboard[i].highestCompletedLevelIndex + 1))
                        {
                            if (!(playersOnMapReversed.ContainsKey(mapLevelButtons[mapLeaderboard[i].highestCompletedLevelIndex + 1]
                                as MapLevelButton)))
                            {
                                playersOnMap[mapLeaderboard[i].userData.userId]
                                    = mapLevelButtons[mapLeaderboard[i].highestCompletedLevelIndex + 1] as MapLevelButton;

                                playersOnMapReversed[mapLevelButtons[mapLeaderboard[i].highestCompletedLevelIndex + 1]
                                    as MapLevelButton] = mapLeaderboard[i].userData.userId;
                            }
                        }
                    }
                }

                foreach (var kvp in playersOnMap)
                {
                    string userId = kvp.Key;
                    // Pictures arrive through a callback. The local user's picture goes to the
                    // avatar, and each other user's picture goes to the button that user occupies.
                    socialService.GetProfilePicture(userId, (string id, Texture2D texture) => {
                        if (socialService.userId == userId)
                        {
                            playerAvatar.SetImage(texture);
                        }
                        else
                        {
                            playersOnMap[id].SetPlayer(userId, texture);
                        }
                    });
                }

                // In this case the local player's picture is also fetched straight to the avatar,
                // whether or not the leaderboard loop placed the player on a button.
                if (saveService.playerData.highestLevelCompletedIndex == mapLevelButtons.Count - 1)
                {
                    socialService.GetProfilePicture(socialService.userId, (string id, Texture2D texture) => {
                        playerAvatar.SetImage(texture);
                    });
                }

            }
            else
            {
                // Every shown player is reset before the maps are cleared, so buttons do not keep
                // pictures of players who are no longer tracked.
                playerAvatar.SetImage(null);

                foreach (var kvp in playersOnMap)
                {
                    string userId = kvp.Key;
                    if (socialService.userId == userId)
                    {
                        playerAvatar.SetImage(null);
                    }
                    else
                    {
                        playersOnMap[userId].SetPlayer(string.Empty, null);
                    }
                }

                playersOnMap.Clear();
                playersOnMapReversed.Clear();

                StartCoroutine(CheckForFacbook());
            }
        }
        
        IEnumerator CheckForFacbook()
        {
            yield return new WaitForSeconds(0.2F);
        }

		/// <summary>
		/// Stores the clicked level first, so listeners of MapLevelButtonClickedEvent already see
		/// the new selection.
		/// </summary>
		protected override void OnMapLevelButtonClicked (IMapLevelButton button)
		{
			lastSelectedLevelIndex = button.levelIndex;
			if(MapLevelButtonClickedEvent != null)
			{
				MapLevelButtonClickedEvent(button.levelIndex);
			}
		}

		/// <summary>
		/// Starts the unlock animation, or returns at once without raising any event when the next
		/// level is at or beyond the cap. The avatar walk takes 0.75 s and the sound plays at 1.25
		/// s. At 2.0 s the new level is selected and the sequence ends.
		/// </summary>
		public virtual void DoUnlockingSequence()
		{
			int highestLevelCompleted = GetHighestLevelCompletedIndex();
			
			if(highestLevelCompleted + 1>= LevelManager.levelCap)
			{
				return;
			}
			
			if(UnlockSequenceStartEvent != null)
			{
				UnlockSequenceStartEvent();
			}

			int currLevel = highestLevelCompleted;
			int newLevel = highestLevelCompleted + 1;

			MapLevelButton currMapLevelButton = mapLevelButtons[currLevel] as MapLevelButton;
			MapLevelButton newMapLevelButton = mapLevelButtons[newLevel] as MapLevelButton;

			playerAvatar.Move(currMapLevelButton.playerAvatarPlacement, newMapLevelButton.playerAvatarPlacement, 0.75F);
			newMapLevelButton.PlayUnlock();

			StartCoroutine(PlayUnlockSfx(1.25F));
			StartCoroutine(OpenHighestUnlockedLevel(2.0F));
		}


        /// <summary>
        /// True only when the next level lies in a different world than the highest completed one
        /// and that world's bundle controller is found and still locked. A world with no placement,
        /// instance or controller returns false.
        /// </summary>
        public virtual bool IsWorldUnlockSequenceNeeded()
        {
            int highestLevelIndex = saveService.playerData.highestLevelCompletedIndex;
            int currLevelIndex = highestLevelIndex;
            int nextLevelIndex = highestLevelIndex + 1;

            int worldIndex1 = LocalLevelDatabase.GetWorldIndex(currLevelIndex);
            int worldIndex2 = LocalLevelDatabase.GetWorldIndex(nextLevelIndex);

            if(worldIndex1 != worldIndex2)
            {
                MapBundleController mapBundleController = GetMapBundleControllerForWorld(worldIndex2);
                if(mapBundleController != null && !mapBundleController.IsUnlocked)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Unlocks the next level's world bundle immediately when its controller is found and still
        /// locked. Otherwise it does nothing.
        /// </summary>
        public virtual void DoWorldUnlockSequence()
        {
            LogIt.Jones("This is where the camera pan on the clouds should go.", null);
            int highestLevelIndex = saveService.playerData.highestLevelCompletedIndex;
            int nextLevelIndex = highestLevelIndex + 1;
            int worldIndex = LocalLevelDatabase.GetWorldIndex(nextLevelIndex);
            MapBundleController mapBundleController = GetMapBundleControllerForWorld(worldIndex);

            if(mapBundleController != null && !mapBundleController.IsUnlocked)
            {
                mapBundleController.UnlockMapNow();
            }
        }

        /// <summary>
        /// Goes from the world's placement to its spawned instance and then to a controller among
        /// that instance's children. It returns null at whichever step is missing.
        /// </summary>
        private MapBundleController GetMapBundleControllerForWorld(int worldIndex)
        {
            WorldPlacement placement = m_worldLoaderRef.GetWorldBundlePlacement(worldIndex);
            if (placement != null)
            {
                var instance = placement.GetInstance;

                if (instance != null)
                {
                    var controller = instance.GetComponentInChildren<MapBundleController>();
                    if(controller != null)
                    {
                        return controller;
                    }
                }
            }
            return null;
        }

        protected virtual int GetHighestLevelCompletedIndex()
		{
			return saveService.playerData.highestLevelCompletedIndex;
		}
		
		protected IEnumerator PlayUnlockSfx(float delay)
		{
			yield return new WaitForSeconds(delay);
			if (unlockLevelSfx)
			{
				AudioManager.instance.PlaySoundEffect(unlockLevelSfx);
			}
		}

		/// <summary>
		/// Waits by adding up frame deltas, so the delay follows Time.deltaTime. It then reads the
		/// highest completed index fresh, not the value from when the sequence started.
		/// </summary>
		protected virtual IEnumerator OpenHighestUnlockedLevel(float delay)
		{
			float elapsedTime = 0.0F;

			while(elapsedTime < delay)
			{
				elapsedTime += Time.deltaTime;
				yield return null;
			}

			int highestLevelCompletedIndex = GetHighestLevelCompletedIndex();

			if(mapLevelButtons.ContainsKey(highestLevelCompletedIndex + 1))
			{
				OnMapLevelButtonClicked(mapLevelButtons[highestLevelCompletedIndex + 1]);
			}

			// Storing the index and setting hasDoneUnlockingSequence together make
			// IsUnlockSequenceNeeded return false, so a later ResetMap leaves the new level
			// unlocked.
			SetLastCompletedLevel();
			hasDoneUnlockingSequence = true;
			
			if(UnlockSequenceEndEvent != null)
			{
				UnlockSequenceEndEvent();
			}
		}

		/// <summary>
		/// Records the current highest completed index. IsUnlockSequenceNeeded compares against it
		/// to tell whether new progress has been shown yet.
		/// </summary>
		public virtual void SetLastCompletedLevel()
		{
			PlayerPrefs.SetInt("lastHighestCompletedLevelIndex", saveService.playerData.highestLevelCompletedIndex);
		}
		
		/// <summary>
		/// True when progress has risen above the stored index (-1 when none is stored), the
		/// sequence has not yet run on this map, and a button exists for the next level. Example:
		/// stored 7, current 8 and button 9 present gives true.
		/// </summary>
		public virtual bool IsUnlockSequenceNeeded()
		{
			int lastHighestCompletedLevelIndex = PlayerPrefs.GetInt("lastHighestCompletedLevelIndex", -1);
			bool unlockButtonReady = mapLevelButtons.ContainsKey(saveService.playerData.highestLevelCompletedIndex + 1);
			return lastHighestCompletedLevelIndex < saveService.playerData.highestLevelCompletedIndex
				&& !hasDoneUnlockingSequence && unlockButtonReady;
		}

		/// <summary>
		/// Player prefs key for the selected level. Because it is overridable, a subclass can keep
		/// a separate selection.
		/// </summary>
		protected virtual string GetLastLevelSelectedKey()
		{
			return "worldMaplastSelectedLevelIndex";
		}

		protected void Update()
		{
		}

		private void UnlockMap()
		{
			DoUnlockMap(false);
		}

		private void UnlockMapEmbedded()
		{
			DoUnlockMap(true);
		}

		/// <summary>
		/// Applies either the current global values or the embedded ones and records the world of
		/// the last capped level in DebugWorldUnlock. It then rebuilds the map and unlocks every
		/// button, including hidden ones past the cap. Example: a cap of 160 stores the world index
		/// of level 159.
		/// </summary>
		private void DoUnlockMap(bool embedded)
		{
			int mapHeight = LevelManager.mapHeight;
			int levelCap = LevelManager.levelCap;
			if (embedded)
			{
				mapHeight = m_embeddedMapHeight;
				levelCap = m_embeddedLevelCap;
			}
			
			LevelManager.mapHeight = mapHeight;
			LevelManager.levelCap = levelCap;
			DebugWorldUnlock = LocalLevelDatabase.GetWorldIndex(levelCap - 1);
			ResetMap();

			foreach(KeyValuePair<int, IMapLevelButton> kvp in mapLevelButtons)
			{
				IMapLevelButton button = kvp.Value;
				button.locked = false;
			}
		}

		/// <summary>
		/// Setting the next spin to the earliest representable time puts it in the past.
		/// </summary>
		private void SetDailyGiftWheelReady()
		{
			saveService.playerData.nextDailySpin = DateTimeOffset.MinValue;
		}

		/// <summary>
		/// Sets the next spin to one hour from now. It is reachable from the component's context
		/// menu in the editor.
		/// </summary>
		[ContextMenu("Daily Wheel SOON...")]
		private void SetDailyGiftWheelSOON()
		{
			saveService.playerData.nextDailySpin = DateTimeOffset.Now.AddHours(1);
		}

		private void CheatWorldUnlockTest()
		{

		}

	}
}
