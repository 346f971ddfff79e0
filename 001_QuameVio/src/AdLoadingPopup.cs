/*
 * Animated popup whose text property reads and writes the text of its serialized label directly.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.BubbleShooter;

public class AdLoadingPopup : AnimatorPopup
{

    [SerializeField]
    Text textLbl;

    public string text
    {
        get
        {
            return textLbl.text;
        }

        set
        {
            textLbl.text = value;
        }
    }
}
