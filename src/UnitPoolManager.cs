using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes
{
	/// <summary>
	/// Keeps one UnitPooler per unit type, creating pools on demand as units are returned, and
	/// hands units back out by type.
	/// </summary>
	public class UnitPoolManager : MonoBehaviour
	{
		[SerializeField] private List<UnitPooler> m_UnitPools = new List<UnitPooler>();			// A list of all of the unit pools

		private static UnitPoolManager _Instance = null;
		public static UnitPoolManager instance
		{
			get
			{
				// Lazily finds the scene instance on first use; OnDestroy clears it so a later
				// scene does not keep a destroyed reference.
				return _Instance ?? ( _Instance = FindObjectOfType<UnitPoolManager>() );
			}
		}

		// Clean up, cuz we're nice like that
		void OnDestroy() { _Instance = null; }

		// A unit is being added to one of the pools
		public void AddUnit(UnitManager unit)
		{
			// Tahira is special, so we ignore her - there is a special component for retrieving her
			if(unit.unitType == UnitManager.UnitType.tahira || unit.unitType == UnitManager.UnitType.tahira_brown_staff)
				return;
			// Iterate through all of the pools
			for( int p = 0; p < m_UnitPools.Count; p++ )
			{
				// If this unit type also has its own pool, then add it to that one, and stop looping
				if(m_UnitPools[p].unitType == unit.unitType)
				{
					// Only the first pool with a matching type receives the unit, so a duplicate
					// pool for the same type never gets units from here.
					m_UnitPools[p].AddUnit(unit);
					return;
				}
			}
			// Didn't find a pool corresponding to this unit type, so create a new one
			var pool = new GameObject(unit.unitType.ToString()).AddComponent<UnitPooler>();
			// The new pool is registered before the unit is added so that later lookups for this
			// type find it.
			m_UnitPools.Add(pool);
			pool.transform.parent = transform;
			// The class must be set before AddUnit, otherwise the pool's default type would reject
			// the unit and send it straight back here.
			pool.SetClass(unit.unitType);
			// Now add the unit to the new pool
			pool.AddUnit(unit);
		}

		// Returns a unit of a given unit type from the pools
		public UnitManager GetUnitOfType(UnitManager.UnitType unitType)
		{
			// Tahira is ignored by the normal flow - she has a special component of her own
			if(unitType == UnitManager.UnitType.tahira || unitType == UnitManager.UnitType.tahira_brown_staff)
				return Tahira.instance.unit;
			 // Iterate through all of the pools
			for(int p = 0; p < m_UnitPools.Count; p++)
			{
				// If the unit types match, return the unit retrieved from this pool
				if(m_UnitPools[p].unitType == unitType )
					return m_UnitPools[p].GetUnit();
			}
			// Didn't find a pool, so return null
			return null;
		}
	}
}
