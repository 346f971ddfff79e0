using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class WheelRandomizer : MonoBehaviour
	{
		[SerializeField]
        private BoosterManager m_boosterManager;

        [SerializeField]
        private WheelWedgeDatabase m_superWheelWedgeDatabase;

        [SerializeField]
        private WheelWedgeDatabase m_iapWheelWedgeDatabase;

		public WordBoard wordBoard { get; set; }

		public WheelWedgeDatabase superWheelWedgeDatabase
		{
			get
			{
				return m_superWheelWedgeDatabase;
			}
		}

		public WheelWedgeDatabase iapWheelWedgeDatabase
		{
			get
			{
				return m_iapWheelWedgeDatabase;
			}
		}

		/// <summary>
		/// Picks an index with chance equal to its weight's share of the total. With weights {3,1},
		/// a roll in [0,3] gives 0 and a roll in (3,4] gives 1. If every weight is 0, the result is
		/// 0.
		/// </summary>
		public static int RollBooster(float[] weights)
		{
			var totalWeight = 0f;
			for (var i = 0; i < weights.Length; i++)
			{
				totalWeight += weights[i];
			}

			var targetBoosterType = 0;
			// Each step takes away the weights already passed, so the roll always falls inside one
			// bucket. The trailing default covers rounding.
			var targetRand = Random.Range(0f, totalWeight);
			for (var i = 0; i < weights.Length; i++)
			{
				if (targetRand <= weights[i])
				{
					targetBoosterType = i;
					break;
				}
				targetRand -= weights[i];
			}
			return targetBoosterType;
		}

		public int GetTargetWedge(bool isIAP)
		{
			WheelWedgeDatabase wheelWedgeDatabase;
			float[] weights;
			if (isIAP)
			{
				wheelWedgeDatabase = iapWheelWedgeDatabase;
				weights = MapWeights(iapWheelWedgeDatabase);
			}
			else
			{
				wheelWedgeDatabase = superWheelWedgeDatabase;
				weights = MapWeights(superWheelWedgeDatabase);
			}

			var targetWedge = 0;
			IBooster targetBooster;
			// Keeps rolling until it draws a booster that can apply now. If no wedge is valid,
			// this loop never ends.
			do
			{
				// Rolls through each wedge from top to bottom and assigns weights to wedges.
				// Bigger weights stay towards the front while smaller weights will not reach if the roll is too high.
				targetWedge = RollBooster(weights);

				// Retrieves booster to determine if booster is allowed to be used.
				var wheelWedge = wheelWedgeDatabase.wedgeData[targetWedge];
				targetBooster = m_boosterManager.GetBooster(wheelWedge.boosterType);
			} while(!ValidBooster(targetBooster));

			return targetWedge;
		}

		private bool ValidBooster(IBooster booster)
		{
			// An aim line that is already active can't be granted again. A free letter needs a
			// hidden letter of that kind left on the board.
			if (booster.boosterType == BoosterType.aimLine && m_boosterManager.IsBoosterActivated(BoosterType.aimLine))
			{
				return false;
			}
			if (booster.boosterType == BoosterType.freeConsonant)
			{
				// Needs wordBoard to be set before GetTargetWedge is called.
				if (wordBoard.GetAnAvailableConsonant() == null)
				{
					return false;
				}
			}
			if (booster.boosterType == BoosterType.freeVowel)
			{
				if (wordBoard.GetAnAvailableVowel() == null)
				{
					return false;
				}
			}
			return true;
		}

		private float[] MapWeights(WheelWedgeDatabase wheelWedgeDatabase)
		{
			// Weights keep the same order as the wedges, so the rolled index maps straight onto
			// wedgeData.
			var weights = new float[wheelWedgeDatabase.wedgeData.Length];
			for (var i = 0; i < wheelWedgeDatabase.wedgeData.Length; i++)
			{
				weights[i] = wheelWedgeDatabase.wedgeData[i].weightIndex;
			}
			return weights;
		}
	}
}
