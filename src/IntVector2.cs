using UnityEngine;

namespace Echoes
{
	/// <summary>
	/// An integer grid position or offset. It is a class so that null can stand for "no tile", and
	/// == and != compare by value, with null equal only to null. Grid +x runs up-right on screen and
	/// +y up-left, so the four single steps look diagonal on screen.
	/// </summary>
	[System.Serializable]
	public class IntVector2
	{
		/// <summary>
		/// The four single steps, numbered in the order the four-sprite arrays use (0 for +x, 1 for
		/// -y, 2 for +y, 3 for -x); zero lies outside them and means "no facing".
		/// </summary>
		public enum Facing
		{
			upRight,
			downRight,
			upLeft,
			downLeft,
			zero
		}

		[SerializeField] private int m_X;
		[SerializeField] private int m_Y;

		public IntVector2() { }

		public IntVector2(int x, int y)
		{
			m_X = x;
			m_Y = y;
		}

		public int x { get { return m_X; } set { m_X = value; } }
		public int y { get { return m_Y; } set { m_Y = value; } }

		/* Each of these returns a new object, so a caller changing x or y cannot alter the constant */
		public static IntVector2 zero { get { return new IntVector2(0, 0); } }
		/// <summary>
		/// (-1,-1), which is also the position of a unit that is not on the grid.
		/// </summary>
		public static IntVector2 down { get { return new IntVector2(-1, -1); } }
		public static IntVector2 upRight { get { return new IntVector2(1, 0); } }
		public static IntVector2 upLeft { get { return new IntVector2(0, 1); } }
		public static IntVector2 downLeft { get { return new IntVector2(-1, 0); } }
		public static IntVector2 downRight { get { return new IntVector2(0, -1); } }
		/// <summary>
		/// The four single steps, in Facing order.
		/// </summary>
		public static IntVector2[] diagonals { get { return new IntVector2[] { upRight, downRight, upLeft, downLeft }; } }

		public float magnitude { get { return Mathf.Sqrt(m_X * m_X + m_Y * m_Y); } }
		/// <summary>
		/// The single step along the longer axis, x when both are equal; zero stays zero. For
		/// example (3,-1) gives (1,0) and (-2,2) gives (-1,0).
		/// </summary>
		public IntVector2 normalized
		{
			get
			{
				if(m_X == 0 && m_Y == 0)
					return zero;
				return System.Math.Abs(m_X) >= System.Math.Abs(m_Y) ? new IntVector2(System.Math.Sign(m_X), 0) : new IntVector2(0, System.Math.Sign(m_Y));
			}
		}
		public IntVector2 transpose { get { return new IntVector2(m_Y, m_X); } }

		/// <summary>
		/// Grid (Manhattan) distance: 1 means the tiles share an edge.
		/// </summary>
		public int Distance(IntVector2 other) { return Distance(other.x, other.y); }
		public int Distance(int x, int y) { return System.Math.Abs(m_X - x) + System.Math.Abs(m_Y - y); }

		/// <summary>
		/// The facing from this tile toward the other one.
		/// </summary>
		public Facing RelativeFacing(IntVector2 other) { return (Facing)(other - this); }

		public static bool operator ==(IntVector2 a, IntVector2 b)
		{
			if(ReferenceEquals(a, null) || ReferenceEquals(b, null))
				return ReferenceEquals(a, b);
			return a.m_X == b.m_X && a.m_Y == b.m_Y;
		}
		public static bool operator !=(IntVector2 a, IntVector2 b) { return !(a == b); }
		public override bool Equals(object obj) { return this == obj as IntVector2; }
		public override int GetHashCode() { return m_X * 397 ^ m_Y; }

		public static IntVector2 operator +(IntVector2 a, IntVector2 b) { return new IntVector2(a.m_X + b.m_X, a.m_Y + b.m_Y); }
		public static IntVector2 operator -(IntVector2 a, IntVector2 b) { return new IntVector2(a.m_X - b.m_X, a.m_Y - b.m_Y); }
		public static IntVector2 operator *(IntVector2 a, int b) { return new IntVector2(a.m_X * b, a.m_Y * b); }
		public static IntVector2 operator *(int b, IntVector2 a) { return a * b; }

		public static implicit operator IntVector2(Facing f) { return f == Facing.zero ? zero : diagonals[(int)f]; }
		/// <summary>
		/// The facing of the offset, taken from its normalized step.
		/// </summary>
		public static explicit operator Facing(IntVector2 v)
		{
			IntVector2 n = v.normalized;
			return n.m_X == 1 ? Facing.upRight : n.m_X == -1 ? Facing.downLeft
				: n.m_Y == 1 ? Facing.upLeft : n.m_Y == -1 ? Facing.downRight : Facing.zero;
		}
		/// <summary>
		/// The number of the offset's facing, which casting back to Facing restores.
		/// </summary>
		public static explicit operator int(IntVector2 v) { return (int)(Facing)v; }
		/// <summary>
		/// Rounds each coordinate to the nearest whole number.
		/// </summary>
		public static explicit operator IntVector2(Vector2 v) { return new IntVector2(Mathf.RoundToInt(v.x), Mathf.RoundToInt(v.y)); }

		public override string ToString() { return "(" + m_X + "," + m_Y + ")"; }
	}
}
