/*
 * Runs the minimap screen: the level buttons on the map, the player avatar, prize texts, coins,
 * the life HUD and the event timer. RefreshView builds all of it from the view model in one pass.
 * It creates the level buttons only once and creates a new avatar at a starting node. From then
 * on, Update eases the avatar toward the current level's node and refreshes lives and timer each
 * frame, until the view model reports that the scene is being left. Button clicks are forwarded to
 * view-model commands; their listeners are added in OnEnable and removed in OnDisable.
 * RefreshProperty handles only the "PlayerPicture" key.
 */
using Sony;
using QuameVio;
using QuameVio.Minimap;
using QuameVio.Lannodex;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using QuameVio.ZallaVan;
using QuameVio.BubbleShooter;

namespace QuameVio.Minimap
{
	/// <summary>
	/// The View for the Minimap. Views the Level Buttons on the map, the player avatar, etc.
	/// </summary>
	public class MinimapView : BaseView<IMinimapViewModel>
	{
		#region Serialized Fields
		[SerializeField] private Button m_returnToMetaButton;
		[SerializeField] private Button m_settingsButton;
		[SerializeField] private MapLevelButton m_levelButtonPrefab;
		/// <summary>
		/// One parent per map level; the array length sets how many level buttons are created, and
		/// index i holds level i+1.
		/// </summary>
		[SerializeField] private Transform[] m_levelButtonParents;
		[SerializeField] private Text[] m_prizeWindowQuantityTexts;
		[SerializeField] ScriptableObjectIconDatabase m_iconDatabase;
		[SerializeField] PlayerAvatar m_playerAvatarPrefab;
		[SerializeField] Transform m_playerAvatarParent;
		/// <summary>
		/// Avatar targets by zero-based level index. Update indexes it with AvatarIsAtLevel − 1,
		/// which ranges from 0 to 4.
		/// </summary>
		[SerializeField] Transform[] m_playerAvatarNodePositions;
		/// <summary>
		/// Scaled by Time.deltaTime to form the Lerp fraction; for example, 5 at 60 fps moves the
		/// avatar about 8% of the remaining distance each frame.
		/// </summary>
		[SerializeField] float m_playerAvatarLerpFactor;
		[SerializeField] Button m_buyCoinsButton;
		[SerializeField] Text m_coinQuantityText;
		[SerializeField] LifeHud m_lifeHud;
		[SerializeField] Text[] m_timeRemainingTexts;
		[SerializeField] protected Button m_inboxButton;
		[SerializeField] [FormerlySerializedAs("m_timeGradients")] private GradientColor[] m_timerGradients;
		[SerializeField] [FormerlySerializedAs("m_timeOutlines")] private Outline[] m_timerOutlines;
		[SerializeField] private Color m_timerTextTopColor;
		[SerializeField] private Color m_timerTextBottomColor;
		[SerializeField] private Color m_timerTextOutColor;
		[SerializeField] private Color m_timerTextTopAlertColor;
		[SerializeField] private Color m_timerTextBottomAlertColor;
		[SerializeField] private Color m_timerTextOutAlertColor;
		#endregion

		#region Fields
		int m_avatarIsAtLevelBacking = 0;
		#endregion

		#region Properties
		private IIconDatabase IconDatabase
		{
			get { return m_iconDatabase; }
		}

		private PlayerAvatar PlayerAvatar
		{
			get;
			set;
		}

		/// <summary>
		/// Level the avatar walks toward: one past the completed count, clamped to 1..5. For
		/// example, 2 completed gives 3, 7 completed gives 5, and no view model gives 1.
		/// </summary>
		int AvatarIsAtLevel
		{
			get
			{
				if (ViewModel == null)
				{
					return 1;
				}
				return Mathf.Clamp(ViewModel.LevelNumberCompleted + 1, 1, 5);
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the parent of the highest completed level, for example index 2 when 3 levels are
		/// completed.
		/// </summary>
		public Transform GetLevelNode()
		{
			return m_levelButtonParents[ViewModel.LevelNumberCompleted - 1];
		}
		#endregion

		#region Unity Life Cycle Methods
		/// <summary>
		/// Escape acts like the return button every frame. After LeavingMinimapScene becomes true,
		/// the avatar stops moving and the life HUD and timer stop refreshing.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				HandleReturnToMetaButtonClicked();
			}
			if (ViewModel.LeavingMinimapScene)
			{
				return;
			}

			// Each frame moves the avatar part of the way from where PlacePlayerStartPosition put
			// it toward the current level's node, so it eases in rather than jumping.
			PlayerAvatar.transform.position = Vector3.Lerp(PlayerAvatar.transform.position, m_playerAvatarNodePositions[AvatarIsAtLevel - 1].position, m_playerAvatarLerpFactor * Time.deltaTime);
			RefreshLifeHud();
			RefreshTimeRemaining();

			return;
		}

		/// <summary>
		/// A missing return button is logged as an error and a missing life HUD, settings or inbox
		/// button as a warning; a missing buy-coins button is skipped without a log.
		/// </summary>
		private void OnEnable()
		{
			if (m_returnToMetaButton == null)
			{
				LogIt.Error(this, "null m_ReturnToMetaButton");
			}
			else
			{
				m_returnToMetaButton.onClick.AddListener(HandleReturnToMetaButtonClicked);
			}

			if (m_buyCoinsButton != null)
			{
				m_buyCoinsButton.onClick.AddListener(HandleBuyCoinsClicked);
			}

			if (m_lifeHud == null)
			{
				LogIt.Warn(this, "null m_lifeHud");
			}
			else
			{
				m_lifeHud.PlusClickEvent += HandleLifeHudClicked;
				m_lifeHud.UnlimitedClickEvent += HandleLifeHudClicked;
			}
			if (m_settingsButton == null)
			{
				LogIt.Warn(this, "null m_settingsButton");
			}
			else
			{
				m_settingsButton.onClick.AddListener(HandleSettingsButtonClicked);
			}

			if (m_inboxButton == null)
			{
				LogIt.Warn(this, "null m_inboxButton");
			}
			else
			{
				m_inboxButton.onClick.AddListener(HandleInboxButtonClicked);
			}

			return;
		}

		/// <summary>
		/// Mirrors OnEnable, so repeated enable and disable cycles never stack duplicate listeners.
		/// </summary>
		private void OnDisable()
		{
			if (m_returnToMetaButton != null)
			{
				m_returnToMetaButton.onClick.RemoveListener(HandleReturnToMetaButtonClicked);
			}
			if (m_buyCoinsButton != null)
			{
				m_buyCoinsButton.onClick.RemoveListener(HandleBuyCoinsClicked);
			}
			if (m_lifeHud != null)
			{
				m_lifeHud.PlusClickEvent -= HandleLifeHudClicked;
				m_lifeHud.UnlimitedClickEvent -= HandleLifeHudClicked;
			}
			if (m_settingsButton != null)
			{
				m_settingsButton.onClick.RemoveListener(HandleSettingsButtonClicked);
			}
			if (m_inboxButton != null)
			{
				m_inboxButton.onClick.RemoveListener(HandleInboxButtonClicked);
			}

			return;
		}

		private void HandleInboxButtonClicked()
		{
			ViewModel.ShowInbox();
			return;
		}

		private void HandleSettingsButtonClicked()
		{
			if (ViewModel == null)
			{
				LogIt.Warn(this, "null ViewModel. HandleSettingsButtonClicked does nothing");
				return;
			}
			ViewModel.ShowSettings();
			return;
		}

		void HandleLifeHudClicked()
		{
			ViewModel.OnMoreLivesButtonClicked();
		}

		private void HandleBuyCoinsClicked()
		{
			ViewModel.OpenCurrencyStorePopup();
			return;
		}
		#endregion

		#region Event Handlers
		private void HandleReturnToMetaButtonClicked()
		{
			ViewModel.LeaveMinimapScene();
			return;
		}
		#endregion

		#region RefreshView
		/// <summary>
		/// Each slot shows the prize string at the same index. It is left empty when the view model
		/// or its strings are missing (logged once per slot) or when there are fewer strings than
		/// slots; for example, 3 slots and 2 strings leave the third blank.
		/// </summary>
		private void RefreshPrizeWindow()
		{
			if (m_prizeWindowQuantityTexts == null)
			{
				LogIt.Error(this, "null m_prizeWindowQuantityTexts");
				return;
			}
			for (int i = 0; i < m_prizeWindowQuantityTexts.Length; i++)
			{
				if (ViewModel == null || ViewModel.PrizeStrings == null)
				{
					m_prizeWindowQuantityTexts[i].text = string.Empty;
					LogIt.Error(this, "Missing PrizeAndQuantities");
				}
				else if (ViewModel.PrizeStrings.Length <= i)
				{
					m_prizeWindowQuantityTexts[i].text = string.Empty;
				}
				else
				{
					m_prizeWindowQuantityTexts[i].text = ViewModel.PrizeStrings[i];
				}
			}
			return;
		}

		/// <summary>
		/// Runs prize texts, buttons, lives, timer and coins first, then creates a fresh avatar.
		/// </summary>
		protected override void RefreshView()
		{
			RefreshPrizeWindow();
			RefreshMapLevelButtons();
			RefreshLifeHud();
			RefreshTimeRemaining();
			m_coinQuantityText.text = ViewModel.CoinCount;

			PlacePlayerStartPosition();

			return;
		}

		/// <summary>
		/// After a "WIN" the avatar starts on the node of the level just completed, so Update then
		/// animates it forward; otherwise it starts on the current level's node. Example: 2
		/// completed and "WIN" give playerLevelNumber 3, then 2, then index 1, and Update moves it
		/// to index 2; any other outcome starts it at index 2. The index is clamped to the bounds
		/// of the node array.
		/// </summary>
		private void PlacePlayerStartPosition()
		{
			PlayerAvatar = Instantiate(m_playerAvatarPrefab, m_playerAvatarParent);
			int levelsCompleted = ViewModel.LevelNumberCompleted;
			int playerLevelNumber = ViewModel.LevelNumberCompleted + 1;
			int nodeCount = Mathf.Max(m_playerAvatarNodePositions.Length, 1);
			int lastCompletedLevelNumber = playerLevelNumber;
			string lastLevelOutcome = ViewModel.LastLevelOutcome;
			if (lastLevelOutcome == "WIN")
			{
				lastCompletedLevelNumber--;
				if (lastCompletedLevelNumber < 1)
				{
					lastCompletedLevelNumber = 1;
				}
			}
			int lastCompletedLevelIndex = lastCompletedLevelNumber - 1;
			if (lastCompletedLevelIndex < 0)
			{
				lastCompletedLevelIndex = 0;
			}
			else if (lastCompletedLevelIndex >= m_playerAvatarNodePositions.Length)
			{
				lastCompletedLevelIndex = m_playerAvatarNodePositions.Length - 1;
			}
			// Fails only when the node array is empty, because the clamp above then yields −1.
			if (lastCompletedLevelIndex >= 0 && lastCompletedLevelIndex < m_playerAvatarNodePositions.Length)
			{
				PlayerAvatar.transform.position = m_playerAvatarNodePositions[lastCompletedLevelIndex].position;
			}
			else
			{
				LogIt.Error(this, "Cannot move player to node index " + lastCompletedLevelIndex);
			}
		}

		/// <summary>
		/// Alert colours apply when the manager's remaining time is under three hours; 2.5 h is an
		/// alert, and a null value keeps the normal colours. Texts take the top colour, gradients
		/// take top and bottom, and outlines take the outline colour. Null gradient or outline
		/// entries are skipped with a warning.
		/// </summary>
		private void RefreshTimeRemaining()
		{
			bool isAlert = false;
			if (MinimapEventManager.timeRemaining != null)
			{
				isAlert = MinimapEventManager.timeRemaining.Value.TotalHours < 3;
			}

			foreach (Text textBox in m_timeRemainingTexts)
			{
				textBox.text = ViewModel.TimeRemaining;
				textBox.color = isAlert ? m_timerTextTopAlertColor : m_timerTextTopColor;
			}

			foreach (GradientColor gc in m_timerGradients)
			{
				if (gc == null)
				{
					LogIt.Warn(this, "Missing m_timerGradients reference in the Inspector");
					continue;
				}
				gc.firstColor = isAlert ? m_timerTextTopAlertColor : m_timerTextTopColor;
				gc.secondColor = isAlert ? m_timerTextBottomAlertColor : m_timerTextBottomColor;
			}

			foreach (Outline outLine in m_timerOutlines)
			{
				if (outLine == null)
				{
					LogIt.Warn(this, "Missing m_timerOutlines reference in the Inspector");
					continue;
				}
				outLine.effectColor = isAlert ? m_timerTextOutAlertColor : m_timerTextOutColor;
			}
		}

		/// <summary>
		/// The plus button is disabled while lives are full.
		/// </summary>
		void RefreshLifeHud()
		{
			m_lifeHud.hasFullLives = ViewModel.HasFullLives;
			m_lifeHud.hasUnlimitedLives = ViewModel.HasUnlimitedLives;
			m_lifeHud.lifeCount = ViewModel.LifeCount;
			m_lifeHud.timer = ViewModel.TimeUntilNextHeart;
			m_lifeHud.SetPlusButtonInteractable(!ViewModel.HasFullLives);
			return;
		}

		/// <summary>
		/// Buttons are instantiated and subscribed to clicks only on the first call; later calls
		/// only update their state.
		/// </summary>
		private void RefreshMapLevelButtons()
		{
			if (m_levelButtonParents == null || m_levelButtonParents.Length <= 0)
			{
				LogIt.Warn(this, "missing level button parents.");
				return;
			}
			if (m_levelButtonPrefab == null)
			{
				LogIt.Warn(this, "null m_levelButtonPrefab");
				return;
			}

			if (LevelButtons == null)
			{
				LevelButtons = new MapLevelButton[m_levelButtonParents.Length];
				for (int buttonIndex = 0; buttonIndex < LevelButtons.Length; buttonIndex++)
				{
					LevelButtons[buttonIndex] = Instantiate(m_levelButtonPrefab, m_levelButtonParents[buttonIndex]);
					LevelButtons[buttonIndex].transform.localPosition = Vector3.zero;
					LevelButtons[buttonIndex].transform.localScale = Vector3.one;
					LevelButtons[buttonIndex].ClickEvent += HandleMapButtonClicked;
				}
			}

			// With C levels completed, button i is collected when i < C and locked when i > C.
			// Button C is the next level: after a "WIN" it stays locked and plays the unlock
			// animation, otherwise it plays active. Example with C = 2: buttons 0 and 1 are
			// collected, 2 is next, and 3 and up are locked.
			for (int buttonIndex = 0; buttonIndex < LevelButtons.Length; buttonIndex++)
			{
				LevelButtons[buttonIndex].isCollected = ViewModel.LevelNumberCompleted >= buttonIndex + 1;
				LevelButtons[buttonIndex].isHardLevel = false;
				int maxCompletedLevelIndex = ViewModel.LevelNumberCompleted - 1;
				LevelButtons[buttonIndex].locked = buttonIndex > (maxCompletedLevelIndex + 1);

				if (buttonIndex == maxCompletedLevelIndex + 1)
				{
					switch (ViewModel.LastLevelOutcome)
					{
					case "WIN":
						LevelButtons[buttonIndex].locked = true;
						LevelButtons[buttonIndex].PlayUnlock();
						break;
					default:
						LevelButtons[buttonIndex].PlayActive();
						break;
					}
				}

				int starsEarned = ViewModel.GetEarnedStarCountForLevelNumber(buttonIndex + 1);
				LevelButtons[buttonIndex].starCount = starsEarned;
				LevelButtons[buttonIndex].levelIndex = buttonIndex;
				LevelButtons[buttonIndex].Init();
			}
		}

		/// <summary>
		/// levelIndex is the zero-based index assigned in RefreshMapLevelButtons, so adding one
		/// gives the level number that OpenLevel expects.
		/// </summary>
		private void HandleMapButtonClicked(IMapLevelButton clickedButton)
		{
			LogIt.Garth(this, "HandleMapButtonClicked");
			if (clickedButton == null)
			{
				LogIt.Error(this, "Unexpected null obj.");
				return;
			}
			int levelIndex = clickedButton.levelIndex;
			int levelNumber = levelIndex + 1;
			ViewModel.OpenLevel(levelNumber);
			return;
		}

		/// <summary>
		/// Unsubscribes from buttons that still exist; destroyed Unity objects compare equal to
		/// null and are skipped.
		/// </summary>
		private void OnDestroy()
		{
			if (LevelButtons == null)
			{
				return;
			}
			foreach (MapLevelButton mapButton in LevelButtons)
			{
				if (mapButton == null)
				{
					continue;
				}
				mapButton.ClickEvent -= HandleMapButtonClicked;
			}
			return;
		}

		MapLevelButton[] LevelButtons
		{
			get;
			set;
		}
		#endregion

		#region RefreshProperty
		/// <summary>
		/// Only "PlayerPicture" is handled, and it needs the avatar that RefreshView creates; any
		/// other key is logged as an error and ignored.
		/// </summary>
		protected override void RefreshProperty(string key)
		{
			switch (key)
			{
			case "PlayerPicture":
				PlayerAvatar.SetImage(ViewModel.PlayerPicture);
				break;
			default:
				LogIt.Error(this, "Ignoring key " + key);
				break;
			}
			return;
		}
		#endregion
	}
}
