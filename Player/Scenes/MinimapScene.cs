// The Minimap scene's inspector values beyond what the wiring sets.
using UnityEngine;

namespace Player
{
	public static class MinimapScene
	{
		public static void Setup(GameObject[] roots)
		{
		}
	}
}
