// The LevelEditor scene's inspector values beyond what the wiring sets.
using UnityEngine;

namespace Player
{
	public static class LevelEditorScene
	{
		public static void Setup(GameObject[] roots)
		{
		}
	}
}
