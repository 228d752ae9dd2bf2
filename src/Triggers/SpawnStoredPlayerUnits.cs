/*
 * Places the player units stored in persistent stats onto deployment tiles, pairing stored unit i
 * with tile i and giving them all one shared facing. When there are no stored units, or more units
 * than tiles, the fallback spawners run instead.
 */
using System.Collections.Generic;
using Echoes.GameManagement;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class SpawnStoredPlayerUnits : BaseTrigger
    {
        [SerializeField]
        private IntVector2[] m_DeploymentTiles = new IntVector2[0];
        [SerializeField]
        private IntVector2.Facing m_DeploymentFacing = IntVector2.Facing.zero;
        [SerializeField]
        private UnitSpawnManager[] m_FallbackSpawners = new UnitSpawnManager[0];

        public override void Activate()
        {
            List<PersistentUnitStats.StoredData> storedUnits = PersistentUnitStats.instance.storedUnits;

            //Catch errors
            if (storedUnits.Count > m_DeploymentTiles.Length)
            {
                Debug.LogError("Too few deployment tiles");

                for (int index = 0; index < m_FallbackSpawners.Length; ++index)
                {
                    m_FallbackSpawners[index].SpawnUnits();
                }

                Finish();
                return;
            }

            if (storedUnits.Count == 0)
            {
                for (int index = 0; index < m_FallbackSpawners.Length; ++index)
                {
                    m_FallbackSpawners[index].SpawnUnits();
                }

                Finish();
                return;
            }

            for (int index = 0; index < storedUnits.Count; ++index)
            {
                // A pooled unit of the stored type is reused. If none comes back, the entry is
                // logged and skipped, which leaves its tile empty.
                UnitManager unit = UnitPoolManager.instance.GetUnitOfType(storedUnits[index].unitType);

                if (!unit)
                {
                    Debug.LogError("Failed to get unit of type " + storedUnits[index].unitType);
                    continue;
                }

                // Restores the stored HP and willpower but keeps the unit's current guard.
                unit.stats.SetStats(storedUnits[index].hp, unit.stats.currentGuard, storedUnits[index].willpower, false);
                unit.AddToCombat(m_DeploymentTiles[index], m_DeploymentFacing);
            }

            Finish();
        }
    }
}
