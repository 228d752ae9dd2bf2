using UnityEngine;
using System.Collections.Generic;

namespace Echoes
{
	/// <summary>
	/// Holds every tile within range steps of the origin in Manhattan distance, i.e. a diamond.
	/// </summary>
	[System.Serializable]
	public class GridRange
	{
		[SerializeField] private int m_X;						// The x coordinate of the origin
		[SerializeField] private int m_Y;						// The y coordinate of the origin
		[SerializeField] private int m_Range;					// The allotted movement from the origin
		private List<IntVector2> m_Tiles;						// A compiled list of all the tiles in the range
		
		public GridRange(int x, int y, int range)
		{
			m_X = x;
			m_Y = y;
			m_Range = range;
		}

		public int x { get { return m_X; } }
		public int y { get { return m_Y; } }
		public int range { get { return m_Range; } }
		public List<IntVector2> tiles
		{
			get
			{
				// Built once and cached; range 0 gives only the origin, and a negative range gives
				// an empty list.
				if(m_Tiles == null)
				{
					m_Tiles = new List<IntVector2>();
					// Each column's height shrinks with distance from the origin, e.g. range 1
					// gives 5 tiles: (x,y) and its four neighbours.
					for( int x = m_X - m_Range; x <= m_X + m_Range; x++ )
						for( int y = m_Y - m_Range + System.Math.Abs(x - m_X); y <= m_Y + m_Range - System.Math.Abs(x - m_X); y++ )
							m_Tiles.Add(new IntVector2(x, y));
				}
				return m_Tiles;
			}
		}
	}
}
