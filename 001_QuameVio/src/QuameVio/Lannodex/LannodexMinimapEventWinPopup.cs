/*
 * Win popup that counts a bubble total up on a fill meter and a label. PopuplateData must set the
 * total before the intro ends. The intro start clears the display, and the intro end plays a sound
 * and tweens the count from 0 to the total over half a second.
 */
using DG.Tweening;
using QuameVio.BubbleShooter;
using QuameVio.Minimap;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class LannodexMinimapEventWinPopup : ClosePopup
    {
        [SerializeField] private ImageFillMeter m_meterFill;
        [SerializeField] private Text m_bubbleCountText;
        [SerializeField] private AudioClip m_meterFillingSFX;

        private int m_totalBubbles;
        private int m_bubbleFillAmount;

        public void PopuplateData(int totalBubbles)
        {
            m_totalBubbles = totalBubbles;
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            m_bubbleCountText.text = string.Empty;
            m_bubbleFillAmount = 0;
            m_meterFill.SetInitialValue(0f);
            m_meterFill.fillAmount = 0f;
        }

        protected override void OnIntroEnd()
        {
            base.OnIntroEnd();

            if (m_meterFillingSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_meterFillingSFX);
            }

            // Each update sets the fill to count divided by total, so 20 of 40 bubbles gives 0.5,
            // and shows the whole-number count.
            DOTween.To(() => m_bubbleFillAmount, x => m_bubbleFillAmount = x, m_totalBubbles, .5f).OnUpdate(() =>
            {
                m_meterFill.fillAmount = (float)m_bubbleFillAmount / (float)m_totalBubbles;
                m_bubbleCountText.text = m_bubbleFillAmount.ToString();
            });
        }

        protected override void OnOutroStart()
        {
            DOTween.Kill(this, false);
            base.OnOutroStart();
        }
    }
}
