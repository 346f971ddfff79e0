/*
 * A BuddyAnimation whose Update only runs the base behaviour.
 */
using UnityEngine;
using SmoothMoves;

namespace QuameVio.ZallaVan
{
    public class StellaController : BuddyAnimation
    {

        protected override void Update()
        {
            base.Update();
        }
    }
}
