/*
 * Makes a unit start a fight and can run another trigger each time the unit's attack hits. When
 * holding, it finishes only after the unit has returned to idle and the on-hit trigger has
 * finished. Each handler nulls its own field and checks the other field, so whichever event comes
 * second calls Finish.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class MakeUnitAttack : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit;
		[SerializeField] private BaseTrigger m_OnHitSequence;

		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate()
		{
			if(m_OnHitSequence != null)
			{
				m_OnHitSequence.OnFinish += OnHitSequenceFinish;
				m_Unit.combat.OnAttackHit += m_OnHitSequence.Activate;
			}

			// Walking is switched off before the fight starts.
			if(m_Unit.walking) m_Unit.ToggleWalk(false);
			m_Unit.combat.StartFight(null);

			UnitCombat.OnUnitBecomeIdle += UnitToIdle;

			if(!m_HoldForDuration) Finish();
		}

		private void UnitToIdle(UnitManager idleUnit)
		{
			if(idleUnit != m_Unit) return;

            if(m_OnHitSequence != null) m_Unit.combat.OnAttackHit -= m_OnHitSequence.Activate;
			UnitCombat.OnUnitBecomeIdle -= UnitToIdle;

			m_Unit = null;

			if(m_HoldForDuration && m_OnHitSequence == null)
				Finish();
		}

		private void OnHitSequenceFinish()
		{
			if(m_Unit != null) m_Unit.combat.OnAttackHit -= m_OnHitSequence.Activate;
			m_OnHitSequence = null;

			if(m_HoldForDuration && m_Unit == null)
				Finish();
		}
	}
}
