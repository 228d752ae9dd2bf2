/*
 * Shifts units by a fixed grid offset, walking or jumping, and can hold the sequence until every
 * walker's move ends. Units come from the serialized list, children of parent transforms at Awake,
 * spawn-group events, and grid areas at activation. Static death and move-end events keep the
 * waiting list current. The list can be saved to XML as unit indices and restored.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class MoveUnitsToGridPosition : BaseTrigger
	{
		/// <summary>
		/// Jumps never hold; Activate finishes immediately whenever this is set.
		/// </summary>
		[SerializeField] private bool m_Jump							= false;
		[SerializeField] private Transform[] m_Parents					= new Transform[0];
		[SerializeField] private List<UnitManager> m_Units				= new List<UnitManager>();
		[SerializeField] private UnitSpawnManager[] m_SpawnGroups       = new UnitSpawnManager[0];
		[SerializeField] private IntRect[] m_Areas						= new IntRect[0];
		[SerializeField] private bool m_HoldForDuration					= true;
		/// <summary>
		/// Added to each unit's grid position; for example, a unit at (3, 4) with delta (1, 0) goes
		/// to (4, 4).
		/// </summary>
		[SerializeField] private IntVector2 m_GridDelta					= IntVector2.zero;

		/// <summary>
		/// Units whose move end is still awaited; filled only when holding for a walk.
		/// </summary>
		private List<UnitManager> m_UnitsMoving							= new List<UnitManager>();

		void Awake()
		{
			// Stays subscribed until CleanupTrigger removes it, so dead units leave the list while
			// this object lives.
			UnitCombat.OnUnitDeath += RemoveDeadUnit;
			
			for (int i = 0; i < m_Parents.Length; ++i)
			{
				// The true argument includes inactive children, so units disabled at load are
				// collected too.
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
		
		protected override void CleanupTrigger()
		{
			base.CleanupTrigger();
			UnitCombat.OnUnitDeath -= RemoveDeadUnit;
			UnitMovement.OnMoveEnd -= CheckMovingUnits;
		}

		public override void Activate()
		{
			for (int i = 0; i < m_Areas.Length; ++i)
			{
				for (int j = 0; j < m_Areas[i].tiles.Count; ++j)
				{
					UnitManager unit = Grid.instance.GetUnit(m_Areas[i].tiles[j]);
					// Skips empty tiles and units already listed, so a unit in two areas moves
					// once.
					if (unit && !m_Units.Contains(unit))
					{
						m_Units.Add(unit);
					}
				}
			}
			
			for (int i = 0; i < m_Units.Count; ++i)
			{
				if (m_Jump)
				{
					m_Units[i].movement.Jump(m_Units[i].movement.position + m_GridDelta);
				}
				
				else
				{
					m_Units[i].movement.Move(m_Units[i].movement.position + m_GridDelta);
				}
			}
			
			// With no units, no move end would arrive, so it finishes here instead of waiting.
			if (!m_HoldForDuration || m_Jump || m_Units.Count == 0)
			{
				Finish();
			}
			
			else
			{
				m_UnitsMoving.AddRange(m_Units);
				UnitMovement.OnMoveEnd += CheckMovingUnits;
			}
		}
		
		/// <summary>
		/// Receives every unit's move end; Remove ignores units not awaited, and emptying the list
		/// unsubscribes and finishes.
		/// </summary>
		private void CheckMovingUnits(UnitManager unit)
		{
			m_UnitsMoving.Remove(unit);
			
			if (m_UnitsMoving.Count == 0)
			{
				UnitMovement.OnMoveEnd -= CheckMovingUnits;
				Finish();
			}			
		}
		
		private void RemoveDeadUnit(UnitManager deadUnit)
		{
			m_Units.Remove(deadUnit);
			// A dead unit that was awaited is counted as arrived, so the hold can still complete.
			if (m_UnitsMoving.Contains(deadUnit))
			{
				CheckMovingUnits(deadUnit);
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

        public override XElement WriteTriggerDataToXML(string name)
        {
            // Saves only when there are units and at least one spawn group, writing each live
            // unit's non-negative index; with none valid it returns null.
            if (m_Units.Count == 0 || m_SpawnGroups.Length == 0)
            {
                return null;
            }
            bool atLeastOneValid = false;
            XElement data = new XElement(name);
            for (int i = 0; i < m_Units.Count; ++i)
            {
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
            // The list is cleared only at the first index that resolves to a unit, so data with no
            // valid units keeps the configured list.
            bool clearedUnits = false;
            foreach (XElement element in data.Descendants())
            {
                int index;
                if (System.Int32.TryParse(element.Value, out index))
                {
                    UnitManager unit = CombatManager.instance.GetUnitByIndex(index);
                    if (unit)
                    {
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
