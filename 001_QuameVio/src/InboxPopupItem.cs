/*
 * Holds one selectable inbox row: it wraps a toggle, shows a marker while the toggle is on, puts
 * the sender's name into a localized message, cross-fades its avatar picture and plays an exit
 * animation on request.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Frameworks.Localization;

public class InboxPopupItem : MonoBehaviour 
{
	/* Public Properties */
	public Toggle toggle { get { return m_toggle; }}

	/* Inspector Assigned - Serialized Private Properties */
    [SerializeField] private RawImage m_rawImage;
    [SerializeField] private Texture2D m_defaultImage;
    [SerializeField] private Toggle m_toggle;
    [SerializeField] private GameObject m_toggleSelectedObj;
	[SerializeField] private Animator m_animator;
	[SerializeField] private TextWithFieldLocalizer m_messageLocalizer;

	/* Unity Monobehaviours */
	void OnEnable()
	{
		// Paired with the removal in OnDisable, so the marker handler is registered once per
		// enable.
		toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    void OnDisable()
    {
  		toggle.onValueChanged.RemoveListener(OnToggleChanged);
    }

    /* Public Methods */
    public void SetName(string name)
    {
    	if(m_messageLocalizer)
    	{
    		// The name goes into field 0 of the localized message; with no localizer assigned, the
    		// call does nothing.
    		m_messageLocalizer.SetField(0, name);
    	}
    }

    public void SetToggle(bool enable)
    {
    	m_toggle.isOn = enable;
    }

    public void SetImage(Texture2D texture)
    {
		// Passing the texture already shown starts no fade, and null falls back to the default
		// image.
		if(m_rawImage.texture == texture)
		{
			return;
		}

		if(texture == null)
		{
			StartCoroutine(FadeOutAndIn(m_defaultImage));
			return;
		}

		StartCoroutine(FadeOutAndIn(texture));
	}

	/// <summary>
	/// Fades the image out, swaps the texture while it is hidden, then fades it back in, taking
	/// 0.25 s for each half; unscaled time keeps the fade running when the time scale is zero.
	/// </summary>
	private IEnumerator FadeOutAndIn(Texture2D newImage)
	{
		float elapsedTime = 0;
		float duration = .25f;

		// Fade out
		while(elapsedTime < duration)
		{
			elapsedTime += Time.unscaledDeltaTime;

			Color newColor = m_rawImage.color;
			newColor.a = Interpolate.Linear(1, -1, elapsedTime, duration);
			m_rawImage.color = newColor;

			yield return null;
		}

		m_rawImage.texture = newImage;
		elapsedTime = 0;

		// Fade in
		while(elapsedTime < duration)
		{
			elapsedTime += Time.unscaledDeltaTime;

			Color newColor = m_rawImage.color;
			newColor.a = Interpolate.Linear(0, 1, elapsedTime, duration);
			m_rawImage.color = newColor;

			yield return null;
		}
	}

	private void OnToggleChanged(bool isOn)
	{
		if(m_toggleSelectedObj != null)
		{
			m_toggleSelectedObj.SetActive(isOn);
		}
	}

	/* Public Methods */
	public void PlayExitAnimation()
	{
		// Only fires the animator trigger; the row object is not removed here.
		m_animator.SetTrigger("Play");
	}
}
