/*
 * Keeps one persistent manager that loads popup prefabs from Resources by config key, caches the
 * instances, and opens or closes them one at a time. Public open and close calls enqueue a
 * PopupCommand and start a single coroutine that drains the queue, one frame apart. Each open or
 * close flips the popup's isOn flag and polls until its IntroEndEvent or OutroEndEvent fires
 * before moving on. The last entry of m_popupStack is the active popup, and closing it reopens the
 * one beneath. A shared scrim follows each popup's config, and scene loads and unloads cache or
 * reset popups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuameVio.Popups
{
    /// <summary>
    /// Handles the global opening, closing, and caching of popups
    /// </summary>
    public class NewPopupService : MonoBehaviour, IPopupService
    {
        /// <summary>
        /// Configs are looked up by Key with a linear scan that returns the first match, so a
        /// duplicated Key shadows later entries. Each config also supplies Cache, CacheOnScenes,
        /// ResourcePath, HideDim and DestroyOnHide.
        /// </summary>
        [SerializeField] List<PopupConfig> m_popupConfigs;
        /// <summary>
        /// Must carry an IPopup component; otherwise InstantiateScrim returns null and no scrim is
        /// shown.
        /// </summary>
        [SerializeField] GameObject m_dimPopupPrefab;
        [SerializeField] AudioClip m_genericPopupOpenSFX;
        [SerializeField] AudioClip m_genericPopupCloseSFX;
        /// <summary>
        /// Optional. When it is set, Awake instantiates it under m_loadingIndicatorAttachParent, so
        /// that parent must also be assigned.
        /// </summary>
        [SerializeField] GameObject m_loadingIndicatorObject;
        [SerializeField] Transform m_loadingIndicatorAttachParent;
        /// <summary>
        /// Parent for popups and the scrim; the attachPoint property falls back to this object's
        /// own transform when it is unset.
        /// </summary>
        [SerializeField] Transform m_attachPoint;
        [SerializeField] Camera m_popupCamera;
        /// <summary>
        /// Taken from the indicator's children in Awake; while it is null, LoadingIndicatorVisible
        /// reads false and ignores writes.
        /// </summary>
        Animator loadingAnimator;

        IPopup m_scrim;

        /// <summary>
        /// Ordered back to front, with the last entry as activePopup. OpenAndGoToFrontOfQueue
        /// appends here as soon as it is called, while the other commands change the stack only
        /// when their queued command runs; ResetPopups clears it.
        /// </summary>
        List<IPopup> m_popupStack;
        /// <summary>
        /// Drained front to back by ProcessCommandsRoutine, one command at a time.
        /// </summary>
        Queue<PopupCommand> m_popupCommandQueue;
        /// <summary>
        /// Keyed by config Key; GetPopupKey does the reverse lookup by scanning the values.
        /// </summary>
        Dictionary<string, IPopup> m_instantiatedPopups;
        /// <summary>
        /// Frame number of the last accepted public command. A second command in the same frame
        /// only logs a warning and is still queued.
        /// </summary>
        int lastFrameCommandAccepted = -1;
        /// <summary>
        /// True while the drain coroutine runs, so ProcessCommands starts no second one.
        /// ResetPopups clears it by hand because StopAllCoroutines ends the routine before it can
        /// reset the flag itself.
        /// </summary>
        bool _isProcessingCommands;

        /// <summary>
        /// Runs once before the first scene loads: loads the prefab named PopupService from
        /// Resources and instantiates it. An existing Instance is only logged, and the new copy
        /// still replaces it.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void CreateInstance()
        {
            if (Instance != null)
            {
                LogIt.Error(nameof(NewPopupService), "Instance already exists");
            }

            NewPopupService service = Resources.Load<NewPopupService>("PopupService");
            if (service == null)
            {
                LogIt.Error(nameof(NewPopupService), "Unable to load prefab at PopupService");
                return;
            }

            // The copy's Awake marks it DontDestroyOnLoad, so the service outlives scene changes.
            Instance = Instantiate(service);
            if (Instance == null)
            {
                LogIt.Error(nameof(NewPopupService), "null Instance");
                return;
            }
        }

        public static IPopupService Instance { get; private set; }
        /// <summary>
        /// Mirrors the IsOn bool parameter of the indicator's animator, so reading it returns the
        /// last requested state rather than what the animation currently shows.
        /// </summary>
        public bool LoadingIndicatorVisible
        {
            get
            {
                if (loadingAnimator == null) return false;
                return loadingAnimator.GetBool("IsOn");
            }
            set
            {
                if (loadingAnimator == null) return;
                loadingAnimator.SetBool("IsOn", value);
            }
        }

        #region Unity
        void Awake()
        {
            DontDestroyOnLoad(gameObject);

            // Collections are created here because OnEnable subscribes to scene events right after
            // Awake, and the public calls and scene handlers read them.
            m_instantiatedPopups = new Dictionary<string, IPopup>();
            m_popupCommandQueue = new Queue<PopupCommand>();
            m_popupStack = new List<IPopup>();
            if(m_loadingIndicatorObject == null)
            {
                LogIt.Warn(this, "Missing a loading indicator!");
            }
            else
            {
                var indicator = GameObject.Instantiate(m_loadingIndicatorObject, m_loadingIndicatorAttachParent.position, m_loadingIndicatorAttachParent.rotation, m_loadingIndicatorAttachParent);
                loadingAnimator = indicator.GetComponentInChildren<Animator>();
                LoadingIndicatorVisible = false;
                loadingAnimator.enabled = true;
            }
        }

        void Start()
        {
            // Caches popups for the scene already active when the service starts; later loads go
            // through HandleSceneLoaded. A repeat for the same scene reuses the instances that
            // GetPopup already holds.
            Scene activeScene = SceneManager.GetActiveScene();
            CachePopups(activeScene);
        }


        void OnEnable()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneLoaded += HandleSceneLoaded;

            SceneManager.sceneUnloaded -= HandleSceneUnloaded;
            SceneManager.sceneUnloaded += HandleSceneUnloaded;
        }

        void OnDisable()
        {
            SceneManager.sceneLoaded -= HandleSceneLoaded;
            SceneManager.sceneUnloaded -= HandleSceneUnloaded;
        }
        #endregion

        #region Event Handlers
        void HandlePreloadLevelEvent() => ResetPopups();
        /// <summary>
        /// Unloading a scene resets every cached popup and empties the stack and queue; loading one
        /// pre-instantiates the popups configured for it.
        /// </summary>
        void HandleSceneUnloaded(Scene arg0) => ResetPopups();
        void HandleSceneLoaded(Scene loadedScene, LoadSceneMode loadMoad) => CachePopups(loadedScene);

        /// <summary>
        /// Pre-instantiates each config marked Cache so that opening it later skips the Resources
        /// load. Example: a CacheOnScenes list holding Menu caches the popup when Menu loads but
        /// not when Game loads. A null or empty list caches it in every scene, and an empty scene
        /// name matches no list entry.
        /// </summary>
        void CachePopups(Scene loadedScene)
        {
            if (m_popupConfigs == null)
            {
                LogIt.Error(this, "null m_popupConfigs");
                return;
            }

            string sceneName = loadedScene.name;
            if (string.IsNullOrEmpty(sceneName))
            {
                LogIt.Error(this, "Unexpected empty scene name");
            }

            string log = "Seconds to cache popups:";
            for (var i = 0; i < m_popupConfigs.Count; i++)
            {
                var config = m_popupConfigs[i];
                if (!config.Cache) continue;

                // If CacheOnScenes is populated, then we only cache popups that contain a matching scene name.
                // If CacheOnScenes is empty, then we cache all popups regardless of scene.
                bool shouldCache = config.CacheOnScenes == null
                                || config.CacheOnScenes.Count <= 0
                                || (!String.IsNullOrEmpty(sceneName) && config.CacheOnScenes.Contains(sceneName));

                if (shouldCache)
                {
                    float startTime = Time.realtimeSinceStartup;
                    // GetPopup returns the existing instance for the key, so caching again on a
                    // later scene creates no duplicate.
                    var popup = GetPopup<IPopup>(config.Key);
                    float elapsedTime = Time.realtimeSinceStartup - startTime;

                    log += $"\n{config.Key}: {elapsedTime}";
                }
            }
        }
        #endregion

        #region Popup API
        /// <summary>
        /// Closes the most recently opened popup
        /// </summary>
        /// <param name="popup"></param>
        public void ClosePopup(IPopup popup)
        {
            if (popup == null)
            {
                LogIt.Error(this, $"Cannot close a null popup.");
                return;
            }

            if (lastFrameCommandAccepted >= Time.frameCount)
            {
                LogIt.Warn(this, "PopupService received two commands in the same frame");
            }

            lastFrameCommandAccepted = Time.frameCount;

            // A popup missing from the stack is only logged. Its queued close still plays the
            // outro and deactivates it, then logs that the stack removal failed.
            if (!m_popupStack.Contains(popup))
            {
                LogIt.Error(this, $"ClosePopup cannot find {popup} in the stack.");
            }

            var command = new PopupCommand(popup, PopupAction.Close);
            m_popupCommandQueue.Enqueue(command);
            LogIt.Garth(this, $"Queued command to close popup {popup}. There are {m_popupCommandQueue.Count} commands in queue. IsProcessing: {_isProcessingCommands}");

            if (m_popupCommandQueue.Count > 0)
            {
                foreach (var c in m_popupCommandQueue)
                {
                    LogIt.Garth(this, $"Command {c} is in the queue.");
                }
            }
            // Starts draining unless a drain is already running, in which case that drain picks
            // this command up.
            ProcessCommands();
        }

        /// <summary>
        /// Use this to instantiate your popup and set its ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="popupKey"></param>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public IPopupView<T> GetPopupView<T>(string popupKey, T viewModel) where T : IViewModel
        {
            // Gets the cached popup for the key or instantiates it, then casts it to the view for
            // T. The view model is set on the shared cached instance, so a later call with the
            // same key replaces it. Null is returned if the key is unknown or the popup is not an
            // IPopupView<T>.
            var popup = GetPopup<IPopup>(popupKey);
            var popupView = popup as IPopupView<T>;
            if (popupView == null)
            {
                LogIt.Error(this, $"Unable to find a PopupView with popupKey {popupKey} with ViewModel {viewModel}");
                return null;
            }

            popupView.ViewModel = viewModel;
            return popupView;
        }
        #endregion

        #region Coroutines
        void ProcessCommands()
        {
            // StartCoroutine runs the routine up to its first yield immediately. The flag is
            // therefore already true when this returns, and a second call in the same frame only
            // adds to the queue.
            if (_isProcessingCommands) return;
            StartCoroutine(ProcessCommandsRoutine());
        }

        IEnumerator ProcessCommandsRoutine()
        {
            if(_isProcessingCommands)
            {
                LogIt.Error(this, "Why are we starting another ProcessCommandsRoutine when one should already be running?");
                yield break;
            }

            _isProcessingCommands = true;
            // Count is rechecked on each pass, so commands queued while one runs join this drain.
            // A CloseAllReset command empties the queue, which normally ends the loop.
            while (m_popupCommandQueue.Count > 0)
            {
                // Waits for the whole command, including its transitions, then one more frame
                // before starting the next.
                yield return StartCoroutine(ProcessSingleCommandRoutine(m_popupCommandQueue.Dequeue()));
                yield return null;
            }

            _isProcessingCommands = false;
        }

        IEnumerator ProcessSingleCommandRoutine(PopupCommand popupCommand)
        {
            IPopup popup = popupCommand.Popup;
            // Only CloseAllReset may carry a null popup, because it closes whatever is on the
            // stack.
            if (popup == null && popupCommand.Action != PopupAction.CloseAllReset)
            {
                LogIt.Error(this, "Cannot process command with a null popup.");
                yield break;
            }

            switch (popupCommand.Action)
            {
                case PopupAction.Close:
                    yield return StartCoroutine(ProcessCloseCommandRoutine(popup));
                    break;
                case PopupAction.CloseAllReset:
                    yield return StartCoroutine(ProcessCloseAllResetCommandRoutine());
                    break;
                case PopupAction.OpenAndCloseOthers:
                    yield return StartCoroutine(ProcessOpenAndCloseOthersCommandRoutine(popup));
                    break;
                case PopupAction.OpenAndPutOnTopOfStack:
                    yield return StartCoroutine(ProcessOpenAndPutOnTopOfStackCommandRoutine(popup));
                    break;
                case PopupAction.Unknown:
                default:
                    LogIt.Error(this, $"Cannot process action {popupCommand.Action} for popup {popupCommand.Popup}");
                    break;
            }
        }

        /// <summary>
        /// Reopens a popup already on the stack, as happens after the popup above it closes. It
        /// moves the popup to the end of the list, activates it, waits a frame, and then sets isOn
        /// and waits for IntroEndEvent before making it interactable. A popup that is not on the
        /// stack goes to the put-on-top routine instead.
        /// </summary>
        IEnumerator ProcessOpenRoutine(IPopup popup)
        {
            // this means that the popup was not moved to front of queue correctly
            if (m_popupStack.Count <= 0 || !m_popupStack.Contains(popup))
            {
                LogIt.Error(this, "Don't use ProcessOpenRoutine if the popup isn't on the stack");
                yield return StartCoroutine(ProcessOpenAndPutOnTopOfStackCommandRoutine(popup));
                yield break;
            }

            if (m_popupStack.Remove(popup))
            {
                m_popupStack.Add(popup);
            }

            if (popup.isOn || popup.isTransitioningIn || popup.isTransitioningOut || popup.gameObjectActive)
            {
                LogIt.Warn(this, $"{Time.frameCount} Opening popup {popup} but it already appears to be open. isOn: {popup.isOn}, isTransitioningIn: {popup.isTransitioningIn}, isTransitioningOut: {popup.isTransitioningOut}, gameObjectActive: {popup.gameObjectActive}");
            }

            LogIt.Garth(this, $"Activating popup {popup.gameObject.name} then waiting a frame to turn it on.");
            popup.gameObjectActive = true;
            // Applies this popup's scrim setting as soon as it is active, and again once its intro
            // ends.
            ShowScrimIfNeeded(popup);

            // wait for popup to get enabled before turning it on
            yield return null;
            // If isOn already reads true after the frame, there is no intro wait and the popup
            // goes straight to interactable.
            if (!popup.isOn)
            {
                if (popup.isTransitioningOut)
                {
                    LogIt.Error(this, $"ERROR:::How did we try to open a popup while it is closing?");
                }
                bool transitionInCompleted = false;
                Action<IPopup> handleTransitionDone = (transitionedPopup) =>
                {
                    transitionInCompleted = true;
                };
                popup.IntroEndEvent -= handleTransitionDone;
                // The handler is attached before isOn is set, so an IntroEndEvent raised inside
                // the setter is still caught. The popup must raise the event at some point, or
                // this loop and every command behind it wait indefinitely.
                popup.IntroEndEvent += handleTransitionDone;

                popup.isOn = true;

                while (!transitionInCompleted)
                {
                    yield return null;
                }

                popup.IntroEndEvent -= handleTransitionDone;
            }

            LogIt.Garth(this, $"Popup {popup.gameObject.name} has finished it's transition in. Setting interactable to true");
            popup.interactable = true;
            ShowScrimIfNeeded(popup);

            yield return null;
        }

        /// <summary>
        /// Opens a popup and makes it the top of the stack. If OpenAndGoToFrontOfQueue already
        /// pushed it, the popup below is closed with keepOnStack so it stays underneath. Example:
        /// with A open, OpenAndGoToFrontOfQueue(B) gives [A, B]; A plays its outro but stays at
        /// index 0, and closing B later reopens A.
        /// </summary>
        IEnumerator ProcessOpenAndPutOnTopOfStackCommandRoutine(IPopup popup)
        {
            yield return null;

            if (popup == null)
            {
                LogIt.Error(this, "Cannot open null popup");
                yield break;
            }

            if (m_popupStack.Count > 0)
            {
                // make sure that the popup wasn't previously in this place on the stack
                // This shouldn't happen and we should never reach this case.
                if (m_popupStack.Contains(popup) && m_popupStack[m_popupStack.Count - 1] != popup)
                {
                    LogIt.Error(this, $"Double adding popup {popup.gameObject.name} to the stack.");
                }

                // safety check for popups being opened out of order
                LogIt.Garth(this, $"Checking to see if we need to close an existing popup.");
                // Only the popup directly below is closed, and only when this popup is already on
                // top with at least one other popup beneath it.
                if (m_popupStack.Count >= 2 && (m_popupStack[m_popupStack.Count - 1] == popup))
                {
                    IPopup previousPopup = m_popupStack[m_popupStack.Count - 2];
                    if (previousPopup != popup)
                    {
                        yield return StartCoroutine(ProcessCloseCommandRoutine(previousPopup, true));
                    }
                    else
                    {
                        LogIt.Garth(this, $"PreviousPopup is the same as the popup we are trying to open.");
                    }
                }
                else
                {
                    LogIt.Garth(this, $"No, not enough popups or the popup we are opening isn't on top of the stack. count: {m_popupStack.Count}; Top of stack: {m_popupStack[m_popupStack.Count - 1]}, popup: {popup}");
                }
            }

            // A popup that is already open, active or transitioning makes this return early with
            // only a warning, and the stack is left as it stands.
            if (popup.isOn || popup.isTransitioningIn || popup.isTransitioningOut || popup.gameObjectActive)
            {
                LogIt.Warn(this, $"{Time.frameCount} Opening popup {popup} but it already appears to be open. isOn: {popup.isOn}, isTransitioningIn: {popup.isTransitioningIn}, isTransitioningOut: {popup.isTransitioningOut}, gameObjectActive: {popup.gameObjectActive}");
                yield break;
            }


            // A popup elsewhere in the stack moves to the top, a popup absent from the stack is
            // appended, and a popup already on top stays where it is. Example: opening B on [A, B,
            // C] gives [A, C, B].
            if (m_popupStack.Count > 0 && m_popupStack.Contains(popup) && m_popupStack[m_popupStack.Count - 1] != popup)
            {
                // sanity check to make sure that we don't have a popup twice on the stack
                if(m_popupStack.Remove(popup))
                {
                    LogIt.Error(this, "how are we opening a popup already on the stack?");
                }
                // Otherwise, go ahead and add it back to the top of the stack
                LogIt.Garth(this, $"Adding {popup.gameObject.name} to the stack");
                m_popupStack.Add(popup);
            }
            else if(m_popupStack.Count <= 0 || m_popupStack[m_popupStack.Count - 1] != popup)
            {
                m_popupStack.Add(popup);
            }

            // Before turning on popups, ensure that the manager is set
            ShowScrimIfNeeded(popup);
            popup.gameObjectActive = true;

            // wait for popup to get enabled before turning it on
            yield return null;
            // Same intro wait as in ProcessOpenRoutine: the IntroEndEvent handler is attached
            // before isOn is set, and the loop polls once per frame until the event fires.
            if (!popup.isOn)
            {
                if (popup.isTransitioningOut)
                {
                    LogIt.Error(this, $"ERROR:::How did we try to open a popup while it is closing?");
                }
                bool transitionInCompleted = false;
                Action<IPopup> handleTransitionDone = (transitionedPopup) =>
                {
                    transitionInCompleted = true;
                };
                popup.IntroEndEvent -= handleTransitionDone;
                popup.IntroEndEvent += handleTransitionDone;
                popup.isOn = true;

                while (!transitionInCompleted)
                {
                    yield return null;
                }

                popup.IntroEndEvent -= handleTransitionDone;
            }

            // The popup becomes interactable only after its intro, and the scrim is applied again
            // from this popup's config.
            popup.interactable = true;
            ShowScrimIfNeeded(popup);

            yield return null;
        }


        /// <summary>
        /// Turns the scrim on only when this popup has a config and that config's HideDim is false.
        /// A popup with no config, such as one missing from the cache, turns the scrim off.
        /// </summary>
        void ShowScrimIfNeeded(IPopup popup)
        {
            var popupConfig = GetPopupConfig(popup);
            if (!popupConfig.HasValue)
            {
                LogIt.Error(this, "can't find config for popup");
            }

            var shouldDisplayScrim = popupConfig.HasValue && !popupConfig.Value.HideDim;
            ShowScrim(shouldDisplayScrim);
        }

        /// <summary>
        /// Creates the scrim the first time it is asked to show; a hide request before any scrim
        /// exists does nothing. Otherwise the scrim, which is itself an IPopup, is switched by its
        /// isOn flag and is not awaited here.
        /// </summary>
        void ShowScrim(bool scrimOn)
        {
            // this could mean that a popup called ShowScrim(false) and then ShowScrim(true)
            // before the transition out of that popup got called. 
            if (!scrimOn && m_scrim == null)
            {
                return;
            }

            // Re-instantiate the scrim if we deleted it when "ShowScrim(false)" was called previously
            if (m_scrim == null)
            {
                m_scrim = InstantiateScrim();
                if (m_scrim == null)
                {
                    return;
                }
            }

            m_scrim.isOn = scrimOn;
        }

        /// <summary>
        /// Returns null when the dim prefab has no IPopup component, and ShowScrim then tries again
        /// on the next show request.
        /// </summary>
        IPopup InstantiateScrim()
        {
            // create the scrim
            bool valid = m_dimPopupPrefab.GetComponent<IPopup>() != null;
            if (!valid)
            {
                LogIt.Error(this, "not going to instantiate scrim because it is not a popup.");
                return null;
            }
            GameObject scrimGO = GameObject.Instantiate(m_dimPopupPrefab, attachPoint);
            scrimGO.transform.localPosition = Vector3.zero;
            scrimGO.transform.localScale = Vector3.one;
            // As first sibling, the scrim comes before the popups under the same parent, so in a
            // UI hierarchy it draws behind them.
            scrimGO.transform.SetAsFirstSibling();
            scrimGO.SetLayerForChildren(gameObject.layer, false);
            return scrimGO.GetComponent<IPopup>();
        }

        /// <summary>
        /// Null when the popup is not in m_instantiatedPopups, because its config is found through
        /// its cache key.
        /// </summary>
        PopupConfig? GetPopupConfig(IPopup popup)
        {
            string key = GetPopupKey(popup);
            return GetPopupConfig(key);
        }

        string GetPopupKey(IPopup popup)
        {
            if (popup == null)
            {
                LogIt.Error(this, "cannot get Popupkey of null.");
                return null;
            }

            // Linear scan over the cache comparing by reference; the cost grows with the number of
            // instantiated popups.
            foreach (var popupPair in m_instantiatedPopups)
            {
                if (popupPair.Value == popup)
                {
                    return popupPair.Key;
                }
            }
            LogIt.Error(this, "Could not find popup");
            return null;
        }

        /// <summary>
        /// Closes every popup on the stack, then opens the given popup on top of the stack
        /// </summary>
        /// <param name="popup"></param>
        IEnumerator ProcessOpenAndCloseOthersCommandRoutine(IPopup popup)
        {
            // Closes from the top down. Each close pops the top and reopens the popup below, which
            // the next pass then closes. Example: for [A, B] it closes B, briefly reopens A,
            // closes A, then opens the target.
            while (m_popupStack.Count > 0)
            {
                yield return ProcessCloseCommandRoutine(m_popupStack[m_popupStack.Count - 1]);
                yield return null;
            }

            // The stack is empty here, so the put-on-top routine skips closing a previous popup
            // and simply appends this one.
            yield return ProcessOpenAndPutOnTopOfStackCommandRoutine(popup);
        }

        IEnumerator ProcessCloseAllResetCommandRoutine()
        {
            while (m_popupStack.Count > 0)
            {
                yield return ProcessCloseCommandRoutine(m_popupStack[m_popupStack.Count - 1]);
                yield return null;
            }

            // Clearing the queue drops any commands queued during the closing, and the drain loop
            // then finds the queue empty and stops.
            m_popupCommandQueue.Clear();
        }

        /// <summary>
        /// Plays a popup's outro and hides it. With keepOnStack false it also pops the popup from
        /// the stack, destroys it if its config has DestroyOnHide, and then reopens the new top or,
        /// if the stack is empty, hides the scrim.
        /// </summary>
        IEnumerator ProcessCloseCommandRoutine(IPopup popup, bool keepOnStack = false)
        {
            // Only logged; a popup that is not on still gets deactivated below.
            if (!popup.isOn || popup.isTransitioningOut || popup.isTransitioningIn)
            {
                LogIt.Error(this, $"Popup {popup.gameObject.name} is trying to close when it's already doing stuff. popup.isOn: {popup.isOn}, popup.isTransistioningOUt: {popup.isTransitioningOut}, popup.isTransitioningIn: {popup.isTransitioningIn}");
            }

            popup.interactable = false;
            if (popup.isOn)
            {
                if (popup.isTransitioningIn)
                {
                    LogIt.Error(this, $"ERROR:::How did we try to close a popup while it is opening?");
                }
                bool transitionOutCompleted = false;
                Action<IPopup> handleOutroTransitionDone = (transitionedPopup) =>
                {
                    transitionOutCompleted = true;
                };
                popup.OutroEndEvent -= handleOutroTransitionDone;
                // The handler is attached before isOn is cleared, so an OutroEndEvent raised
                // inside the setter is still caught. The popup must raise the event or the queue
                // stalls here.
                popup.OutroEndEvent += handleOutroTransitionDone;

                popup.isOn = false;
                while (!transitionOutCompleted)
                {
                    yield return null;
                }

                popup.OutroEndEvent -= handleOutroTransitionDone;

                // The scrim is dropped after each outro; when a popup below reopens,
                // ProcessOpenRoutine turns it back on from that popup's config.
                ShowScrim(false);
            }

            popup.gameObjectActive = false;
            // Resetting localPosition returns the hidden popup to the attach point for its next
            // open.
            popup.gameObject.transform.localPosition = Vector3.zero;

            yield return null;
            if (!keepOnStack)
            {
                // remove it from the stack
                for (int i = m_popupStack.Count - 1; i >= 0; i--)
                {
                    if (m_popupStack[i] == popup)
                    {
                        m_popupStack.RemoveAt(i);

                        // caching
                        PopupConfig? config = GetPopupConfig(popup);
                        // Config and key are both read before the cache entry is removed, because
                        // both lookups go through m_instantiatedPopups. After removal, the next
                        // GetPopup for this key loads a fresh instance.
                        bool destroyPopup = config.HasValue && config.Value.DestroyOnHide;
                        if (destroyPopup)
                        {
                            string popupKey = GetPopupKey(popup);
                            m_instantiatedPopups.Remove(popupKey);
                            GameObject.Destroy(popup.gameObject);
                        }

                        if (m_popupStack.Count > 0)
                        {
                            var popupOnStack = m_popupStack[m_popupStack.Count - 1];
                            LogIt.Garth(this, $"Opening {popupOnStack} because it was the top thing on the stack after closing {popup}");
                            yield return null;
                            yield return StartCoroutine(ProcessOpenRoutine(popupOnStack));
                        }
                        else
                        {
                            ShowScrim(false);
                        }

                        yield break;
                    }
                }
                // Reached when keepOnStack is false and the popup was not on the stack; by this
                // point it has already been hidden.
                LogIt.Error(this, $"Unable to remove popup {popup} from the stack.");
            }
        }
        #endregion

        #region IPopupService
        /// <summary>
        /// Top of the stack, or null when the stack is empty. After OpenAndGoToFrontOfQueue this is
        /// the new popup as soon as it is queued, before its intro has run.
        /// </summary>
        public IPopup activePopup
        {
            get
            {
                if (m_popupStack == null || m_popupStack.Count <= 0)
                {
                    return null;
                }
                return m_popupStack[m_popupStack.Count - 1];
            }
        }

        /// <summary>
        /// Use GetPopupView if you are trying to instantiate a View with a ViewModel
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="popupKey"></param>
        /// <returns></returns>
        public T GetPopup<T>(string popupKey) where T : class, IPopup
        {
            // Returns the cached instance when it is a T; a cached entry that is not a T is
            // dropped and a new instance is loaded. Otherwise it loads the prefab at ResourcePath,
            // checks that it has a T, instantiates it under attachPoint, caches it, and leaves it
            // off and inactive.
            if (string.IsNullOrEmpty(popupKey))
            {
                LogIt.Error(this, "Missing popupKey");
                return null;
            }

            IPopup popup = null;
            if (m_instantiatedPopups.TryGetValue(popupKey, out popup))
            {
                T typedPopup = popup as T;
                if (typedPopup == null)
                {
                    LogIt.Error(this, "Expected instantiated popup but got null");
                    m_instantiatedPopups.Remove(popupKey);
                }
                else
                {
                    return typedPopup;
                }
            }

            PopupConfig? popupConfig = GetPopupConfig(popupKey);
            if (!popupConfig.HasValue)
            {
                LogIt.Error(this, $"Cannot find PopupConfig for {popupKey}");
                return null;
            }

            GameObject anythingPrefab = null;
            try
            {
                anythingPrefab = Resources.Load<GameObject>(popupConfig.Value.ResourcePath);
            }
            catch (Exception ex)
            {
                LogIt.Error(this, $"Received {ex}: {ex.Message}");
                return null;
            }


            if (anythingPrefab == null)
            {
                // On failure, loads the path without a type only to report in the log what kind of
                // asset is there.
                var anythingType = Resources.Load(popupConfig.Value.ResourcePath);
                string anyType = anythingType == null ? "null" : anythingType.GetType().ToString();
                LogIt.Error(this, $"unable it instantiate {popupKey} from {popupConfig.Value.ResourcePath} . anythingType: {anyType}");
                return null;
            }

            // The prefab is checked for T before instantiating, so a wrong prefab leaves no stray
            // object behind.
            var typedPrefab = anythingPrefab.GetComponent<T>();
            if (typedPrefab == null)
            {
                LogIt.Error(this, $"Cannot find type {typeof(T)} at {popupConfig.Value.ResourcePath}");
                return null;
            }

            GameObject anythingInstantiated = GameObject.Instantiate(anythingPrefab, attachPoint.position, attachPoint.rotation, attachPoint);
            if (anythingInstantiated == null)
            {
                LogIt.Error(this, $"Error instantiating {popupKey}");
                return null;
            }

            T typedInstantiated = anythingInstantiated.GetComponent<T>();
            if (typedInstantiated == null)
            {
                LogIt.Error(this, "Missing component");
                GameObject.Destroy(anythingInstantiated);
                return null;
            }

            anythingInstantiated.transform.localPosition = Vector3.zero;
            anythingInstantiated.transform.localScale = Vector3.one;
            anythingInstantiated.SetLayerForChildren(gameObject.layer, true);

            // UI popups also get their anchored position zeroed so they sit on the attach point's
            // anchor.
            RectTransform rectTransform = anythingInstantiated.transform as RectTransform;
            if (rectTransform != null)
            {
                rectTransform.anchoredPosition = Vector2.zero;
            }

            m_instantiatedPopups[popupKey] = typedInstantiated;

            // every popup should be off when it is first instantiated
            typedInstantiated.isOn = false;
            typedInstantiated.gameObjectActive = false;

            return typedInstantiated;
        }



        PopupConfig? GetPopupConfig(string popupKey)
        {
            // Returns the first config whose Key equals popupKey, as a copy of the struct. Returns
            // null when the key is null or empty, the list is missing, or nothing matches.
            if (string.IsNullOrEmpty(popupKey))
            {
                LogIt.Error(this, "Cannot get popup config for a null or empty popupKey");
                return null;
            }

            if (m_popupConfigs == null)
            {
                LogIt.Error(this, "null m_popupConfigs");
                return null;
            }

            for (var i = 0; i < m_popupConfigs.Count; i++)
            {
                if (m_popupConfigs[i].Key == popupKey)
                {
                    return m_popupConfigs[i];
                }
            }

            LogIt.Error(this, $"Could not find popup config for {popupKey}");
            return null;
        }

        public void OpenAndCloseOthers(IPopup popup)
        {
            // Unlike OpenAndGoToFrontOfQueue, this leaves the stack untouched until the command
            // runs, and then every popup on it is closed first.
            if (popup == null)
            {
                LogIt.Error(this, $"Cannot close a null popup.");
                return;
            }

            // A popup already on top is only logged; the command is still queued and will close
            // that popup and open it again.
            if (m_popupStack.Count > 0 && m_popupStack[m_popupStack.Count - 1] == popup)
            {
                LogIt.Error(this, $"Why are we trying to open a popup {popup.gameObject.name} that is already open?");
            }

            if (lastFrameCommandAccepted >= Time.frameCount)
            {
                LogIt.Warn(this, $"{Time.frameCount} PopupService received an OpenAndCloseOthers({popup}) command even though another command was received in the same frame.");
                if (m_popupCommandQueue.Count > 0)
                {
                    foreach (var c in m_popupCommandQueue)
                    {
                        LogIt.Garth(this, $"Command {c} is in the queue.");
                    }
                }
            }

            lastFrameCommandAccepted = Time.frameCount;
            var command = new PopupCommand(popup, PopupAction.OpenAndCloseOthers);
            m_popupCommandQueue.Enqueue(command);

            ProcessCommands();
        }

        public bool isTransitioning { get; private set; }

        public void CloseAllPopups()
        {
            // Queues a close of every popup on the stack. Commands queued ahead of it still run
            // first, and commands queued while it runs are cleared when it finishes.
            if (lastFrameCommandAccepted >= Time.frameCount)
            {
                LogIt.Warn(this, "PopupService received two commands in the same frame");
            }

            lastFrameCommandAccepted = Time.frameCount;
            var command = new PopupCommand(null, PopupAction.CloseAllReset);
            m_popupCommandQueue.Enqueue(command);

            ProcessCommands();
        }

        /// <summary>
        /// Resets the popup system. Useful in a reset scene where we are not showing popups.
        /// </summary>
        public void ResetPopups()
        {
            // Aborts any running drain or transition wait at once. Popups stay instantiated and
            // cached, and only their state is reset.
            StopAllCoroutines();

            // Go through every popup and reset them
            foreach (var popup in m_instantiatedPopups.Values)
            {
                popup.interactable = false;
                popup.isOn = false;
                popup.ClearListeners();
                popup.gameObjectActive = false;
                popup.ResetPopup();
            }
            m_popupStack.Clear();
            _isProcessingCommands = false;
            m_popupCommandQueue.Clear();

            ShowScrim(false);
        }

        /// <summary>
        /// Pushes the popup to the top of the stack right away, removing any earlier entry, then
        /// queues OpenAndPutOnTopOfStack. That routine closes the popup beneath but keeps it on the
        /// stack, so it reopens when this one closes.
        /// </summary>
        public void OpenAndGoToFrontOfQueue(IPopup popup)
        {
            if (popup == null)
            {
                LogIt.Error(this, $"Cannot close a null popup.");
                return;
            }

            if (lastFrameCommandAccepted >= Time.frameCount)
            {
                LogIt.Warn(this, "PopupService received two commands in the same frame");
            }

            lastFrameCommandAccepted = Time.frameCount;

            LogIt.Garth(this, $"OpenAndGoToFrontOfQueue {popup} . The stack currently has {m_popupStack.Count} popups on it before adding this popup.");
            bool alreadyOnStack = m_popupStack.Remove(popup);
            if (alreadyOnStack)
            {
                LogIt.Error(this, $"Unexpected {popup} already on the stack when attempting to open.");
            }

            m_popupStack.Add(popup);

            var command = new PopupCommand(popup, PopupAction.OpenAndPutOnTopOfStack);
            m_popupCommandQueue.Enqueue(command);

            ProcessCommands();
        }
        #endregion

        public Transform attachPoint => m_attachPoint == null ? transform : m_attachPoint;
        public Camera PopupupCamera => m_popupCamera;

        #region IPopupRepository
        /// <summary>
        /// One key per config in list order, duplicates included; an empty array when no list is
        /// assigned.
        /// </summary>
        public string[] GetKeys()
        {
            if (m_popupConfigs == null)
            {
                return new string[0];
            }

            var keys = new string[m_popupConfigs.Count];
            for (var i = 0; i < m_popupConfigs.Count; i++)
            {
                keys[i] = m_popupConfigs[i].Key;
            }
            return keys;
        }
        #endregion
    }
}
