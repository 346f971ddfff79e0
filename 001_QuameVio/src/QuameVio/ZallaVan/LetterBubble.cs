/*
 * A coloured bubble that carries a letter, stored as an int character code and shown through a
 * LetterBubbleArt found under the bubble's art. The letter and the wrong-letter flag are pushed to
 * the art whenever they change and again whenever the art is rebuilt, and both are exposed by key
 * in the property map. Popping takes one of two effect paths: a correct letter may spawn a letter
 * effect alongside the base animation, while a wrong letter shows a pooled pop effect with the
 * letter and hides the bubble. Dropping plays the same pop animation before the drop-end event.
 */
using System.Collections;
using System.Collections.Generic;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class LetterBubble : ColoredBubble
	{
		[Header( "ZallaVan Properties" )]
		[SerializeField] private int m_Letter;

		public GameObject wrongLetterPopEffectPrefab;
		public GameObject segmentClearPopEffectPrefab;
		public GameObject letterEffect2Prefab;

		/// <summary>
		/// Letter effect instance owned by this bubble; it is destroyed on respawn, on despawn and
		/// before a new one is made.
		/// </summary>
		protected GameObject letterEffectGo;

		private bool m_WrongLetter;
		public override bool isLayer
		{
			get
			{
				return true;
			}
		}

		public bool isSegmentCleared { get; set; }

		public LetterBubbleArt letterBubbleArt
		{
			get
			{
				if (bubbleArt != null)
				{
					// Looked up on each access, so it follows art swaps; null when no art is set.
					return bubbleArt.GetComponentInChildren<LetterBubbleArt>();
				}
				return null;
			}
		}

		public int letter
		{
			get
			{
				return m_Letter;
			}
			set
			{
				m_Letter = value;
				if (letterBubbleArt)
				{
					// The int is cast to a character code, so 65 shows as "A"; the art upper-cases
					// letters, so 97 also shows as "A".
					letterBubbleArt.letter = ( ( char )value ).ToString();
				}
			}
		}

		public bool wrongLetter
		{
			get
			{
				return m_WrongLetter;
			}
			set
			{
				m_WrongLetter = value;
				if (letterBubbleArt)
				{
					letterBubbleArt.isWrongLetter = m_WrongLetter;
				}
			}
		}

		#region Bubble implementation

		protected override IEnumerator DropSequenceRoutine()
		{
			// Drops reuse the pop animation, and the drop-end event waits for it to finish.
			yield return StartCoroutine(PopAnimationSequence());
			DispatchDropEndEvent();
		}

		public override void Drop()
		{
			base.Drop();
			transform.SetParent(board.Transform);
		}

		protected override IEnumerator PopAnimationSequence()
		{
			if (!wrongLetter)
			{
				// The base animation runs in parallel; when option is not 3, this coroutine ends
				// without waiting for it.
				Coroutine baseEffectCoroutine = StartCoroutine(base.PopAnimationSequence());

				if (LetterSequenceController.option == 3)
				{
					if (letterEffectGo != null)
					{
						Destroy(letterEffectGo);
					}

					letterEffectGo = Instantiate(letterEffect2Prefab);

					letterEffectGo.transform.SetParent(board.Transform);
					LetterEffect2 letterEffect2 = letterEffectGo.GetComponentInChildren<LetterEffect2>();

					letterEffect2.transform.position = transform.position;
					letterEffect2.transform.localScale = Vector3.one;
					letterEffect2.letter = ( ( char )letter ).ToString();

					float crashGuard = 0;
					const float threshold = 3;

					// Wait for the effect to start playing, giving up after about 3 s of frame
					// time so a stuck effect cannot stall the pop.
					while (!letterEffect2.isPlaying)
					{
						crashGuard += Time.deltaTime;
						yield return null;
						if (crashGuard > threshold)
						{
							break;
						}
					}

					// Only now wait for the base animation, then remove the effect.
					yield return baseEffectCoroutine;

					Destroy(letterEffectGo);
				}
			}
			else
			{
				Coroutine baseEffectCoroutine = StartCoroutine(base.PopAnimationSequence());

				GameObject popEffect = null;
				// A cleared segment uses its own effect; otherwise the wrong-letter effect is
				// used.
				if (!isSegmentCleared)
				{
					popEffect = PoolManager.GetInstance(wrongLetterPopEffectPrefab);
				}
				else
				{
					popEffect = PoolManager.GetInstance(segmentClearPopEffectPrefab);
				}

				popEffect.transform.SetParent(gameObject.transform);
				popEffect.transform.localPosition = Vector3.zero;
				popEffect.transform.localScale = Vector3.one;
				popEffect.transform.localRotation = Quaternion.identity;

				Text textMesh = popEffect.GetComponentInChildren<Text>();
				if (textMesh)
				{
					textMesh.text = ( ( char )letter ).ToString();
				}
				
				// Only a bubble still placed on the grid moves the effect to the board container;
				// a dropped one keeps it as a child.
				if (row != -1 && col != -1 && !isDropped)
				{
					popEffect.transform.parent = board.bubbleContainer;
				}

				// Hide the bubble and turn off its collider; the effect is returned to the pool
				// after a fixed 2 s.
				this.collider2d.enabled = false;
				this.bubbleArt.SetActive(false);

				yield return new WaitForSeconds(2f);
				
				PoolManager.PoolObject(popEffect);
			}
		}

		#endregion  
		
		#region IHandleNetworkBubble implementation

		protected override System.Collections.Generic.Dictionary<string, string> KeyAndPropertyNameMapping()
		{
			Dictionary<string, string> keyAndPropertyNameMap = base.KeyAndPropertyNameMapping();
			keyAndPropertyNameMap.Add("zallavan_Letter", PropertyHelper<LetterBubble>.GetProperty(x => x.letter).Name);
			keyAndPropertyNameMap.Add("zallavan_wrongLetter", PropertyHelper<LetterBubble>.GetProperty(x => x.wrongLetter).Name);
			return keyAndPropertyNameMap;
		}

		#endregion

		protected override void SetArt(GameObject artPrefab, Transform artPlacement)
		{
			base.SetArt(artPrefab, artPlacement);

			if (bubbleArt)
			{
				// New art starts blank, so push the stored letter and flag into it.
				letter = m_Letter;
				wrongLetter = m_WrongLetter;
			}
		}

		public override void OnSpawn()
		{
			base.OnSpawn();
			// Pooled bubbles are reused, so clear the per-use state and any leftover letter effect
			// from the last use.
			this.isSegmentCleared = false;
			if (letterEffectGo != null)
			{
				Destroy(letterEffectGo);
			}
		}

		public override void OnDespawn()
		{
			if (letterEffectGo != null)
			{
				Destroy(letterEffectGo);
			}
			base.OnDespawn();
		}
	}
}
