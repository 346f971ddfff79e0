using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LinqExpression = System.Linq.Expressions.Expression;
using UnityEngine;
using Random = UnityEngine.Random;

namespace QuameVio.BubbleShooter
{
    [SelectionBase]
    public abstract class BaseBubble : MonoBehaviour, IBubble, IPoolable, IHandleOnOffScreen, IGridCell, ISaveable
    {   
        [SerializeField]
        [BitMask(typeof(BubbleColorMask))]
        protected BubbleColorMask m_bubbleColorMask;

        [SerializeField]
        protected bool m_isAnchor;

        /// <summary>
        /// If our bubble is in the process of popping
        /// isScheduledToPop will be true
        /// </summary>
        protected bool m_isScheduledToPop;
        private Coroutine timerCoroutine;

        #region events

        public event Action<IBubble> PopEvent;
        public event Action<IBubble> PopScheduledEvent;

        // Physics
        public Transform artPlacement;
        public AudioClip popSfx;

        private Rigidbody2D m_rigidbody2d;
        private Collider2D m_collider2d;

        public event Action<IBubble> LockEvent;
        public event Action<IBubble> UnlockEvent;

        public event Action<IBubble> DropEvent;

        public event Action<IBubble> PopEndEvent;
        public event Action<IBubble> DropEndEvent;

        public event Action<IBubble> ActivateEvent;

        #endregion
        #region public variables

        [SerializeField]
        private int m_popScore = 25;

        [SerializeField]
        protected GameObject popEffectPrefab;

        [SerializeField]
        protected bool m_skipEffectOnLowEndDevices = true;
        static int m_skipEffectCounter;

        #region drop parameters - only used if this object drops after it's popped

        [Space(10)]
        [Header("Dropping configurations")]
        // destruction
        [SerializeField]
        protected float minHorizontalForce = -100;
        [SerializeField]
        protected float maxHorizontalForce = 100;

        [SerializeField]
        protected float minVerticalForce = -50;
        [SerializeField]
        protected float maxVerticalForce = 50;

        [SerializeField]
        protected float minTorque;
        [SerializeField]
        protected float maxTorque;

        /// <summary>
        /// False, drops out of screen
        /// </summary>
        [Space(10)]
        [SerializeField]
        protected bool popOnTimer = true;

        [Header("If pop on timer is true, use these options")]

        [SerializeField]
        protected float minDropDuration = 1.5f;
        [SerializeField]
        protected float maxDropDuration = 1.5f;

        [Header("If pop on timer is false, use this option")]
        /// <summary>
        /// If popOnTimer is false, then this dropable will continue
        /// falling until it reaches this specific number
        /// </summary>
        [SerializeField]
        protected float popOnYPosition = -3.5f;

        #endregion
        #endregion

        #region protected variables
        private int m_layer;

        /// <summary>
        /// When poppedEvent triggers, the object that invoked the event will have told the popped cell who did it
        /// </summary>
        protected PopCondition m_wasPoppedBy;

        /// <summary>
        /// flag to tell if an object should persistInPool(only initialized to remove run time allocation)
        /// </summary>
        [SerializeField]
        private bool m_shouldPersistInPool;

        /// <summary>
        /// At the beginning of the game, all target bubbles will be added to the board in a dirty fashion
        /// so, the instinct is to dispatch the popEvent, check if a cell is able to pop, and either return to idle or pop
        /// however, no target bubble will know of the next position they're going to pop to
        /// so we'll lock them and if they are unlocked (i.e: they know where they're going), they can pop
        /// </summary>
        protected int m_lockCount;

        #endregion

        //------------------------------------------------------------------------------------------------------------------
        // Properties
        //------------------------------------------------------------------------------------------------------------------

        #region Properties

        public int id { get; protected set; }

        public virtual bool CollisionEnabled { get { return true; } }

        public int row { get; set; }
        public int col { get; set; }

        public VectorHex Position
        {
            get
            {
                return VectorHex.FromColumnRowCoordinates(col, row);
            }

            set
            {
                row = value.row;
                col = value.col;
            }
        }


        /// <summary>
        /// Layer of the bubble
        /// </summary>
        public virtual int layer
        {
            get
            {
                return m_layer;
            }

            protected set
            {
                m_layer = value;
            }
        }

        public PopCondition wasPoppedBy
        {
            get
            {
                return m_wasPoppedBy;
            }

            set
            {
                m_wasPoppedBy = value;
            }
        }

        public Collider2D collider2d
        {
            get
            {
                if (m_collider2d == null && gameObject != null)
                {
                    m_collider2d = GetComponent<Collider2D>();
                }
                return m_collider2d;
            }
        }

        //------------------------------------------------------------------------------------------------------------------
        // IPoolable Members
        //------------------------------------------------------------------------------------------------------------------
        #region IPoolable members

        #region properties

        /// <summary>
        /// Just an alias.
        /// </summary>
        GameObject IBubble.gameObject { get { return base.gameObject; } }

        GameObject IPoolable.gameObject { get { return base.gameObject; } }

        /// <summary>
        /// The bubble's art.
        /// </summary>
        public GameObject bubbleArt { get; protected set; }

        /// <summary>
        /// Returns the prefab from which this instance was instantiated from.
        /// </summary>
        public GameObject prefab { get; set; }

        /// <summary>
        /// Returns whether or not this object should persist in pool when it despawns
        /// </summary>
        public bool shouldPersistInPool
        {
            get { return m_shouldPersistInPool; }
            set { m_shouldPersistInPool = value; }
        }

        #endregion


        #endregion

        #region Properties

        /// <summary>
        /// The GameBoard that holds this Bubble
        /// </summary>
        public IBoard board { get; set; }


        public virtual BubbleColorMask bubbleColorMask
        {
            get
            {
                return m_bubbleColorMask;
            }
            set
            {
                m_bubbleColorMask = value;
            }
        }

        public int bubbleType { get; set; }

        /// <summary>
        /// The anchor is the bubble that started the exploding. In the case that the bubble
        /// is exploding off the first row, the anchor can be thought of as the colored bubble that
        /// torched that invisible row.
        /// </summary>
        public virtual bool isAnchor
        {
            get
            {
                return m_isAnchor;
            }
            set
            {
                m_isAnchor = value;
            }
        }

        /// <summary>
        /// Can be popped by explosions. Its contingent on not locked
        /// </summary>
        public virtual bool isPoppable { get { return m_lockCount <= 0; } }

        /// <summary>
        /// This is the state of a bubble after it's passed the isPoppable check, 
        /// and not yet popped
        /// </summary>
        public bool isScheduledToPop
        {
            get
            {
                return m_isScheduledToPop;
            }
            protected set
            {
                m_isScheduledToPop = value;

                if (!m_isScheduledToPop
                    && timerCoroutine != null)
                {
                    StopCoroutine(timerCoroutine);
                    timerCoroutine = null;
                }
            }
        }

        /// <summary>
        /// Has the bubble been popped and scheduled to be destroyed?
        /// </summary>
        public bool isPopped { get; protected set; }

        /// <summary>
        /// Has the bubble been dropped?
        /// </summary>
        public bool isDropped { get; protected set; }

        /// <summary>
        /// Score worth of the bubble
        /// </summary>
        public virtual int popScore
        {
            get
            {
                return m_popScore;
            }

            protected set
            {
                m_popScore = value;
            }
        }

        #endregion
        #endregion
        //--------------------------------------------------------------------------------------------------------------------
        // Members - Public or Internal
        //--------------------------------------------------------------------------------------------------------------------
        #region public members

        /// <summary>
        /// Called from pop check.
        /// </summary>
        public void SchedulePop(float delay, bool activateUponPop)
        {
            if (isScheduledToPop || isPopped || isDropped) return;

            isScheduledToPop = true;
            timerCoroutine = StartCoroutine(PopCountdownSequence(delay, activateUponPop));
            if (PopScheduledEvent != null)
                PopScheduledEvent(this);
        }

        public virtual void Pop()
        {
            if (isPopped || isDropped) return;

            isScheduledToPop = false;
            isPopped = true;

            if (PopEvent != null)
                PopEvent(this);

            PopSequence();
        }

        public virtual void PopIgnoreDrop()
        {
            //reset drop if it's trying to pop
            isDropped = false;
            Pop();
        }

        protected virtual void PlayPopSfx()
        {
            if(popSfx != null)
            {
                AudioManager.instance.PlaySoundEffect(popSfx);
            }
        }

        public virtual void Drop()
        {
            isScheduledToPop = false;
            isDropped = true;

            if (DropEvent != null)
                DropEvent(this);

            DropSequence();
        }

        public virtual void Activate()
        {
            RaiseActivateEvent();
        }

        protected void RaiseActivateEvent()
        {
            if (ActivateEvent != null)
                ActivateEvent(this);
        }

        public virtual Dictionary<string, object> GetSaveData()
        {
            Dictionary<string, object> saveData = new Dictionary<string, object>();
            Dictionary<string, string> keyToPropertyNameMap = KeyAndPropertyNameMapping();

            foreach (KeyValuePair<string, string> keyValuePair in keyToPropertyNameMap)
            {
                string key = keyValuePair.Key;
                if (!keyToPropertyNameMap.ContainsKey(key))
                {
                    LogIt.Error(this, "Cannot find key: " + key);
                    continue;
                }

                string propertyName = keyValuePair.Value;
                object propertyValue = PropertyHelper.GetPropertyValue(this, propertyName);
                saveData.Add(key, propertyValue);
            }

            return saveData;
        }

        public virtual void Load(Dictionary<string, object> saveData)
        {
            if (saveData == null)
            {
                LogIt.Error(this, "Cannot load a null saveData");
                return;
            }

            Dictionary<string, string> propertyNamesToValueMap = KeyAndPropertyNameMapping();

            foreach (KeyValuePair<string, object> keyValuePair in saveData)
            {
                string key = keyValuePair.Key;
                object propertyValue = keyValuePair.Value;

                if (!propertyNamesToValueMap.ContainsKey(key))
                {
                    continue;   
                }

                string propertyName = propertyNamesToValueMap[key];
                PropertyInfo propertyInfo = GetType().GetProperty(propertyName);
                Type propertyType = propertyInfo.GetValue(this, null).GetType();

                // when bouncing data back and forth from a table's save system
                // it has to be converted, hence the ChangeType()
                if (propertyType.IsEnum)
                {
                    object enumVal = Enum.ToObject(propertyType, propertyValue);
                    propertyInfo.SetValue(this, enumVal, null);
                }
                else
                {
                    propertyInfo.SetValue(this, Convert.ChangeType(propertyValue, propertyType), null);
                }
            }
        }
        /// <summary>
        /// Locks the bubble so that it cannot pop
        /// </summary>
        public void AddLock()
        {
            m_lockCount++;
        }

        /// <summary>
        /// Explicitly removes a pop lock
        /// </summary>
        public void RemoveLock()
        {
            m_lockCount--;

            if (m_lockCount < 0)
            {
                LogIt.Error(this, "m_lock = " + m_lockCount + ". That doesn't seem right.");
            }
        }
        #endregion

        //--------------------------------------------------------------------------------------------------------------------
        // Methods - protected and/or private
        //--------------------------------------------------------------------------------------------------------------------

        #region protected / private methods

        protected virtual Dictionary<string, string> KeyAndPropertyNameMapping()
        {
            return new Dictionary<string, string>
            {
               { "col", PropertyHelper<BaseBubble>.GetProperty(x => x.col).Name },
               { "row", PropertyHelper<BaseBubble>.GetProperty(x => x.row).Name }
           };
        }

        /// <summary>
        /// A series of actions to perform when bubble is popped.
        /// Initially designed to play a sound when popped and allow time for the sound to play before releasing the game object from 
        /// the objects cache manager and destroying the object
        /// </summary>
        IEnumerator PopCountdownSequence(float delay, bool activateUponPop)
        {
            float elapsedTime = 0;
            do
            {
                // One of the reasons why I choose to use time scale instead of just eliminating a bubble completely
                // is because the life system burns life based on length of game. This ensures that the life
                // settings in the game are accurate
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            while (elapsedTime < delay);

            if (activateUponPop)
            {
                Activate();
            }

            /*
            * NOTE: POP should only happen if OnPopLogic doesn't happen before 
            * the coroutine is triggered
            */
            if (!isPopped)
            {
                Pop();
            }
        }

        private void DropSequence()
        {
            StartCoroutine(DropSequenceRoutine());
        }

        protected virtual IEnumerator DropSequenceRoutine()
        {
            if (m_layerBeforeDrop < 0)
            {
                m_layerBeforeDrop = this.gameObject.layer;
            }
            this.gameObject.layer = 10; // drops are handled in layer 10
            Rigidbody2D rb2d = this.gameObject.AddComponent<Rigidbody2D>();
            rb2d.isKinematic = false;
            rb2d.gravityScale = 1;
            rb2d.AddForce(Vector2.right * Random.Range(minHorizontalForce, maxHorizontalForce) + Vector2.up * Random.Range(minVerticalForce, maxVerticalForce));

            float torqueForce = Random.Range(minTorque, maxTorque);
            rb2d.AddTorque(torqueForce);

            if (popOnTimer)
            {
                float elapsedTime = 0;
                float dropDuration = Random.Range(minDropDuration, maxDropDuration);

                while (elapsedTime < dropDuration)
                {
                    elapsedTime += Time.deltaTime;
                    yield return null;
                }
            }
            else
            {
                while (this.gameObject.transform.position.y > popOnYPosition)
                {
                    yield return null;
                }
            }

            Destroy(rb2d);

            yield return StartCoroutine(PopAnimationSequence());
            DispatchDropEndEvent();
        }

        private void PopSequence()
        {
            StartCoroutine(PopSequenceRoutine());
        }

        protected virtual IEnumerator PopSequenceRoutine()
        {
            yield return StartCoroutine(PopAnimationSequence());
            DispatchPopEndEvent();
        }

        protected virtual IEnumerator PopAnimationSequence()
        {
            bool skipEffect = false;
            if (QualitySettingsService.IsLowEndDevice && m_skipEffectOnLowEndDevices)
            {
                m_skipEffectCounter++;
                if (m_skipEffectCounter % 2 == 0)
                {
                    skipEffect = true;
                }
            }

            // I created two different check here, even though they're essentially the same
            // the if instead of instantiating and then deactivating the game object reduces 
            // unnecessary use of resources and minimizes garbage collection
            if (popEffectPrefab == null || skipEffect)
            {
                yield break;
            }

            PlayPopSfx();

            GameObject g = PoolManager.GetInstance(popEffectPrefab);
            g.transform.SetParent(this.gameObject.transform);
            g.transform.localPosition = Vector3.zero;
            g.transform.localScale = Vector3.one;
            g.transform.localRotation = Quaternion.identity;
            if (row != -1 && col != -1 && !isDropped)
            {
                g.transform.parent = board.bubbleContainer;
            }

            ParticleSystem childPs = g.GetComponentInChildren<ParticleSystem>();
            if (childPs != null)
            {
                childPs.Play(true);
            }

            if (collider2d != null)
            {
                collider2d.enabled = false;
            }

            if (bubbleArt != null)
            {
                bubbleArt.SetActive(false);
            }
            // wait for particle effect to play out before pooling effect and destroying the bubble. 
            // Need to null check in case the scene gets unloaded during this time
            while (childPs != null && childPs.isPlaying)
            {
                yield return null;
            }

            PoolManager.PoolObject(g);
        }

        /// <summary>
        /// A bubble pop event to allow the gameboard or other game components to monitor when a bubble pops
        /// </summary>
        protected void DispatchPopEvent()
        {
            if (PopEvent != null)
                PopEvent(this);
        }

        /// <summary>
        /// A safe guard against null bubblePopEndEvent object
        /// </summary>
        protected void DispatchPopEndEvent()
        {
            if (PopEndEvent != null)
                PopEndEvent(this);
        }

        protected void DispatchDropEvent()
        {
            if (DropEvent != null)
                DropEvent(this);
        }

        protected void DispatchDropEndEvent()
        {
            if (DropEndEvent != null)
                DropEndEvent(this);
        }

        /// <summary>
        /// Locks the gameboard from user input
        /// </summary>
        protected void LockBoard()
        {
            if (LockEvent == null)
            {
                LogIt.Error(this, "LockBoard has a null LockEvent");
                return;
            }

            LockEvent(this);
        }

        /// <summary>
        /// unlocks the gameboard from user input
        /// </summary>
        protected void UnlockBoard()
        {
            if (UnlockEvent == null)
            {
                LogIt.Error(this, "UnlockBoard has a null UnlockEvent");
                return;
            }

            UnlockEvent(this);
        }

        // NOTE: If this game ever uses an editor to configure/ customize bubbles
        // we can easily setup different art placements
        protected virtual void SetArt(GameObject artPrefab, Transform artPlacement)
        {
            if (bubbleArt)
            {
                PoolManager.PoolObject(bubbleArt);
                bubbleArt = null;
            }

            if (artPrefab)
            {
                bubbleArt = PoolManager.GetInstance(artPrefab);
                bubbleArt.gameObject.transform.parent = artPlacement;
                bubbleArt.gameObject.transform.localPosition = Vector3.zero;
                bubbleArt.gameObject.transform.localScale = Vector3.one;
                bubbleArt.gameObject.transform.localRotation = Quaternion.identity;
            }
        }

        #endregion

        //------------------------------------------------------------------------------------------------------------------
        // Inherited Methods
        //------------------------------------------------------------------------------------------------------------------
        #region inherited methods
        protected static int lastId = 0;
        private int m_layerBeforeDrop = -1;

        private void Awake()
        {
            OnSpawn();
        }

        #region IPoolable members
        public virtual void OnSpawn()
        {
            board = null;
            isScheduledToPop = false;
            isPopped = false;
            isDropped = false;
            m_lockCount = 0;
            row = -1;
            col = -1;

            if (m_layerBeforeDrop >= 0)
            {
                this.gameObject.layer = m_layerBeforeDrop;
                m_layerBeforeDrop = -1;
            }

            if (collider2d != null)
            {
                collider2d.enabled = true;
            }

            id = lastId++;
            renderers = null;
            animator = null;
        }

        public virtual void OnDespawn()
        {   
            wasPoppedBy = default(PopCondition);
            PopEvent = null;
            PopScheduledEvent = null;
            PopEndEvent = null;
            DropEvent = null;
            DropEndEvent = null;
            ActivateEvent = null;
            LockEvent = null;
            UnlockEvent = null;

            // we want to remove any existing art
            SetArt(null, artPlacement);
        }
        #endregion

        #region IHandleOnOffScreen members

        // disabled animator on hide is true by default since bubbles don't use animation on start
        protected bool disableAnimatorOnHide = true;

        private List<Renderer> m_hiddenRenderers;
        private Animator disabledAnimator;

        private List<Renderer> hiddenRenderers { get { m_hiddenRenderers = m_hiddenRenderers ?? new List<Renderer>(); return m_hiddenRenderers; } }

        public virtual void HandleOnScreenEnter()
        {
            // enable renderers
            foreach (Renderer renderer in hiddenRenderers)
            {
                if (renderer)
                {
                    renderer.enabled = true;
                }
            }
            hiddenRenderers.Clear();

            if (disableAnimatorOnHide && disabledAnimator != null)
            {
                disabledAnimator.enabled = true;
                disabledAnimator = null;
            }
        }

        public virtual void HandleOnScreenExit()
        {
            if (renderers == null)
            {
                renderers = GetComponentsInChildren<Renderer>(true);
            }

            if (animator == null)
            {
                animator = GetComponentInChildren<Animator>();
            }

            // only hide renderers that are on already
            foreach (Renderer renderer in renderers)
            {
                if (!renderer)
                {
                    continue;
                }

                if (renderer.enabled)
                {
                    hiddenRenderers.Add(renderer);
                    renderer.enabled = false;
                }
            }

            // disable animator on despawn if necessary
            if (disableAnimatorOnHide && animator != null)
            {
                animator.enabled = false;
                disabledAnimator = animator;
            }
        }
        #endregion

        Renderer[] renderers;
        Animator animator;

        #endregion
    }
}
