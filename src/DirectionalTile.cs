/*
 * Stores a serializable grid position together with a facing, and derives neighbouring tiles from
 * it by adding the facing offset to the position.
 */
using UnityEngine;

namespace Echoes
{
	// An object that simply contains the information for a location with a direction/facing
	[System.Serializable]
	public class DirectionalTile : IntVector2
	{
		[SerializeField] private IntVector2.Facing m_Facing = IntVector2.Facing.zero;

		public DirectionalTile(int xval, int yval, IntVector2.Facing f) : base(xval, yval)
		{
			x = xval;
			y = yval;
			m_Facing = f;
		}

		public IntVector2.Facing facing { get { return m_Facing; } }
		/// <summary>
		/// The facing is treated as an offset vector, so the tile being faced is this position plus
		/// that offset.
		/// </summary>
		public IntVector2 target { get { return this + facing; } }
		public static DirectionalTile zero { get { return new DirectionalTile(0, 0, IntVector2.Facing.zero); } }
		public bool facingUp { get { return m_Facing == IntVector2.Facing.upLeft || m_Facing == IntVector2.Facing.upRight; } }
		/// <summary>
		/// Casts the facing to a vector and multiplies it by -1, giving the offset in the opposite
		/// direction.
		/// </summary>
		public IntVector2 reverseFacing { get { return -1 * (IntVector2)m_Facing; } }
	}
}
