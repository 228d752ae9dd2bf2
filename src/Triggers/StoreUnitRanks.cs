/*
 * Calls ResetCombatState on the kill tracker, then finishes.
 */
using Echoes.GameManagement;

namespace Echoes.Triggers
{
    public class StoreUnitRanks : BaseTrigger
    {
        public override void Activate()
        {
            UnitKillTracker.instance.ResetCombatState();
            Finish();
        }
    }
}
