using System.Collections;
using QuameVio.Minimap;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The View for the Minimap controls while on any other (generally meta-game) screen.
/// </summary>
public class MinimapMetaView : QuameVio.Windowing.BaseView<IMinimapMetaViewModel>
{
	#region Serialized Fields
	[SerializeField] private RectTransform m_minimapHudButtonParent;
	[SerializeField] private Text m_timeRemainingText;
	[SerializeField] private Button m_goToMinimapButton;
	#endregion

	#region Unity Life Cycle Methods

	private bool m_hasStarted;

	/// <summary>
	/// Polls the view model every 0.2 s instead of waiting for property notifications, so the
	/// countdown text keeps ticking. Unity stops a Start coroutine when the object is deactivated,
	/// so OnEnable starts it again on re-enable.
	/// </summary>
	private IEnumerator Start()
	{
		m_hasStarted = true;
		while (gameObject != null && gameObject.activeInHierarchy)
		{
			RefreshView();
			yield return new WaitForSeconds(0.2f);
		}
	}

	private void OnEnable()
	{
		m_goToMinimapButton.onClick.AddListener(HandleGoToMinimapButtonClicked);
		if (m_hasStarted)
		{
			StartCoroutine(Start());
		}
	}

	private void HandleGoToMinimapButtonClicked()
	{
		ViewModel.GoToMinimapScene();
		Sony.Analytics.SwrveNamedEvent("CruiseShip_button", null);
		Sony.Analytics.Basic_Event("cruiseShip_button");
		return;
	}

	private void OnDisable()
	{
		// The button reference may already be destroyed during teardown, so removal is guarded
		// here but adding in OnEnable is not.
		if (m_goToMinimapButton != null)
		{
			m_goToMinimapButton.onClick.RemoveListener(HandleGoToMinimapButtonClicked);
		}
		return;
	}

	#endregion

	#region RefreshView
	protected override void RefreshView()
	{
		// A null ViewModel hides the HUD button and clears the timer text, so the view can refresh
		// before its view model is assigned.
		m_minimapHudButtonParent.gameObject.SetActive(ViewModel != null && ViewModel.HudIsVisible);
		m_timeRemainingText.text = ViewModel == null ? string.Empty : ViewModel.TimerString;

		return;
	}

	protected override void RefreshProperty(string key)
	{
		RefreshView();
		return;
	}
	#endregion
}
