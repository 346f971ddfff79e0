/*
 * Base win popup that shows the level number. After the intro it counts the score display up from
 * zero and tells the star animator how many stars to show, and the outro end resets the stars to
 * zero. levelIndex is zero-based and is displayed plus one.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	public class ZallaVanBaseWinPopup : ConfirmCancelPopup
	{
#region Fields

		#region Inspector
		[SerializeField]		protected string levelPrefix = "LEVEL ";
		[SerializeField]		private Text levelNumber;
		[SerializeField]		private bool showLevelNumberOnly;
		[SerializeField]		private UITextInteger scoreText;
		[SerializeField]		private Animator starsAnimator;
		[SerializeField]		private string starCountParameter;
		#endregion


		#region State
		private int m_levelIndex;
		#endregion

#endregion // Fields



#region Properties

		public int levelIndex
		{
			get			{ return m_levelIndex;												}
			// Setting the index rewrites the label at once: index 4 shows "5" alone, or "LEVEL 5"
			// with the default prefix.
			set			{
							m_levelIndex = value; 
							if(showLevelNumberOnly)
							{
								levelNumber.text = (value+1).ToString();
							}
							else
							{
								levelNumber.text = levelPrefix + (value+1);
							}
						}
		}

		public int score { get; set; }
		public int starCount { get; set; }

#endregion // Properties




#region Popup Overrides
		#region Intro
		protected override void OnIntroStart()
		{
			base.OnIntroStart();

			scoreText.SetInitialValue(0);
		}

		protected override void OnIntroEnd()
		{
			base.OnIntroEnd();

			scoreText.SetInitialValue(0);
			scoreText.amount = score;

			if(starsAnimator)
			{
				starsAnimator.SetInteger(starCountParameter, starCount);
			}
		}
		#endregion // Intro


		#region Outro
		protected override void OnOutroEnd()
		{
			base.OnOutroEnd();

			if(starsAnimator)
			{
				starsAnimator.SetInteger(starCountParameter, 0);
			}
		}
		#endregion // Outro
#endregion // Popup Overrides


		#region Utility Methods
		/// <summary>
		/// A null text keeps the current label. Unless hideLevel is set, the one-based level number
		/// is appended, so "Bonus" with index 2 becomes "Bonus 3".
		/// </summary>
		public void OverrideText(string text, bool hideLevel = false)
		{
			if(text != null)
			{
				levelNumber.text = text;
			}
			
			if(!hideLevel)
			{
				levelNumber.text += " " + (m_levelIndex +1);
			}
		}
#endregion // Utility Methods
	}
}
