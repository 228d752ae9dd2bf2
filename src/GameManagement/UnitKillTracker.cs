/*
 * Carries counts of Experienced and Elite player units across scenes by storing them in the
 * profile XML element `TrackedRanks`. A single instance is created on demand. It re-reads the
 * counts when a profile loads and on each level load. `ResetCombatState` adds the current combat's
 * player units to the counts and writes them out, and `RequestRank` spends the counts to assign
 * ranks to new units.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Xml.Linq;
using Echoes.Units;

namespace Echoes.GameManagement
{
	public class UnitKillTracker : MonoBehaviour 
	{
		const string _TrackedRanks = "TrackedRanks";
		const string _ExpKni = "ExpKni";
		const string _ExpLmc = "ExpLmc";
		const string _ExpHmc = "ExpHmc";
		const string _EliKni = "EliKni";
		const string _EliLmc = "EliLmc";
		const string _EliHmc = "EliHmc";
		/// <summary>
		/// Row 0 is Experienced and row 1 is Elite. Columns 0, 1 and 2 are Knight, LightMerc and
		/// HeavyMerc, matching the six attribute names above.
		/// </summary>
		int[,] m_RankData = new int[2, 3];

		static UnitKillTracker _Instance = null;
		public static UnitKillTracker instance
		{
			get
			{
				// `AddComponent` runs `Awake` immediately, which registers the new object as the
				// instance before this assignment repeats it.
				return _Instance ?? (_Instance = new GameObject("Persistent Stats").AddComponent<UnitKillTracker>());
			}
		}

		/// <summary>
		/// The first instance claims the singleton and subscribes to profile loads; any later copy
		/// destroys its whole GameObject.
		/// </summary>
		void Awake()
		{
			if(_Instance == null)
			{
				_Instance = this;
				SaveGameManager.OnLoadProfile += ReadDataFromProfile;
				if(SaveGameManager.instance)
				{
					ReadDataFromProfile();
				}
			}
			else if(_Instance != this)
			{
				Destroy(gameObject);
			}
		}

		void OnDestroy()
		{
			// Only the owning instance clears the singleton and unsubscribes, so destroying a
			// duplicate leaves the live one intact.
			if(_Instance == this)
			{
				_Instance = null;
				SaveGameManager.OnLoadProfile -= ReadDataFromProfile;
			}
		}
		void OnLevelWasLoaded(int loadedLevel)
		{
			// Re-reads from the profile, discarding any in-memory count changes that were not
			// written.
			ReadDataFromProfile();
		}

		void ReadDataFromProfile()
		{
			// The array is reset first, so a missing element, a missing attribute or an
			// unparseable value each leaves that count at 0.
			m_RankData = new int[2, 3];

			XElement tracker = SaveGameManager.instance.GetDataFromProfile(_TrackedRanks);
			if(tracker == null)
			{
				return;
			}

			int val;
			if(tracker.Attribute(_ExpKni) != null && int.TryParse(tracker.Attribute(_ExpKni).Value, out val))
			{
				m_RankData[0, 0] = val;
			}
			if(tracker.Attribute(_ExpLmc) != null && int.TryParse(tracker.Attribute(_ExpLmc).Value, out val))
			{
				m_RankData[0, 1] = val;
			}
			if(tracker.Attribute(_ExpHmc) != null && int.TryParse(tracker.Attribute(_ExpHmc).Value, out val))
			{
				m_RankData[0, 2] = val;
			}

			if(tracker.Attribute(_EliKni) != null && int.TryParse(tracker.Attribute(_EliKni).Value, out val))
			{
				m_RankData[1, 0] = val;
			}
			if(tracker.Attribute(_EliLmc) != null && int.TryParse(tracker.Attribute(_EliLmc).Value, out val))
			{
				m_RankData[1, 1] = val;
			}
			if(tracker.Attribute(_EliHmc) != null && int.TryParse(tracker.Attribute(_EliHmc).Value, out val))
			{
				m_RankData[1, 2] = val;
			}
		}

		/// <summary>
		/// Rebuilds the whole element from all six counts and hands it to `SaveGameManager` to
		/// store in the profile.
		/// </summary>
		void WriteDataToProfile()
		{
			XElement tracker = new XElement(_TrackedRanks);
			tracker.SetAttributeValue(_ExpKni, m_RankData[0, 0]);
			tracker.SetAttributeValue(_ExpLmc, m_RankData[0, 1]);
			tracker.SetAttributeValue(_ExpHmc, m_RankData[0, 2]);

			tracker.SetAttributeValue(_EliKni, m_RankData[1, 0]);
			tracker.SetAttributeValue(_EliLmc, m_RankData[1, 1]);
			tracker.SetAttributeValue(_EliHmc, m_RankData[1, 2]);

			SaveGameManager.instance.AddStateToProfile(tracker);
		}

		/// <summary>
		/// Adds to the existing counts rather than replacing them. A stored `ExpKni` of 1 plus two
		/// Experienced Knights in combat gives 3. Other ranks, other classes and non-player units
		/// are skipped. The counts are written even when there is no `CombatManager`.
		/// </summary>
		public void ResetCombatState()
		{
			if(CombatManager.instance)
			{
				for(int i = 0; i < CombatManager.instance.allUnits.Count; i++)
				{
					if(CombatManager.instance.allUnits[i].faction == CombatManager.Faction.Player)
					{
						if(CombatManager.instance.allUnits[i].stats.rank == UnitStats.Rank.Experienced)
						{
							if(CombatManager.instance.allUnits[i].stats.characterClass == UnitStats.Class.Knight)
							{
								m_RankData[0, 0]++;
							}
							else if(CombatManager.instance.allUnits[i].stats.characterClass == UnitStats.Class.LightMerc)
							{
								m_RankData[0, 1]++;
							}
							else if(CombatManager.instance.allUnits[i].stats.characterClass == UnitStats.Class.HeavyMerc)
							{
								m_RankData[0, 2]++;
							}
						}
						else if(CombatManager.instance.allUnits[i].stats.rank == UnitStats.Rank.Elite)
						{
							if(CombatManager.instance.allUnits[i].stats.characterClass == UnitStats.Class.Knight)
							{
								m_RankData[1, 0]++;
							}
							else if(CombatManager.instance.allUnits[i].stats.characterClass == UnitStats.Class.LightMerc)
							{
								m_RankData[1, 1]++;
							}
							else if(CombatManager.instance.allUnits[i].stats.characterClass == UnitStats.Class.HeavyMerc)
							{
								m_RankData[1, 2]++;
							}
						}
					}
				}
			}

			WriteDataToProfile();
		}

		/// <summary>
		/// Spends an Elite count before an Experienced one and falls back to Recruit when both are
		/// zero. For a Knight with Elite 1 and Experienced 2, calls return Elite, Experienced,
		/// Experienced, then Recruit. The decrements are not saved until `WriteDataToProfile` runs,
		/// and classes other than these three are left untouched.
		/// </summary>
		public void RequestRank(UnitManager unit)
		{
			if(unit.stats.characterClass == UnitStats.Class.Knight)
			{
				if(m_RankData[1,0] > 0)
				{
					m_RankData[1,0]--;
					unit.stats.SetRank(UnitStats.Rank.Elite, true);
				}
				else if(m_RankData[0,0] > 0)
				{
					m_RankData[0,0]--;
					unit.stats.SetRank(UnitStats.Rank.Experienced, true);
				}
				else
				{
					unit.stats.SetRank(UnitStats.Rank.Recruit, true);
				}
			}
			else if(unit.stats.characterClass == UnitStats.Class.LightMerc)
			{
				if(m_RankData[1,1] > 0)
				{
					m_RankData[1,1]--;
					unit.stats.SetRank(UnitStats.Rank.Elite, true);
				}
				else if(m_RankData[0,1] > 0)
				{
					m_RankData[0,1]--;
					unit.stats.SetRank(UnitStats.Rank.Experienced, true);
				}
				else
				{
					unit.stats.SetRank(UnitStats.Rank.Recruit, true);
				}
			}
			else if(unit.stats.characterClass == UnitStats.Class.HeavyMerc)
			{
				if(m_RankData[1,2] > 0)
				{
					m_RankData[1,2]--;
					unit.stats.SetRank(UnitStats.Rank.Elite, true);
				}
				else if(m_RankData[0,2] > 0)
				{
					m_RankData[0,2]--;
					unit.stats.SetRank(UnitStats.Rank.Experienced, true);
				}
				else
				{
					unit.stats.SetRank(UnitStats.Rank.Recruit, true);
				}
			}
		}
	}
}
