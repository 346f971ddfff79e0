/*
 * Activation forwards its serialized letter type and m_letter value to the shooter's
 * guess-a-letter signal.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
	public class LetterBooster : BaseBooster 
	{
		[SerializeField]
		private LetterType m_letterType;
		
		[SerializeField]
		private int m_letter = 1;

		public override void Activate(bool skipAnimation = false)
		{
			bubbleShooter.SignalStartGuessALetter(m_letterType, m_letter);
		}
	}
}
