using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes
{
	/// <summary>
	/// Holds inactive units of one type parented under this object; GetUnit detaches and activates
	/// one, AddUnit deactivates and reparents one.
	/// </summary>
	public class UnitPooler : MonoBehaviour
	{
		[SerializeField] private bool m_AddChildrenOnStart = false;											// Should the children of this object be added to the pool on start?
		[SerializeField] private List<UnitManager> m_ObjectsReady = new List<UnitManager>();				// The units contained in the pool
		[SerializeField] private UnitManager.UnitType m_UnitClass = UnitManager.UnitType.archer;			// The type of unit in this pool

		public UnitManager.UnitType unitType
		{
			get
			{
				return m_UnitClass;
			}
		}

		void Awake()
		{
			// Make sure that all of the units in the pool are inactive until they are spawned into the battle
			for( int u = 0; u < m_ObjectsReady.Count; u++ )
			{
				// Units already active are reset before being deactivated so they enter the pool
				// in their starting state.
				if(m_ObjectsReady[u].activated)
					m_ObjectsReady[u].Reset();
				m_ObjectsReady[u].Deactivate();
				m_ObjectsReady[u].transform.SetParent(transform);
			}

			// If we're supposed to add the children of this object, then do so
			if(m_AddChildrenOnStart)
			{
				// Includes units already in the list and any child of this object; AddUnit skips
				// duplicates and reroutes children of another type.
				var childUnits = GetComponentsInChildren<UnitManager>();
				for( int c = 0; c < childUnits.Length; c++ )
					AddUnit(childUnits[c]);
			}
		}

		// This just changes the type of unit this pool can hold
		public void SetClass(UnitManager.UnitType newClass) { m_UnitClass = newClass; }

		// Returns an available unit from the pool
		public UnitManager GetUnit()
		{
			// Iterate through all of the units that are available
			for( int u = 0; u < m_ObjectsReady.Count; u++ )
			{
				// As soon as the unit is not null (i.e. it exists), return to the one being checked
				if(m_ObjectsReady[u])
				{
					// Null entries (destroyed units) are skipped and left in the list, and the
					// first live unit is taken.
					var unit = m_ObjectsReady[u];
					// It's just the pool's manager that is the parent object, so we put the unit into the "scene"
					unit.transform.SetParent(null);
					// Turn on the unit
					unit.Activate();
					// Remove the unit from the list of available units
					m_ObjectsReady.RemoveAt(u);
					// Return the unit to the calling object
					return unit;
				}
			}
			// Didn't find any units in the pool, so return null
			return null;
		}

		// Add a unit to the pool
		public void AddUnit( UnitManager unit )
		{
			// If the unit is already in the pool for some reason, return early
			if (m_ObjectsReady.Contains(unit))
				return;
			// If this pool somehow ended up with a unit of the wrong type, redirect that unit to the unit pools
			if(unit.unitType != m_UnitClass)
			{
				// Rerouting relies on the manager finding or creating a pool whose type matches,
				// so this pool never stores a unit of another type.
				UnitPoolManager.instance.AddUnit(unit);
				return;
			}
			// Add the unit to the available units
			m_ObjectsReady.Add(unit);
			// Just making sure the object is inactive, cuz it should be
			if(unit.activated)
				unit.Reset();
			// Deactivation and reparenting happen even when the unit was already inactive, so both
			// always hold for every pooled unit.
			unit.Deactivate();
			// Make sure it's childed to this manager
			unit.transform.SetParent(transform);
		}
	}
}
