using System.Collections.Generic;
using Echoes.Units;

namespace Echoes.Triggers
{
    /// <summary>
    /// An area of the grid held by a faction. Whenever a unit changes tile, the faction of the
    /// units standing in the area takes it; while both factions stand there, or nobody does, the
    /// holder keeps it.
    /// </summary>
    public class ControlZone : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private IntRect m_Area = new IntRect(0, 0, 1, 1);
        [UnityEngine.SerializeField]
        private CombatManager.Faction m_Faction;

        public event System.Action OnFactionChange;

        public CombatManager.Faction faction { get { return m_Faction; } }

        public void AddToCombat()
        {
            UnitMovement.OnUnitChangeGridPosition += UpdateControl;
            CombatManager.instance.OnResetCombat += DisableZone;
        }

        public void DisableZone()
        {
            UnitMovement.OnUnitChangeGridPosition -= UpdateControl;
            CombatManager.instance.OnResetCombat -= DisableZone;
        }

        public void ChangeControllingFaction(CombatManager.Faction faction)
        {
            if (faction == m_Faction)
            {
                return;
            }

            m_Faction = faction;
            if (OnFactionChange != null)
            {
                OnFactionChange();
            }
        }

        private void UpdateControl(UnitManager movedUnit)
        {
            CombatManager.Faction holder = CombatManager.Faction.Unspecified;
            List<UnitManager> units = CombatManager.instance.allUnits;
            for (int i = 0; i < units.Count; i++)
            {
                if (!Grid.instance.IsInGrid(units[i]) || !m_Area.Contains(units[i].movement.position))
                {
                    continue;
                }
                // Contested: nobody takes the zone.
                if (holder != CombatManager.Faction.Unspecified && holder != units[i].faction)
                {
                    return;
                }
                holder = units[i].faction;
            }

            if (holder != CombatManager.Faction.Unspecified)
            {
                ChangeControllingFaction(holder);
            }
        }
    }
}
