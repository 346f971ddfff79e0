// The WorldMap scene's inspector values beyond what the wiring sets.
using UnityEngine;

namespace Player
{
	public static class WorldMapScene
	{
		public static void Setup(GameObject[] roots)
		{
		}
	}
}
