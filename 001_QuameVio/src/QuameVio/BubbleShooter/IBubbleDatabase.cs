/*
 * Maps a bubble type number to its prefab; the editor's Paste logs and skips types that return
 * null.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public interface IBubbleDatabase
	{
		GameObject GetBubblePrefab(int bubbleType);
	}
}
