using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes
{
	/// <summary>
	/// Spawns units from pools at positions relative to an anchor, using difficulty-based and
	/// static spawn lists, and can apply stats stored from a previous battle.
	/// </summary>
	public class UnitSpawnManager : MonoBehaviour
	{
		public event System.Action<List<UnitManager>> OnSpawnUnits;				// An action that is called when the battle spawns new units. Used for setting up the AI

		// An object to contain all of the information needed to spawn in a unit - used for statically set units and units from the difficulty-based ones
		[System.Serializable] private class CombatSpawnInfo
		{
			public UnitManager.UnitType unitType;							// The type of unit to instantiate at this position
			public IntVector2 position = IntVector2.zero;					// The position
			public IntVector2[] fallbackPositions = new IntVector2[0];		// Potential additional positions to place the unit on if the original position is taken (normally by another unit)
		}

		// A type to contain a list of combat spawns based on what difficulty is selected
		[System.Serializable] private class DifficultySpecificSpawns
		{
			/// <summary>
			/// A set applies when min &lt;= difficulty &lt;= max, both inclusive, so min 1 and max
			/// 1 apply only at difficulty 1.
			/// </summary>
			[SerializeField] [Range(0,3)] private int m_MinimumDifficulty = 0;		// The minimum difficulty that this set of spawns applies to
			[SerializeField] [Range(0,3)] private int m_MaximumDifficulty = 3;		// The maximum difficulty that this set of spawns applies to
			[SerializeField] private CombatSpawnInfo[] m_Spawns = new CombatSpawnInfo[0];	// All the units to instantiate with this difficulty level

			public int min { get { return m_MinimumDifficulty; } }
			public int max { get { return m_MaximumDifficulty; } }
			public CombatSpawnInfo[] spawns { get { return m_Spawns; } }
		}

		/// <summary>
		/// Only used for spawns whose unit type is "any".
		/// </summary>
		[SerializeField] private UnitManager.UnitType m_BaseClass;											// The default unit type - if this is set, all of the role-specific unit spawns would be of this type
		[SerializeField] private bool m_UseStoredPlayerStats = false;										// True if the player units should use their stats from previous battles
		[SerializeField] private bool m_CanRequestRanks = false;											// True if this script is allowed to request a rank upgrade
		[SerializeField] private List<CombatSpawnInfo> m_Spawns = new List<CombatSpawnInfo>();				// A statically set list of base units
		[SerializeField] private DifficultySpecificSpawns[] m_DifficultyBasedSpawns = new DifficultySpecificSpawns[0];	// A list of difficulty levels with base units that are instantiated with those difficulties
		[SerializeField] private IntVector2 m_SpawnAnchor = IntVector2.zero;								// The top right corner of the battle region - all other base unit positions are relative
		[SerializeField] private IntVector2.Facing m_BaseFacing = IntVector2.Facing.zero;					// The direction readied units will face by default

		/// <summary>
		/// Sets the anchor hex for the spawn.
		/// </summary>
		/// <param name="anchor">The new anchor hexagon.</param>
		public void SetSpawnAnchor( IntVector2 anchor ) { m_SpawnAnchor = anchor; }

		// Instantiates all of the base unit configuration
		public List<UnitManager> SpawnUnits()
		{
			// This keeps track of the stats that were stored from the previous battle
			var stats = new List<PersistentUnitStats.StoredData>();
			// Copied so SpawnUnit can remove matched entries without touching the stored list;
			// each stored record is used at most once.
			stats.AddRange(PersistentUnitStats.instance.storedUnits);
			// Stored stats are only used when enabled and at least one record exists; otherwise
			// units spawn with their default stats.
			bool usePrevious = m_UseStoredPlayerStats && stats.Count != 0;

			// This will be all of the instantiated units, keeping track for warping them to the grid and setting up AI
			var units = new List<UnitManager>();

			// First figure out the spawn points based on the difficulty level
			for( int d = 0; d < m_DifficultyBasedSpawns.Length; d++ )
			{
				if(m_DifficultyBasedSpawns[d].min <= SaveGameManager.difficulty && m_DifficultyBasedSpawns[d].max >= SaveGameManager.difficulty)
				{
					// This is a valid difficulty spawn configuration, so instantiate each unit one by one
					for( int s = 0; s < m_DifficultyBasedSpawns[d].spawns.Length; s++ )
					{
						// Difficulty-based spawns run before static ones, so they get the first
						// pick of positions and of stored records.
						var unit = SpawnUnit(m_DifficultyBasedSpawns[d].spawns[s], usePrevious ? stats : null);
						// Add it if a new unit was instantiated
						if(unit)
							units.Add(unit);
					}
				}
			}
			// Next, figure out the static spawns
			for( int s = 0; s < m_Spawns.Count; s++ )
			{
				// Instantiate each unit one by one
				var unit = SpawnUnit(m_Spawns[s], usePrevious ? stats : null);
				// Add it if a new unit was instantiated
				if(unit)
					units.Add(unit);
			}
			// If any units were added, then tell EVERYONE
			if(units.Count > 0 && OnSpawnUnits != null)
				OnSpawnUnits(units);
			// Units that failed to spawn are not in the list, so it can be shorter than the spawn
			// lists or empty.
			return units;
		}

		// Readies a new unit
		private UnitManager SpawnUnit(CombatSpawnInfo spawn, List<PersistentUnitStats.StoredData> unitData)
		{
			// If something went wrong, don't spawn anything
			if(spawn == null || spawn.position == null)
				return null;
			UnitManager newUnit;
			// Positions in the spawn info are offsets from the anchor, e.g. offset (1,2) with
			// anchor (10,5) gives hex (11,7).
			var adjustedPos = spawn.position + m_SpawnAnchor;
			// If the hex is occupied, check the fallback positions
			if(Grid.instance.GetUnit(adjustedPos))
			{
				// Fallbacks are tried in order and the first free hex is used; fallback hexes are
				// offsets from the anchor as well.
				bool freeFallback = false;
				for( int f = 0; f < spawn.fallbackPositions.Length; f++ )
				{
					adjustedPos = spawn.fallbackPositions[f] + m_SpawnAnchor;
					if(!Grid.instance.GetUnit(adjustedPos))
					{
						freeFallback = true;
						break;
					}
				}
				// If all options are taken, then don't instantiate the unit at all
				if(!freeFallback)
					return null;
			}
			// Check to see if we should use the special role for this spawn configuration
			var newType = spawn.unitType == UnitManager.UnitType.any ? m_BaseClass : spawn.unitType;
			// Stays a default record when stored stats are not in use; it is only read when
			// unitData is not null.
			var data = new PersistentUnitStats.StoredData();
			if(unitData != null)
			{
				// Figure out whether this unit has been stored from the previous battle
				bool found = false;
				for( int s = 0; s < unitData.Count; s++ )
				{
					if(newType == unitData[s].unitType)
					{
						found = true;
						data = unitData[s];
						// Removing the match means two spawns of the same type take two different
						// stored records.
						unitData.RemoveAt(s);
						break;
					}
				}
				// When stored stats are in use, a unit with no stored record of its type is not
				// spawned at all.
				if(!found)
				{
					Debug.Log("Failed to find stored unit of type " + newType);
					return null;
				}
			}
			// Retrieve the unit from the pool manager
			newUnit = UnitPoolManager.instance.GetUnitOfType(newType);
			if(newUnit == null)
			{
				Debug.Log("Failed to retrieve unit of type " + newType + " from unit pools");
				return null;
			}
			// Add the unit to the grid
			newUnit.AddToCombat(adjustedPos, m_BaseFacing);
			// Override the default stats with the stored ones from a previous battle (this also takes into consideration the max HP in case it changed)
			if(unitData != null)
			{
				// A stored HP of zero or less, or a negative guard or willpower, keeps the unit's
				// current value instead.
				newUnit.stats.SetStats((data.hp > 0 ? data.hp : newUnit.stats.currentHP), (data.guard >= 0 ? data.guard : newUnit.stats.currentGuard), (data.willpower >= 0 ? data.willpower : newUnit.stats.willpower), false);
				// Kills are always taken from the stored record, with no fallback.
				newUnit.stats.kills = data.kills;
				// If the rank is not high enough, then upgrade it
				if(newUnit.stats.rank < UnitStats.Rank.Hero)
					newUnit.stats.SetRank(data.rank, false);
			}
			// If we're allowed to, try to request a rank-up
			if(newUnit.stats.rank == UnitStats.Rank.Recruit && m_CanRequestRanks)
				UnitKillTracker.instance.RequestRank(newUnit);
			// The unit has already been taken from its pool and placed on the grid even though the
			// caller may still drop it.
			return newUnit;
		}
	}
}
