/*
 * Calls AddTile on each non-null transition tile in array order, then finishes without waiting on
 * the tiles.
 */
using Echoes;
using UnityEngine;

namespace Echoes.Triggers
{
	public class AddTransitionTiles : BaseTrigger
	{
		[SerializeField] private TransitionTile[] m_Tiles				= new TransitionTile[]{};

		public override void Activate()
		{
			for (int i = 0; i < m_Tiles.Length; i++)
			{
				if (m_Tiles[i] != null)
				{
					m_Tiles[i].AddTile();
				}
			}
			
			Finish();
		}
	}
}
