/*
 * Serializable record of one level's index, score and stars; the parameterless constructor leaves
 * all three at zero.
 */
using System;

namespace QuameVio.ZallaVan
{
	[Serializable]
	public class LevelResult
	{
		public int stars;
		public int score;
		public int levelIndex;
		public LevelResult() {}
		public LevelResult(int levelIndex, int score, int stars)
		{
			this.levelIndex = levelIndex;
			this.score = score;
			this.stars = stars;
		}
	}
}
