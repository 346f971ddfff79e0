using UnityEngine;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// An object PoolManager hands out and takes back. OnSpawn runs when it is taken from the pool,
	/// OnDespawn when it goes back.
	/// </summary>
	public interface IPoolable
	{
		bool shouldPersistInPool { get; }
		GameObject prefab { get; set; }
		GameObject gameObject { get; }
		void OnSpawn();
		void OnDespawn();
	}
}
