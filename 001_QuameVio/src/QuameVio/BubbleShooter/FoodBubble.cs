/*
 * A coloured bubble that pops with a particle effect chosen by its colour mask from the serialized
 * colour/prefab pairs. The pop coroutine hides the art and the collider while the effect plays,
 * and returns the effect to the pool once it stops.
 */
namespace QuameVio.BubbleShooter
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class FoodBubble : ColoredBubble
	{
		#region Attributes

		[SerializeField]
		private ColorGameObjectPair[] popEffectPrefabPairs;

		#endregion Attributes

		#region Private Properties

		private Dictionary<BubbleColorMask, GameObject> m_popEffectPrefabs;
		/// <summary>
		/// Built from popEffectPrefabPairs on first access and then kept; each colour may appear
		/// only once, since Dictionary.Add throws on a duplicate key.
		/// </summary>
		private Dictionary<BubbleColorMask, GameObject> popEffectPrefabs {
			get {
				if (m_popEffectPrefabs == null) {
					m_popEffectPrefabs = new Dictionary<BubbleColorMask, GameObject>();
					foreach (var pair in popEffectPrefabPairs) {
						m_popEffectPrefabs.Add(pair.color, pair.gameObject);
					}
				}
				return m_popEffectPrefabs;
			}
		}

		#endregion Private Properties

		#region Public Properties

		public override bool isLayer {
			get { return true; }
		}

		#endregion Public Properties

		#region Implements Methos

		protected override IEnumerator PopAnimationSequence()
		{
			// popEffectPrefab from the base class is only tested for null here; the prefab
			// actually used comes from the colour lookup, which throws if this colour has no pair.
			if (popEffectPrefab == null) {
				yield break;
			}

			var popEffect = PoolManager.GetInstance(this.popEffectPrefabs[this.bubbleColorMask]);
			popEffect.transform.parent = this.gameObject.transform;
			popEffect.transform.localPosition = Vector3.zero;
			popEffect.transform.localScale = Vector3.one;
			popEffect.transform.localRotation = Quaternion.identity;

			// The effect starts parented to the bubble and is moved to the board's container only
			// while the bubble still has a cell and has not dropped.
			if (this.row != -1 && this.col != -1 && !this.isDropped) {
				popEffect.transform.parent = board.bubbleContainer;
			}

			var particleSystem = popEffect.GetComponentInChildren<ParticleSystem>();
			particleSystem.Play(true);

			this.collider2d.enabled = false;
			this.bubbleArt.SetActive(false);

			// Polls once per frame until the particle system stops, then pools the effect.
			while(particleSystem.isPlaying) {
				yield return null;
			}

			PoolManager.PoolObject(popEffect);
		}

		#endregion Implements Methods
	}
}
