/*
 * Hands all units known to the combat manager to the persistent stats logger, then finishes.
 */
using Echoes.GameManagement;

namespace Echoes.Triggers
{
    public class LogPlayerStats : BaseTrigger
    {
        public override void Activate()
        {
            PersistentUnitStats.instance.LogUnitStats(CombatManager.instance.allUnits);
            Finish();
        }
	}
}
