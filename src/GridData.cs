using UnityEngine;
using System.Collections.Generic;

namespace Echoes
{
	/// <summary>
	/// Builds a single tile list for one tile type from rectangles, diamond ranges and single
	/// tiles.
	/// </summary>
	public class GridData : MonoBehaviour
	{
		// A class to contain a multi-tile area
		[SerializeField] private Grid.TileTypes m_TileType;																// The tile type (e.g. ground) that these tiles are
		[SerializeField] private IntRect[] m_Areas;																		// All of the areas this grid data will consist of
		[SerializeField] private GridRange[] m_Ranges;																	// Some ranges for making it a bit easier to select areas
		[SerializeField] private IntVector2[] m_SingleTiles;															// Any single tiles that may be added to the list
		private List<IntVector2> m_Tiles;																				// A compiled list of all of the tiles
		
		public Grid.TileTypes tileType { get { return m_TileType; } }
		/// <summary>
		/// Built once on first access; changes to the areas, ranges or single tiles after that are
		/// not picked up.
		/// </summary>
		public List<IntVector2> tiles { get { if(m_Tiles == null) GetTiles(); return m_Tiles; } }
		public IntRect[] areas { get { return m_Areas; } }
		
		private void GetTiles()
		{
			// Duplicates are kept: a tile covered by both an area and a range appears twice.
			m_Tiles = new List<IntVector2>();
			for( int a = 0; a < m_Areas.Length; a++ )
				m_Tiles.AddRange(m_Areas[a].tiles);
			for( int r = 0; r < m_Ranges.Length; r++ )
				m_Tiles.AddRange(m_Ranges[r].tiles);
			m_Tiles.AddRange(m_SingleTiles);
		}
	}
}
