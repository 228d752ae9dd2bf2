/*
 * Makes one unit do its alternate special attack, optionally running a sequence when the attack
 * hits. It finishes at once or, when holding, only after the unit goes idle and the hit sequence
 * ends. Each side clears its own field to mark itself done.
 */
using UnityEngine;

using Echoes.Units;
using Echoes.GameManagement;
using Echoes.CameraTools;

namespace Echoes.Triggers
{
	public class UnitAltSpecAttack : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit			= null;
		[SerializeField] private BaseTrigger m_OnHitSequence = null;
		[SerializeField] private bool m_HoldForDuration = false;
		
		public override void Activate()
		{
			if (m_OnHitSequence != null)
			{
				// Hooked before the attack starts, so a hit during the attack activates the
				// sequence.
				m_Unit.combat.OnAttackHit += m_OnHitSequence.Activate;
				m_OnHitSequence.OnFinish += OnHitSequenceFinish;
			}
			
			m_Unit.combat.AltSpecialAttack();
			
			UnitCombat.OnUnitBecomeIdle += UnitToIdle;
			
			if (!m_HoldForDuration)
			{
				Finish();
			}
		}
		
		private void UnitToIdle(UnitManager idleUnit)
		{
			// OnUnitBecomeIdle is static and fires for every unit, so other units are ignored.
			if (idleUnit != m_Unit)
			{
				return;
			}
			
			if (m_OnHitSequence != null)
			{
				m_Unit.combat.OnAttackHit -= m_OnHitSequence.Activate;
			}
			UnitCombat.OnUnitBecomeIdle -= UnitToIdle;
			// A null m_Unit tells OnHitSequenceFinish that the attack side is done.
			m_Unit = null;
			
			// Both this and the on-hit finish check finish a held trigger, so each side first checks
			// whether the other is already done.
			if (m_OnHitSequence == null && m_HoldForDuration)
			{
				Finish();
			}
		}
		
		private void OnHitSequenceFinish()
		{
			// If m_Unit is still set, the unit has not gone idle yet, so the hit subscription is
			// removed here.
			if (m_Unit != null)
			{
				m_Unit.combat.OnAttackHit -= m_OnHitSequence.Activate;
			}
			m_OnHitSequence = null;
			if (m_Unit == null && m_HoldForDuration)
			{
				Finish();
			}
		}
	}      
}
