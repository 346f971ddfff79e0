/*
 * Confirm popup whose tutorial arrow SetArrowPosition can move under another parent and onto a
 * world position. OnOutroEnd puts the arrow back under the popup before the base outro runs.
 */
namespace QuameVio.BubbleShooter
{
    using UnityEngine;

    public class CollectionFTUEPopup : ConfirmPopup
    {
        [SerializeField]
        private Transform m_tutorialArrowPlacement;

        public void SetArrowPosition(Transform parent, Vector3 worldPosition)
        {
            m_tutorialArrowPlacement.SetParent(parent);
            m_tutorialArrowPlacement.position = worldPosition;
        }

        protected override void OnOutroEnd()
        {
            m_tutorialArrowPlacement.SetParent(transform);
            base.OnOutroEnd();
        }
    }

}
