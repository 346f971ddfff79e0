/*
 * Shows one reward icon on a wheel wedge. SetBooster stores the reward type, hides every icon in
 * the normal and rainbow sets, and then turns on the icon at a fixed index in both sets. The two
 * arrays are read in parallel, so index k must mean the same reward in each. Reward types that the
 * switch does not list, such as NONE, leave all icons hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.ZallaVan;

public class DailyWheelWedge : MonoBehaviour 
{
    public GameObject normalParent;
    public GameObject rainbowParent;

    public Text normalText;
    public Text rainbowText;

    /// <summary>
    /// The switch reads indexes up to 7, so both arrays need at least eight entries for every
    /// listed reward type to work.
    /// </summary>
    public Image [] boosters;
    public Image [] rainbowBoosters;

    /// <summary>
    /// Stays NONE until SetBooster is first called.
    /// </summary>
    private GenericRewardType m_reward = GenericRewardType.NONE;
    public GenericRewardType reward
    {
        get
        {
            return m_reward;
        }

        // The setter is private, so only SetBooster changes the reward.
        private set
        {
            m_reward = value;
        }
    }

    public void SetBooster(GenericRewardType rewardType)
    {
        reward = rewardType;

        // stop all boosters from showing
        for (int i = 0; i < boosters.Length; ++i)
        {
            boosters[i].gameObject.SetActive(false);

            // make sure the rainbow add does not contain null references
            if (rainbowBoosters.Length > i)
            {
                rainbowBoosters[i].gameObject.SetActive(false);
            }
        }

        // set a new active booster
        switch (rewardType)
        {
            case GenericRewardType.COINS:
                {
                    boosters[0].gameObject.SetActive(true);
                    rainbowBoosters[0].gameObject.SetActive(true);
                }
                break;


            case GenericRewardType.UNLIMITED_HEART_HOURS:
                {
                    boosters[1].gameObject.SetActive(true);
                    rainbowBoosters[1].gameObject.SetActive(true);
                }
                break;

            // IN_GAME_MEGA_SPIN and PREMIUM_SPIN_BOOSTER both use index 6, so they show the same
            // icon.
            case GenericRewardType.IN_GAME_MEGA_SPIN:
                {
                    boosters[6].gameObject.SetActive(true);
                    rainbowBoosters[6].gameObject.SetActive(true);
                }
                break;

            case GenericRewardType.IN_GAME_SOLVE:
                {
                    boosters[3].gameObject.SetActive(true);
                    rainbowBoosters[3].gameObject.SetActive(true);
                }
                break;

            case GenericRewardType.IN_GAME_VOWEL:
                {
                    boosters[4].gameObject.SetActive(true);
                    rainbowBoosters[4].gameObject.SetActive(true);
                }
                break;

            case GenericRewardType.PLUS_BUBBLE_BOOSTER:
                {
                    boosters[2].gameObject.SetActive(true);
                    rainbowBoosters[2].gameObject.SetActive(true);
                }
                break;

            case GenericRewardType.PREMIUM_SPIN_BOOSTER:
                {
                    boosters[6].gameObject.SetActive(true);
                    rainbowBoosters[6].gameObject.SetActive(true);
                }
                break;

            case GenericRewardType.SPELL_CHECKER_BOOSTER:
                {
                    boosters[5].gameObject.SetActive(true);
                    rainbowBoosters[5].gameObject.SetActive(true);
                }
                break;

            // GOLDEN_SPINS uses index 7, the highest index read here.
            case GenericRewardType.GOLDEN_SPINS:
            {
                boosters[7].gameObject.SetActive(true);
                rainbowBoosters[7].gameObject.SetActive(true);
            }
            break;
        }
    }
}
