/*
 * Moves or jumps every unit standing inside a grid rectangle by a fixed tile offset. Jumps are
 * never waited on. When holding, walked moves are tracked, and the trigger finishes once OnMoveEnd
 * has been seen for each tracked unit.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class MoveAllUnitsInGridArea : BaseTrigger
	{
		[SerializeField] private bool m_HoldForDuration;
		[SerializeField] private bool m_Jump;
		[SerializeField] private IntRect m_Area = new IntRect(0, 0, 0, 0);
		[SerializeField] private IntVector2 m_RelativeMove = IntVector2.zero;

		private List<UnitManager> m_UnitsMoving = new List<UnitManager>();

		public override void Activate()
		{
			foreach(UnitManager unit in CombatManager.instance.allUnits)
			{
				if(m_Area.Contains(unit.movement.position))
				{
					if(m_Jump)
						unit.movement.Jump(unit.movement.position + m_RelativeMove);
					else
					{
						unit.movement.Move(unit.movement.position + m_RelativeMove);

						if(m_HoldForDuration)
						{
							m_UnitsMoving.Add(unit);
						}
					}
				}
			}

			// Finishes immediately when nothing is tracked, for example when all matching units
			// jumped or no unit stood in the area, because no OnMoveEnd would arrive.
			if(!m_HoldForDuration || m_UnitsMoving.Count == 0) Finish();
			else UnitMovement.OnMoveEnd += CheckMovingUnits;
		}

		private void CheckMovingUnits(UnitManager movingUnit)
		{
			// Remove ignores units that are not in the list, so move-end events from other units
			// have no effect.
			m_UnitsMoving.Remove(movingUnit);

			if(m_UnitsMoving.Count == 0)
			{
				UnitMovement.OnMoveEnd -= CheckMovingUnits;
				Finish();
			}
		}

		protected override void CleanupTrigger()
		{
			base.CleanupTrigger();
			UnitMovement.OnMoveEnd -= CheckMovingUnits;
		}
	}
}
