/*
 * Turns a group of units to face one direction, then finishes at once. The group grows from
 * spawn-group events and from units on grid-area tiles at each activation, and shrinks through the
 * static unit-death event. Members can be written to XML as unit indices and restored from it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class UnitGroupFaceDirection : BaseTrigger
	{
		/// <summary>
		/// Activate also appends to this serialized list, so it grows at runtime.
		/// </summary>
		[SerializeField] private List<UnitManager> m_Units		= new List<UnitManager>();
		[SerializeField] private UnitSpawnManager[] m_SpawnGroups = new UnitSpawnManager[0];
		[SerializeField] private IntRect[] m_GridAreas			= new IntRect[0];
        [SerializeField] private IntVector2.Facing m_Facing		= IntVector2.Facing.zero;
		
		void Awake()
		{
			// The death subscription lasts until CleanupTrigger removes it.
			UnitCombat.OnUnitDeath += RemoveDeadUnit;
			
			for (int i = 0; i < m_SpawnGroups.Length; ++i)
			{
				m_SpawnGroups[i].OnSpawnUnits += AddUnits;
			}
		}
		
		protected override void CleanupTrigger()
		{
			base.CleanupTrigger();
			UnitCombat.OnUnitDeath -= RemoveDeadUnit;
		}

        public override void Activate()
		{	
			for (int i = 0; i < m_GridAreas.Length; ++i)
			{
				foreach(IntVector2 tile in m_GridAreas[i].tiles)
				{
					UnitManager unit = Grid.instance.GetUnit(tile);
					if (unit)
					{
						// Area units join m_Units without a Contains check, so they stay listed,
						// are saved, and are appended again on later activations.
						m_Units.Add(unit);
					}
				}
			}

			for (int i = 0; i < m_Units.Count; ++i)
			{
				// Units flagged dead are left facing as they were.
				if (!m_Units[i].combat.dead)
				{
					m_Units[i].movement.FaceDirection((IntVector2)m_Facing);
				}
			}
			
			Finish();
		}
		
		private void AddUnits(List<UnitManager> newUnits)
		{
			for (int i = 0; i < newUnits.Count; ++i)
			{
				if (!m_Units.Contains(newUnits[i]))
				{
					m_Units.Add(newUnits[i]);
				}
			}
		}
		
		private void RemoveDeadUnit(UnitManager deadUnit)
		{
			// Remove drops only the first match, so a unit listed twice keeps one entry.
			m_Units.Remove(deadUnit);
		}

        public override XElement WriteTriggerDataToXML(string name)
        {
            // Saves nothing unless there is at least one unit and one spawn group.
            if (m_Units.Count == 0 || m_SpawnGroups.Length == 0)
            {
                return null;
            }
            bool atLeastOneValid = false;
            XElement data = new XElement(name);
            for (int i = 0; i < m_Units.Count; ++i)
            {
                // Writes only live units with a non-negative index; with none, it returns null
                // instead of an empty element.
                if (m_Units[i] && m_Units[i].index >= 0)
                {
                    atLeastOneValid = true;
                    XElement unit = new XElement("Unit");
                    unit.Value = m_Units[i].index.ToString();
                    data.Add(unit);
                }
            }
            return atLeastOneValid ? data : null;
        }

        public override void ResumeTriggerFromXMLData(XElement data)
        {
            if (data == null)
            {
                return;
            }
            bool clearedUnits = false;
            // Every nested element whose text parses as an integer is looked up through the combat
            // manager; other and unknown indices are skipped.
            foreach (XElement element in data.Descendants())
            {
                int index;
                if (System.Int32.TryParse(element.Value, out index))
                {
                    UnitManager unit = CombatManager.instance.GetUnitByIndex(index);
                    if (unit)
                    {
                        // Cleared at the first resolved unit, so if none resolve, the current list
                        // stays.
                        if (!clearedUnits)
                        {
                            m_Units.Clear();
                            clearedUnits = true;
                        }
                        if (!m_Units.Contains(unit))
                        {
                            m_Units.Add(unit);
                        }
                    }
                }
            }
        }
	}   
}
