/*
 * Forces the unit idle and plays its reaction. When holding, it waits for that unit's
 * OnUnitBecomeIdle event before finishing; idle events from other units are ignored.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class MakeUnitReact : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit;
		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate()
		{
			m_Unit.ForceToIdleState();
			m_Unit.combat.React();

			if(m_HoldForDuration)
				UnitCombat.OnUnitBecomeIdle += UnitToIdle;
			else
				Finish();
		}

		private void UnitToIdle(UnitManager idleUnit)
		{
			if(idleUnit != m_Unit) return;

			UnitCombat.OnUnitBecomeIdle -= UnitToIdle;
			m_Unit = null;
			Finish();
		}
	}
}
