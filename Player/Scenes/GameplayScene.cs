// The Gameplay scene's inspector values beyond what the wiring sets.
using UnityEngine;

namespace Player
{
	public static class GameplayScene
	{
		public static void Setup(GameObject[] roots)
		{
		}
	}
}
