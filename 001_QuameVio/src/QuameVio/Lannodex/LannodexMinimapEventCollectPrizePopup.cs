/*
 * Collect-prize popup that takes all its behaviour unchanged from ClosePopup.
 */
using UnityEngine;
using QuameVio.BubbleShooter;
using QuameVio.Minimap;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventCollectPrizePopup : ClosePopup
    {
    }
}
