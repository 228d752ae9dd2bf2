/*
 * Forces a unit idle and kills it, then either finishes at once or waits for that unit's death
 * event. OnFinish is raised directly and then set to null, so its listeners are called once and
 * dropped.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class KillUnit : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit;
        [SerializeField] private bool m_HoldForDuration = true;

		public override void Activate()
        {
            m_Unit.ForceToIdleState();

            // Subscribed before the kill, because Kill raises OnUnitDeath at once unless combat
            // is suspended.
            if(m_HoldForDuration)
                UnitCombat.OnUnitDeath += CheckUnitDeath;

            m_Unit.combat.Kill(-1, false);

            if(!m_HoldForDuration)
            {
                // The null check covers an activation that has no finish listeners.
                if(OnFinish != null)
                {
                    OnFinish();
                    OnFinish = null;
                }
            }
		}

        private void CheckUnitDeath(UnitManager deadUnit)
        {
            // OnUnitDeath is raised for every unit, so deaths of other units are ignored.
            if(deadUnit != m_Unit) return;

            UnitCombat.OnUnitDeath -= CheckUnitDeath;
            // The trigger drops its reference to the unit once the unit has died.
            m_Unit = null;

            if(OnFinish != null)
            {
                OnFinish();
                OnFinish = null;
            }

        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();
            // Removes the death listener in case the unit never died while the trigger was held.
            UnitCombat.OnUnitDeath -= CheckUnitDeath;
        }
	}
}
