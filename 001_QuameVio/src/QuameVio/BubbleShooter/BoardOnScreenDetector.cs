/*
 * Tracks which board bubbles lie vertically inside the camera view and tells each one when it
 * crosses in or out. Bubbles that implement IHandleOnOffScreen join the on-screen set when the
 * board raises its add event, and leave both sets on removal. Each LateUpdate tests both sets
 * against the world-space top and bottom of the screen and calls the exit or enter handler.
 * Changed entries are moved between sets only after the loops finish. The screen bounds come from
 * Camera.main and are cached on first use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class BoardOnScreenDetector : MonoBehaviour
    {
        public Board board;

        private HashSet<IHandleOnOffScreen> m_bubblesOnScreen;
        private HashSet<IHandleOnOffScreen> m_bubblesOffScreen;

        private HashSet<IHandleOnOffScreen> bubblesOnScreen
        {
            get
            {
                if (this.m_bubblesOnScreen == null)
                {
                    this.m_bubblesOnScreen = new HashSet<IHandleOnOffScreen>();
                }

                return this.m_bubblesOnScreen;
            }
        }

        private HashSet<IHandleOnOffScreen> bubblesOffScreen
        {
            get
            {
                if (this.m_bubblesOffScreen == null)
                {
                    this.m_bubblesOffScreen = new HashSet<IHandleOnOffScreen>();
                }

                return this.m_bubblesOffScreen;
            }
        }

        /// <summary>
        /// Subscribes in Awake, so board must already be assigned by then. The matching unsubscribe
        /// is in OnDestroy.
        /// </summary>
        private void Awake()
        {
            this.board.BubbleAddedEvent += this.OnBubbleAdded;
            this.board.BubbleRemovedEvent += this.OnBubbleRemoved;
        }

        private void OnBubbleRemoved(IBubble bubble)
        {
            var handleOnOffScreen = bubble as IHandleOnOffScreen;

            if (handleOnOffScreen == null)
            {
                return;
            }

            // A bubble removed while off screen first gets HandleOnScreenEnter, so it leaves the
            // board in its on-screen state.
            if (this.bubblesOffScreen.Contains(handleOnOffScreen))
            {
                handleOnOffScreen.HandleOnScreenEnter();
                this.bubblesOffScreen.Remove(handleOnOffScreen);
            }

            if (this.bubblesOnScreen.Contains(handleOnOffScreen))
            {
                this.bubblesOnScreen.Remove(handleOnOffScreen);
            }
        }

        private void OnBubbleAdded(IBubble bubble)
        {
            var handleOnOffScreen = bubble as IHandleOnOffScreen;

            if (handleOnOffScreen == null)
            {
                return;
            }

            // New bubbles are assumed to be on screen. If one is not, the next LateUpdate calls
            // its exit handler and moves it.
            bubblesOnScreen.Add(handleOnOffScreen);
        }

        private void OnDestroy()
        {
            this.board.BubbleAddedEvent -= this.OnBubbleAdded;
            this.board.BubbleRemovedEvent -= this.OnBubbleRemoved;
        }

        private void LateUpdate()
        {
            // Moves are collected in lists because changing a HashSet while enumerating it throws.
            var offScreenHandlers = new List<IHandleOnOffScreen>();
            var onScreenHandlers = new List<IHandleOnOffScreen>();

            foreach (var handlerOnScreen in this.bubblesOnScreen)
            {
                if (!this.IsOnScreen(handlerOnScreen))
                {
                    handlerOnScreen.HandleOnScreenExit();
                    offScreenHandlers.Add(handlerOnScreen);
                }
            }

            foreach (var handlerOffScreen in this.bubblesOffScreen)
            {
                if (this.IsOnScreen(handlerOffScreen))
                {
                    handlerOffScreen.HandleOnScreenEnter();
                    onScreenHandlers.Add(handlerOffScreen);
                }
            }

            foreach (var handlerOnScreen in offScreenHandlers)
            {
                this.bubblesOffScreen.Add(handlerOnScreen);
                this.bubblesOnScreen.Remove(handlerOnScreen);
            }

            foreach (var handlerOffScreen in onScreenHandlers)
            {
                this.bubblesOnScreen.Add(handlerOffScreen);
                this.bubblesOffScreen.Remove(handlerOffScreen);
            }
        }

        /// <summary>
        /// Cached once, so later camera moves or screen resizes do not change the bounds.
        /// </summary>
        private float? m_topOfScreen;

        private float topOfScreen
        {
            get
            {
                if (!this.m_topOfScreen.HasValue)
                {
                    this.m_topOfScreen = Camera.main.ScreenToWorldPoint(Vector3.up * Screen.height).y;
                }

                return this.m_topOfScreen.Value;
            }
        }

        private float? m_bottomOfScreen;

        private float bottomOfScreen
        {
            get
            {
                if (!this.m_bottomOfScreen.HasValue)
                {
                    // Vector3.zero times the height is still zero, so this is the world y of the
                    // screen's bottom-left pixel.
                    this.m_bottomOfScreen = Camera.main.ScreenToWorldPoint(Vector3.zero * Screen.height).y;
                }

                return this.m_bottomOfScreen.Value;
            }
        }

        private bool IsOnScreen(IHandleOnOffScreen handler)
        {
            // Entries only come from OnBubbleAdded, which received an IBubble, so this cast finds
            // the bubble.
            var bubble = handler as IBubble;

            // The comparisons are strict: a bubble exactly on the top or bottom edge counts as off
            // screen.
            if (bubble.gameObject.transform.position.y < this.topOfScreen &&
                bubble.gameObject.transform.position.y > this.bottomOfScreen)
            {
                return true;
            }

            return false;
        }
    }
}
