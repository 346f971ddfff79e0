/*
 * Confirm-cancel popup with an extra retry button whose clicks raise RetryEvent; the listener is
 * attached after the base enable and removed before the base disable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

public class BonusModeHintPopup : ConfirmCancelPopup
{
    [SerializeField]
    Button retryButton;

    public event Action RetryEvent;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (retryButton)
        {
            retryButton.onClick.AddListener(OnRetryClicked);
        }
    }

    protected override void OnDisable()
    {
        if (retryButton)
        {
            retryButton.onClick.RemoveListener(OnRetryClicked);
        }

        base.OnDisable();
    }

    /// <summary>
    /// Virtual so subclasses can extend retry handling; with no subscribers a click does nothing.
    /// </summary>
    protected virtual void OnRetryClicked()
    {
        if (RetryEvent != null)
        {
            RetryEvent();
        }
    }
}
