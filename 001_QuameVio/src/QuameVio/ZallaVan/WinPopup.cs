/*
 * Drives the level-complete popup. On top of the base score and star display, it shows a treasure
 * chest state, a social leaderboard or a connect prompt, and, once the intro ends, a sequence of
 * mission progress tabs. Button clicks are forwarded as C# events, and the leaderboard is rebuilt
 * whenever the popup opens or a login attempt reports back. Leaderboard rows are keyed by user id
 * so that profile pictures, which arrive through a callback, can be matched to the right row.
 */
using QuameVio;
using QuameVio.BubbleShooter;
using System;
using System.Collections.Generic;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using QuameVio.ZallaVan;

namespace QuameVio.ZallaVan
{
public class WinPopup : ZallaVanBaseWinPopup
{
	public Button retryButton;
	public Button shareButton;
	[SerializeField] protected Text shareTextUI;
	public bool isTreasure;
	public GameObject chestOpen;
	public GameObject chestClosed;
	public ISocialService socialService;
	public GameObject leaderBoardContainer;
	public GameObject facebookConnectContainer;
	public Button facebookButton;
	public LeaderboardGridElement leaderboardElementPrefab;
	public LeaderboardGridElement personalLeaderboardElementPrefab;
	public Transform leaderboardParent;
	public Transform playerLeaderboardContainer;
	public Animator m_missionTabAnimator;
	public Transform m_missionSpawnTransform;
	public MissionDisplayObject m_missionSpawnPrefab;
	private MissionDisplayObject m_missionSpawnInstance;


	[HideInInspector] public bool isPartyBoat = false;

	public event Action ShareClickEvent;
	public event Action FacebookClickEvent;
	public event Action RetryClickEvent;
	
	/// <summary>
	/// Rows by user id. The player's own personal-prefab row is stored here too, while its separate
	/// standard-prefab copy is held in myLeaderboardElement.
	/// </summary>
	private Dictionary<string, LeaderboardGridElement> m_leaderboardElements;

	private Dictionary<string, LeaderboardGridElement> leaderboardElements
	{
		get
		{
			if(m_leaderboardElements == null)
			{
				m_leaderboardElements = new Dictionary<string, LeaderboardGridElement>();
			}

			return m_leaderboardElements;
		}
	}

	private LeaderboardGridElement myLeaderboardElement;
	
	public string shareText {
		get {
			return shareTextUI.text;
		}
		set {
			shareTextUI.text = value;
		}
	}

	/// <summary>
	/// Listeners are added on enable and removed on disable, so re-enabling the popup does not
	/// register any handler twice.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();

		if(shareButton)
		{
			shareButton.onClick.AddListener(OnShareButtonClicked);
		}

		if(retryButton)
		{
			retryButton.onClick.AddListener(OnRetryClicked);
		}

		if(facebookButton)
		{
			facebookButton.onClick.AddListener(OnFacebookClicked);
		}
	}

	protected override void OnDisable()
	{
		if(shareButton)
		{
			shareButton.onClick.RemoveListener(OnShareButtonClicked);
		}

		if(retryButton)
		{
			retryButton.onClick.RemoveListener(OnRetryClicked);
		}

		if(facebookButton)
		{
			facebookButton.onClick.RemoveListener(OnFacebookClicked);
		}
		base.OnDisable();
	}

	private void OnShareButtonClicked()
	{
		if(ShareClickEvent != null)
		{
			ShareClickEvent.Invoke();
		}
	}

	protected override void OnIntroStart()
	{
		base.OnIntroStart();

		if(socialService != null)
		{
			leaderBoardContainer.SetActive(socialService.isLoggedIn);
			facebookConnectContainer.SetActive(!socialService.isLoggedIn);
			// Subscribed at each intro and removed at outro start, so a login result while the
			// popup is shown refreshes the board.
			socialService.LoginResultEvent += OnLoginResult;
			ResetLeaderboards();
		}

		if(isTreasure)
		{
			// Exactly three stars shows the open chest and fewer shows the closed one; a higher
			// count would hide both.
			chestOpen.SetActive(starCount == 3);
			chestClosed.SetActive(starCount < 3);
		}
	}

	protected override void OnIntroEnd()
	{
		base.OnIntroEnd();
		StartCoroutine(DoMissionTab());
	}

	protected override void OnOutroStart()
	{
		base.OnOutroStart();
		if(socialService != null)
		{
			socialService.LoginResultEvent -= OnLoginResult;
		}
	}

	private void OnLoginResult (bool success)
	{
		leaderBoardContainer.SetActive(socialService.isLoggedIn);
		facebookConnectContainer.SetActive(!socialService.isLoggedIn);
		ResetLeaderboards();
	}

	/// <summary>
	/// Destroys every existing row, then fetches the cruise-ship or normal leaderboard for
	/// levelIndex depending on the level configuration. It instantiates one row per entry in order,
	/// with places starting at 1. A null or empty result leaves the board blank.
	/// </summary>
	private void ResetLeaderboards()
	{
		foreach(KeyValuePair<string, LeaderboardGridElement> pair in leaderboardElements)
		{
			Destroy(pair.Value.gameObject);
		}

		if(myLeaderboardElement)
		{
			Destroy(myLeaderboardElement.gameObject);
			myLeaderboardElement = null;
		}

		leaderboardElements.Clear();
		bool isMinimap = BaseGameInitializer.GetLevelConfiguration("isMinimap", false);
		LeaderboardEntry[] leaderboard;
		if(isMinimap)
		{
			leaderboard = socialService.GetCruiseShipLeaderboard(levelIndex);
		}
		else
		{
			leaderboard = socialService.GetLeaderboard(levelIndex);
		}

		if(leaderboard == null || leaderboard.Length == 0)
		{
			return;
		}

		for(int i=0; i<leaderboard.Length; ++i)
		{
			LeaderboardEntry entry = leaderboard[i];
			LeaderboardGridElement gridElement;
			// The current user's row uses the personal prefab, and a second copy from the standard
			// prefab is parented under playerLeaderboardContainer.
			if(entry.userData.userId == socialService.userId)
			{
				gridElement = Instantiate(personalLeaderboardElementPrefab);
			}
			else
			{
				gridElement = Instantiate(leaderboardElementPrefab);
			}

			gridElement.userName = entry.userData.name;

			gridElement.score = entry.score;
			gridElement.place = i+1;

			gridElement.transform.SetParent(leaderboardParent);
			gridElement.transform.localPosition = Vector3.zero;
			gridElement.transform.localScale = Vector3.one;
			gridElement.SetImage(null);
			// Dictionary.Add throws if two entries share a user id.
			leaderboardElements.Add(entry.userData.userId, gridElement);

			if(entry.userData.userId == socialService.userId)
			{
				// Instantiate another instance.
				LeaderboardGridElement prefabInstance = Instantiate(leaderboardElementPrefab);
				prefabInstance.userName = entry.userData.name;

				prefabInstance.score = entry.score;
				prefabInstance.place = i+1;
				string parentString = playerLeaderboardContainer == null ? "null" : playerLeaderboardContainer.name;
				LogIt.Garth(this, "Setting the parent of " + prefabInstance.name + " to " + parentString);
				// Passing false keeps the copy's local layout instead of preserving its world
				// position.
				prefabInstance.transform.SetParent(playerLeaderboardContainer, false);
				prefabInstance.SetImage(null);
				myLeaderboardElement = prefabInstance;
			}
			else
			{
				// userId is set only on other players' rows.
				gridElement.userId = entry.userData.userId;
			}
			

			// The callback looks the id up again, so a picture for a row that is no longer in the
			// dictionary is ignored.
			socialService.GetProfilePicture(entry.userData.userId, OnProfilePictureFetched);
		}
	}

	void OnProfilePictureFetched(string facebookId, Texture2D profilePicture)
	{
		if(leaderboardElements.ContainsKey(facebookId))
		{
			leaderboardElements[facebookId].SetImage(profilePicture);
		}

		// The player's own copy is outside the dictionary, so it needs its own update.
		if(facebookId == socialService.userId && myLeaderboardElement)
		{
			myLeaderboardElement.SetImage(profilePicture);
		}
	}

	void OnRetryClicked()
	{
		if(RetryClickEvent != null)
		{
			RetryClickEvent();
		}
	}

	void OnFacebookClicked()
	{
		if(FacebookClickEvent != null)
		{
			FacebookClickEvent();
		}
	}

	public virtual void HideShareButton()
	{
	}

	public virtual void ShowShareButton()
	{
	}


	/// <summary>
	/// Runs only when the animator, spawn point and prefab are all set. For each mission changed
	/// since the snapshot, it finds the matching saved entries (defaults if absent) and spawns a
	/// display showing the snapshot state. It slides that display in, animates its fill from old
	/// progress to old plus gained progress over 0.7 seconds, and slides it out before the next
	/// mission; the last tab stays shown.
	/// </summary>
	private IEnumerator DoMissionTab()
	{
		if (m_missionTabAnimator != null && m_missionSpawnTransform != null && m_missionSpawnPrefab != null)
		{
			List<MissionSaveData> snapShotInfo = MissionManager.Instance.GetSnapShot();
			List<MissionSaveData> whatUserDid = MissionManager.Instance.GetSnapShotDifferences();

			if (whatUserDid.Count > 0)
			{
				
				for (int i = 0; i < whatUserDid.Count; i++)
				{
					MissionData curData = MissionManager.Instance.GetMissionData(whatUserDid[i].MissionId);

					//find the missionSaveData in the snapshot that matches the save data from the difference
					MissionSaveData snapShotValue = MissionSaveData.GetDefault();
					if (snapShotInfo.Count > 0)
					{
						for (int j = 0; j < snapShotInfo.Count; j++)
						{
							if (snapShotInfo[j].MissionId == whatUserDid[i].MissionId)
							{
								snapShotValue = MissionSaveData.GetClone(snapShotInfo[j]);
								// Setting j past the count ends the search at the first match.
								j = snapShotInfo.Count + 1;
							}
						}
					}


					

					MissionSaveData currentSaveData = MissionSaveData.GetDefault();
					if (SaveService.instance.playerData.UserMissionSaveData.Count > 0)
					{
						for (int j = 0; j < SaveService.instance.playerData.UserMissionSaveData.Count; j++)
						{
							if (SaveService.instance.playerData.UserMissionSaveData[j].MissionId == whatUserDid[i].MissionId)
							{
								currentSaveData = MissionSaveData.GetClone(SaveService.instance.playerData.UserMissionSaveData[j]);
								j = SaveService.instance.playerData.UserMissionSaveData.Count + 1;
							}
						}
					}
					

					//instantiate the mission display, and set the data properly to it
					GameObject newGO = GameObject.Instantiate(m_missionSpawnPrefab.gameObject);
					if(newGO == null)
					{
						Debug.LogError("Prefab is null.");
					}

					newGO.transform.SetParent(m_missionSpawnTransform);
					newGO.transform.localPosition = Vector3.zero;
					newGO.transform.localScale = Vector3.one;
					newGO.transform.localRotation = Quaternion.identity;

					m_missionSpawnInstance = newGO.GetComponentInChildren<MissionDisplayObject>();

					if(m_missionSpawnInstance == null)
					{
						Debug.LogError("Prefab is not of type MissionDisplayObject.");
					}
					
					m_missionSpawnInstance.SetData(snapShotValue, false, 0, false);

					m_missionTabAnimator.SetBool("Mission", true);

					//wait for it to slide in
					yield return WaitWhileInAnimationState("MissionSideIn_000");
					yield return WaitWhileInAnimationState("MissionSideIn_001");

					// Fill fractions of the goal: progress 2 of goal 10 with 3 gained animates
					// from 0.2 to 0.5.
					float startValue = (float)snapShotValue.Progress/ (float)curData.Goal;
					float endValue = (float)(snapShotValue.Progress + whatUserDid[i].Progress) / (float)curData.Goal;
					float delta = endValue - startValue;

					//set the meter start value to before
					m_missionSpawnInstance.SetFillAmountExternally(startValue);
					yield return CoroutineUtil.WaitForRealSeconds(0.7f);

					// Uses realtimeSinceStartup, so the fill runs on unscaled time. The clamp
					// stops overshoot, and the explicit set after the loop covers a last frame
					// that ended just short of the duration.
					float startTime = Time.realtimeSinceStartup;
					float duration = 0.7f;

					do
					{
						yield return null;

						float slice = Time.realtimeSinceStartup - startTime;

						if (slice > duration)
						{
							slice = duration;
						}

						//lerp
						float percent = startValue + (slice / duration) * delta;
						m_missionSpawnInstance.SetFillAmountExternally(percent);
					}while((Time.realtimeSinceStartup - startTime) < duration);

					//lock it into the end
					m_missionSpawnInstance.SetFillAmountExternally(endValue);

					//wait a sec
					yield return CoroutineUtil.WaitForRealSeconds(0.7f);

					// The last mission skips the slide-out, so its tab and display stay on screen.
					if (i != (whatUserDid.Count - 1))
					{
						//slide out
						m_missionTabAnimator.SetBool("Next", true);

						//wait while in the slide-out states
						yield return WaitWhileInAnimationState("MissionSideIn_002");
						yield return WaitWhileInAnimationState("MissionSideIn_003");

						// Both flags are cleared so that the next iteration's Mission=true starts
						// the slide-in again.
						m_missionTabAnimator.SetBool("Mission", false);
						m_missionTabAnimator.SetBool("Next", false);

						//get rid of the current m_missionSpawnInstance
						GameObject.Destroy(m_missionSpawnInstance.gameObject);
						m_missionSpawnInstance = null;

						//wait until line is clear
						yield return CoroutineUtil.WaitForRealSeconds(0.1f);
					}
				}
			}
		}

		yield break;
	}

	/// <summary>
	/// Waits at least one frame, then keeps waiting while layer 0's current state has the given
	/// name. If the animator has not entered that state yet, it returns after one frame.
	/// </summary>
	private IEnumerator WaitWhileInAnimationState(string name)
	{
		AnimatorStateInfo stateInfo;
		do
		{
			yield return null;
			stateInfo = m_missionTabAnimator.GetCurrentAnimatorStateInfo(0);
		}while(stateInfo.IsName(name));
	}
}
}
