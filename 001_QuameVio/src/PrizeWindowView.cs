/*
 * Shows and hides a prize window by turning clicks into toggle requests on its view model, and
 * plays animator triggers when the model's visibility changes. Clicks come from two places. One is
 * the toggle button, which is wired only while the view is enabled. The other is any left mouse
 * press in Update that lands outside this view's canvas while the window is open. The view model
 * flips its visibility at most once per frame. RefreshView compares the model's flag with a cached
 * copy, so the animator fires only on real changes.
 */
using QuameVio.Minimap;
using QuameVio.Windowing;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PrizeWindowView : BaseView<IPrizeWindowViewModel>
{
    [SerializeField] private PrizeWindowViewModel m_viewModel;
    [SerializeField] private Button m_toggleButton;
    [SerializeField] private EventSystem m_uiEventSystem;
    [SerializeField] private Animator m_prizeWindowAnimator;
    [SerializeField] private Graphic[] m_prizeWindowGraphics;
    private bool m_prizeWindowIsVisible;
    private Canvas m_parentCanvas;
    private void Awake()
    {
        // The serialized view model is bound here, before OnEnable, so clicks that arrive later
        // have a model to toggle.
        ViewModel = m_viewModel;
        m_parentCanvas = GetComponentInParent<Canvas>();
    }
    private void OnEnable()
    {
        if(m_toggleButton == null)
        {
            LogIt.Warn(this, "null m_toggleButton");
        }
        else
        {
            m_toggleButton.onClick.AddListener(HandleToggleButtonClicked);
        }
    }

    private void OnDisable()
    {
        if(m_toggleButton != null)
        {
            m_toggleButton.onClick.RemoveListener(HandleToggleButtonClicked);
        }
    }

    private void Update()
    {
        if(!Input.GetMouseButtonDown(0))
        {
            return;
        }

        if(ViewModel != null && ViewModel.IsPrizeWindowVisible)
        {
            // The selection is read from the EventSystem, so a click that leaves nothing selected
            // counts as clicking nothing and closes the window.
            GameObject clickedObject = m_uiEventSystem.currentSelectedGameObject;
            Graphic clickedUiGraphic = clickedObject == null ? null : clickedObject.GetComponent<Graphic>();
            bool clickedNothing = clickedUiGraphic == null;
            // A graphic on another canvas also counts as outside; only graphics on this view's
            // parent canvas keep the window open.
            bool clickedParentCanvas = clickedNothing == false && clickedUiGraphic.canvas == m_parentCanvas;

            if(clickedNothing || !clickedParentCanvas)
            {
                LogIt.Garth(this, "Togging because clickedUiGraphic is null or it's canvas does not match m_parentCanvas. clickedNothing: " + clickedNothing + ", clickedParentCanvas: " + clickedParentCanvas);
                ViewModel.TogglePrizeWindow();
            }
        }
    }
    private void HandleToggleButtonClicked()
    {
        if(ViewModel != null)
        {
            ViewModel.TogglePrizeWindow();
        }
    }

    protected override void RefreshView()
    {
        if(ViewModel == null)
        {
            return;
        }

        // Keep it cheap.
        if (ViewModel.IsPrizeWindowVisible != m_prizeWindowIsVisible)
        {
            // Example: with the cache false and the model true, the "Pressed" trigger is set once;
            // later refreshes with both true do nothing.
            m_prizeWindowIsVisible = ViewModel.IsPrizeWindowVisible;
            string animationState = m_prizeWindowIsVisible ? "Pressed" : "Normal";
            m_prizeWindowAnimator.SetTrigger(animationState);
        }
    }

    /// <summary>
    /// Every property key refreshes the whole view, which stays cheap because RefreshView only acts
    /// when visibility changes.
    /// </summary>
    protected override void RefreshProperty(string key) { RefreshView(); }

}
