/*
 * Sends each unit in the combat manager's unit list whose faction matches the configured one back
 * through RePool, then finishes at once.
 */
namespace Echoes.Triggers
{
    public class AddFactionToPool : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private CombatManager.Faction m_Faction;

        public override void Activate()
        {
            for (int index = 0; index < CombatManager.instance.allUnits.Count; ++index)
            {
                if (CombatManager.instance.allUnits[index].faction == m_Faction)
                {
                    CombatManager.instance.allUnits[index].RePool();
                }
            }

            Finish();
        }
    }
}
