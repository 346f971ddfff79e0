/*
 * Plays one clip picked at random from the inspector-assigned list when the confirm/cancel popup's
 * intro finishes, then runs the base intro-end handling; an empty or unassigned list plays
 * nothing.
 */
namespace QuameVio.BubbleShooter
{
	using UnityEngine;
	using System.Collections.Generic;

	public class SoClosePopup : ConfirmCancelPopup
	{
		#region Unity Inspector Bindings
		[SerializeField]List<AudioClip> VannaLoseVos;

		#endregion Unity Inspector Bindings

		#region Public Methods

		protected override void OnIntroEnd()
		{
			if(VannaLoseVos != null && VannaLoseVos.Count > 0)
			{
				var clip = VannaLoseVos[Random.Range(0, VannaLoseVos.Count)];
				AudioManager.instance.PlaySoundEffect(clip);
			}
			
			base.OnIntroEnd();
		}
		#endregion Public Methods
	}
}
