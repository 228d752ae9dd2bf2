/*
 * Turns one unit to face the configured direction, cast to a grid vector, then finishes
 * immediately.
 */
using UnityEngine;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class UnitFaceDirection : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit				= null;
        [SerializeField] private IntVector2.Facing m_Facing		= IntVector2.Facing.zero;
		
		public override void Activate()
		{
			m_Unit.movement.FaceDirection((IntVector2)m_Facing);
			Finish();
		}
	}   
}
