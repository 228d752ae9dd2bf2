using UnityEngine;

namespace Echoes.Triggers
{
	/// <summary>
	/// Builds the scene's combat grid from its GridData areas. The grid is just large enough to
	/// hold every listed tile; unlisted tiles are Empty, and where areas overlap the later one in
	/// the list wins (e.g. Ground first, then Deployment or Cliff tiles on top).
	/// </summary>
	public class GridSetup : MonoBehaviour
	{
		[SerializeField] private GridData[] m_GridData = new GridData[0];

		/// <summary>
		/// The grid comes from the scene data alone, so a combat resumed from a save (fromSave)
		/// builds the same grid as a fresh one; the units are placed afterwards.
		/// </summary>
		public void SetupGrid(bool fromSave)
		{
			int width = 0, height = 0;
			for( int d = 0; d < m_GridData.Length; d++ )
				for( int t = 0; t < m_GridData[d].tiles.Count; t++ )
				{
					width = Mathf.Max(width, m_GridData[d].tiles[t].x + 1);
					height = Mathf.Max(height, m_GridData[d].tiles[t].y + 1);
				}
			Grid.TileTypes[,] tiles = new Grid.TileTypes[width, height];
			for( int d = 0; d < m_GridData.Length; d++ )
				for( int t = 0; t < m_GridData[d].tiles.Count; t++ )
					if(m_GridData[d].tiles[t].x >= 0 && m_GridData[d].tiles[t].y >= 0)
						tiles[m_GridData[d].tiles[t].x, m_GridData[d].tiles[t].y] = m_GridData[d].tileType;
			Grid.instance.Setup(tiles);
		}
	}
}
