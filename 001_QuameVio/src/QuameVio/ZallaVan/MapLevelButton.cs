 /*
  * Shows one level on the map and keeps its icons in step with its game mode, lock state,
  * treasure-collected flag, hard-level flag and star count. Each of those setters stores the value
  * and then calls UpdateIconState, which works out every icon's visibility again from all of them.
  * The button can also show a player's avatar, and clicking it raises PlayerButtonClickedEvent
  * with the stored user id. It also has a heart toggle and two active-level animators. PlayUnlock
  * runs a timed sequence that shows the unlock particle, then unlocks the level and calls
  * PlayActive.
  */
 #pragma warning disable 0414

using UnityEngine.UI;
using UnityEngine;
using System.Collections;

namespace QuameVio.ZallaVan
{
	public class MapLevelButton : QuameVio.BubbleShooter.BaseMapLevelButton
	{
		[SerializeField]
		private RawImage playerAvatar;
		public Transform playerAvatarPlacement;

		[SerializeField]
		private Button playerButton;

		[SerializeField] private GameObject regularUnlockedIcon;
		[SerializeField] private GameObject regularLockedIcon;

		[SerializeField] private GameObject treasureHuntUnlockedIcon;
		[SerializeField] private GameObject treasureHuntLockedIcon;
		[SerializeField] private GameObject treasureHuntCollectedIcon;
		[SerializeField] private GameObject treasureHuntVanna;

		[SerializeField] private GameObject hardLevelUnlockedIcon;
		[SerializeField] private GameObject hardLevelLockedIcon;
		[SerializeField] private GameObject hardLevelCompletedIcon;
		
		[SerializeField] private GameObject m_levelTextObject;
		[SerializeField] private GameObject m_wedgeGlow;

		[SerializeField] private Toggle m_heartToggle;
		[SerializeField] private GameObject m_catIcon;

		private GameMode m_gameMode;
		public GameMode gameMode
		{
			get
			{
				return m_gameMode;
			}

			set
			{
				m_gameMode = value;

				UpdateIconState();
			}
		}

		/// <summary>
		/// The lock value is stored by the base class; this override only adds the icon refresh,
		/// which also turns the button's interactable state on or off.
		/// </summary>
		public override bool locked
		{
			get
			{
				return base.locked;
			}

			set
			{
				base.locked = value;

				UpdateIconState();
			}
		}

		private bool m_isCollected = false;
		public bool isCollected
		{
			get
			{
				return m_isCollected;
			}
			set
			{
				m_isCollected = value;

				UpdateIconState();
			}
		}

		private bool m_isHardLevel = false;
		public bool isHardLevel
		{
			get
			{
				return m_isHardLevel;
			}
			set
			{
				m_isHardLevel = value;

				UpdateIconState();
			}
		}

		public override int starCount
		{
			get
			{
				return base.starCount;
			}
			set
			{
				base.starCount = value;

				UpdateIconState();
			}
		}

		/// <summary>
		/// Raised with the user id last passed to SetPlayer and this button.
		/// </summary>
		public event System.Action<string, MapLevelButton> PlayerButtonClickedEvent;
		private string _userId = string.Empty;

		public GameObject unlockParticle;
		public Animator activeLevelAnimator;
		public Animator activeLevelAnimator2;

		private void OnPlayerButtonClick()
		{
			LogIt.Garth(this, "OnPlayerButtonClick");
			if (PlayerButtonClickedEvent != null)
			{
				PlayerButtonClickedEvent(_userId, this);
			}
		}

		public void SetPlayer(string userId, Texture2D texture)
		{
			// the image
			playerAvatar.texture = texture;
			// Listeners are cleared first so that repeated calls never add the handler twice. A
			// null texture hides the avatar and leaves the button with no listener, but the user
			// id is still stored.
			playerButton.onClick.RemoveAllListeners();
			if (texture == null)
			{
				playerAvatarPlacement.gameObject.SetActive(false);
			}
			else
			{
				playerAvatarPlacement.gameObject.SetActive(true);
				playerButton.onClick.AddListener(OnPlayerButtonClick);
			}

			_userId = userId;
		}

		public void TurnOffPlayerHeart()
		{
			if(m_heartToggle)
			{
				m_heartToggle.gameObject.SetActive(false);
			}
		}


		public void SetPlayerHeart(bool canSendHeart)
		{
			if (m_heartToggle)
			{
				// The toggle is on when a heart can not be sent.
				m_heartToggle.isOn = !canSendHeart;
			}
		}


		public void PlayActive()
		{
			activeLevelAnimator.gameObject.SetActive(true);
			activeLevelAnimator2.gameObject.SetActive(true);
			// The wedge glow shows outside treasure-hunt mode; in that mode the optional
			// treasureHuntVanna object shows instead.
			m_wedgeGlow.SetActive(gameMode != GameMode.treasureHunt);
			if (treasureHuntVanna)
			{
				treasureHuntVanna.SetActive(gameMode == GameMode.treasureHunt);
			}
		}

		public void StopActive()
		{
			activeLevelAnimator.gameObject.SetActive(false);
			activeLevelAnimator2.gameObject.SetActive(false);
		}

		public void PlayUnlock()
		{
			StartCoroutine(PlayUnlockThenActive());
		}

		/// <summary>
		/// Waits 2 s before showing the unlock particle, then 0.6 s more before unlocking.
		/// PlayActive must come after the unlock, because setting locked runs UpdateIconState,
		/// which hides treasureHuntVanna again.
		/// </summary>
		private IEnumerator PlayUnlockThenActive()
		{
			// play unlock timed to animation
			yield return new WaitForSeconds(2);

            if (gameMode == GameMode.treasureHunt)
            {
                unlockParticle.GetComponent<Animator>().SetBool("Chest", true);
            }
			unlockParticle.gameObject.SetActive(true);

			yield return new WaitForSeconds(0.6f);

			//switch states
			locked = false;

			PlayActive();
		}

		private void UpdateIconState()
		{
			// With no level-text object assigned, nothing is updated at all, including the
			// button's interactable state.
			if(!m_levelTextObject)
			{
				return;
			}

			// Needs a Button component on this same GameObject.
			GetComponent<Button>().interactable = !locked;
			m_levelTextObject.SetActive(!locked);

			// Regular, bonus and scrolling modes share the regular icons, or the hard-level icons on
			// a hard level; any other mode shows none of them.
			bool isRegularMode = gameMode == GameMode.regular || gameMode == GameMode.bonusMode || gameMode == GameMode.scrolling;
			regularLockedIcon.SetActive(locked && !isHardLevel && isRegularMode);
			regularUnlockedIcon.SetActive(!locked && !isHardLevel && isRegularMode);
			// Hard-level icons stand in for the regular ones in the regular-type modes. For
			// example, an unlocked hard level with 2 stars shows only hardLevelCompletedIcon, and
			// the same level with 0 stars shows hardLevelUnlockedIcon.
			bool showHard = isHardLevel && isRegularMode;
			if(hardLevelLockedIcon)
			{
				hardLevelLockedIcon.SetActive(showHard && locked);
			}
			if(hardLevelUnlockedIcon)
			{
				hardLevelUnlockedIcon.SetActive(showHard && !locked && starCount <= 0);
			}
			if(hardLevelCompletedIcon)
			{
				hardLevelCompletedIcon.SetActive(showHard && !locked && starCount > 0);
			}
			treasureHuntLockedIcon.SetActive(locked && gameMode == GameMode.treasureHunt);
			// In treasure-hunt mode exactly one of the locked, unlocked-not-collected and
			// collected icons shows (the collected one only if it is assigned).
			treasureHuntUnlockedIcon.SetActive(!locked && !isCollected && gameMode == GameMode.treasureHunt);

			if(treasureHuntVanna)
			{
				// Always hidden here; only PlayActive turns it back on.
				treasureHuntVanna.SetActive(false);
			}

			if(treasureHuntCollectedIcon)
			{
				treasureHuntCollectedIcon.SetActive(!locked && isCollected && gameMode == GameMode.treasureHunt);
			}
			
		
			if(m_catIcon != null)
			{
                
				if(levelIndex == RegularGame.STELLA_UNLOCK_LEVEL_INDEX)
				{
                    m_catIcon.SetActive(false);
				}else
				{
					m_catIcon.SetActive(false);
				}
			}
		}
	} //end class
} //end namespace
