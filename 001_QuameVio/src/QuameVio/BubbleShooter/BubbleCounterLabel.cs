/*
 * Shows a BubbleQueue's remaining bubble count, or an infinity symbol when the queue is infinite.
 * Start sets the first display. While the component is enabled, it listens to the queue's count
 * change event and pushes each new count to the text and to an integer animator parameter.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.BubbleShooter
{
    public class BubbleCounterLabel : MonoBehaviour
    {
        [SerializeField] private BubbleQueue bubbleQueue;
        [SerializeField] private Text countText;
        [SerializeField] private GameObject infinitySymbol;
        [SerializeField] private Animator bubbleCountAnimator;
        [SerializeField] private string countParameter;

        private int m_bubbleCount;

        public int bubbleCount
        {
            get { return this.m_bubbleCount; }
            // The text and the animator parameter are updated together on every set.
            set
            {
                this.m_bubbleCount = value;
                this.countText.text = string.Empty + this.m_bubbleCount;
                this.bubbleCountAnimator.SetInteger(this.countParameter, this.m_bubbleCount);
            }
        }

        private void Start()
        {
            // Replaces the serialized reference with the first Text found on this object or its
            // children.
            this.countText = this.GetComponentInChildren<Text>();
            this.countText.text = string.Empty + this.bubbleQueue.bubbleCount;

            if (this.bubbleQueue.isBubbleInfinite)
            {
                this.countText.text = string.Empty;
                this.infinitySymbol.SetActive(true);
            }
            else
            {
                this.bubbleCount = this.bubbleQueue.bubbleCount;
            }
        }

        private void OnEnable()
        {
            if (this.bubbleQueue)
            {
                this.bubbleQueue.BubbleCountChangeEvent += this.OnBubbleCountChanged;
            }
        }

        private void OnDisable()
        {
            if (this.bubbleQueue)
            {
                this.bubbleQueue.BubbleCountChangeEvent -= this.OnBubbleCountChanged;
            }
        }

        private void OnBubbleCountChanged(int newAmount)
        {
            // For an infinite queue, count changes are ignored, so the text stays empty and the
            // infinity symbol stays shown.
            if (this.bubbleQueue.isBubbleInfinite)
            {
                return;
            }

            this.bubbleCount = newAmount;
        }
    }
}
