using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes
{
	[System.Serializable]
	public class UnitQueue
	{
		/// <summary>
		/// Higher value means a faster unit; tiers are sorted in descending order of these values,
		/// so Fast acts first.
		/// </summary>
		public enum Speed
		{
			Slow = 7,
			MediumSlow = 8,
			MediumFast = 9,
			Fast = 10
		}

		// This object refers to one group of offensive and defensive speed values
		private class SpeedTier : System.IComparable<SpeedTier>
		{
			public UnitStats.Class characterClass;				// The characterClass that this tier made up
			public CombatManager.Faction faction;				// The faction that this tier made up
			public List<UnitManager> units;						// A list of all the units whose stat block was added to the queue
			public Speed speed;									// The maximum of that unit's defence and offence stat

			// Order the tiers by descending speed, and then faction with the player coming first
			public int CompareTo(SpeedTier other)
			{
				// Subtracting this from the other's speed gives descending order, e.g. Fast (10)
				// against Slow (7) gives -3, so Fast sorts first.
				if(speed != other.speed)
					return (int)other.speed - (int)speed;
				else if(faction != other.faction)
					return faction == CombatManager.Faction.Player ? -1 : 1;
				// Tiers of equal speed whose factions are both not the player compare as equal, so
				// List.Sort may leave them in either order.
				return 0;
			}
		}

		public event System.Action<int> OnActiveGroupChange;	// This is called when the current active group has changed, so that other scripts may follow along
		public event System.Action OnAddUnitGroup;				// This is called when a new speed tier has been created, used to keep track of the GUI elements that need created

		private bool m_FirstTurn = false;						// True at the beginning of a new battle until the first group has been initialised
		private bool m_Initialised = false;						// Set to true once the initialisation has occured, and the queue should be being updated
		private List<SpeedTier> m_Queue = new List<SpeedTier>();// All the units that are set to queue are sorted into speed tiers, and that is held here
		private int m_Pointer = -1;								// The index of the unit group that is currently active

		// Figures out the speed of a given unit's character class
		public static Speed GetUnitSpeedByClass(UnitStats.Class characterClass)
		{
			// Classes not listed here, including Unspecified, fall back to Slow.
			switch(characterClass)
			{
				case UnitStats.Class.LightMerc: return Speed.Fast;
				case UnitStats.Class.Archer:
				case UnitStats.Class.Tahira: return Speed.MediumFast;
				case UnitStats.Class.Footsoldier:
				case UnitStats.Class.Knight: return Speed.MediumSlow;
				default: return Speed.Slow;
			}
		}

		// Simply returns whether or not the queue has been initialised with the starting units
		public bool initialised { get { return m_Initialised; } }

		// Figures out whether or not this is the first or a subsequent turn for the active group
		public bool newTurn { get { return m_Pointer == 0; } }

		// Figures out whether or not this is the first turn of the battle
		public bool firstTurn { get { return m_FirstTurn; } }

		// Returns the character class of the current active group
		public UnitStats.Class currentClass { get { return m_Pointer >= 0 ? m_Queue[m_Pointer].characterClass : UnitStats.Class.Unspecified; } }

		// Returns the faction of the current active group
		public CombatManager.Faction currentFaction { get { return m_Pointer >= 0 ? m_Queue[m_Pointer].faction : CombatManager.Faction.Unspecified; } }

		// Initialise the queue with a list of starting units
		public void InitialiseQueue( List<UnitManager> units )
		{
			// Let everyone else know that we are beginning to keep track of the unit group order
			m_Initialised = true;

			// Add all of the units one by one
			for( int u = 0; u < units.Count; u++ )
				Add(units[u]);
		}

		// Add character classes from previous battle
		public void AddSpeedTiers( List<UnitStats.Class> classes )
		{
			// Make sure that all of the character classes are only represented once
			for( int f = 0; f < classes.Count; f++ )
			{
				// Removes later duplicates in place, keeping the first of each class; this changes
				// the caller's list.
				int s = f+1;
				while( s < classes.Count )
				{
					if(classes[s].Equals(classes[f]))
						classes.RemoveAt(s);
					else
						s++;
				}
			}
			// Iterate through the different groups that we may have had in a previous battle, taken from their characterClasses
			for( int f = 0; f < classes.Count; f++ )
			{
				// Setup some defaults for a speed tier
				var newTier = new SpeedTier();
				// These tiers start with no units; Add later puts each unit into the tier that
				// matches its class.
				newTier.speed = GetUnitSpeedByClass(classes[f]);
				newTier.units = new List<UnitManager>();
				newTier.faction = UnitStats.GetFactionByClass(classes[f]);
				newTier.characterClass = classes[f];
				// Add the speed tier to the queue
				m_Queue.Add(newTier);
			}
			// Sorting after all tiers are added puts faster tiers first and, at equal speed, puts
			// player tiers before enemy tiers.
			m_Queue.Sort();
			// Always let the GUI know that a new speed tier has been created
			if(OnAddUnitGroup != null)
				OnAddUnitGroup();
		}

		// Resets the turn order
		public void Reset()
		{
			// The pointer goes back to -1 so the next SetActiveGroup starts from the first tier
			// and flags the first turn again.
			m_Queue.Clear();
			m_Pointer = -1;
			m_FirstTurn = false;
			m_Initialised = false;
		}

		// Progress the pointer to the next set of units in the queue, and return the units
		public List<UnitManager> SetActiveGroup()
		{
			// Nothing to activate if the queue hasn't been set up or is empty
			if(!m_Initialised || m_Queue.Count == 0)
				return new List<UnitManager>();
			// The flag stays true only for the call that moves the pointer from -1 to 0.
			m_FirstTurn = false;
			// If the pointer has not yet been set to track a group, then start at the beginning
			if(m_Pointer == -1)
			{
				m_Pointer = 0;
				m_FirstTurn = true;
				// Let all other scripts know that the active group has changed
				if(OnActiveGroupChange != null)
					OnActiveGroupChange(m_Pointer);
			}
			// Go to the next group and start at the beginning if we're out of groups
			else
			{
				// Wraps around, e.g. with 3 tiers the pointer goes 0, 1, 2, 0, so newTurn is true
				// again every time it returns to 0.
				m_Pointer = (m_Pointer + 1) % m_Queue.Count;
				// Let all other scripts know that the active group has changed
				if(OnActiveGroupChange != null)
					OnActiveGroupChange(m_Pointer);
			}
			// Return a copy of the group so that it doesn't get accidentally modified elsewhere
			return new List<UnitManager>(m_Queue[m_Pointer].units);
		}

		// Add a unit to the queue appropriate for its speed
		public void Add(UnitManager unit)
		{
			// Run through all available speed tiers
			for( int s = 0; s < m_Queue.Count; s++ )
			{
				// This group is composed of the newly added unit's characterClass, so add it normally
				if(m_Queue[s].characterClass == unit.stats.characterClass)
				{
					// A unit always joins the tier of its own class, whatever its speed or
					// faction, before any speed test runs.
					m_Queue[s].units.Add(unit);
					return;
				}
				// If we haven't reached the end of the queue and it's not the correct tier, continue
				else if(m_Queue[s].speed > unit.stats.speed)
					continue;
				// If it's the correct tier (or come before a slower one), and it's a fast enemy, add it to the next one
				else if(m_Queue[s].speed < unit.stats.speed || (unit.faction == CombatManager.Faction.Player && m_Queue[s].units.Count > 0 && m_Queue[s].units[0].faction != CombatManager.Faction.Player))
				{
					// Inserts before the first slower tier, or before an enemy tier of equal speed
					// when the unit is a player unit, so players act first at equal speed.
					CreateSpeedTier(unit, s);
					return;
				}
			}
			// We haven't managed to find a good place to insert the new tier, so just put it on the end
			CreateSpeedTier(unit);
		}

		// Create a new speed tier based on a stat block
		private void CreateSpeedTier(UnitManager unit, int index = -1)
		{
			// Tiers made here take speed and faction from the unit, while AddSpeedTiers takes them
			// from the class.
			var tier = new SpeedTier();
			tier.speed = unit.stats.speed;
			tier.units = new List<UnitManager>() { unit };
			tier.characterClass = unit.stats.characterClass;
			tier.faction = unit.faction;
			// If the index is specified, then insert it at that position
			if(index >= 0)
				m_Queue.Insert(index, tier);
			// Add the tier to the end of the queue
			else
				m_Queue.Add(tier);
			// A tier inserted at or before the active group moves that group one place on; the pointer follows it
			if(index >= 0 && index <= m_Pointer)
			{
				m_Pointer++;
				if(OnActiveGroupChange != null)
					OnActiveGroupChange(m_Pointer);
			}
			// Let other scripts know that another unit tier has been created
			if(OnAddUnitGroup != null)
				OnAddUnitGroup();
		}

		// Removes a unit from the queue
		public void Remove(UnitManager unit)
		{
			// Run through all speed tiers
			for( int s = 0; s < m_Queue.Count; s++ )
			{
				// Attempt to remove the unit from the group - if it exists, we're finished, so return
				if(m_Queue[s].units.Remove(unit))
					return;
			}
		}

		// A function for the AI to keep track of their turns relative to each other - gets a list of character classes in order of speed tiers
		public List<UnitStats.Class> GetAllUnitGroups()
		{
			// Don't run if there isn't anything in the queue
			if(m_Queue.Count == 0)
				return new List<UnitStats.Class>();
			// Just add the character classes in order as they appear in the queue, that's it
			var list = new List<UnitStats.Class>();
			for( int g = 0; g < m_Queue.Count; g++ )
				list.Add(m_Queue[g].characterClass);
			return list;
		}

		/// <summary>
		/// True only when a group is active and the unit's speed is at least that group's speed;
		/// false before the first group is set.
		/// </summary>
		public bool CheckTurn(UnitManager newUnit)
		{
			// Throws if the pointer is not -1 but the queue has been cleared to fewer tiers than
			// the pointer expects.
			return m_Pointer >= 0 && !(newUnit.stats.speed < m_Queue[m_Pointer].speed);
		}
	}
}
