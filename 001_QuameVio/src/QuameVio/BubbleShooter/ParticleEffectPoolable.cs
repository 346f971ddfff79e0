using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A pooled particle effect. With autoDestroy it removes itself once its particles have played
	/// out: back to the pool when poolOnDestroy is set, destroyed otherwise.
	/// </summary>
	public class ParticleEffectPoolable : MonoBehaviour, IPoolable
	{
		public bool autoDestroy;
		public bool poolOnDestroy;

		[SerializeField]
		private bool m_shouldPersistInPool;

		private ParticleSystem m_particleSystem;
		private bool m_wasPlaying;

		public ParticleSystem particleSystem
		{
			get
			{
				if (m_particleSystem == null)
				{
					m_particleSystem = GetComponentInChildren<ParticleSystem>(true);
				}
				return m_particleSystem;
			}
		}

		public bool shouldPersistInPool
		{
			get { return m_shouldPersistInPool; }
		}

		public GameObject prefab { get; set; }

		GameObject IPoolable.gameObject
		{
			get { return gameObject; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			if (particleSystem != null)
			{
				particleSystem.Play(withChildren);
			}
		}

		public virtual void OnSpawn()
		{
			m_wasPlaying = false;
		}

		public virtual void OnDespawn()
		{
			if (particleSystem != null)
			{
				particleSystem.Stop(true);
			}
			m_wasPlaying = false;
		}

		protected virtual void Update()
		{
			if (!autoDestroy)
			{
				return;
			}

			bool playing = particleSystem != null && particleSystem.isPlaying;
			if (playing)
			{
				m_wasPlaying = true;
				return;
			}

			// Done once the particles have played out, or at once when there is nothing to play.
			if (m_wasPlaying || particleSystem == null)
			{
				m_wasPlaying = false;
				if (poolOnDestroy)
				{
					PoolManager.PoolObject(gameObject);
				}
				else
				{
					Destroy(gameObject);
				}
			}
		}
	}
}
