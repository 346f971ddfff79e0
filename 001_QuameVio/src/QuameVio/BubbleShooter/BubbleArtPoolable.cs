using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// Pooled bubble artwork shown over board cells (e.g. the impact preview of the aim line).
	/// </summary>
	public class BubbleArtPoolable : MonoBehaviour, IPoolable
	{
		[SerializeField]
		private bool m_shouldPersistInPool;

		public bool shouldPersistInPool
		{
			get { return m_shouldPersistInPool; }
		}

		public GameObject prefab { get; set; }

		GameObject IPoolable.gameObject
		{
			get { return gameObject; }
		}

		public void OnSpawn()
		{
		}

		public void OnDespawn()
		{
		}
	}
}
