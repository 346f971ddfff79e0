using System.Collections;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	// A banner or effect that plays its animation once. Play shows the object and restarts the
	// Animator; the animation ends with DispatchEndEvent (an animation event, an early dismiss, or the
	// clip's length running out), which hides the object again.
	public class AnimatorOneShotAnimation : MonoBehaviour
	{
		[SerializeField]
		protected Animator animator;
		// Length used when the Animator has no clip to measure.
		[SerializeField]
		protected float duration = 1.5f;

		private Coroutine m_playRoutine;

		public bool isPlaying { get; private set; }

		public virtual void Play()
		{
			gameObject.SetActive(true);
			if (m_playRoutine != null)
			{
				StopCoroutine(m_playRoutine);
			}
			if (animator != null)
			{
				animator.Rebind();
			}
			isPlaying = true;
			m_playRoutine = StartCoroutine(WaitForEnd());
		}

		public virtual void DispatchEndEvent()
		{
			if (!isPlaying)
			{
				return;
			}
			isPlaying = false;
			if (m_playRoutine != null)
			{
				StopCoroutine(m_playRoutine);
				m_playRoutine = null;
			}
			gameObject.SetActive(false);
		}

		private IEnumerator WaitForEnd()
		{
			yield return null;

			float length = duration;
			if (animator != null)
			{
				AnimatorClipInfo[] clips = animator.GetCurrentAnimatorClipInfo(0);
				if (clips.Length > 0 && clips[0].clip != null && clips[0].clip.length > 0f)
				{
					length = clips[0].clip.length;
				}
			}

			float elapsed = Time.deltaTime;
			while (elapsed < length)
			{
				yield return null;
				elapsed += Time.deltaTime;
			}

			m_playRoutine = null;
			DispatchEndEvent();
		}
	}
}
