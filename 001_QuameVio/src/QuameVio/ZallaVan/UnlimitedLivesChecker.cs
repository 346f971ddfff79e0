/*
 * Maintains one persistent object that reports whether the saved unlimited-hearts expiry, or a
 * separately assigned server event end time, is still later than network time. It is created by a
 * load hook or lazily by Instance. It waits three frames, then polls until game constants and
 * server time are ready or about three seconds pass, and only then switches IsRunning on. Until
 * then the time queries log an error and return zero, and AddUnlimitedHeartsTime does nothing.
 */
using UnityEngine;
using System.Collections;
using QuameVio;

namespace QuameVio.ZallaVan
{
	public class UnlimitedLivesChecker : MonoBehaviour 
	{
		static private UnlimitedLivesChecker m_instance = null;

		public static UnlimitedLivesChecker Instance
		{
			get
			{
				// Unity's bool test treats a destroyed component as missing, so access after
				// destruction builds a new object.
				if(!m_instance)
				{
					CreateInstance();
				}

				return m_instance;
			}
		}

		private int m_frameCounter = 0;
		/// <summary>
		/// Static, so the ready flag belongs to the class and outlives any one instance.
		/// </summary>
		static private bool m_isRunning = false;

		private bool m_hasUnlimitedLives = false;

		private System.DateTimeOffset m_serverEventEndTime = System.DateTimeOffset.MinValue;
		
		[RuntimeInitializeOnLoadMethod]
		private static void CreateInstance()
		{
			if(m_instance != null)
			{
				LogIt.Jones("UnlimitedLivesChecker", "Duplicate UnlimitedLivesChecker");
				return;
			}

			LogIt.Log("UnlimitedLivesChecker", "Creating UnlimitedLivesChecker singleton GameObject.");

			GameObject newGO = new GameObject("UnlimitedLivesChecker");
			m_instance = newGO.AddComponent<UnlimitedLivesChecker>();
			DontDestroyOnLoad(newGO);
		}

		// Use this for initialization
		void Start () 
		{
			m_frameCounter = 0;
		}

		private IEnumerator WaitThenCheck()
		{
			float timePassed = 0f;
			do
			{
				yield return new WaitForEndOfFrame();
				// Time.deltaTime is scaled by Time.timeScale, so the three-second limit is
				// measured in game time.
				timePassed += Time.deltaTime;
			}while(timePassed < 3f && (!GameConstants.ConstantsLoaded || !ServerTime.ServerTimeSafe()));

			// The service starts running even when the limit was reached first.
			if(timePassed >= 3f)
			{
				LogIt.Jones("UnlimtiedLivesChecker::WaitThenCheck() server time and Swrve connection did not finish before limit.");
			}
			IsRunning = true;
		}

		// Update is called once per frame
		void Update () 
		{
			//update the flag
			if(IsRunning)
			{
				// Re-evaluated each frame, so the flag clears once network time passes the saved
				// expiry.
				if(SaveService.instance.playerData.m_unlimitedHeartsTimer > ServerTime.GetNetworkTimeOffset())
				{
					HasUnlimitedLives = true;
				}
				else
				{
					HasUnlimitedLives = false;
				}
			}
			else
			{
				m_frameCounter ++;

				// Matches only once: later frames push the counter past 3 while the coroutine
				// waits.
				if(m_frameCounter == 3)
				{
					StartCoroutine(WaitThenCheck());
				}
			}
		}

		static public bool IsRunning
		{
			get { return m_isRunning; }
			private set { m_isRunning = value; }
		}

		public bool HasUnlimitedLives
		{
			get { return m_hasUnlimitedLives; }
			private set { m_hasUnlimitedLives = value; }
		}

		public System.TimeSpan TimeLeft
		{
			get
			{
				if(IsRunning)
				{
					if(SaveService.instance.playerData.m_unlimitedHeartsTimer > ServerTime.GetNetworkTimeOffset())
					{
						return SaveService.instance.playerData.m_unlimitedHeartsTimer - ServerTime.GetNetworkTimeOffset();
					}
					else
					{
						return new System.TimeSpan(0);
					}
				}
				else
				{
					Debug.LogError(GetType() + "::AddUnlimitedHeartsTime() - Service is not running yet.");
					return new System.TimeSpan(0);
				}
			}
		}

		public void AddUnlimitedHeartsTime (double hours)
		{
			if(IsRunning)
			{
				// Extends an active timer from its expiry, otherwise starts from now: 1.5 hours
				// left plus 2 gives 3.5 hours, and an expired timer plus 2 gives 2 hours from
				// network time. Either way the save is written.
				if(SaveService.instance.playerData.m_unlimitedHeartsTimer > ServerTime.GetNetworkTimeOffset())
				{
					SaveService.instance.playerData.m_unlimitedHeartsTimer = SaveService.instance.playerData.m_unlimitedHeartsTimer.AddHours(hours);
				}
				else
				{
					SaveService.instance.playerData.m_unlimitedHeartsTimer = ServerTime.GetNetworkTimeOffset().AddHours(hours);
				}

				SaveService.instance.Save();
			}
			else
			{
				Debug.LogError(GetType() + "::AddUnlimitedHeartsTime() - Service is not running yet.");
			}
		}


		public bool HasServerBasedUnlimitedHeartsEvent
		{
			get
			{
				return TimeLeftServerEvent > new System.TimeSpan(0);
			}
		}
		
		public System.TimeSpan TimeLeftServerEvent
		{
			get
			{
				if(IsRunning)
				{
					if(ServerEventEndTime > ServerTime.GetNetworkTimeOffset())
					{
						return ServerEventEndTime - ServerTime.GetNetworkTimeOffset();
					}
					else
					{
						return new System.TimeSpan(0);
					}
				}
				else
				{
					Debug.LogError(GetType() + "::TimeLeftServerEvent() - Service is not running yet.");
					return new System.TimeSpan(0);
				}
			}
		}

		public System.DateTimeOffset ServerEventEndTime 
		{
			get
			{
				return m_serverEventEndTime;
			}
			set
			{
				m_serverEventEndTime = value;
			}
		}
	}
}
