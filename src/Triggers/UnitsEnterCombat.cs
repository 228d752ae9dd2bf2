/*
 * A checkpoint condition that is met the first time a unit of a tracked group lands a hit on a
 * unit outside the group. The group is the configured list plus each unit later spawned by the
 * listed spawners. The spawners report new units through an event subscribed in Awake.
 */
using System.Collections.Generic;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class UnitsEnterCombat : CheckpointTrigger
    {
        [SerializeField]
        private BaseTrigger m_CompletionTrigger;
        [SerializeField]
        private List<UnitManager> m_Units = new List<UnitManager>();
        [SerializeField]
        private UnitSpawnManager[] m_Spawners = new UnitSpawnManager[0];
        private bool m_HasBeenInCombat;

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
                return m_HasBeenInCombat;
            }
        }

        /// <summary>
        /// Subscribing in Awake catches spawns that happen before activation.
        /// </summary>
        private void Awake()
        {
            for (int index = 0; index < m_Spawners.Length; ++index)
            {
                m_Spawners[index].OnSpawnUnits += AddUnits;
            }
        }

        private void AddUnits(List<UnitManager> newUnits)
        {
            for (int index = 0; index < newUnits.Count; ++index)
            {
                // Duplicates are dropped, so a spawner that reports the same unit twice adds it
                // only once.
                if (!m_Units.Contains(newUnits[index]))
                {
                    m_Units.Add(newUnits[index]);
                }
            }
        }

        public override void Activate()
        {
            m_Activated = true;
            UnitCombat.OnCombatHit += CheckUnitInteraction;
            CombatManager.instance.OnResetCombat += Disable;
            Finish();
        }

        private void CheckUnitInteraction(UnitManager attacker, UnitManager defender)
        {
            // Hits by outsiders, and hits between group members, are ignored.
            if (!m_Units.Contains(attacker) || m_Units.Contains(defender))
            {
                return;
            }

            // Sets the flag that complete reports before MeetCondition runs.
            m_HasBeenInCombat = true;
            MeetCondition();
        }

        public override void Disable()
        {
            m_Activated = false;
            UnitCombat.OnCombatHit -= CheckUnitInteraction;
            CombatManager.instance.OnResetCombat -= Disable;
        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();

            UnitCombat.OnCombatHit -= CheckUnitInteraction;
            CombatManager.instance.OnResetCombat -= Disable;
        }
    }
}
