using System;

namespace QuameVio.BubbleShooter
{
	/// <summary>
	/// A cell of the hex grid in cube coordinates (x + y + z = 0). Rows are horizontal, row 0 at the
	/// top and rows growing downward; odd rows sit half a cell to the right of even rows. col and row
	/// are the offset coordinates the board stores.
	/// </summary>
	[Serializable]
	public struct VectorHex : IEquatable<VectorHex>
	{
		public int x;
		public int y;
		public int z;

		public static readonly VectorHex Zero = new VectorHex(0, 0, 0);
		public static readonly VectorHex Right = new VectorHex(1, -1, 0);
		public static readonly VectorHex Left = new VectorHex(-1, 1, 0);
		public static readonly VectorHex UpRight = new VectorHex(1, 0, -1);
		public static readonly VectorHex UpLeft = new VectorHex(0, 1, -1);
		public static readonly VectorHex DownRight = new VectorHex(0, -1, 1);
		public static readonly VectorHex DownLeft = new VectorHex(-1, 0, 1);

		private static readonly VectorHex[] s_directions = { UpLeft, Left, DownLeft, DownRight, Right, UpRight };

		/// <summary>
		/// Axial coordinates (q, r); y is derived.
		/// </summary>
		public VectorHex(int q, int r)
		{
			x = q;
			z = r;
			y = -q - r;
		}

		public VectorHex(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public VectorHex(VectorHex other)
		{
			x = other.x;
			y = other.y;
			z = other.z;
		}

		public static VectorHex FromColumnRowCoordinates(int col, int row)
		{
			int cx = col - (row - (row & 1)) / 2;
			int cz = row;
			return new VectorHex(cx, -cx - cz, cz);
		}

		public int row
		{
			get { return z; }
		}

		public int col
		{
			get { return x + (z - (z & 1)) / 2; }
		}

		/// <summary>
		/// Fills output (length 6) with the neighbours in the order UpLeft, Left, DownLeft, DownRight,
		/// Right, UpRight.
		/// </summary>
		public void GetNeighborsNonAlloc(VectorHex[] output)
		{
			int count = Math.Min(output.Length, s_directions.Length);
			for (int i = 0; i < count; i++)
			{
				output[i] = this + s_directions[i];
			}
		}

		/// <summary>
		/// Every cell whose hex distance from this one is at most range, this one included.
		/// </summary>
		public VectorHex[] GetInRange(int range)
		{
			if (range < 0)
			{
				return new VectorHex[0];
			}
			VectorHex[] results = new VectorHex[1 + 3 * range * (range + 1)];
			int n = 0;
			for (int dx = -range; dx <= range; dx++)
			{
				int minDy = Math.Max(-range, -dx - range);
				int maxDy = Math.Min(range, -dx + range);
				for (int dy = minDy; dy <= maxDy; dy++)
				{
					results[n++] = new VectorHex(x + dx, y + dy, z - dx - dy);
				}
			}
			return results;
		}

		public static VectorHex operator +(VectorHex a, VectorHex b)
		{
			return new VectorHex(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static VectorHex operator -(VectorHex a, VectorHex b)
		{
			return new VectorHex(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static VectorHex operator *(int k, VectorHex a)
		{
			return new VectorHex(k * a.x, k * a.y, k * a.z);
		}

		public static VectorHex operator *(VectorHex a, int k)
		{
			return k * a;
		}

		public static bool operator ==(VectorHex a, VectorHex b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(VectorHex a, VectorHex b)
		{
			return !(a == b);
		}

		public bool Equals(VectorHex other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is VectorHex && this == (VectorHex)obj;
		}

		public override int GetHashCode()
		{
			return (x * 73856093) ^ (y * 19349663) ^ (z * 83492791);
		}

		public override string ToString()
		{
			return "(" + col + ", " + row + ")";
		}
	}
}
