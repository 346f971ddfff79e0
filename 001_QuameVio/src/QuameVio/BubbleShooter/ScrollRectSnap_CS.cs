using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = BubbleShooter.Debug;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Carousel that snaps the panel to the element nearest the center. It wraps by moving the edge
    /// element to the opposite end of the strip.
    /// </summary>
    public class ScrollRectSnap_CS : MonoBehaviour
    {
        public RectTransform panel;
        public RectTransform[] gridElements;
        public RectTransform center;
        public EventTrigger eventTrigger; //event trigger system.

        /// <summary>
        /// Sized in SetupSnap, which must run before Update reads it.
        /// </summary>
        private float[] distance;
        private bool m_isDragging = false; //if we are dragging or not
        private int bttnDistance; //will hold distance of each bttn
        private int m_currentButtonIndex; //will give us bttn we are closest too
        [SerializeField]
        private Button leftButton; //left bttn
        [SerializeField]
        private Button rightButton; //right bttn

        private bool buttonPressed = false; //if we are using bttn to move
        private bool shouldUpdate;

        [HideInInspector]
        public List<CollectionPage> collectionPages;

        public bool isDragging
        {
            get
            {
                return m_isDragging;
            }
            private set
            {
                m_isDragging = value;
            }
        }

        public int CurrentButtonIndex
        {
            get
            {
                return m_currentButtonIndex;
            }
        }

        private int m_lastWorldToStartOn = -1;
        public int lastWorldToStartOn
        {
            get
            {
                return m_lastWorldToStartOn;
            }
        }

        private Vector2 touchPositionStart = new Vector2(0.0f, 0.0f);   // for limiting one button press per swipe
        private int dragStartIndex; // index selected when the drag began

        public bool isMoving { get; private set; }

        /// <summary>
        /// Negative or too-large indexes both fall back to 0, not to the nearest end.
        /// </summary>
        public void SetWorldToStartOn(int worldToStartOn)
        {
            // clamp up to 0
            if (worldToStartOn < 0)
            {
                worldToStartOn = 0;
            }

            // clamp down to the array length
            if (worldToStartOn >= gridElements.Length)
            {
                worldToStartOn = 0;
            }

            m_lastWorldToStartOn = worldToStartOn;

            buttonPressed = true;       // this will cause us to 'reset' the current grid to the desired index later on
            m_currentButtonIndex = worldToStartOn;
            // The panel restarts at the origin and Update eases it toward the chosen element.
            panel.anchoredPosition = Vector2.zero;
        }

        private void RepositionStartWorld(int worldToStartOn)
        {
            // Lays the strip out so the target element sits at x=0. With 5 elements, spacing 100
            // and target 0, elements 3,4,0,1,2 sit at -200,-100,0,100,200.
            int previousWorldIndex = gridElements.Length / 2;
            float halfScreenWidthInPx = previousWorldIndex * bttnDistance;
            for (int index = 0; index < gridElements.Length; ++index)
            {
                // move the previous world and the world you want to go to, to the left side of the list, and all that in-between worlds will go to the right
                int newIndex = (index + previousWorldIndex - worldToStartOn + gridElements.Length) % gridElements.Length;
                float positionInPx = bttnDistance * newIndex - halfScreenWidthInPx;
                gridElements[index].anchoredPosition = new Vector2(positionInPx, gridElements[index].anchoredPosition.y);
            }
        }

        public void SetupSnap()
        {

            distance = new float[gridElements.Length];
            //gets distance between 0 and 1 bttn for spacing use
            if (bttnDistance == 0)
            {
                // Spacing is measured once from the current and next element and truncated to int.
                // It must be known before RepositionStartWorld uses it.
                bttnDistance = (int)Mathf.Abs(gridElements[m_currentButtonIndex].anchoredPosition.x - gridElements[(m_currentButtonIndex + 1) % gridElements.Length].anchoredPosition.x);
            }
            RepositionStartWorld(m_currentButtonIndex);

            //Add listeners to our EventTrigger system that are linked to our Begin and End Drag functions below
            EventTrigger.Entry bDrag = new EventTrigger.Entry();
            EventTrigger.Entry eDrag = new EventTrigger.Entry();
            bDrag.eventID = EventTriggerType.BeginDrag;
            eDrag.eventID = EventTriggerType.EndDrag;
            bDrag.callback.AddListener((data) => { StartDrag(); });
            eDrag.callback.AddListener((data) => { EndDrag(); });
            // EndSnap removes these by clearing every trigger on this EventTrigger, including any
            // added elsewhere.
            eventTrigger.triggers.Add(bDrag);
            eventTrigger.triggers.Add(eDrag);
            //Add listeners to our left and right bttn click
            leftButton.onClick.AddListener(LeftButtonPressed);
            rightButton.onClick.AddListener(RightButtonPressed);

            shouldUpdate = true;
			isMoving = false;

        }

        public void EndSnap()
        {	// clean up all the stuff that we added in the SetupSnap function, so that this object will not subsequently do anything 
            eventTrigger.triggers.Clear();

            leftButton.onClick.RemoveAllListeners();
            rightButton.onClick.RemoveAllListeners();

            shouldUpdate = false;    // stop doing stuff in the Update() function
        }

        void Update()
        {
            // isMoving is refreshed even when updates are off, because this runs before the early
            // return. The 700 threshold is in anchored units.
            float currentDistance = Mathf.Abs(-gridElements[m_currentButtonIndex].anchoredPosition.x - panel.anchoredPosition.x);
            float epsilon = 700;
            if (currentDistance > epsilon)
            {
                isMoving = true;
            }
            else
            {
                isMoving = false;
            }
            if (!shouldUpdate)
            {
                return;
            }

            //will check which bttn is closest to our center
            for (int i = 0; i < gridElements.Length; i++)
            {
                // Compares world positions. minDistance equals one of these exact values, so the
                // equality test below finds it.
                distance[i] = Mathf.Abs(center.position.x - gridElements[i].transform.position.x);
            }

            float minDistance = Mathf.Min(distance);


            // After a button or swipe move, nearest-element tracking pauses until the next drag
            // starts.
            if (!buttonPressed)
            {
                //will append bttn index to our changeBttn
                for (int i = 0; i < gridElements.Length; i++)
                {
                    if (minDistance == distance[i] && i != m_currentButtonIndex)
                    {
                        ChangeCurrentIndex(i);
                    }
                }
            }

            if (!isDragging)
            {
                // The panel target is the negated element x, which brings that element to the
                // center.
                LerpToBttn(-gridElements[m_currentButtonIndex].anchoredPosition.x);
            }
        }

        private void ChangeCurrentIndex(int newIndex)
        {
            if (newIndex == m_currentButtonIndex)
            {
                return;
            }

            // Scrolling to the left
            if ((newIndex > m_currentButtonIndex) != (gridElements.Length > 2 && Mathf.Abs(newIndex - m_currentButtonIndex) == gridElements.Length - 1))
            {
                // Need to move objects which are positioned to the left over to the right
                RectTransform minRect = gridElements[0];
                for (int i = 1; i < gridElements.Length; ++i)
                {
                    if (minRect.anchoredPosition.x > gridElements[i].anchoredPosition.x)
                    {
                        minRect = gridElements[i];
                    }
                }
                RepositionGridElementToTheRight(minRect);
            }

            // Scrolling to the right
            else
            {
                // Need to move objects which are positioned to the right over to the left
                RectTransform maxRect = gridElements[0];
                for (int i = 1; i < gridElements.Length; ++i)
                {
                    if (maxRect.anchoredPosition.x < gridElements[i].anchoredPosition.x)
                    {
                        maxRect = gridElements[i];
                    }
                }
                RepositionGridElementToTheLeft(maxRect);
            }

            // Wraparound the selected peg index
            if (newIndex < 0)
            {
                m_currentButtonIndex = gridElements.Length - 1;
            }

            else if (newIndex >= gridElements.Length)
            {
                m_currentButtonIndex = 0;
            }

            else
            {
                m_currentButtonIndex = newIndex;
            }
        }

        private void RepositionGridElementToTheRight(RectTransform rectTransform)
        {
            float x = rectTransform.anchoredPosition.x;
            float y = rectTransform.anchoredPosition.y;
            // Shifts by the full strip width. For example, 5 elements at spacing 100 move 500.
            rectTransform.anchoredPosition = new Vector2(x + (gridElements.Length * bttnDistance), y);
        }

        private void RepositionGridElementToTheLeft(RectTransform rectTransform)
        {
            float x = rectTransform.anchoredPosition.x;
            float y = rectTransform.anchoredPosition.y;
            rectTransform.anchoredPosition = new Vector2(x - (gridElements.Length * bttnDistance), y);
        }

        private void LerpToBttn(float position)
        {
            // Exponential easing. At 60 fps, 15 × 1/60 closes about a quarter of the remaining gap
            // each frame.
            float newX = Mathf.Lerp(panel.anchoredPosition.x, position, Time.deltaTime * 15f);
            panel.anchoredPosition = new Vector2(newX, panel.anchoredPosition.y);

            // collectionPages is indexed like gridElements. A page opens once, when the panel is
            // within 10 units and "Open" is not set.
            if (collectionPages != null && collectionPages[m_currentButtonIndex].worldUnlocked && !collectionPages[m_currentButtonIndex].isWorldOpened)
            {
                if (Mathf.Abs(panel.anchoredPosition.x - position) < 10f && !collectionPages[m_currentButtonIndex].suitcaseAnimator.GetBool("Open"))
                {
                    collectionPages[m_currentButtonIndex].SetWorldOpened(true);
                    collectionPages[m_currentButtonIndex].suitcaseAnimator.SetBool("Open", true);
                }
            }
        }

        void StartDrag()//Used by our event trigger component
        {
            isDragging = true;
            buttonPressed = false; //tells us we are no longer using bttns to move
            // Start position for deciding the swipe direction in EndDrag.
            touchPositionStart = Input.touches[0].position; 
            dragStartIndex = m_currentButtonIndex;
        }

        void EndDrag() //Used by our event trigger component
        {
            isDragging = false;
            float currentScrollDistance = 0.0f;
            currentScrollDistance = m_currentButtonIndex == dragStartIndex ? touchPositionStart.x - Input.touches[0].position.x : 0.0f;

            // A nonzero swipe that has not already changed the index moves exactly one slot. A rightward finger
            // move goes to the previous index.
            if (currentScrollDistance < 0.0f)
            {
                LeftButtonPressed();
            }
            else if (currentScrollDistance > 0.0f)
            {
                RightButtonPressed();
            }
            touchPositionStart = Vector2.zero;
        }

        void LeftButtonPressed()
        {
            ChangeCurrentIndex(m_currentButtonIndex - 1);
            // Set after the change so Update's nearest-element pass does not override the snap.
            buttonPressed = true; //tells our change function above that we have pressed a bttn and we need to adjust accordingly
        }

        void RightButtonPressed()
        {
            ChangeCurrentIndex(m_currentButtonIndex + 1);
            buttonPressed = true; //tells our change function above that we have pressed a bttn and we need to adjust accordingly
        }
    }
}
