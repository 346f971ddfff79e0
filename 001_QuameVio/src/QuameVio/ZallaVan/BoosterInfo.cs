/*
 * Serializable entry that pairs a booster prefab with its image, its name and description ids and
 * its price. Price is the only field that code can set.
 */
using System;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	[Serializable]
	public class BoosterInfo
	{
		[HideInInspector] public string name;

		[SerializeField]
		private Sprite m_boosterImage;
		public Sprite boosterImage
		{
			get
			{
				return m_boosterImage;
			}
		}

		[SerializeField]
		private BaseBooster m_boosterPrefab;
		public BaseBooster boosterPrefab
		{
			get
			{
				// Reading the prefab also refreshes the entry's name from it, so the stored name
				// follows whichever prefab is assigned.
				name = m_boosterPrefab.name;
				return m_boosterPrefab;
			}
		}

		[SerializeField]
		private string m_nameId;
		public string nameId
		{
			get
			{
				return m_nameId;
			}
		}

		[SerializeField]
		private string m_descriptionId;
		public string descriptionId
		{
			get
			{
				return m_descriptionId;
			}
		}

		[SerializeField]
		private int m_price;
		public int price
		{
			get
			{
				return m_price;
			}
			set
			{
				m_price = value;
			}
		}
	}
}
