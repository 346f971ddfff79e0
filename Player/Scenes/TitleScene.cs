// The Title scene's inspector values beyond what the wiring sets.
using UnityEngine;

namespace Player
{
	public static class TitleScene
	{
		public static void Setup(GameObject[] roots)
		{
		}
	}
}
