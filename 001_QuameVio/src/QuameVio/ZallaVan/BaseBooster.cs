using UnityEngine;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Attach this script to the prefab that has the visuals for the booster. Do not attach it on the same object that
	/// has the BoosterManager script attached.
	/// </summary>
	public abstract class BaseBooster : MonoBehaviour, IBooster
	{
		[SerializeField]
		private BoosterType m_boosterType;
		public virtual BoosterType boosterType
		{
			get
			{
				return m_boosterType;
			}
		}

		/// <summary>
		/// Subclasses override this to return true when using the booster should end the round.
		/// </summary>
		public virtual bool isBankrupt
		{
			get
			{
				return false; //Most boosters that inherit from this won't cause the round to end after solving the puzzle.
			}
		}

		protected IZallaVanBubbleShooter bubbleShooter;

		public virtual void Init(IZallaVanBubbleShooter bubbleShooter)
		{
			this.bubbleShooter = bubbleShooter;
		}

		/// <summary>
		/// Default does nothing, so a booster that only flags state, such as the bankrupt one,
		/// still works.
		/// </summary>
		public virtual void Activate(bool skipAnimation = false)
		{
			//Override this
		}
	}
}
