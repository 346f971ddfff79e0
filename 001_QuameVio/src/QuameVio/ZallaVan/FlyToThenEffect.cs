using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

namespace QuameVio.ZallaVan
{
	// Flies its image from where it stands to flyToPosition along a curve bent by curveMod, at speed
	// world units a second, then spawns its end effect (from the pool) there, hides and raises
	// OnReachEnd with the end point.
	[RequireComponent(typeof(Image))]
	public class FlyToThenEffect : MonoBehaviour
	{
		public Vector3 flyToPosition;
		public Vector3 curveMod;
		public float speed = 100f;

		[SerializeField]
		private GameObject m_endEffectPrefab;

		public event Action<Vector3> OnReachEnd;

		public void StartFlySequence()
		{
			StopAllCoroutines();
			StartCoroutine(FlySequence());
		}

		private IEnumerator FlySequence()
		{
			Vector3 start = transform.position;
			Vector3 end = flyToPosition;
			Vector3 control = (start + end) * 0.5f + curveMod;
			float distance = Vector3.Distance(start, control) + Vector3.Distance(control, end);
			float flightTime = speed > 0f ? distance / speed : 0f;

			float elapsed = 0f;
			while (elapsed < flightTime)
			{
				float t = elapsed / flightTime;
				float u = 1f - t;
				transform.position = u * u * start + 2f * u * t * control + t * t * end;
				yield return null;
				elapsed += Time.deltaTime;
			}
			transform.position = end;

			if (m_endEffectPrefab != null)
			{
				GameObject effect = PoolManager.GetInstance(m_endEffectPrefab);
				effect.transform.SetParent(transform.parent, false);
				effect.transform.position = end;
			}

			gameObject.SetActive(false);
			if (OnReachEnd != null)
			{
				OnReachEnd(end);
			}
		}
	}
}
