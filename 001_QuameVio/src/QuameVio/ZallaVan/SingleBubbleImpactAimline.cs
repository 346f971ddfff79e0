/*
 * Marks only the impact cell with the empty art, and draws a red debug line in the Scene view from
 * the impact point that stays for five seconds.
 */
using QuameVio.BubbleShooter;
using UnityEngine;

namespace QuameVio.ZallaVan
{
    public class SingleBubbleImpactAimline : IImpactAimline
    {
        [SerializeField]
        private BubbleArtPoolable m_impactEmptyArtwork;

        protected override void DoDrawImpactAimline(BubbleLauncher bubbleLauncher, Vector2[] aimLinePoints, Vector2 impactWorldPoint, VectorHex impactBoardLocation)
        {
            Debug.DrawLine(impactWorldPoint, impactWorldPoint - Vector2.down, Color.red, 5.0f);

            CreateBubbleOverlayObject(m_impactEmptyArtwork, impactBoardLocation, bubbleLauncher.board);
        }

        protected override void DoClearImpactAimline(BubbleLauncher bubbleLauncher)
        {

        }
    }
}
