using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A level's weight for one queue colour; WeightChangedEvent fires when the weight changes.
	/// </summary>
	[Serializable]
	public class ColorWeightPair
	{
		public BubbleColorMask color;

		private float m_weight = 1f;

		public event Action<float> WeightChangedEvent;

		public float weight
		{
			get { return m_weight; }
			set
			{
				float oldValue = m_weight;
				m_weight = value;
				if (oldValue != m_weight && WeightChangedEvent != null)
				{
					WeightChangedEvent(m_weight);
				}
			}
		}

		public ColorWeightPair()
		{
		}

		public ColorWeightPair(BubbleColorMask color)
		{
			this.color = color;
		}

		public ColorWeightPair(BubbleColorMask color, float weight)
		{
			this.color = color;
			m_weight = weight;
		}
	}
}
