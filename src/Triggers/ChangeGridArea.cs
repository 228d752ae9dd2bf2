/*
 * Changes the tiles in m_Area to the chosen type through the grid singleton; Deployment is never
 * applied, but the trigger finishes either way.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class ChangeGridArea : BaseTrigger
	{	
		[SerializeField] IntRect			m_Area;
		[SerializeField] Grid.TileTypes		m_TileType;

		public override void Activate ()
		{
			if (m_TileType != Grid.TileTypes.Deployment)
			{
				Grid.instance.ChangeTiles(m_Area, m_TileType);
			}
			Finish();
		}
	}
}
