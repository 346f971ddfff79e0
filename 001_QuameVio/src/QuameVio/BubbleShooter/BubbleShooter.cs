/*
 * Runs a bubble-shooter match as an abstract Unity component that subclasses finish by
 * implementing StartGame and overriding the virtual hooks. Init builds the board, launcher, queue
 * and firework launcher and subscribes to their events, and Load fills them from level data. After
 * that the game is event-driven: thrown and landed bubbles are placed and activated, neighbours
 * are notified and jiggled, and unanchored bubbles are dropped. Pops and drops are tracked in sets
 * until their end events, which add score and return bubbles to the pool. Intro, turn, win, lose
 * and second-chance flows are coroutines that wait for an overridable sequence and then raise
 * their public events.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
	public abstract class BubbleShooter : MonoBehaviour
	{
		#region Fields

		[SerializeField]
		protected BubbleDatabase bubbleDatabase;
		[SerializeField]
		private Board boardPrefab;
		[SerializeField]
		private BubbleLauncher bubbleLauncherPrefab;

		[SerializeField]
		protected GameObject scoreTextEffectPrefab;

		/// <summary>
		/// Backing field for score; the setter clamps it at zero.
		/// </summary>
		private int m_score;
		/// <summary>
		/// Bubbles whose PopScheduledEvent has fired but whose PopEvent has not; OnBubblePopped
		/// moves them to bubblesPopping.
		/// </summary>
		private HashSet<IBubble> bubblesScheduledToPop;
		/// <summary>
		/// Bubbles off the board but still animating their pop; each is removed and pooled in
		/// OnBubblePopEnded.
		/// </summary>
		private HashSet<IBubble> bubblesPopping;
		/// <summary>
		/// Bubbles off the board and still falling; each is removed and pooled in
		/// OnBubbleDropEnded.
		/// </summary>
		private HashSet<IBubble> bubblesDropping;

		/// <summary>
		/// Row treated as the ceiling by DropUnanchoredBubbles, so any bubble in this row counts as
		/// anchored; UpdateFirstRowIndex sets it.
		/// </summary>
		protected int firstRowIndex = 0;
		/// <summary>
		/// Count of running Jiggle coroutines; each exit path of Jiggle decrements it, so
		/// isJiggling stays true until every one ends.
		/// </summary>
		private int jigglingBubbles = 0;

		/// <summary>
		/// Built in Load from the level's randomizers, keyed by their randomType.
		/// </summary>
		protected Dictionary<RandomType, ColorRandomizer> colorRandomizers;

		private bool m_didMakeAMove;
		/// <summary>
		/// Input is enabled while this is at most 1; setting inputEnabled false adds one and
		/// setting it true takes one away.
		/// </summary>
		private int m_inputEnabledCounter;

		#region Events
		public event Action<bool> GameOverEvent;
		public event Action PauseEvent;
		public event Action ResumeEvent;
		public event Action<int> ScoreChangedEvent;
		public event Action FirstActionEvent;
		public event Action TurnStartEvent;
		public event Action TurnEndEvent;
		public event Action SecondChanceEvent;
		public event Action<bool> InputEnabledChangeEvent;
		public event Action IntroEvent;
		public event Action IntroEventStart;

		public event Action<IBubble> BubblePopStartEvent;
		public event Action<IBubble> BubblePopEndEvent;
		public event Action<IBubble> BubbleDropStartEvent;
		public event Action<IBubble> BubbleDropEndEvent;
		#endregion
		#endregion

		public abstract void StartGame();

		#region Properties
		public bool isGameOver { get; protected set; }
		/// <summary>
		/// FirstActionEvent is raised only on the false-to-true change, so the first throw of a
		/// match raises it and later throws do not.
		/// </summary>
		public bool didMakeAMove
		{
			get
			{
				return m_didMakeAMove;
			}
			set
			{
				bool oldValue = m_didMakeAMove;
				m_didMakeAMove = value;
				if (oldValue != m_didMakeAMove && m_didMakeAMove && FirstActionEvent!=null)
				{
					FirstActionEvent();
				}
			}
		}

		public int turnCount	{ get; private set; }
		public bool isJiggling	{ get { return jigglingBubbles > 0; } }
		public bool isDroppingEnabled { get; protected set; }

		public Board board { get; private set; }
		public BubbleLauncher bubbleLauncher { get; private set; }
		public BubbleQueue bubbleQueue { get; private set; }
		public BubbleFireworkLauncher bubbleFireworkLauncher { get; private set; }
		public bool paused { get; protected set; }

		/// <summary>
		/// Negative values are stored as 0, and ScoreChangedEvent fires only when the stored value
		/// actually changes.
		/// </summary>
		public int score 
		{ 
			get
			{
				return m_score;
			}
			set
			{
				int oldValue = m_score;
				m_score = Mathf.Max(0, value);
				if (oldValue != m_score && ScoreChangedEvent != null)
				{
					ScoreChangedEvent(m_score);
				}
			}
		}

		public int starScore1 { get; set; }
		public int starScore2 { get; set; }
		public int starScore3 { get; set; }

		/// <summary>
		/// Checks the highest threshold first, so with thresholds 100, 200 and 300 a score of 250
		/// fails the 300 check, passes 200 and gives 2. Thresholds left at 0 give 3 for any score.
		/// </summary>
		public int stars
		{
			get
			{
				if (score >= starScore3)
				{
					return 3;
				}
				else if (score >= starScore2)
				{
					return 2;
				}
				else if (score >= starScore1)
				{
					return 1;
				}
				return 0;
			}
		}

		public bool areBubblesPopping 
		{ 
			get
			{ 
				return bubblesPopping.Count > 0; 
			} 
		}

		public bool areThereBubblesScheduledToPop 
		{
			get
			{ 
				return bubblesScheduledToPop.Count > 0; 
			}
		}

		public bool areBubblesDropping 
		{
			get
			{ 
				return bubblesDropping.Count > 0;
			} 
		}

		private float m_timer = -1.0f;

		/// <summary>
		/// Enabled needs both a counter of at most 1 and a bubble queue that is not animating.
		/// </summary>
		public virtual bool inputEnabled
		{
			get
			{
				if (m_inputEnabledCounter > 1)
				{
					// m_timer is refreshed on every read that takes the enabled branch and after
					// each warning, so the warning repeats at most once per 10 real seconds of
					// reads that find input disabled.
					if (Time.realtimeSinceStartup - m_timer >= 10.0f)
					{
						Debug.LogWarning("Game might of locked up.  m_inputEnabledCounter > 1 for a long time.");
						m_timer = Time.realtimeSinceStartup;
					}

					return false;
				}
				else
				{
					m_timer = Time.realtimeSinceStartup;
					return !bubbleQueue.isAnimating;
				}
			}
			set
			{
				// Launcher shooting, queue swapping and InputEnabledChangeEvent are updated only
				// when the change crosses the threshold. For example, a counter of 2 set true
				// drops to 1, which flips the state to enabled. A counter of 0 set false rises to
				// 1, which changes nothing.
				bool oldInputEnabled = m_inputEnabledCounter <= 1;
				if (value)
				{
					m_inputEnabledCounter--;
				}
				else
				{
					m_inputEnabledCounter++;
				}
				bool newInputEnabled = m_inputEnabledCounter <= 1;

				if (oldInputEnabled != newInputEnabled)
				{
					bubbleLauncher.shootingEnabled = newInputEnabled;
					bubbleQueue.swappingEnabled = newInputEnabled;

					if (InputEnabledChangeEvent != null)
					{
						InputEnabledChangeEvent(newInputEnabled);
					}
				}
			}
		}
		#endregion

		#region Initialization
		/// <summary>
		/// Initialize must run before Bind, because Bind subscribes to the board, launcher and
		/// queue that Initialize creates.
		/// </summary>
		public void Init()
		{
			Initialize();
			Bind();
		}

		/// <summary>
		/// Order matters: the queue and firework launcher are found as components on the new
		/// launcher instance, and the board is initialised before the queue and launchers receive
		/// it.
		/// </summary>
		protected virtual void Initialize()
		{
			// booleans
			isDroppingEnabled = true;

			// collections
			bubblesScheduledToPop = new HashSet<IBubble>();
			bubblesPopping = new HashSet<IBubble>();
			bubblesDropping = new HashSet<IBubble>();

			// gameplay
			didMakeAMove = false;

			// instantiation and references
			board = Instantiate(boardPrefab);
			bubbleLauncher = Instantiate(bubbleLauncherPrefab);

			bubbleQueue = bubbleLauncher.GetComponent<BubbleQueue>();
			bubbleFireworkLauncher = bubbleLauncher.GetComponent<BubbleFireworkLauncher>();

			// components
			board.Init();
			bubbleQueue.Init(board);
			bubbleLauncher.Init(board, bubbleQueue);
			bubbleFireworkLauncher.Init(board, bubbleQueue);

			bubbleLauncher.launchMode = BubbleLauncher.LaunchMode.followTrajectory;
			bubbleLauncher.bubbleShooter = this;
		}

		protected virtual void Bind()
		{
			// board events
			board.BubbleAddedEvent += OnBubbleAddedOnBoard;
			board.BubbleRemovedEvent += OnBubbleRemovedOnBoard;

			// bubble launcher events
			bubbleLauncher.BubbleLandedEvent += OnBubbleLandedOnBoard;
			bubbleLauncher.BubbleThrownEvent += OnBubbleThrown;

			// bubble queue events
			bubbleQueue.BubbleAddedEvent += OnBubbleAddedOnQueue;
		}

		/// <summary>
		/// Unity objects are tested through their overloaded bool, so a destroyed or never-created
		/// board or launcher is skipped. The queue uses a plain C# null check.
		/// </summary>
		protected virtual void UnBind()
		{
			if (board)
			{
				board.BubbleAddedEvent -= OnBubbleAddedOnBoard;
				board.BubbleRemovedEvent -= OnBubbleRemovedOnBoard;
			}

			if (bubbleLauncher)
			{
				bubbleLauncher.BubbleThrownEvent -= OnBubbleThrown;
				bubbleLauncher.BubbleLandedEvent -= OnBubbleLandedOnBoard;
			}

			if (bubbleQueue != null)
			{
				bubbleQueue.BubbleAddedEvent -= OnBubbleAddedOnQueue;
			}
		}
		/// <summary>
		/// Bubbles implementing IDontLandOnBoard never reach OnBubbleLandedOnBoard, so the drop
		/// check is hooked to their pop instead.
		/// </summary>
		private void OnNonLandingBubbleThrown(IBubble bubble)
		{
			bubble.PopEvent += OnNonLandingBubblePopped;
		}

		/// <summary>
		/// Runs once per such bubble: the handler removes itself after the first pop.
		/// </summary>
		private void OnNonLandingBubblePopped(IBubble bubble)
		{
			if (isDroppingEnabled)
			{
				DropUnanchoredBubbles();
			}

			bubble.PopEvent -= OnNonLandingBubblePopped;
		}

		#endregion
		/// <summary>
		/// Call after Init. The board keeps its column count and takes its row count from the
		/// level.
		/// </summary>
		public virtual void Load(ILevelData levelData)
		{
			// queue
			bubbleQueue.SetStartingBubbles((List<BubbleColorMask>)levelData.startingBubbles);
			bubbleQueue.SetBubbleWeights(levelData.colorWeights);
			bubbleQueue.bubbleCount = levelData.bubbleCount;

			// stars
			starScore1 = levelData.starScore1;
			starScore2 = levelData.starScore2;
			starScore3 = levelData.starScore3;

			// color randomizers
			colorRandomizers = new Dictionary<RandomType, ColorRandomizer>();
			if (levelData.colorRandomizers != null)
			{
				// Dictionary.Add throws ArgumentException if two randomizers share a randomType.
				for (int i = 0; i < levelData.colorRandomizers.Length; i++)
				{
					colorRandomizers.Add(levelData.colorRandomizers[i].randomType, levelData.colorRandomizers[i]);
				}
			}

			// board
			board.Clear();
			board.Resize(board.colCount, levelData.rowCount);
			if (levelData.bubbles != null)
			{
				foreach (BubbleTypeBubbleDataPair pair in levelData.bubbles)
				{
					// create bubble
					int bubbleType = pair.bubbleType;
					GameObject prefab = bubbleDatabase.GetBubblePrefab(bubbleType);
					// Bubbles come from PoolManager and are returned to it when their pop or drop
					// ends.
					GameObject go = PoolManager.GetInstance(prefab);
					IBubble bubble = go.GetComponent<IBubble>();

					// assign references
					bubble.board = board;

					// load the bubble from data
					bubble.bubbleType = bubbleType;
					((ISaveable)bubble).Load((Dictionary<string, object>)pair.bubbleData);

					ColoredBubble coloredBubble = bubble as ColoredBubble;
					// A colored bubble is recoloured only if it is randomizable and the level
					// supplied a randomizer for its randomType; otherwise it keeps the colour it
					// loaded.
					if (coloredBubble != null && coloredBubble.isRandomizable && colorRandomizers.ContainsKey(coloredBubble.randomType))
					{
						coloredBubble.colorRandomizer = colorRandomizers[coloredBubble.randomType];
						coloredBubble.Randomize();
					}

					// set the bubble on the board
					board.SetCell(bubble.col, bubble.row, bubble, bubble.layer);
				}
			}
			// Read only after every level bubble has been placed, so it reflects the full starting
			// board.
			board.levelBubbleColors = board.GetBubbleColorsOnBoard();

			// The ceiling position depends on firstRowIndex, so UpdateFirstRowIndex must run
			// first.
			UpdateFirstRowIndex();
			UpdateCeilingPosition();
		}

		#region Score Methods
		/// <summary>
		/// Decides only whether the floating score text appears on a drop; the score itself is
		/// added either way in OnBubbleDropEnded.
		/// </summary>
		protected virtual bool WillAwardScoreOnBubbleDrop()
		{
			return true;
		}

		protected virtual bool WillAwardScoreOnBubbleFirework()
		{
			return true;
		}
		#endregion

		#region Event Handlers
		#region Board Event Handlers
		/// <summary>
		/// A non-landing bubble is activated before the IHandleBubbleThrown handlers run. The
		/// Foreground layer draws the flying bubble above the board.
		/// </summary>
		protected virtual void OnBubbleThrown(IBubble thrownBubble)
		{
			didMakeAMove = true;

			// see if the bubble will activate immediately
			if (thrownBubble as IDontLandOnBoard != null)
			{
				thrownBubble.Activate();
			}
				
			foreach (IBubble bubble in board.cells)
			{
				if (bubble is IHandleBubbleThrown)
				{
					((IHandleBubbleThrown)bubble).OnBubbleThrown(thrownBubble);
				}
			}

			SetSortingLayer setSortingLayer = thrownBubble.bubbleArt.GetComponent<SetSortingLayer>();
			if (!setSortingLayer)
			{
				setSortingLayer = thrownBubble.bubbleArt.AddComponent<SetSortingLayer>();
			}
			setSortingLayer.sortingLayer = "Foreground";
				
			// handle bubbles that don't land on the board
			if (thrownBubble as IDontLandOnBoard != null)
			{
				OnNonLandingBubbleThrown(thrownBubble);
			}
		}

		/// <summary>
		/// Every bubble on the board is subscribed here to its drop, pop-scheduled and pop events,
		/// and OnBubbleRemovedOnBoard removes the same three.
		/// </summary>
		protected virtual void OnBubbleAddedOnBoard(IBubble bubble)
		{
			// bind to bubble events
			bubble.DropEvent += OnBubbleDropped;
			bubble.PopScheduledEvent += OnBubbleScheduledToPop;
			bubble.PopEvent += OnBubblePopped;

			// z-ordering
			IHandleZOrderOnBoard bubbleWithZOrdering = bubble as IHandleZOrderOnBoard;
			if (bubbleWithZOrdering != null)
			{
				bubbleWithZOrdering.HandleZOrderingOnBoard();
			}
			else
			{
				// set sorting order
				SortingOrder sortingOrder = bubble.bubbleArt.GetComponent<SortingOrder>();
				if (!sortingOrder)
				{
					sortingOrder = bubble.bubbleArt.AddComponent<SortingOrder>();
				}
				// Sorting order is a row-major cell number, so later rows draw over earlier ones.
				// For example, with 10 columns, column 3 of row 2 gets 3 + 2 * 10 = 23.
				sortingOrder.sortingOrder = bubble.col + bubble.row * board.colCount;

				// set sorting order layer
				SetSortingLayer setSortingLayer = bubble.bubbleArt.GetComponent<SetSortingLayer>();
				if (!setSortingLayer)
				{
					setSortingLayer = bubble.bubbleArt.AddComponent<SetSortingLayer>();
				}
				setSortingLayer.sortingLayer = "Board";
			}
		}

		protected virtual void OnBubbleRemovedOnBoard(IBubble bubble)
		{
			// unbind from bubble events
			bubble.DropEvent -= OnBubbleDropped;
			bubble.PopScheduledEvent -= OnBubbleScheduledToPop;
			bubble.PopEvent -= OnBubblePopped;
		}
		#endregion

		#region Queue Event Handlers
		protected virtual void OnBubbleAddedOnQueue(IBubble bubble)
		{
			SetSortingLayer setSortingLayer = bubble.bubbleArt.GetComponent<SetSortingLayer>();
			if (!setSortingLayer)
			{
				setSortingLayer = bubble.bubbleArt.AddComponent<SetSortingLayer>();
			}
			setSortingLayer.sortingLayer = "BubbleQueueMiddle";
		}
		#endregion

		#region Pop Event Handlers
		protected virtual void OnBubbleScheduledToPop(IBubble bubble)
		{
			if (!bubblesScheduledToPop.Contains(bubble))
			{
				bubblesScheduledToPop.Add(bubble);
			}

		}

		protected virtual void OnRemoveBubbleScheduledToPop(IBubble bubble)
		{
			if (bubblesScheduledToPop.Contains(bubble))
			{
				bubblesScheduledToPop.Remove(bubble);
			}
		}

		/// <summary>
		/// The board cells are notified before BubblePopStartEvent and before the bubble leaves the
		/// board, so handlers still see it in its cell.
		/// </summary>
		protected virtual void OnBubblePopped(IBubble bubble)
		{
			foreach (IBubble otherBubble in board.cells)
			{
				IHandleBubblePop bubbleWithPopHandling = otherBubble as IHandleBubblePop;
				if (bubbleWithPopHandling != null)
				{
					bubbleWithPopHandling.OnBubblePopped(bubble);
				}
			}
			if (BubblePopStartEvent != null)
			{
				BubblePopStartEvent(bubble);
			}

			board.RemoveCell(bubble.col, bubble.row, bubble.layer);
			OnRemoveBubbleScheduledToPop(bubble);
			// The bubble leaves the scheduled set and joins the popping set here, so
			// areBubblesPopping stays true until PopEndEvent arrives.
			bubblesPopping.Add(bubble);

			bubble.PopEndEvent += OnBubblePopEnded;
		}

		/// <summary>
		/// Handlers and BubblePopEndEvent run before the score is added and before the bubble goes
		/// back to the pool. The score text is placed at the bubble's grid cell on the board.
		/// </summary>
		protected virtual void OnBubblePopEnded(IBubble bubble)
		{
			bubble.PopEndEvent -= OnBubblePopEnded;
			bubblesPopping.Remove(bubble);

			foreach (IBubble otherBubble in board.cells)
			{
				IHandleBubblePop bubbleWithPopHandling = otherBubble as IHandleBubblePop;
				if (bubbleWithPopHandling != null)
				{
					bubbleWithPopHandling.OnBubblePopEnded(bubble);
				}
			}
			if (BubblePopEndEvent != null)
			{
				BubblePopEndEvent(bubble);
			}

			int scoreEarned = CalculateScore(bubble);
			score += scoreEarned;

			if (scoreEarned > 0)
			{
				SpawnScoreAtPosition(scoreEarned, bubble);
			}

			PoolManager.PoolObject(bubble.gameObject);
		}

		protected virtual int CalculateScore(IBubble bubble)
		{
			return bubble.popScore;
		}
		#endregion

		#region Drop Event Handlers
		protected virtual void OnBubbleDropped(IBubble bubble)
		{
			if (BubbleDropStartEvent != null)
			{
				BubbleDropStartEvent(bubble);
			}

			board.RemoveCell(bubble.col, bubble.row, bubble.layer);
			bubblesDropping.Add(bubble);
			bubble.DropEndEvent += OnBubbleDropEnded;
		}

		/// <summary>
		/// Unlike a pop, the drop text is placed at the bubble's current world position rather than
		/// its old cell.
		/// </summary>
		protected virtual void OnBubbleDropEnded(IBubble bubble)
		{
			if (BubbleDropEndEvent != null)
			{
				BubbleDropEndEvent(bubble);
			}

			bubble.DropEndEvent -= OnBubbleDropEnded;
			bubblesDropping.Remove(bubble);

			int scoreEarned = CalculateScore(bubble);
			score += scoreEarned;

			if (WillAwardScoreOnBubbleDrop() && scoreEarned > 0)
			{
				SpawnScoreAtPosition(scoreEarned, bubble, false);
			}

			PoolManager.PoolObject(bubble.gameObject);
		}
		#endregion

		#region Launcher Event Handlers
		/// <summary>
		/// Steps run in a fixed order. The bubble is placed, then neighbours react before
		/// activation, then the bubble activates, then neighbours react after activation, then
		/// nearby bubbles jiggle, the drop check runs, and finally every board cell is told of the
		/// landing.
		/// </summary>
		protected virtual void OnBubbleLandedOnBoard(IBubble landedBubble)
		{
			// find an available index
			VectorHex availableIndex;
			bool didFindNearestAvailableIndex = board.GetNearestAvailableIndexFromWorldPoint(landedBubble.gameObject.transform.position, out availableIndex);

			VectorHex[] neighbors = new VectorHex[6];
			if (didFindNearestAvailableIndex)
			{
				// set the cell
				board.SetCell(availableIndex, landedBubble, landedBubble.layer);
			}
			else
			{
				// When no free cell is found, the bubble is still set at the cell under its world
				// position and an error is logged.
				availableIndex = board.GetIndexFromWorldPoint(landedBubble.gameObject.transform.position);
				board.SetCell(availableIndex, landedBubble, landedBubble.layer);

				DebugLogger.LogError("Something went wrong. Couldn't find available index on the board.");
			}

			// The six neighbour positions are computed once and reused by both notification
			// passes.
			landedBubble.Position.GetNeighborsNonAlloc(neighbors);
			foreach (VectorHex index in neighbors)
			{
				if (!board.IsValidGridPosition(index))
				{
					continue;
				}
				List<IBubble> bubblesAtIndex = board.GetCells(index);
				if (bubblesAtIndex != null)
				{
					foreach (IBubble bubble in bubblesAtIndex)
					{
						if (bubble is IHandleBubbleTouchBeforeActivation)
						{
							((IHandleBubbleTouchBeforeActivation)bubble).OnBubbleTouchBeforeActivation(landedBubble);
						}
					}
				}
			}

			// A before-activation handler may already have popped, dropped or scheduled the landed
			// bubble; in that case it is not activated.
			if (!landedBubble.isPopped && !landedBubble.isDropped && !landedBubble.isScheduledToPop)
			{
				landedBubble.Activate();
			}

			foreach (VectorHex index in neighbors)
			{
				if (!board.IsValidGridPosition(index))
				{
					continue;
				}
				List<IBubble> bubblesAtIndex = board.GetCells(index);
				if (bubblesAtIndex != null)
				{
					foreach (IBubble bubble in bubblesAtIndex)
					{
						if (bubble is IHandleBubbleTouchAfterActivation)
						{
							((IHandleBubbleTouchAfterActivation)bubble).OnBubbleTouchAfterActivation(landedBubble);
						}
					}
				}
			}
				
			// jiggle neighbors, otherwise won't see bubble
			IBubble[] bubblesToJiggle = GetBubblesToJiggle(landedBubble.Position);
			foreach (IBubble bubble in bubblesToJiggle)
			{
				StartCoroutine(Jiggle(bubble, landedBubble.gameObject.transform.localPosition));
			}

			if (isDroppingEnabled)
			{
				DropUnanchoredBubbles();
			}

			foreach (IBubble bubble in board.cells)
			{
				IHandleBubbleLanded bubbleLanded = bubble as IHandleBubbleLanded;
				if (bubbleLanded != null)
				{
					bubbleLanded.OnBubbleLanded(landedBubble);
				}
			}
		}

		/// <summary>
		/// Covers cells within two hex steps of origin, skipping origin itself, invalid positions
		/// and bubbles that are popping, dropped or scheduled. The HashSet keeps each bubble once.
		/// </summary>
		protected virtual IBubble[] GetBubblesToJiggle(VectorHex origin)
		{
			HashSet<IBubble> bubblesToJiggle = new HashSet<IBubble>();
			VectorHex[] inRange = origin.GetInRange(2);
			foreach (VectorHex index in inRange)
			{
				if (!board.IsValidGridPosition(index) || index == origin)
				{
					continue;
				}
				List<IBubble> bubbles = board.GetCells(index);
				if (bubbles != null)
				{
					foreach (IBubble bubble in bubbles)
					{
						if (!bubble.isScheduledToPop && !bubble.isPopped && !bubble.isDropped)
						{
							bubblesToJiggle.Add(bubble);
						}
					}
				}
			}

			IBubble[] results = new IBubble[bubblesToJiggle.Count];
			bubblesToJiggle.CopyTo(results, 0);
			return results;
		}

		/// <summary>
		/// The bubble is pushed away from origin by 0.3 cell radii (cellRadius * 2 * 0.15) and then
		/// eased back toward its grid position. Each frame covers deltaTime * 5 of the remaining
		/// gap, about 8% at 60 fps. Once the squared distance falls below 0.00001 it snaps exactly
		/// into place.
		/// </summary>
		IEnumerator Jiggle(IBubble bubble, Vector3 origin)
		{
			jigglingBubbles++;

			// The same exit test runs every frame, so a bubble that starts popping or dropping
			// mid-jiggle is left alone and the counter is still released.
			if (bubble.isDropped || bubble.isPopped || bubble.isScheduledToPop)
			{
				jigglingBubbles--;
				yield break;
			}

			Vector3 direction = (origin - bubble.gameObject.transform.localPosition).normalized;
			bubble.gameObject.transform.localPosition -= direction * board.cellRadius * 2.0f * 0.15f;
			float distanceFromTargetSqr = 0.0f;
			Vector3 target = board.GetLocalPosition(bubble.Position);
			do
			{
				yield return null;

				if (bubble.isDropped || bubble.isPopped || bubble.isScheduledToPop)
				{
					jigglingBubbles--;
					yield break;
				}

				bubble.gameObject.transform.localPosition = Vector3.Lerp(bubble.gameObject.transform.localPosition, target, Time.deltaTime * 5.0f);
				distanceFromTargetSqr = (target - bubble.gameObject.transform.localPosition).sqrMagnitude;
			} while (distanceFromTargetSqr >= 0.00001f);

			bubble.gameObject.transform.localPosition = target;
			jigglingBubbles--;
		}

		/// <summary>
		/// Without a prefab argument the default score text prefab is used, and if that is also
		/// unset nothing is spawned.
		/// </summary>
		protected void SpawnScoreAtPosition(int score, IBubble bubble, bool attachToBoard = true, GameObject prefab = null)
		{
			if (prefab == null)
			{
				prefab = scoreTextEffectPrefab;
			}
			if (prefab == null)
			{
				return;
			}

			GameObject go = PoolManager.GetInstance(prefab);
			IScoreTextEffect scoreTextEffect = go.GetComponent<IScoreTextEffect>();
			if (attachToBoard)
			{
				// Attached texts are parented to the board's bubble container and placed at the
				// bubble's grid cell, so they move with the board.
				go.transform.parent = board.bubbleContainer;

				Vector3 pos = board.GetLocalPosition(bubble.Position);
				go.transform.localPosition = pos;
			}
			else
			{
				go.transform.position = bubble.gameObject.transform.position;
			}

			// The effect is returned to the pool from OnScoreTextEffectFinished when its animation
			// ends.
			scoreTextEffect.AnimationEndEvent += OnScoreTextEffectFinished;
			scoreTextEffect.Play();
			scoreTextEffect.score = score;
		}

		private void OnScoreTextEffectFinished(IScoreTextEffect scoreTextEffect)
		{
			scoreTextEffect.AnimationEndEvent -= OnScoreTextEffectFinished;
			PoolManager.PoolObject((scoreTextEffect as IPoolable).gameObject);
		}
		#endregion

		#endregion
		#region Collision Methods
		/// <summary>
		/// Flood fill from the anchors. A bubble is an anchor if it has isAnchor or sits in
		/// firstRowIndex, and is not scheduled to pop. Every bubble reachable from an anchor
		/// through occupied neighbours is marked anchored, and at the end each bubble left unmarked
		/// and not scheduled to pop is told to Drop.
		/// </summary>
		public void DropUnanchoredBubbles()
		{
			HashSet<IBubble> anchorBubbles = new HashSet<IBubble>();
			IBubble[] bubbles = board.cells;
			// BubbleShooter.BubbleAnchor holds a bubble and whether or not it is anchored
			Dictionary<int, BubbleAnchor> anchored = new Dictionary<int, BubbleAnchor>(bubbles.Length);
			foreach (IBubble bubble in bubbles)
			{
				// Entries are keyed by the grid's flattened column/row/layer index, so neighbours
				// found on the board can be looked up directly.
				int index = BaseGrid<IBubble>.GetOneDimensionalIndex(bubble.col, bubble.row, bubble.layer, board.colCount, board.rowCount);
				anchored.Add(index, new BubbleAnchor(bubble));

				if (bubble.isAnchor || bubble.row == firstRowIndex)
				{
					if (!bubble.isScheduledToPop)
					{
						anchorBubbles.Add(bubble);
					}
				}
			}

			// build a stack of all anchored bubbles
			List<IBubble> stack = new List<IBubble>(anchorBubbles.Count);
			foreach (IBubble anchorBubble in anchorBubbles)
			{
				stack.Add(anchorBubble);
			}

			HashSet<IBubble> stackSet = new HashSet<IBubble>(stack);

			// while anchored bubbles are on the stack
			VectorHex[] neighbors = new VectorHex[6];
			while (stack.Count > 0)
			{
				// pop the stack
				IBubble bubble = stack[0];
				// Items are taken from the front, so despite its name the list is worked as a
				// first-in-first-out queue, a breadth-first search.
				stack.RemoveAt(0);

				stackSet.Remove(bubble);

				// filter the bubbles by their anchor status
				int index = BaseGrid<IBubble>.GetOneDimensionalIndex(bubble.col, bubble.row, bubble.layer, board.colCount, board.rowCount);
				anchored[index].isAnchored = true;
				anchored[index].isVisited = true;

				// push all neighbors to the stack
				bubble.Position.GetNeighborsNonAlloc(neighbors);
				foreach (VectorHex neighbor in neighbors)
				{
					if (!board.IsValidGridPosition(neighbor))
					{
						continue;
					}
					List<IBubble> neighborBubbles = board.GetCells(neighbor);
					if (neighborBubbles == null) continue;

					foreach (IBubble neighborBubble in neighborBubbles)
					{
						if (neighborBubble == null)
						{
							continue;
						}

						// stackSet stops a bubble from being queued twice, and isVisited stops an
						// already processed bubble from being queued again.
						if (stackSet.Contains(neighborBubble))
						{
							continue;
						}

						int neighborIndex = BaseGrid<IBubble>.GetOneDimensionalIndex(neighborBubble.col, neighborBubble.row, neighborBubble.layer, board.colCount, board.rowCount);
						if (anchored[neighborIndex].isVisited)
						{
							continue;
						}

						if (anchored[neighborIndex].bubble.isDropped)
						{
							continue;
						}

						if (anchored[neighborIndex].bubble.isPopped)
						{
							continue;
						}

						// Popped, dropped and scheduled bubbles break the chain. For example, if
						// the only link between a hanging cluster and the ceiling is scheduled to
						// pop, the cluster is never reached and drops.
						if (anchored[neighborIndex].bubble.isScheduledToPop)
						{
							continue;
						}
						stack.Add(neighborBubble);
						stackSet.Add(neighborBubble);
					}
				}
			}

			foreach (KeyValuePair<int, BubbleAnchor> pair in anchored)
			{
				BubbleAnchor bubbleAnchor = pair.Value;
				if (!bubbleAnchor.isAnchored && !bubbleAnchor.bubble.isScheduledToPop)
				{
					bubbleAnchor.bubble.Drop();
				}
			}
		}



		/// <summary>
		/// Skips bubbles already scheduled to pop, dropped or popped, so none is told to Drop
		/// twice.
		/// </summary>
		public void DropAllBubbles()
		{
			IBubble[] bubbles = board.cells;
			foreach (IBubble bubble in bubbles)
			{
				if (bubble != null && !bubble.isScheduledToPop && !bubble.isDropped && !bubble.isPopped)
				{
					bubble.Drop();
				}
			}
		}

		public virtual bool IsGameWon()
		{
			return (board.GetSize() == 0);
		}

		public virtual bool IsGameLost()
		{
			return (bubbleQueue.bubbleCount == 0);
		}
		#endregion

		#region Intro
		/// <summary>
		/// IntroEventStart fires immediately; IntroEvent fires only after the overridable
		/// IntroSequence coroutine finishes.
		/// </summary>
		public void Intro()
		{
			StartCoroutine(IntroRoutine());
		}

		protected virtual IEnumerator IntroSequence()
		{
			yield break;
		}

		private IEnumerator IntroRoutine()
		{
			if (IntroEventStart != null)
			{
				IntroEventStart();
			}
			
			yield return StartCoroutine(IntroSequence());

			if (IntroEvent != null)
			{
				IntroEvent();
			}
		}
		#endregion

		#region Turn Methods
		public virtual void StartTurn()
		{
			StartCoroutine(StartTurnRoutine());
		}

		protected virtual IEnumerator StartTurnSequence()
		{
			yield break;
		}

		/// <summary>
		/// turnCount is incremented after StartTurnSequence completes and before the
		/// IHandleTurnStart bubbles and TurnStartEvent run.
		/// </summary>
		private IEnumerator StartTurnRoutine()
		{
			yield return StartCoroutine(StartTurnSequence());
			turnCount++;

			IBubble[] bubbles = board.cells;
			foreach (IBubble bubble in bubbles)
			{
				if (bubble as IHandleTurnStart != null)
				{
					((IHandleTurnStart)bubble).OnTurnStart();
				}
			}

			if (TurnStartEvent != null)
			{
				TurnStartEvent();
			}
		}

		public virtual void EndTurn()
		{
			StartCoroutine(EndTurnRoutine());
		}

		protected virtual IEnumerator EndTurnSequence()
		{
			yield break;
		}

		private IEnumerator EndTurnRoutine()
		{
			yield return StartCoroutine(EndTurnSequence());

			foreach (IBubble bubble in board.cells)
			{
				if (bubble as IHandleTurnEnd != null)
				{
					((IHandleTurnEnd)bubble).OnTurnEnd();
				}
			}

			if (TurnEndEvent != null)
			{
				TurnEndEvent();
			}
		}
		#endregion

		#region Game Methods
		/// <summary>
		/// The game-over flag and GameOverEvent(true) come only after WinSequence ends.
		/// </summary>
		public void Win()
		{
			inputEnabled = false;
			StartCoroutine(WinRoutine());
		}

		/// <summary>
		/// Every bubble left in the queue is launched as a firework. Each launch lowers
		/// bubbleCount, each firework pop adds score, and the handlers are removed once the
		/// launcher stops playing.
		/// </summary>
		protected virtual IEnumerator WinSequence()
		{
			//First bubble fireworks happens here
			bubbleFireworkLauncher.BubbleLaunchedEvent += OnFireworkBubbleLaunched;
			bubbleFireworkLauncher.BubblePopEndedEvent += OnLaunchedBubblePopEnded;
			bubbleFireworkLauncher.StartBubbleFireworks(bubbleQueue.bubbleCount);
			yield return null; // wait a frame for bubblefireworklauncher so the next check can see that it is playing
			while (bubbleFireworkLauncher.isPlaying)
			{
				yield return null;
			}

			bubbleFireworkLauncher.BubbleLaunchedEvent -= OnFireworkBubbleLaunched;
			bubbleFireworkLauncher.BubblePopEndedEvent -= OnLaunchedBubblePopEnded;
		}

		protected virtual void OnFireworkBubbleLaunched(IBubble launchedBubble)
		{
			bubbleQueue.bubbleCount--;
		}

		/// <summary>
		/// Firework bubbles are pooled here because they never sit on the board, so the board's pop
		/// path does not handle them.
		/// </summary>
		protected virtual void OnLaunchedBubblePopEnded(IBubble launchedBubble)
		{
			int scoreEarned = CalculateScore(launchedBubble);
			score += scoreEarned;

			if (WillAwardScoreOnBubbleFirework() && scoreEarned > 0)
			{
				SpawnScoreAtPosition(scoreEarned, launchedBubble, false);
			}
			PoolManager.PoolObject(launchedBubble.gameObject);
		}

		private IEnumerator WinRoutine()
		{
			yield return StartCoroutine(WinSequence());
			isGameOver = true;

			if (GameOverEvent != null)
			{
				GameOverEvent(true);
			}
		}

		public void Lose()
		{
			inputEnabled = false;
			StartCoroutine(LoseRoutine());
		}

		protected virtual IEnumerator LoseSequence()
		{
			yield break;
		}

		private IEnumerator LoseRoutine()
		{
			yield return StartCoroutine(LoseSequence());
			isGameOver = true;

			if (GameOverEvent != null)
			{
				GameOverEvent(false);
			}
		}

		public void SecondChance()
		{
			StartCoroutine(SecondChanceRoutine());
		}

		/// <summary>
		/// Refills the queue to 5 bubbles and generates new ones until it holds 2 or reaches the
		/// count, stopping if generation fails. The aim line call requires the launcher to be a
		/// ZallaVan.ZallaVanBubbleLauncher.
		/// </summary>
		protected virtual IEnumerator SecondChanceSequence()
		{
			// add more bubbles for the user to have a second chance
			bubbleQueue.bubbleCount = 5;
			while (bubbleQueue.bubbles.Length < 2 && bubbleQueue.bubbles.Length < bubbleQueue.bubbleCount)
			{
				if (bubbleQueue.GenerateNextBubble(false) == false)
				{
					LogIt.Error(this, "Failed to generate a bubble");
					break;
				}
			}
			bubbleQueue.Reposition();

			// set the bubble launcher's launch color
			(bubbleLauncher as ZallaVan.ZallaVanBubbleLauncher).SetBubbleAimLineForBubble(bubbleQueue.activeBubble.bubbleType);
			yield break;
		}

		private IEnumerator SecondChanceRoutine()
		{
			yield return StartCoroutine(SecondChanceSequence());
			isGameOver = false;

			// The counter is reset to a fixed value before the decrement below, discarding however
			// many disable calls were still outstanding.
			m_inputEnabledCounter = 3;

			inputEnabled = true;

			if (SecondChanceEvent != null)
			{
				SecondChanceEvent();
			}
		}
		#endregion

		#region Pause Methods
		/// <summary>
		/// Pausing is ignored while input is disabled or when already paused; Resume likewise acts
		/// only when paused.
		/// </summary>
		public virtual void Pause()
		{
			if (!inputEnabled)
			{
				return;
			}

			if (paused)
			{
				return;
			}

			paused = true;

			if (PauseEvent != null)
			{
				PauseEvent();
			}
		}

		public virtual void Resume()
		{
			if (!paused)
			{
				return;
			}

			paused = false;

			if (ResumeEvent != null)
			{
				ResumeEvent();
			}
		}
		#endregion

		public virtual bool IsCloseToLosing()
		{
			return false;
		}

		#region Monobehaviours
		protected virtual void OnDestroy()
		{
			UnBind();
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Any anchor bubble on the board fixes the ceiling row at 0. Otherwise the first occupied
		/// row becomes the row DropUnanchoredBubbles treats as hanging from the ceiling.
		/// </summary>
		protected virtual void UpdateFirstRowIndex()
		{
			bool anchors = false;
			foreach (IBubble bubble in board.cells)
			{
				if (bubble.isAnchor)
				{
					anchors = true;
					break;
				}
			}

			if (anchors)
			{
				firstRowIndex = 0;
			}
			else
			{
				firstRowIndex = board.firstOccupiedRow;
			}
		}

		/// <summary>
		/// Moves only the ceiling's local y, to the y of column 0 in firstRowIndex; its x and z are
		/// kept.
		/// </summary>
		protected virtual void UpdateCeilingPosition()
		{
			int row = firstRowIndex;
			float localY = board.GetLocalPosition(VectorHex.FromColumnRowCoordinates(0, row)).y;
			Vector3 localPos = board.ceiling.localPosition;
			localPos.y = localY;
			board.ceiling.localPosition = localPos;
		}
		#endregion

		/// <summary>
		/// Per-bubble record used by DropUnanchoredBubbles. isVisited marks a bubble already taken
		/// from the search list, and isAnchored marks one reached from an anchor; both are set
		/// together for the same bubble.
		/// </summary>
		private class BubbleAnchor
		{
			public IBubble bubble;
			public bool isAnchored;
			public bool isVisited;

			public BubbleAnchor(IBubble bubble, bool isAnchored = false, bool isVisited = false)
			{
				this.bubble = bubble;
				this.isAnchored = isAnchored;
				this.isVisited = isVisited;
			}
		}
	}
}
