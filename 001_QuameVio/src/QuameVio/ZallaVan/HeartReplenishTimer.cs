/*
 * Regenerates the player's hearts on a timer. Each enable first waits for game constants to load,
 * for up to about three seconds, and then checks once a second whether a whole regeneration period
 * has passed since the last replenish time in player data. If at least one period has passed and
 * life is below HEART_LIMIT, it adds one heart per whole period, moves that timestamp to the
 * current server time and saves. The two remaining-time properties compute their values from the
 * same data and the same server clock.
 */
using System;
using System.Collections;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class HeartReplenishTimer : MonoBehaviour
	{
		public static long restoreDurationInSecs { get {return GameConstants.ints["HEART_REGEN_TIME"]; } }
		[SerializeField] protected SaveService saveService = null;
		protected PlayerData playerData { get { return saveService.playerData; } }

		void OnEnable()
		{ StartCoroutine(WaitThenCheck());
		}
		void OnDisable()
		{
			if (m_isRunning)
				CancelInvoke("CheckForReplenish");
			StopAllCoroutines();
		}
		IEnumerator WaitThenCheck()
		{
			float timePassed = 0.0f;
			// The do-while always waits at least one frame, and after three seconds it goes on
			// even if the constants are still not loaded.
			do {
				yield return new WaitForEndOfFrame ();
				timePassed += Time.deltaTime;
			} while(timePassed < 3.0f && !GameConstants.ConstantsLoaded);
			if(timePassed >= 3.0f)
				LogIt.Jones(GetType() + "::WaitThenCheck() Swrve connection did not finish before limit.");
			m_isRunning = true;
			SaveService.instance.playerData.life = SaveService.instance.playerData.life; //to handle replentishing based on older data
			InvokeRepeating ("CheckForReplenish", 0, 1.0f);
		}
		public static bool IsRunning { get {return m_isRunning; } }
		public long timeLeftInSecs { get {
				if (playerData.life >= GameConstants.ints ["HEART_LIMIT"])
					return 0;
				long curTimestampInSecs = ServerTime.GetCurrentServerTime();
				// This goes negative once a period is overdue, and CheckForReplenish treats zero
				// or less as due.
				long timeLeftInSecs = restoreDurationInSecs - (curTimestampInSecs - playerData.lastLifeReplenished);
				return timeLeftInSecs;
			}
		}
		public TimeSpan timeSpanLeft { get {
				if (playerData.life >= GameConstants.ints ["HEART_LIMIT"])
					return new TimeSpan();
				long curTimestampInSecs = ServerTime.GetCurrentServerTime();
				long timeLeftInSecs = restoreDurationInSecs - (curTimestampInSecs - playerData.lastLifeReplenished);
				return new TimeSpan(0, 0, (int)timeLeftInSecs);
			}
		}
		void Update() {}

		void CheckForReplenish()
		{
			if (playerData.life < GameConstants.ints ["HEART_LIMIT"] && timeLeftInSecs <= 0)
				Replenish();
		}
		void Replenish()
		{
			long curTimestampInSecs = ServerTime.GetCurrentServerTime();
			// Only whole periods count: with an 1800 s period and 4000 s elapsed, replenishes is
			// 2, and the timestamp then moves to now.
			int replenishes = (int)((curTimestampInSecs - playerData.lastLifeReplenished) / restoreDurationInSecs);
			if (replenishes > 0)
			{
				Sony.Analytics.Hearts_Event(HeartsEffector.REGEN_TIMER, replenishes);
				playerData.life += replenishes;
				if (curTimestampInSecs > playerData.lastLifeReplenished)
					playerData.lastLifeReplenished = curTimestampInSecs;
				saveService.Save();
			}
		}
		static bool m_isRunning = false;
	}
}
