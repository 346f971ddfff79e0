/*
 * Asset holding the booster entries. Lookups scan the entries in order and return the first one
 * whose prefab has the requested type, or null if none does.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class BoosterDatabase : ScriptableObject
	{
		[SerializeField]
		private BoosterInfo[] m_boosterInfo;
		public BoosterInfo[] boosterInfo
		{
			get
			{
				return m_boosterInfo;
			}
		}

		public BoosterInfo GetBoosterInfo(BoosterType boosterType)
		{
			for (int i = 0; i < m_boosterInfo.Length; i++)
			{
				// Every entry needs an assigned prefab, because its boosterType is read here.
				if (m_boosterInfo[i].boosterPrefab.boosterType == boosterType)
					return m_boosterInfo[i];
			}

			return null;
		}

		/// <summary>
		/// Copies each prefab's name into its entry, or an empty string when no prefab is assigned.
		/// </summary>
		public void SetNames()
		{
			for (int i = 0; i < m_boosterInfo.Length; i++)
			{
				if (m_boosterInfo[i].boosterPrefab == null)
					m_boosterInfo[i].name = string.Empty;
				else
					m_boosterInfo[i].name = m_boosterInfo[i].boosterPrefab.name;
			}
		}
	}
}
