/*
 * Shows a player picture and slides it between two map points. Move stops any move already running
 * before it starts a new one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace QuameVio.ZallaVan
{
	public class PlayerAvatar : MonoBehaviour
	{
		[SerializeField]
		private Texture2D defaultImage;
		[SerializeField]
		private RawImage playerAvatar;

		public void Move(Transform from, Transform to, float duration = 2f)
		{
			StopAllCoroutines();
			StartCoroutine(MoveSequence(from, to, duration));
		}

		private IEnumerator MoveSequence(Transform from, Transform to, float duration)
		{
			float elapsedTime = 0;
			// Distance and direction are fixed at the start, while from.position is read again
			// every frame. A duration of zero or less skips the loop, so the avatar does not move.
			float distance = (to.position - from.position).magnitude;
			Vector3 direction = (to.position - from.position).normalized;
			while (elapsedTime < duration)
			{
				yield return null;
				elapsedTime += Time.deltaTime;
				transform.position = from.position + (direction * Interpolate.Linear(0, distance, elapsedTime, duration));
			}
		}

		public void SetImage(Texture2D texture)
		{
			// A null texture falls back to defaultImage.
			if (texture != null)
			{
				playerAvatar.texture = texture;
			}
			else
			{
				playerAvatar.texture = defaultImage;
			}
		}
	}
}
