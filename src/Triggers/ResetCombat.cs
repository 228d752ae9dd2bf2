/*
 * Asks the combat manager to reset combat and then finishes.
 */
namespace Echoes.Triggers
{
    public class ResetCombat : BaseTrigger
    {
        public override void Activate()
        {
            CombatManager.instance.ResetCombat();
            Finish();
        }
	}
}
