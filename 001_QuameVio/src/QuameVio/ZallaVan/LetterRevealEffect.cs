using System;
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
	/// <summary>
	/// Letter reveal effect.
	/// 
	/// Used when we get a new letter from the wheel, so this letter will show up on screen with a nice animation.
	/// </summary>
	public class LetterRevealEffect : ParticleEffectPoolable
	{
		#region properties




		private char m_letter;
		/// <summary>
		/// Gets or sets the letter.
		/// </summary>
		/// <value>The letter.</value>
		public char letter
		{
			get{ return m_letter; }
			set{ 
				m_letter = value;
				//as we don't show duplicate letters and we assume later purchased 
				//letters are always different from the ealier ones, showing the animation
				//once is enough
				animation.enabled = animation.enabled || zallavanBubbleShooter.lettersPurchased.Contains(letter);
			}
		}


		/// <summary>
		/// The animation.
		/// </summary>
		public Animation animation;

		/// <summary>
		/// The particle target.
		/// </summary>
		public ParticleTarget2 particleTarget;

		IZallaVanBubbleShooter s_zallavanBubbleShooter;
		IZallaVanBubbleShooter zallavanBubbleShooter
		{
			get
			{
				// Looks for the three shooter types in this order and keeps the first one found.
				if( s_zallavanBubbleShooter == null )
				{
					s_zallavanBubbleShooter = FindObjectOfType<ZallaVanBubbleShooter>();
				}

				if( s_zallavanBubbleShooter == null )
					s_zallavanBubbleShooter = FindObjectOfType<ZallaVanBonusModeBubbleShooter>();

				if( s_zallavanBubbleShooter == null )
					s_zallavanBubbleShooter = FindObjectOfType<ZallaVanScrollingBubbleShooter>();
				return s_zallavanBubbleShooter;
			}
		}

		#endregion
		#region methods





		/// <summary>
		/// Resets the cached bubble shooter when a new level is loaded.
		/// </summary>
		private void OnLevelWasLoaded(int levelIndex)
		{
			s_zallavanBubbleShooter = null;
		}

		public override void OnSpawn ()
		{
			base.OnSpawn ();
			// Each reuse from the pool starts with the animation enabled again.
			animation.enabled = true;
		}

		public override void OnDespawn ()
		{
			base.OnDespawn ();
			particleTarget.enabled = false;
		}


		#endregion
	}
}
