/*
 * Calls AddToCombat on every configured control zone in array order, then finishes at once.
 */
using UnityEngine;
using Echoes.Units;

namespace Echoes.Triggers
{
	public class AddControlZones : BaseTrigger
	{
		[SerializeField] private ControlZone[] m_Zones				= new ControlZone[]{};

		public override void Activate()
		{
			for (int i = 0; i < m_Zones.Length; i++)
			{
				m_Zones[i].AddToCombat();
			}
			
			Finish();
		}
	}
}
