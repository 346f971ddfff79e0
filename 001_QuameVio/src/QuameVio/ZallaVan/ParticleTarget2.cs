using UnityEngine;

namespace QuameVio.ZallaVan
{
	// Sends a letter effect's particles to a named target (a puzzle letter block): SetTarget finds the
	// target and enables the component, which then carries this object from where the effect spawned
	// to the target over travelTime seconds.
	public class ParticleTarget2 : MonoBehaviour
	{
		[SerializeField]
		private float travelTime = 0.5f;

		private Transform m_target;
		private Vector3 m_startPosition;
		private float m_elapsed;

		public void SetTarget(string targetName)
		{
			GameObject target = GameObject.Find(targetName);
			m_target = target != null ? target.transform : null;
			if (m_target == null)
			{
				LogIt.Warn(this, "No target named " + targetName);
			}
			m_startPosition = transform.position;
			m_elapsed = 0f;
			enabled = m_target != null;
		}

		private void Update()
		{
			if (m_target == null)
			{
				enabled = false;
				return;
			}

			m_elapsed += Time.deltaTime;
			float t = travelTime > 0f ? Mathf.Clamp01(m_elapsed / travelTime) : 1f;
			transform.position = Vector3.Lerp(m_startPosition, m_target.position, t);
			if (t >= 1f)
			{
				enabled = false;
			}
		}
	}
}
