using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Generic component to be used to define a level.
    /// </summary>
    public abstract class BaseGame : MonoBehaviour
    {
        [SerializeField]
        protected string worldMapSceneName = "WorldMap";

        protected BubbleShooter bubbleShooter;
        protected BaseGameplayHUD gameplayHud;

        protected PopupService popupService;

        private Camera uiCamera;

        /// <summary>
        /// Used to instantiate and setup the bubble shooter.
        /// <remarks>Use generics to return a more specific bubble shooter instance to this component!</remarks>
        /// </summary>
        /// <returns></returns>
        protected abstract BubbleShooter InitializeBubbleShooter();

        /// <summary>
        /// Used to instantiate and setup the gameplay HUD.
        /// <remarks>Use generics to return a more specific HUD instance to this component!</remarks>
        /// </summary>
        /// <returns></returns>
        protected abstract BaseGameplayHUD InitializeHUD();

        public abstract void StartGame();

        /// <summary>
        /// Initialize must run before Bind because Bind subscribes to the shooter and HUD that
        /// Initialize creates.
        /// </summary>
        public virtual void Init(PopupService popupService, Camera uiCamera)
        {
            this.popupService = popupService;
            this.uiCamera = uiCamera;

            Initialize();
            Bind();
        }

        protected virtual void Initialize()
        {
            bubbleShooter = InitializeBubbleShooter();

            gameplayHud = InitializeHUD();
            // Init needs the shooter already built, since the HUD reads its star scores and
            // subscribes to its score event.
            gameplayHud.Init(uiCamera, bubbleShooter);
        }

        protected virtual void Bind()
        {
            bubbleShooter.GameOverEvent += OnBubbleShooterGameOver;

            gameplayHud.PauseButtonClickEvent += OnHudPauseButtonClicked;

            popupService.PopupIntroStartEvent += OnPopupIntroStarted;
            popupService.PopupOutroStartEvent += OnPopupOutroStarted;
        }

        protected virtual void Unbind()
        {
            bubbleShooter.GameOverEvent -= OnBubbleShooterGameOver;

            gameplayHud.PauseButtonClickEvent -= OnHudPauseButtonClicked;

            popupService.PopupIntroStartEvent -= OnPopupIntroStarted;
            popupService.PopupOutroStartEvent -= OnPopupOutroStarted;
        }

        /// <summary>
        /// Any popup opening freezes play and the HUD until that popup starts to close.
        /// </summary>
        private void OnPopupIntroStarted(IPopup popup)
        {
            bubbleShooter.Pause();
            gameplayHud.interactable = false;
        }

        private void OnPopupOutroStarted(IPopup popup)
        {
            bubbleShooter.Resume();
            gameplayHud.interactable = true;
        }

        /// <summary>
        /// Replays the active level scene
        /// </summary>
        protected virtual void Replay()
        {
            BaseGameInitializer.PlayLevel(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }

        protected virtual void Pause()
        {
        }

        protected abstract void Win();

        protected abstract void Lose();

        protected virtual void GoToWorldMap()
        {
            LoadingScreen.LoadLevel(worldMapSceneName);
        }

        /// <summary>
        /// Unbind has no null checks, so destroying this before Init has run throws.
        /// </summary>
        protected virtual void OnDestroy()
        {
            Unbind();
        }

        private void OnBubbleShooterGameOver(bool didWin)
        {
            if (didWin)
            {
                Win();
            }
            else
            {
                Lose();
            }
        }

        private void OnHudPauseButtonClicked()
        {
            Pause();
        }

        protected virtual void Update()
        {
        }
    }
}
