/*
 * A bubble with no behaviour of its own; after base spawn it shows its assigned art, and its
 * isLayer always returns false.
 */
using System.Linq.Expressions;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class UnsupportedBubble : BaseBubble
    {
        public GameObject artPrefab;

        public virtual bool isLayer
        {
            get
            {
                return false;
            }
        }

        public override void OnSpawn()
        {
            base.OnSpawn();

            SetArt(artPrefab, artPlacement);
        }
    }
}
