/*
 * Asset listing the booster types that BoosterManager.IsAStoreBooster treats as store boosters.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class BoosterStoreDatabase : ScriptableObject
	{
		[SerializeField]
		private BoosterType[] m_boosterType;
		public BoosterType[] boosterTypes
		{
			get
			{
				return m_boosterType;
			}
		}
	}
}
