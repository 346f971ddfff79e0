/*
 * Declares a popup that adds nothing to LevelInfoPopup.
 */
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class TreasureHuntPrepopup : LevelInfoPopup
    {
    }
}
