/*
 * Sets one animator trigger on a group of units, then finishes at once. Units come from the
 * serialized list, the children of parent transforms at Awake, spawn-group events, and whoever
 * stands in the grid areas at activation. The list can be written to XML as unit indices and
 * restored from it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class PlayUnitAnimation : BaseTrigger
	{
		/// <summary>
		/// Its integer value picks the trigger name at that position in UnitManager._AnimTriggers.
		/// </summary>
		[SerializeField] private UnitManager.AnimType m_Animation;
		[SerializeField] private List<UnitManager> m_Units					= new List<UnitManager>();
		[SerializeField] private Transform[] m_Parents						= new Transform[0];
		[SerializeField] private UnitSpawnManager[] m_SpawnGroups			= new UnitSpawnManager[0];
		[SerializeField] private IntRect[] m_Areas							= new IntRect[0];
		
		void Awake()
		{
			for (int i = 0; i < m_Parents.Length; ++i)
			{
				// Includes inactive children; they are appended without the Contains check that
				// spawned units get.
				foreach (UnitManager child in m_Parents[i].GetComponentsInChildren(typeof(UnitManager), true))
				{
					m_Units.Add(child);
				}
			}
			
			for (int i = 0; i < m_SpawnGroups.Length; ++i)
			{
				m_SpawnGroups[i].OnSpawnUnits += AddSpawnedUnits;
			}
		}
		
		private void AddSpawnedUnits(List<UnitManager> newUnits)
		{
			for (int i = 0; i < newUnits.Count; ++i)
			{
				if (!m_Units.Contains(newUnits[i]))
				{
					m_Units.Add(newUnits[i]);
				}
			}
		}

        public override void Activate()
		{
			// Area units are animated directly, not added to m_Units, so they are not saved to
			// XML. A unit that is both in an area and in the list gets the trigger twice.
			for (int i = 0; i < m_Areas.Length; ++i)
			{
				for (int j = 0; j < m_Areas[i].tiles.Count; ++j)
				{
					UnitManager unit = Grid.instance.GetUnit(m_Areas[i].tiles[j]);
					if (unit)
					{
						unit.animator.SetTrigger(UnitManager._AnimTriggers[(int)m_Animation]);
					}
				}
			}
			
			for (int i = 0; i < m_Units.Count; ++i)
			{
				// Destroyed units fail Unity's null check and are skipped.
				if (m_Units[i])
				{
					m_Units[i].animator.SetTrigger(UnitManager._AnimTriggers[(int)m_Animation]);
				}
			}
			Finish();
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
                // Writes only live units with a non-negative index; if none qualify, the method
                // returns null rather than an empty element.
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
            // Any element whose text parses as an integer counts, at any nesting depth; other
            // elements are skipped.
            foreach (XElement element in data.Descendants())
            {
                int index;
                if (System.Int32.TryParse(element.Value, out index))
                {
                    UnitManager unit = CombatManager.instance.GetUnitByIndex(index);
                    if (unit)
                    {
                        // Clearing waits for the first unit that resolves, so unreadable data
                        // leaves the configured list in place.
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
