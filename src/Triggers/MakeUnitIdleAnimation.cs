/*
 * Plays the unit's idle animation and then either finishes at once or waits for
 * IdleAnimations.OnIdleEnd for that unit. The event is ignored when it is raised for other units.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class MakeUnitIdleAnimation : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit;
		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate()
		{
			m_Unit.idleAnimation.IdleAnimation();

			if(m_HoldForDuration)
				IdleAnimations.OnIdleEnd += End;
			else
				Finish();
		}

		private void End(UnitManager unit)
		{
			if(unit == m_Unit)
			{
				IdleAnimations.OnIdleEnd -= End;
				Finish();
			}
		}
	}
}
