/*
 * A checkpoint condition that is met when an attack starts against the target unit and the
 * attacker's attack could finish it. While active, the trigger also answers the static
 * crit-permission check with false. It unsubscribes on reset through Disable and on destroy
 * through CleanupTrigger.
 */
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class OnStartLethalAttack : CheckpointTrigger
    {
        [SerializeField]
        private UnitManager m_Target;
        [SerializeField]
        private BaseTrigger m_CompletionTrigger;
        private bool m_AttackStarted;

        protected override BaseTrigger onCompletionSequence
        {
            get
            {
                return m_CompletionTrigger;
            }
        }

        public override bool complete
        {
            get
            {
                return m_AttackStarted;
            }
        }

        public override void Activate()
        {
            m_Activated = true;
            UnitCombat.OnStartCombat += CheckAttack;
            UnitStats.CheckCritsPermitted += BlockCrits;
            CombatManager.instance.OnResetCombat += Disable;
            Finish();
        }

        private void CheckAttack(UnitManager attacker, UnitManager defender)
        {
            // Lethal means resilience is not above attack. Resilience 5 against attack 5 passes,
            // while resilience 6 returns early.
            if (defender != m_Target || defender.stats.currentResilience > attacker.stats.attack)
            {
                return;
            }

            m_AttackStarted = true;
            MeetCondition();
        }

        private void OnDestroy()
        {
            // The subscribed events are static, so the handlers must be removed before this object
            // goes away.
            CleanupTrigger();
        }

        public override void Disable()
        {
            m_Activated = false;
            UnitCombat.OnStartCombat -= CheckAttack;
            UnitStats.CheckCritsPermitted -= BlockCrits;
            CombatManager.instance.OnResetCombat -= Disable;
        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();

            UnitCombat.OnStartCombat -= CheckAttack;
            UnitStats.CheckCritsPermitted -= BlockCrits;
        }

        private void BlockCrits(ref bool canCrit)
        {
            // Sets false no matter which unit the check is about.
            canCrit = false;
        }
    }
}
