using System.Collections.Generic;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    /// <summary>
    /// Builds the grid and speed tiers for a battle.
    /// </summary>
    public class SetupCombat : BaseTrigger
    {
        [SerializeField]
        private GridSetup m_Setup;
        [SerializeField]
        private List<UnitStats.Class> m_Tiers = new List<UnitStats.Class>();

        public override void Activate()
        {
            if (Grid.instance.isSetup)
            {
                // Resetting before setup stops a still-loaded grid from being built on top of
                // itself.
                CombatManager.instance.ResetCombat(); //Catch case where we return to combat map while it's still loaded - reload everything
            }

            m_Setup.SetupGrid(false);
            CombatManager.instance.queue.AddSpeedTiers(m_Tiers);
            Finish();
        }
    }
}
