/*
 * Runs the AI faction's turn squad by squad. At turn start, ResetSquads queues every squad that
 * has units. SetActiveUnits then moves the queued squads whose units can all act into the active
 * list, and AdvanceActiveSquad starts the best-scoring one. Each squad calls AdvanceActiveSquad
 * again when its turn ends, so the chain continues until no squad qualifies and OnFactionEndTurn
 * fires. The class also caches per-unit path maps for distance queries, counts pause requests by
 * object, and writes and reads squads in combat checkpoint XML.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.AI
{
	public class StrategyLayerAI : MonoBehaviour, IFactionManager
	{
		public const string _Name = "AI";
		public const string _Squads = "Squads";
		public const string _Squad = "AISquad";

		static StrategyLayerAI _Instance = null;
		/// <summary>
		/// Found with FindObjectOfType on first use and cached; OnDestroy clears the cache so the
		/// next access searches again.
		/// </summary>
		public static StrategyLayerAI instance { get { return _Instance ?? (_Instance = FindObjectOfType<StrategyLayerAI>()); } }

		/// <summary>
		/// Pause ignores duplicate objects, so one Resume per object is enough to lift its pause.
		/// </summary>
		public bool paused { get { return m_PauseObjects.Count > 0; } }
		
		[SerializeField]
		List<Objective> m_BaseObjectives = new List<Objective>();

		List<SquadLayerAI> m_Squads = new List<SquadLayerAI>();
		List<SquadLayerAI> m_ActiveSquads = new List<SquadLayerAI>();
		List<SquadLayerAI> m_SquadsThisTurn = new List<SquadLayerAI>();

		List<UnitPositionMap> m_UnitMaps = new List<UnitPositionMap>();

		Transform m_SquadsParent;

		List<object> m_PauseObjects = new List<object>();

		public event System.Action OnFactionEndTurn;
		
		void Awake()
		{
			m_SquadsParent = new GameObject(_Squads).transform;
			m_SquadsParent.parent = transform;

			CombatManager.instance.OnStartTurn += ResetSquads;

			CombatManager.instance.OnResetCombat += Reset;

			CombatCheckpoint.OnSaveCombat += SaveSquads;
			CombatCheckpoint.OnLoadCombat += LoadSquads;
		}

		void OnDestroy()
		{
			CombatCheckpoint.OnSaveCombat -= SaveSquads;
			CombatCheckpoint.OnLoadCombat -= LoadSquads;

			_Instance = null;
		}

		/// <summary>
		/// Destroys the squad GameObjects and clears every list and cache, so a reset combat starts
		/// with no squads, paths or pauses.
		/// </summary>
		void Reset()
		{
			m_ActiveSquads.Clear();
			m_SquadsThisTurn.Clear();

			for (int i = 0; i < m_Squads.Count; i++)
			{
				Destroy(m_Squads[i].gameObject);
			}
			m_Squads.Clear();

			m_UnitMaps.Clear();

			m_PauseObjects.Clear();
		}

		/// <summary>
		/// Adds serialized AI state to combat save data.
		/// </summary>
		/// <param name="saveData">Save data.</param>
		void SaveSquads(XElement saveData)
		{
			XElement squads = new XElement(_Name);
			
			for (int i = 0; i < m_Squads.Count; i++)
			{
				XElement squad = m_Squads[i].GetSerializedState();
				
				if (squad != null)
				{
					squads.Add(squad);
				}
			}
			
			// Save on combat save data
			saveData.Add(squads);
		}

		/// <summary>
		/// Loads AI state from combat save data.
		/// </summary>
		/// <param name="loadData">Load data.</param>
		void LoadSquads(XElement loadData)
		{
			// Reads only squads nested directly under the element SaveSquads writes. SetupFromXML
			// either registers each new squad through AddSquad or destroys it when no units load.
			foreach (XElement squadEle in loadData.Descendants().Where(el => el.Name == _Squad && el.Parent.Name == _Name))
			{
				SquadLayerAI squad = new GameObject(_Squad).AddComponent<SquadLayerAI>();
				squad.SetupFromXML(squadEle);
			}
		}

		public void Pause(object obj)
		{
			if (!m_PauseObjects.Contains(obj))
			{
				m_PauseObjects.Add(obj);
			}
		}

		public void Resume(object obj)
		{
			m_PauseObjects.Remove(obj);
		}

		/// <summary>
		/// Squads with no units are left out of the turn. The active list is emptied here and
		/// refilled by SetActiveUnits.
		/// </summary>
		void ResetSquads()
		{
			// Every squads needs to take turn
			m_SquadsThisTurn.Clear();
			m_ActiveSquads.Clear();
			for (int i = 0; i < m_Squads.Count; i++)
			{
				if (m_Squads[i].units.Count > 0)
				{
					m_SquadsThisTurn.Add(m_Squads[i]);
				}
			}
		}

		public void SetActiveUnits(List<UnitManager> units)
		{
			for (int i = 0; i < m_SquadsThisTurn.Count; i++)
			{
				if (m_SquadsThisTurn[i].canAllAct)
				{
					m_ActiveSquads.Add(m_SquadsThisTurn[i]);
				}
			}

			AdvanceActiveSquad();
		}

		/// <summary>
		/// Keeps one map per unit. It regenerates when it has no paths or is no longer current, and
		/// a unit's first query builds and stores a new map.
		/// </summary>
		public PathInfo GetBestPath(UnitManager unit, IntVector2 position)
		{
			for (int i = 0; i < m_UnitMaps.Count; i++)
			{
				if (m_UnitMaps[i].unit == unit)
				{
					if (!m_UnitMaps[i].hasPaths || !m_UnitMaps[i].isCurrent)
					{
						m_UnitMaps[i].GeneratePaths();
					}
					return m_UnitMaps[i].GetBestPath(position);
				}
			}

			UnitPositionMap newMap = new UnitPositionMap(unit);
			newMap.GeneratePaths();
			m_UnitMaps.Add(newMap);

			return newMap.GetBestPath(position);
		}

		public void AddSquad(SquadLayerAI newSquad)
		{
			if (m_Squads.Contains(newSquad))
			{
				return;
			}
			
			m_Squads.Add(newSquad);
			// Squad can take turn immediately 
			m_SquadsThisTurn.Add(newSquad);
			newSquad.transform.parent = m_SquadsParent;
		}

		/// <summary>
		/// The comparison is strict, so ties keep the earlier squad. A squad scoring int.MinValue
		/// never beats the start value and is never chosen. For example, scores 5, 5 and MinValue
		/// pick the first. The chosen squad is removed from both lists before StartTurn, so its
		/// callback cannot pick it again.
		/// </summary>
		public void AdvanceActiveSquad()
		{
			int bestScore = int.MinValue;
			SquadLayerAI bestSquad = null;
			for (int i = 0; i < m_ActiveSquads.Count; i++)
			{
				if (m_ActiveSquads[i].units.Count == 0)
				{
					continue;
				}
				int score = m_ActiveSquads[i].GetBestMoveScore();
				if (score > bestScore)
				{
					bestScore = score;
					bestSquad = m_ActiveSquads[i];
				}
			}
			
			if (bestSquad == null)
			{
				if (OnFactionEndTurn != null)
				{
					OnFactionEndTurn();
				}
				return;
			}

			m_ActiveSquads.Remove(bestSquad);
			m_SquadsThisTurn.Remove(bestSquad);

			bestSquad.StartTurn();
		}

		/// <summary>
		/// An empty list logs an error and returns null. Units with no path are skipped, and the
		/// shortest lengthIncludingSelf wins, with ties keeping the first.
		/// </summary>
		public PathInfo GetBestPathToUnits(List<UnitManager> units, IntVector2 from)
		{
			if (units.Count == 0)
			{
				Debug.LogError("Empty list.");
			}

			int length = int.MaxValue;
			PathInfo closestPath = null;
			for (int i = 0; i < units.Count; i++)
			{
				PathInfo path = GetBestPath(units[i], from);
				if (path != (PathInfo)null && path.lengthIncludingSelf < length)
				{
					length = path.lengthIncludingSelf;
					closestPath = path;
				}
			}

			return closestPath;
		}

		/// <summary>
		/// Leaves the squad in m_ActiveSquads; AdvanceActiveSquad skips it there because its unit
		/// count is zero.
		/// </summary>
		public void RemoveEmptySquad(SquadLayerAI squad)
		{
			// If not taken turn yet, we still need to
			m_SquadsThisTurn.Remove(squad);
			m_Squads.Remove(squad);
		}

		/// <summary>
		/// Linear search that returns null when no base objective has the id.
		/// </summary>
		public Objective GetObjectiveFromID(int id)
		{
			for (int i = 0; i < m_BaseObjectives.Count; i++)
			{
				if (m_BaseObjectives[i].id == id)
				{
					return m_BaseObjectives[i];
				}
			}
			return null;
		}
	}
}
