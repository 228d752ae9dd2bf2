using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;
using Echoes.GameManagement;
using Echoes.Triggers;
using System.Xml.Linq;
using System.Linq;

namespace Echoes.GameManagement
{
	/// <summary>
	/// Keeps the stats of the player units between levels, in memory and in the save profile under
	/// StoredUnitStats.
	/// </summary>
	public class PersistentUnitStats : MonoBehaviour 
	{
		private const string _StoredStats = "StoredUnitStats";
		private const string _Unit = "Unit";
		private const string _Type = "Type";
		private const string _HP = "HP";
		private const string _Guard = "Guard";
		private const string _Will = "Willpower";
		private const string _Index = "Index";
		private const string _Kills = "Kills";
		private const string _Rank = "Rank";

		/// <summary>
		/// These index constants are not read anywhere in this class.
		/// </summary>
		private const int _WillIndex = 0;
		private const int _HPIndex = 1;
		private const int _GuardIndex = 2;
		private const int _TotalStatsStored = 3;

		public struct StoredData
		{
			public UnitManager.UnitType unitType;
			public UnitStats.Rank rank;
			public int hp;
			public int willpower;
			public int guard;
			public int kills;

			public StoredData(UnitManager.UnitType unitType, int hp, int guard, int willpower, int kills, int rank)
			{
				this.unitType = unitType;
				this.hp = hp;
				this.guard = guard;
				this.willpower = willpower;
				this.kills = kills;
				// The cast does not check the value, so a rank number read from the save that lies
				// outside the enum is still stored.
				this.rank = (UnitStats.Rank)rank;
			}
		}

		private List<StoredData> m_StoredUnits = new List<StoredData>();

		private static PersistentUnitStats _Instance = null;
		public static PersistentUnitStats instance
		{ 
			// When first accessed, the instance is created as a component on the UnitKillTracker's
			// object.
			get { return _Instance ?? (_Instance = UnitKillTracker.instance.gameObject.AddComponent<PersistentUnitStats>()); }
		}

		public List<StoredData> storedUnits
		{
			get { return m_StoredUnits; }
		}

		/// <summary>
		/// If this is the first instance of this class, it sets up initial dependencies and delegates.
		/// </summary>
		private void Awake()
		{
			if(_Instance == null)
			{
				_Instance = this;
				// DontDestroyOnLoad is applied to this component, which affects the GameObject it
				// sits on.
				DontDestroyOnLoad(this);
			}
			else if(_Instance != this)
			{
				// A second copy removes itself before it subscribes, so the events are bound only
				// once.
				Destroy(this);
				return;
			}

			SceneTriggerManager.OnEndTriggers += ClearUnits;
			SaveGameManager.OnLoadProfile += GetDataFromProfile;

			// This reads the profile now, in case one was loaded before this component existed.
			if(SaveGameManager.instance) GetDataFromProfile();
		}

		/// <summary>
		/// Clears the unique instance and disconnects its event delegates
		/// </summary>
		private void OnDestroy()
		{
			if(_Instance == this)
			{
				_Instance = null;
				SceneTriggerManager.OnEndTriggers -= ClearUnits;
				SaveGameManager.OnLoadProfile -= GetDataFromProfile;
			}
		}

		/// <summary>
		/// Gets stored unit data from the selected profile in the save xml.
		/// This data is one-use only, and is used for keeping persistent statistics between levels.
		/// </summary>
		private void GetDataFromProfile()
		{
			m_StoredUnits.Clear();

			XElement storedStats = SaveGameManager.instance.GetDataFromProfile(_StoredStats);
			if (storedStats == null) return;
			IEnumerable<XElement> storedUnits = storedStats.Descendants().Where(el=> el.Name == _Unit);

			foreach(XElement unit in storedUnits)
			{
				int id;
				// Units with a missing, non-numeric or undefined Type are skipped.
				if(unit.Attribute(_Type) != null && int.TryParse(unit.Attribute(_Type).Value, out id) && System.Enum.IsDefined(typeof(UnitManager.UnitType), id))
				{
					// A missing HP, Guard or Willpower stays -1, a missing Kills stays 0 and a
					// missing Rank stays 1. A value that is present but not a number becomes 0,
					// because a failed TryParse writes 0.
					int hp = -1;
					int guard = -1;
					int will = -1;
					int kills = 0;
					int rank = 1;
					if(unit.Attribute(_HP) != null) int.TryParse(unit.Attribute(_HP).Value, out hp);
					if(unit.Attribute(_Guard) != null) int.TryParse(unit.Attribute(_Guard).Value, out guard);
					if(unit.Attribute(_Will) != null) int.TryParse(unit.Attribute(_Will).Value, out will);
					if(unit.Attribute(_Kills) != null) int.TryParse(unit.Attribute(_Kills).Value, out kills);
					if(unit.Attribute(_Rank) != null) int.TryParse(unit.Attribute(_Rank).Value, out rank);
					m_StoredUnits.Add(new StoredData((UnitManager.UnitType)id, hp, guard, will, kills, rank));
				}
			}
		}

		/// <summary>
		/// Sets the stored unit data into the selected save file.
		/// Clears old data, and sets it up the same way that it was read from the file.
		/// </summary>
		private void SetDataInProfile()
		{
			// Always built fresh, so an empty list writes an empty block. ClearUnits relies on
			// this.
			XElement storedStats = new XElement(_StoredStats);
			for(int i = 0; i < m_StoredUnits.Count; ++i)
			{
				// Create unit element
				XElement unitElement = new XElement(_Unit);
				unitElement.SetAttributeValue(_Type, (int)m_StoredUnits[i].unitType);
				unitElement.SetAttributeValue(_HP, m_StoredUnits[i].hp.ToString());
				unitElement.SetAttributeValue(_Guard, m_StoredUnits[i].guard.ToString());
				unitElement.SetAttributeValue(_Will, m_StoredUnits[i].willpower.ToString());
				unitElement.SetAttributeValue(_Kills, m_StoredUnits[i].kills.ToString());
				unitElement.SetAttributeValue(_Rank, ((int)m_StoredUnits[i].rank).ToString());

				// Add unit to stored unit block
				storedStats.Add(unitElement);
			}

			SaveGameManager.instance.AddStateToProfile(storedStats);
		}

		/// <summary>
		/// Get the stats for every active unit, and store them in memory for later.
		/// </summary>
		/// <param name="units">A list of manager references to the player units on the field</param>
		public void LogUnitStats(List<UnitManager> units)
		{
			// Each call replaces the previous snapshot. It does not merge with it.
			m_StoredUnits.Clear();

			for(int i = 0; i < units.Count; ++i)
			{
				// Only store player unit stats
				if(units[i].control == UnitManager.UnitController.Player)
				{
					m_StoredUnits.Add( new StoredData(units[i].unitType, units[i].stats.currentHP, units[i].stats.currentGuard, units[i].stats.willpower, units[i].stats.kills, (int)units[i].stats.rank ) );
				}
			}

			// Without a save manager, the stats stay only in memory.
			if(SaveGameManager.instance)
				SetDataInProfile(); // save the stored unit session
		}

		/// <summary>
		/// Clears stored unit stats data.
		/// Clears unit data state from profile
		/// </summary>
		private void ClearUnits()
		{
			m_StoredUnits.Clear();
			if(SaveGameManager.instance)
				SetDataInProfile(); // clear the session from the save file
		}
	}
}
