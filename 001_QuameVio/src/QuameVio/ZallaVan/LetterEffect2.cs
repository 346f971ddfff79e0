/*
 * A letter that flies up into a horizontal row, then plays its reveal and removes itself. A static
 * list shared by all instances orders the row, and each instance's index in it sets its slot. A
 * static activeEffect lets only one instance at a time play its reveal. In that reveal, the letter
 * sends one particle toward each word-board block that matches its first character, waiting
 * between them, then spawns a pop effect and destroys itself.
 */
using UnityEngine;
using System.Collections;
using QuameVio.BubbleShooter;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace QuameVio.ZallaVan
{
	public class LetterEffect2 : MonoBehaviour, IPoolable
	{
		#region properties
		[SerializeField]
		private Vector3 target = new Vector3( 0, 0.76f, 0);
		public float maxSpeed = 10f;
		public float maxForce = 999f;
		public Vector3 initialVelocity = Vector3.up * 100f;
		public GameObject letterContainer;

		/// <summary>
		/// Created by the first Start and shared by all instances; the list order gives
		/// left-to-right slot order.
		/// </summary>
		private static List<LetterEffect2> actives;

		public bool shouldPersistInPool
		{
			get{ return false; }
		}

		public GameObject prefab
		{
			get;
			set;
		}

		[SerializeField]
		private Text letterText = null;

		private string m_letter;
		public string letter {
			get{ return m_letter; }
			set {
				m_letter = value;
				// The stored value keeps its case, while the label shows it in upper case.
				letterText.text = value.ToUpper ();
			}
		}

		public GameObject popEffectPrefab;
		public GameObject centerToBoardEffectPrefab;

		public bool isPlaying
		{
			get;
			private set;
		}

		private WordBoard s_wordBoard;
		private WordBoard wordBoard
		{
			get
			{
				if( s_wordBoard == null )
				{
					// The lookup result is cached, and the cache is cleared on each level load.
					s_wordBoard = FindObjectOfType<WordBoard>();
				}
				return s_wordBoard;
			}
		}



		private float mass=1f;
		private float targetScale = 2.3f;
		public float scaleDuration = 0.5f;

		#endregion


		#region methods

		private void OnLevelWasLoaded(int levelIndex)
		{
			s_wordBoard = null;
		}

		void Start()
		{
			if( actives == null )
				actives = new List<LetterEffect2>();

			// Letters to the right of x = 0 join the end of the row and others join the front.
			// Every active letter then recomputes its target so the row stays centred.
			if( this.transform.position.x > 0)
				actives.Add(this);
			else
				actives.Insert(0, this);
			for (int i=0; i < actives.Count; i++)
				actives [i].UpdateTargetPosition ();

			 StartCoroutine( Sequence());

		}


		IEnumerator Sequence()
		{
			//Start the move
			 StartCoroutine( MoveToTarget());

			// Waits until MoveToTarget reports arrival.
			while( !m_DoneMoving )
				yield return null;

			yield return new WaitForSeconds (0.2f);
			// The static activeEffect works as a lock, so letters that arrive together play their
			// reveals one after another.
			while( activeEffect != null )
				yield return null;
			activeEffect = this;

			isPlaying = true;
			//Play LetterBlockEffect
			LetterBlock[] letterBlocks =  wordBoard.GetLetterBlocks( letter[0]);
			for( int i=0; i < letterBlocks.Length; i++)
			{
				GameObject centerToBoardGo = PoolManager.GetInstance( centerToBoardEffectPrefab);
				centerToBoardGo.transform.SetParent(this.transform.parent);
				centerToBoardGo.transform.position = this.transform.position;
				ParticleTarget2 pt= centerToBoardGo.GetComponentInChildren<ParticleTarget2>();
				pt.SetTarget( letterBlocks[i].name );

				yield return new WaitForSeconds (0.3f); // spacing
			}

			yield return new WaitForSeconds (0.3f);
			letterContainer.SetActive (false);
			//Show Pop Effect
			GameObject popEffectGo = PoolManager.GetInstance( popEffectPrefab);
			popEffectGo.transform.SetParent(this.transform.parent);
			popEffectGo.transform.position = this.transform.position;
			ParticleSystem popEffect= popEffectGo.GetComponentInChildren<ParticleSystem>();
			// This waits only until the pop particle system starts, not until it finishes.
			while( popEffect.isPlaying == false)
				yield return null;

			activeEffect = null;

			//remove itself from the list when it's done
			isPlaying = false;
			actives.Remove(this);
            Destroy(gameObject);


		}

		void OnDestroy()
		{
			// The loop removes every copy in case the instance was added more than once.
			while (actives != null && actives.Contains (this))
				actives.Remove (this);
		}

		bool m_DoneMoving = false;
		bool m_isRunning = false;
		Vector3 m_lastPos = Vector3.zero;

		private static LetterEffect2 activeEffect = null;
		/// <summary>
		/// Nullable so the first fixed step can seed it from initialVelocity.
		/// </summary>
		Vector3? velocity;

		IEnumerator MoveToTarget()
		{
			float elapsedTime = 0;
			bool pointingToTarget = false;

			// The guard stops a second movement loop on the same instance.
			if(!m_isRunning)
			{
				m_isRunning = true;
				// The loop keeps running after arrival until the object is destroyed, using fixed
				// steps because it yields WaitForFixedUpdate.
				while( this.gameObject != null )
				{
					elapsedTime += Time.fixedDeltaTime;
					float newScale = Interpolate.Linear(1,targetScale-1,elapsedTime, scaleDuration);
					transform.localScale = new Vector3 (newScale, newScale,1);

					if (velocity == null)
						velocity = initialVelocity;

					//we don't want our bubbles to shoot off, so lets project them onto the target
					if( Vector3.Angle(velocity.Value.normalized, (target-transform.position).normalized) < 20f || ((target-transform.position).magnitude <=1 && Mathf.Sign(velocity.Value.y) == Mathf.Sign((target-transform.position).y)))
					{
						// Once the heading is within 20 degrees of the target, or the letter is
						// within 1 unit and moving the same way vertically, velocity is projected
						// onto the target direction. pointingToTarget stays set from then on, so
						// MoveTowards is used and the letter can't overshoot.
						velocity =  Vector3.Project( velocity.Value, (target-transform.position).normalized);
						pointingToTarget = true;
					}

					// Steering toward full speed. For example, with velocity (0,100,0) and the
					// target straight above, the desired velocity is (0,10,0). Steering is
					// (0,-90,0), and the new velocity is (0,10,0).
					Vector3 desiredVelocity = (target-transform.position).normalized*maxSpeed;
					Vector3 steering = desiredVelocity - velocity.Value;
					steering = Vector3.ClampMagnitude(steering, maxForce);

					steering /= mass;

					velocity = Vector3.ClampMagnitude(velocity.Value + steering, maxSpeed);
					if (pointingToTarget == true)
						transform.position = Vector3.MoveTowards (transform.position, target, velocity.Value.magnitude * Time.fixedDeltaTime);
					else
						transform.position +=  velocity.Value * Time.fixedDeltaTime;

					// Arrival means y didn't change between two fixed steps; the position is then
					// snapped exactly to the target.
					if( transform.position.y == m_lastPos.y)
					{
						m_DoneMoving = true;
						transform.position = target;
					}

					m_lastPos = transform.position;
					yield return new WaitForFixedUpdate();
				}
				m_isRunning = false;
			}



		}

		private float distanceFromEachOther = 1.55f;
		public void UpdateTargetPosition()
		{
			// Slots are spaced distanceFromEachOther apart and centred on x = 0. With three
			// letters the total width is 3.1, so the x values are -1.55, 0 and 1.55.
			float totalDistance = distanceFromEachOther * (actives.Count - 1);
			float startPosition = (actives.Count == 1 ? 0: -totalDistance / 2f);

			int myOrder = actives.IndexOf (this);
			float sentenceStartPosition = startPosition + (distanceFromEachOther * myOrder);

			Vector3 targetPos = target;
			targetPos.x = sentenceStartPosition;
			target = targetPos;
		}



		public void OnSpawn()
		{

		}



		/// <summary>
		/// The explicit interface member returns this component's GameObject.
		/// </summary>
		GameObject IPoolable.gameObject
		{
			get{ return base.gameObject; }
		}

		public void OnDespawn()
		{

			// Despawning takes the letter out of the shared row list.
			while( actives != null && actives.Contains (this) )
				actives.Remove (this);
		}



		#endregion





	}


}
