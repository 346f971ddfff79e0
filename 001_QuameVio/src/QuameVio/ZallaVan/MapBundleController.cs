/*
 * Decides whether one world's area of the map is unlocked and shows or hides its cloud overlay to
 * match. The answer comes from the player's progress compared with the world's first level, plus a
 * per-world PlayerPrefs flag that UnlockMapNow writes.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class MapBundleController : MonoBehaviour {

        public static readonly string PLAYER_PREF_KEY = "Cloud_Player_Pref_Key";

        [SerializeField]
		private Animator m_cloudAnimation;
		[SerializeField]
		private int m_worldIndex;
		
		private bool m_isUnlocked;

		public bool IsUnlocked
		{
			get
			{
				return m_isUnlocked;
			}
			private set
			{
				m_isUnlocked = value;
			}
		}

        bool UnlockPlayerPref
        {
            get
            {
                // The key is the base key plus the world index, so world 3 reads
                // "Cloud_Player_Pref_Key3". A missing key reads as 0, meaning locked.
                int value = PlayerPrefs.GetInt(PLAYER_PREF_KEY + m_worldIndex.ToString());

                if (value > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value == true)
                {
                    PlayerPrefs.SetInt(PLAYER_PREF_KEY + m_worldIndex.ToString(), 1);
                }
                else
                {
                    PlayerPrefs.SetInt(PLAYER_PREF_KEY + m_worldIndex.ToString(), 0);
                }
            }
        }

		public void UnlockMapNow()
		{
			// Persisting the flag means the next CheckMyLockedStatus sees this world as unlocked
			// when the player sits exactly at its first level.
			m_cloudAnimation.SetBool("WorldUnlocked", true);
			IsUnlocked = true;
            UnlockPlayerPref = true;
		}

		// Use this for initialization
		void Start () {
			CheckMyLockedStatus();
		}
		
		// Update is called once per frame
		void Update () {
			
		}

		void CheckMyLockedStatus()
		{
			int lowLevel = 0;
			int highLevel = 0;

			bool isIndexValid = LocalLevelDatabase.GetWorldLevelIndexes(m_worldIndex, out lowLevel, out highLevel);

			if (isIndexValid)
			{
                bool isUnlocked = false;
                // Example: with the world's first level at 20, a highest completed index of 20
                // gives 21, which is past 20, so the world is unlocked. An index of 19 gives 20,
                // an exact match, so the stored flag decides.
                int highestLevelCompletedPlusOne = SaveService.instance.playerData.highestLevelCompletedIndex + 1;
                if (highestLevelCompletedPlusOne > lowLevel)
                {
                    isUnlocked = true;                          // first level of this world complete, is never locked.
                }
                else if(highestLevelCompletedPlusOne < lowLevel)
                {
                    isUnlocked = false;                         // this world isn't available to be done yet.
                }
                else
                {
                    isUnlocked = UnlockPlayerPref;              // in the cloud level, is locked if the pref hasn't been set.
                }

                // The debug unlock value overrides progress for every world index up to and
                // including it.
                if (WorldMap2.DebugWorldUnlock >= m_worldIndex)
                {
                    IsUnlocked = true;
                    m_cloudAnimation.gameObject.SetActive(false);
                }
                else if (isUnlocked == true)
                {
                    IsUnlocked = true;
                    m_cloudAnimation.gameObject.SetActive(false);
                }
                else if (highestLevelCompletedPlusOne < lowLevel)
                {
                    IsUnlocked = false;
                    m_cloudAnimation.gameObject.SetActive(true);
                }
            }
            else
			{
				Debug.LogError(this.GetType() + "::CheckMyLockedStatus() - Invalid world index.");
			}
		}
	}
}
