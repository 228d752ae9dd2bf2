/*
 * Runs each scripted movement whose unit is active, enabled and alive. When holding, it waits
 * until every started unit has raised OnMoveEnd before finishing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class MoveUnits : BaseTrigger
	{
		[SerializeField] private ScriptedMovement[] m_Moves = new ScriptedMovement[0];
		[SerializeField] private bool m_HoldForDuration = true;

		private List<UnitManager> m_UnitsMoving = new List<UnitManager>();

		public override void Activate()
		{
			for(int i = 0; i < m_Moves.Length; ++i)
			{
				if(m_Moves[i] != null && m_Moves[i].unit.isActiveAndEnabled && !m_Moves[i].unit.combat.dead)
				{
					m_Moves[i].Move();

					if(m_HoldForDuration)
						m_UnitsMoving.Add(m_Moves[i].unit);
				}
			}

			// If no movement started, or the trigger is not holding, nothing is tracked and the
			// trigger finishes immediately.
			if(m_UnitsMoving.Count > 0)
				UnitMovement.OnMoveEnd += CheckMovingUnits;
			else
				Finish();
		}

		private void CheckMovingUnits(UnitManager unit)
		{
			// Removing an untracked unit does nothing, so move ends of other units do not count.
			m_UnitsMoving.Remove(unit);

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
