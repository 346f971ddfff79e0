using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// The bubble prefab of each bubble type id used in level files.
	/// </summary>
	public class BubbleDatabase : ScriptableObject, IBubbleDatabase
	{
		[Serializable]
		public class Entry
		{
			public int bubbleType;
			public GameObject prefab;
		}

		public List<Entry> bubbles = new List<Entry>();

		/// <summary>
		/// The prefab registered for a bubble type, or null when there is none.
		/// </summary>
		public GameObject GetBubblePrefab(int bubbleType)
		{
			foreach (Entry entry in bubbles)
			{
				if (entry != null && entry.bubbleType == bubbleType)
				{
					return entry.prefab;
				}
			}
			LogIt.Warn(this, "No bubble prefab for bubble type " + bubbleType);
			return null;
		}
	}
}
