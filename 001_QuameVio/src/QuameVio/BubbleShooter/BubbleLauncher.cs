/*
 * Each frame, input from the mouse or the first touch is turned into an aim direction from the
 * queue's active bubble, and GetTrajectory builds a bouncing waypoint path from 2D circle casts
 * that the aim line draws. On release, the active bubble is dequeued and Shoot runs a coroutine
 * that moves it along the waypoints in fixed steps, playing bounce sounds and raising the landed
 * event at the end. The trajectory array is shared by aiming and release, and m_shooting blocks a
 * new shot until the coroutine finishes. Init supplies the board and queue that later calls read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuameVio.BubbleShooter
{
	public class BubbleLauncher : MonoBehaviour
	{
		public enum LaunchMode
		{
			followTrajectory,
			computeOnUpdate
		}

		public enum AimLineMode
		{
			basic,
			infinite
		}

		#region Public fields
		public LaunchMode launchMode;

		public Board board
		{
			get;
			set;
		}

		public BubbleQueue bubbleQueue
		{
			get;
			set;
		}

		public bool shootingEnabled
		{
			get;
			set;
		}
		[SerializeField]
		private AudioClip bounceSfx;
		public BubbleShooter bubbleShooter;
		[SerializeField]
		protected AimLine aimLine;
		public AudioClip bubbleFireSfx;

		public bool introIsPlaying
		{
			get;
			set;
		}

		public bool superFilling
		{
			get;
			set;
		}
		public bool shootingLocked
		{
			get;
			set;
		}
		#endregion

		#region Public Properties

		public bool shooting
		{
			get
			{
				return m_shooting;
			}
		}
		/// <summary>
		/// True only while LateUpdate holds a valid path, because every rejected or ended aim
		/// resets trajectory to an empty array.
		/// </summary>
		public bool isAiming
		{
			get
			{
				if (trajectory != null && trajectory.Length >= 2)
				{
					return true;
				}
				return false;
			}
		}
		public IBubble lastBubbleShot
		{
			get;
			private set;
		}
		public AimLineMode aimLineMode
		{
			get
			{
				return this.m_aimLineMode;
			}
			set
			{
				this.m_aimLineMode = value;
				this.aimLine.isNormal = (this.m_aimLineMode == AimLineMode.basic);
			}
		}
		/// <summary>
		/// Vector2.Angle is unsigned, so the result is 0 to 180 degrees from +x. It falls back to
		/// 90, which is straight up, when not aiming.
		/// </summary>
		public float angle
		{
			get
			{
				if (trajectory == null || trajectory.Length < 2)
				{
					return 90f;
				}
				float result = Vector2.Angle(Vector2.right, (trajectory[1] - trajectory[0]).normalized);
				return result;
			}
		}

		/// <summary>
		/// Passed to IsPointerOverGameObject: -1 selects the mouse pointer, and 0 selects the first
		/// touch.
		/// </summary>
		public int fingerId
		{
			get
			{
				return Input.mousePresent ? -1 : 0;
			}
		}
		#endregion

		#region Other Fields

		/// <summary>
		/// A fraction of screen height. For example, at 0.4 on a 1000-pixel screen, the pointer
		/// must be at y &gt;= 400 for aiming to be allowed.
		/// </summary>
		[Range(0f, 1f)]
		public float startAimingWhenAboveScreenPosY = 0.4f;

		private Vector2[] trajectory;

		/// <summary>
		/// GetTrajectory rejects directions closer than this many degrees to either horizontal.
		/// </summary>
		[Range(1f, 30f)]
		public float m_minAngle = 25f;

		[SerializeField]
		private AimLineMode m_aimLineMode = AimLineMode.infinite;

		/// <summary>
		/// Pushes only the drawn line's start forward along the first segment, and not the shot
		/// path.
		/// </summary>
		public float aimLineOffset = 0.8f;
		private bool m_shooting;
		/// <summary>
		/// Scales cellRadius for the narrower second cast in GetTrajectory. For example, radius 0.5
		/// gives 0.2.
		/// </summary>
		public float smallBubbleRadiusFactor = 0.4f;
		#endregion

		#region Events

		public event Action<IBubble> BubbleThrownEvent;

		public event Action<IBubble> BubbleLandedEvent;

		public event Action AimingStartEvent;

		public event Action AimingEndEvent;
		#endregion

		#region Common Methods
		public virtual void Init(Board board, BubbleQueue bubbleQueue)
		{
			this.board = board;
			this.bubbleQueue = bubbleQueue;
			this.trajectory = new Vector2[0];
		}

		private void OnDisable()
		{
			aimLine.Clear();
		}
		/// <summary>
		/// Returns false while a shot is in flight. StartCoroutine runs synchronously to its first
		/// yield, so m_shooting is already true before lastBubbleShot is set and the thrown event
		/// fires.
		/// </summary>
		public bool Shoot(IBubble bubble, Vector2[] waypoints, float speed)
		{
			if (this.m_shooting)
			{
				return false;
			}
			base.StartCoroutine(this.ShootBubbleCoroutine(bubble, waypoints, speed));
			this.lastBubbleShot = bubble;
			if (this.BubbleThrownEvent != null)
			{
				this.BubbleThrownEvent(bubble);
			}
			return true;
		}
		/// <summary>
		/// Do stuffs before shooting.
		/// </summary>
		/// <returns>The bubble shooting sequence.</returns>
		/// <param name="bubble">Bubble.</param>
		protected virtual IEnumerator PreBubbleShootingSequence(IBubble bubble)
		{
			yield break;
		}
		/// <summary>
		/// waypoints[0] is taken as the start, so movement begins at index 1. Direction is fixed
		/// once per segment from the bubble's current position.
		/// </summary>
		private IEnumerator ShootBubbleCoroutine(IBubble bubble, Vector2[] waypoints, float speed)
		{
			this.m_shooting = true;
			yield return StartCoroutine(this.PreBubbleShootingSequence(bubble));
			WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
			if (this.bubbleFireSfx)
			{
				AudioManager.instance.PlaySoundEffect(this.bubbleFireSfx);
			}
			Transform bubbleTransform = bubble.gameObject.transform;
			IDontLandOnBoard dontLand = bubble as IDontLandOnBoard;
			for (int i = 1; i < waypoints.Length; i++)
			{
				Vector2 currentWaypoint = waypoints[i];
				Vector2 direction = (currentWaypoint - (Vector2)bubbleTransform.position).normalized;
				bool reachedWaypoint = false;
				// Bubbles implementing IDontLandOnBoard stop moving once isDone is set. They never
				// raise BubbleLandedEvent.
				while (!reachedWaypoint && (dontLand == null || !dontLand.isDone))
				{
					float distance = ((Vector2)bubbleTransform.position - currentWaypoint).magnitude;
					// Step length is speed times the fixed timestep. For example, 30 × 0.02 gives
					// 0.6. With 0.25 left, the step is clamped to 0.25, so the bubble lands
					// exactly on the waypoint.
					Vector2 moveDelta = direction * speed * Time.fixedDeltaTime;
					if (moveDelta.magnitude > distance)
					{
						moveDelta = Vector2.ClampMagnitude(moveDelta, distance);
						reachedWaypoint = true;
					}
					bubbleTransform.position += (Vector3)moveDelta;
					yield return waitForFixedUpdate;
				}
				// Every waypoint except the last is a wall bounce. A positive x direction means
				// the bubble was moving right.
				if (i != waypoints.Length - 1)
				{
					this.OnBubbleHitWall(bubble, direction.x > 0f);
				}
			}
			if (dontLand == null)
			{
				this.OnBubbleLanded(bubble);
			}
			this.m_shooting = false;
			yield break;
		}
		private void OnBubbleHitWall(IBubble bubble, bool hitRightWall)
		{
			if (this.bounceSfx)
			{
				AudioManager.instance.PlaySoundEffect(this.bounceSfx);
			}
		}
		private void OnBubbleLanded(IBubble bubble)
		{
			if (this.BubbleLandedEvent != null)
			{
				this.BubbleLandedEvent(bubble);
			}
		}
		/// <summary>
		/// Checks run in this order: a pointer over UI, then game and queue state, then the
		/// screen-height threshold. With neither mouse nor touch it returns true, but LateUpdate
		/// then sees no press.
		/// </summary>
		protected virtual bool CanShoot()
		{
			if (EventSystem.current.IsPointerOverGameObject(fingerId))
			{
				return false;
			}
			if (this.m_shooting || this.bubbleQueue.isAnimating || this.bubbleQueue.activeBubble == null || !this.shootingEnabled || this.shootingLocked || this.superFilling || this.bubbleShooter.areBubblesDropping || this.bubbleShooter.areBubblesPopping || this.bubbleShooter.areThereBubblesScheduledToPop || !this.bubbleShooter.inputEnabled || this.introIsPlaying)
			{
				return false;
			}
			if (Input.mousePresent)
			{
				return Input.mousePosition.y / (float)Screen.height >= this.startAimingWhenAboveScreenPosY;
			}
			if (Input.touchCount > 0)
			{
				return Input.GetTouch(0).position.y / (float)Screen.height >= this.startAimingWhenAboveScreenPosY;
			}
			return true;
		}

		private void LateUpdate()
		{
			// Clearing trajectory here means a later release cannot fire a path aimed under
			// different conditions.
			if (!this.CanShoot())
			{
				this.trajectory = new Vector2[0];
				this.aimLine.Clear();
				return;
			}
			Vector3 mouseWorldPosition = Vector3.zero;
			bool mouseUp = false;
			bool mouseDown = false;
			if (Camera.main)
			{
				if (Input.mousePresent)
				{
					mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
					mouseDown = Input.GetMouseButton(0);
					mouseUp = Input.GetMouseButtonUp(0);
				}
				else if (Input.touchCount > 0)
				{
					Touch touch = Input.GetTouch(0);
					mouseWorldPosition = Camera.main.ScreenToWorldPoint(touch.position);
					// The press counts as held for every phase except Ended and Canceled.
					mouseDown = (Input.touchCount > 0 && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled);
					mouseUp = (Input.touchCount > 0 && touch.phase == TouchPhase.Ended);
				}
				else
				{
					mouseDown = false;
					mouseUp = false;
				}
			}
			if (mouseDown)
			{
				List<Vector2> _trajectory;
				bool success = GetTrajectory(bubbleQueue.activeBubble.gameObject.transform.position, mouseWorldPosition - bubbleQueue.activeBubble.gameObject.transform.position, false, out _trajectory);
				// The previous array detects the start of aiming, so AimingStartEvent fires only
				// on the first successful frame after an empty trajectory.
				Vector2[] prevTrajectory = this.trajectory;
				// The shot path is copied to an array before the display-only edits below change
				// _trajectory.
				this.trajectory = _trajectory.ToArray();
				this.aimLine.SetColorMask(bubbleQueue.activeBubble.bubbleColorMask);
				if ((prevTrajectory == null || prevTrajectory.Length == 0) && success && this.AimingStartEvent != null)
				{
					this.AimingStartEvent();
				}
				if (success)
				{
					Vector2 initDir = (_trajectory[1] - _trajectory[0]).normalized;
					_trajectory[0] += initDir * this.aimLineOffset;
					int lastIndex = _trajectory.Count - 1;
					// Extends the drawn end by one cell radius along the final segment.
					_trajectory[lastIndex] += (_trajectory[lastIndex] - _trajectory[lastIndex - 1]).normalized * this.board.cellRadius;
					// Basic mode draws at most three points and shortens the second segment to 1.3
					// units when it is longer than 1. For example, a 4-unit bounce is shown as 1.3
					// units.
					if (_trajectory.Count >= 3 && this.m_aimLineMode == AimLineMode.basic)
					{
						if (_trajectory.Count > 3)
						{
							_trajectory.RemoveRange(3, _trajectory.Count - 3);
						}
						float projectedSecondVertexDistance = 1.3f;
						if ((_trajectory[2] - _trajectory[1]).magnitude > 1f)
						{
							_trajectory[2] = _trajectory[1] + (_trajectory[2] - _trajectory[1]).normalized * projectedSecondVertexDistance;
						}
					}
					this.aimLine.SetWorldSpacePoints(_trajectory.ToArray());
				}
				else
				{
					this.trajectory = new Vector2[0];
					this.aimLine.Clear();
				}
			}
			if (mouseUp)
			{
				// Releasing without a valid path shot nothing, but it still clears the line and
				// ends aiming.
				if (this.trajectory.Length >= 2)
				{
					IBubble activeBubble = this.bubbleQueue.Dequeue();
					bool isDontLandBubble = !(activeBubble as IDontLandOnBoard == null);
					if (!isDontLandBubble)
					{
						this.Shoot(activeBubble, this.trajectory, 30f);
					}
					else
					{
						// These bubbles get a path recomputed with ignoreBubbles set, which
						// removes layer 8 from the cast mask.
						List<Vector2> _trajectoryDontLand;
						GetTrajectory(activeBubble.gameObject.transform.position, mouseWorldPosition - activeBubble.gameObject.transform.position, isDontLandBubble, out _trajectoryDontLand);
						Vector2[] trajectoryV2 = _trajectoryDontLand.ToArray();
						this.Shoot(activeBubble, trajectoryV2, 30f);
					}
				}
				this.trajectory = new Vector2[0];
				this.aimLine.Clear();
				if (this.AimingEndEvent != null)
				{
					this.AimingEndEvent();
				}
			}
		}
		/// <summary>
		/// Returns false for angles that are too flat, for casts that hit nothing, or when the
		/// iteration limit is reached. On some failures, points keeps the entries added so far. For
		/// example, with m_minAngle 25, both 20° and 160° are rejected.
		/// </summary>
		public bool GetTrajectory(Vector2 initialPoint, Vector2 direction, bool ignoreBubbles, out List<Vector2> points)
		{
			points = new List<Vector2>();
			float angle = Vector2.Angle(Vector2.right, direction);
			if (angle < this.m_minAngle || 180f - angle < this.m_minAngle)
			{
				return false;
			}
			Vector2 currentPosition = initialPoint;
			points.Add(currentPosition);
			direction = direction.normalized;
			float bubbleRadius = this.board.cellRadius;
			float bubbleSmallRadius = bubbleRadius * this.smallBubbleRadiusFactor;
			int iterations = 0;
			int maxIterations = 10;
			// Layer numbers are hard-coded and must match the project's layer setup.
			int borderLayer = 8;
			int wallLayer = 11;
			int bubbleLayer = 12;
			int mask;
			if (!ignoreBubbles)
			{
				mask = (1 << wallLayer | 1 << bubbleLayer | 1 << borderLayer);
			}
			else
			{
				mask = (1 << wallLayer | 1 << bubbleLayer);
			}
			bool end = false;
			while (!end)
			{
				Vector2 castPoint = Vector3.zero;
				// The cast starts 0.1 units ahead so it does not register the surface at the
				// current point.
				RaycastHit2D hit = Physics2D.CircleCast(currentPosition + direction * 0.1f, bubbleRadius, direction, float.PositiveInfinity, mask);
				if (!hit.collider)
				{
					return false;
				}
				castPoint = hit.centroid;
				// A non-wall hit is rechecked with the small radius to see whether the path slips
				// past. If the small cast reaches a wall first, a wall-only full-radius cast gives
				// the bounce point.
				if (hit.collider.gameObject.layer != wallLayer)
				{
					RaycastHit2D smallHit = Physics2D.CircleCast(currentPosition, bubbleSmallRadius, direction, float.PositiveInfinity, mask);
					if (!smallHit.collider)
					{
						return false;
					}
					if (smallHit.collider.gameObject.layer == wallLayer)
					{
						RaycastHit2D smallHitRebound = Physics2D.CircleCast(currentPosition + direction * 0.1f, bubbleRadius, direction, float.PositiveInfinity, 1 << wallLayer);
						if (smallHitRebound.collider)
						{
							castPoint = smallHitRebound.centroid;
						}
					}
					else
					{
						// Places the bubble centre one full radius back from where the small cast
						// touched, then ends the path.
						castPoint = smallHit.centroid + bubbleSmallRadius * direction - direction * bubbleRadius;
						end = true;
						// A stop point below the current position is dropped, so the path ends at
						// the last bounce.
						if (castPoint.y < currentPosition.y)
						{
							break;
						}
					}
				}
				points.Add(castPoint);
				// Only the horizontal component is mirrored, so each bounce reflects off a side
				// wall.
				direction = new Vector2(-direction.x, direction.y);
				currentPosition = points[points.Count - 1];
				// Caps the path at ten casts.
				if (++iterations == maxIterations)
				{
					DebugLogger.LogWarning("Going On Infinite Loop. Breaking the loop.");
					return false;
				}
			}
			// A start point alone is not a path.
			if (points.Count < 2)
			{
				points.Clear();
				return false;
			}
			return true;
		}
		#endregion
	}
}
