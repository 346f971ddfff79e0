/*
 * Confirm popup that shows one of several serialized icon, title and description sets, chosen by
 * index.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;

public class BoosterFTUEGiftPopup : ConfirmPopup {

    [SerializeField]
    private TextWithFieldLocalizer titleText;
    [SerializeField]
    private TextWithFieldLocalizer descriptionText;
    [Serializable]
    public struct Touple
    {
        public GameObject icon;
        public string title;
        public string description;
    }
    [SerializeField]
    Touple[] sets;
    /// <summary>
    /// Activates only the icon at index and hides the rest, points both localizers at that set's
    /// ids, and pushes a refresh so the new text shows; an index at or past the end of sets leaves
    /// everything unchanged.
    /// </summary>
    public void SwitchContents(int index)
    {
        if (sets.Length > 0 && sets.Length > index)
        {
            for (int i = 0; i < sets.Length; i++)
            {
                if (index == i)
                {
                    sets[i].icon.SetActive(true);
                }
                else {
                    sets[i].icon.SetActive(false);
                }
            }
            titleText.id = sets[index].title;
            titleText.PushRefresh();
            descriptionText.id = sets[index].description;
            descriptionText.PushRefresh();
        }
    }
}
