/*
 * Draws one marker object for each valid cell of an IBoard, as children of this object, and keeps
 * the markers lined up with the board's bubble container. The prefab alternates by row. Init
 * subscribes to the board's size changes and creates the circles map. Setting isVisible, a size
 * change or a call to Redraw rebuilds the markers, and Clear destroys them. board must be assigned
 * before Init, and Init must run before isVisible or Redraw are used, since both read circles.
 */
using System.Collections.Generic;

namespace QuameVio.BubbleShooter.LevelEditor
{
    public class BoardGridDrawer : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Holds the markers keyed by the index GetOneDimensionalIndex gives for their column and
        /// row, so Clear can find and destroy every one.
        /// </summary>
        protected Dictionary<int, UnityEngine.GameObject> circles;

        public IBoard board = null;
        bool m_isVisible;
        public bool isVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                // Only a real change redraws or clears; assigning the same value again does
                // nothing.
                var prev = m_isVisible;
                m_isVisible = value;

                if (prev != m_isVisible)
                {
                    if (m_isVisible)
                    {
                        Redraw();
                    }
                    else
                    {
                        Clear();
                    }
                }
            }
        }

        public UnityEngine.GameObject circle1Prefab;
        public UnityEngine.GameObject circle2Prefab;

        void OnDestroy()
        {
            UnBind();
        }

        public void Init()
        {
            Bind();

            // The map is created before isVisible is set, because turning visibility on calls
            // Redraw, which clears and fills this map.
            circles = new Dictionary<int, UnityEngine.GameObject>();

            isVisible = true;
            // If isVisible was already true, the setter did nothing, so this call makes sure the
            // grid is drawn either way. Redraw clears first, so calling it a second time does not
            // duplicate markers.
            Redraw();
        }

        protected virtual void Bind()
        {
            board.BoardSizeChanged += OnBoardSizeChanged;
        }

        protected virtual void UnBind()
        {
            if (board != null)
            {
                board.BoardSizeChanged -= OnBoardSizeChanged;
            }
        }

        void LateUpdate()
        {
            // Following the container every frame keeps the child markers over the bubbles when
            // the board moves.
            this.transform.position = board.bubbleContainer.transform.position;
        }

        public virtual void Redraw()
        {
            if (!isVisible)
            {
                return;
            }

            Clear();

            for (int col = 0; col < board.colCount; col++)
            {
                for (int row = 0; row < board.rowCount; row++)
                {
                    var gridPosition = VectorHex.FromColumnRowCoordinates(col, row);

                    if (!board.IsValidGridPosition(gridPosition))
                    {
                        continue;
                    }

                    UnityEngine.GameObject objInstance = null;

                    // Even rows use circle1Prefab and odd rows use circle2Prefab; for example,
                    // rows 0 and 2 get the first and row 1 gets the second.
                    if (row % 2 == 0)
                    {
                        objInstance = UnityEngine.Object.Instantiate(circle1Prefab);
                    }
                    else
                    {
                        objInstance = UnityEngine.Object.Instantiate(circle2Prefab);
                    }

                    var localPosition = board.GetLocalPosition(gridPosition);
                    objInstance.transform.parent = this.transform;
                    // The board's local position is offset by the container's world position; the
                    // cast to Vector2 drops the container's z.
                    objInstance.transform.position = localPosition + (UnityEngine.Vector2)board.bubbleContainer.transform.position;

                    var index = BaseGrid<IBubble>.GetOneDimensionalIndex(col, row, board.colCount);
                    circles.Add(index, objInstance);
                }
            }
        }

        public void Clear()
        {
            foreach (var pair in circles)
            {
                UnityEngine.Object.Destroy(pair.Value);
            }
            circles.Clear();
        }

        void OnBoardSizeChanged(int col, int row)
        {
            Redraw();
        }
    }
}
