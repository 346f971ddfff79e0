/*
 * Serializable data for wheel wedges. A ScriptableObject asset holds an array of wedge entries,
 * each with a sprite, a reward type, regular and gold quantities and weights, and a rainbow flag.
 * WheelWedgeData separately pairs a sprite with a booster type and a weight.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
    [System.Serializable]
    public class DailyWheelWedgeData
    {
        public Sprite texture;

        public GenericRewardType rewardType;

        public float regQuantity;
        public float goldQuantity;

        public int regWeight;
        public int goldWeight;

        public bool rainbow;
    }

    public class DailyWheelWedgeDatabase : ScriptableObject
    {
        [SerializeField]
        private DailyWheelWedgeData[] m_wedgeData;
        public DailyWheelWedgeData[] wedgeData
        {
            get
            {
                return m_wedgeData;
            }
        }
        /// <summary>
        /// Public and editable in the inspector; it starts at 1.
        /// </summary>
        public int slantValue = 1;
    }

    [System.Serializable]
    public class WheelWedgeData
    {
        public Sprite texture;
        public global::BoosterType boosterType;
        public float weightIndex;
    }        
}
