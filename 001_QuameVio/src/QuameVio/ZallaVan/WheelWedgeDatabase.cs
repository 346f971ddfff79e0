/*
 * Asset holding two arrays of wheel wedge data, the regular and special sets, exposed through
 * read-only properties.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class WheelWedgeDatabase : ScriptableObject
    {
        [SerializeField]
        private WheelWedgeData[] m_wedgeData;
        [SerializeField]
        private WheelWedgeData[] m_specialWedgeData;

        public WheelWedgeData[] wedgeData {
            get { return m_wedgeData; }
        }
        public WheelWedgeData[] specialWedgeData {
            get { return m_specialWedgeData; }
        }
    }
}
