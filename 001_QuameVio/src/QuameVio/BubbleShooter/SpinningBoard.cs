/*
 * A Board whose columns wrap around horizontally, shifted by spinOffsetX. Local x positions are
 * offset and then wrapped into [0, maxX), where maxX is the x of the last column in row 0 plus
 * cellRadius, cached on first use. The reverse mapping subtracts the offset before wrapping.
 * Changing the offset repositions the bubbles, and once Init has run, the A and D keys shift it by
 * 3 units per second.
 */
using UnityEngine;

namespace QuameVio.BubbleShooter
{
    public class SpinningBoard : Board
    {
        private float m_spinOffsetX;

        public float spinOffsetX
        {
            get { return this.m_spinOffsetX; }
            set
            {
                var oldValue = this.m_spinOffsetX;

                this.m_spinOffsetX = value;

                // Bubbles are repositioned only when the value actually changes.
                if (oldValue != this.m_spinOffsetX)
                {
                    this.RepositionBubbles();
                }
            }
        }

        private float? cachedMaxX = null;

        private bool inited;

        public override void Init()
        {
            base.Init();

            this.inited = true;
        }

        public override bool IsValidGridPosition(VectorHex position)
        {
            // Only the column range and a non-negative row are checked; there is no upper row
            // limit.
            if (position.col < 0 ||
                position.row < 0 ||
                position.col >= colCount)
            {
                return false;
            }

            return true;
        }

        public override Vector2 GetLocalPosition(VectorHex pos)
        {
            if (!this.cachedMaxX.HasValue)
            {
                this.cachedMaxX = this.cachedMaxX ??
                                  base.GetLocalPosition(VectorHex.FromColumnRowCoordinates(this.colCount - 1, 0)).x +
                                  cellRadius;
            }

            var localPosition = base.GetLocalPosition(pos);

            localPosition.x += this.spinOffsetX;
            // C# % keeps the sign of the left operand, so negative results need maxX added. For
            // example, with maxX 10, an x of -3 gives -3 % 10 = -3, which becomes 7.
            localPosition.x %= this.cachedMaxX.Value;

            if (localPosition.x < 0)
            {
                localPosition.x += this.cachedMaxX.Value;
            }

            return localPosition;
        }

        public override VectorHex GetIndexFromLocalPoint(Vector2 localPosition)
        {
            if (!this.cachedMaxX.HasValue)
            {
                this.cachedMaxX = this.cachedMaxX ??
                                  base.GetLocalPosition(VectorHex.FromColumnRowCoordinates(this.colCount - 1, 0)).x +
                                  cellRadius;
            }

            // The inverse of GetLocalPosition: it removes the offset and wraps before the base
            // lookup.
            localPosition.x -= this.spinOffsetX;
            localPosition.x %= this.cachedMaxX.Value;

            if (localPosition.x < 0)
            {
                localPosition.x += this.cachedMaxX.Value;
            }

            return base.GetIndexFromLocalPoint(localPosition);
        }

        /// <summary>
        /// Wraps neighbour columns around the board. With colCount 8, column -1 gives -1 % 8 = -1
        /// and becomes 7, and column 8 becomes 0. The length check only logs, and the method
        /// carries on.
        /// </summary>
        public void GetNeighborIndices(VectorHex position, VectorHex[] output)
        {
            if (output == null || output.Length != 6)
            {
                LogIt.Error(this, "GetNeighbotIndices expected a VectorHex[] of length 6");
            }

            position.GetNeighborsNonAlloc(output);

            for (int i = 0; i < output.Length; i++)
            {
                var vectorHex = output[i];

                vectorHex = VectorHex.FromColumnRowCoordinates(vectorHex.col % colCount, vectorHex.row);

                if (vectorHex.col < 0)
                {
                    vectorHex = VectorHex.FromColumnRowCoordinates(vectorHex.col + colCount, vectorHex.row);
                }

                output[i] = vectorHex;
            }
        }

        private void Update()
        {
            // Keyboard spinning is ignored until Init has run.
            if (!this.inited)
            {
                return;
            }

            if (Input.GetKey(KeyCode.A))
            {
                this.spinOffsetX -= Time.deltaTime * 3;
            }
            if (Input.GetKey(KeyCode.D))
            {
                this.spinOffsetX += Time.deltaTime * 3;
            }
        }
    }
}
