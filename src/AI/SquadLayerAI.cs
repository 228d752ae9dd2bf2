using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.AI
{
	/// <summary>
	/// A group of AI units that share one objective and take their turn together. Registers with
	/// StrategyLayerAI only after being set up from a save, or once added by code elsewhere.
	/// </summary>
	public class SquadLayerAI : MonoBehaviour
	{
		public List<UnitLayerAI> units { get { return m_Units; } }
		public bool hasAttackThisTurn { get { return m_HasAttackThisTurn; } }
		/// <summary>
		/// True only if every unit still has its action. An empty squad counts as able to act.
		/// </summary>
		public bool canAllAct
		{
			get
			{
				for (int i = 0; i < m_Units.Count; i++)
				{
					if (!m_Units[i].unit.turn.hasAction)
					{
						return false;
					}
				}
				return true;
			}
		}
		
		const string _Unit = "Unit";
		const string _Index = "Index";
		const string _ID = "BehaviourID";

		List<UnitLayerAI> m_Units = new List<UnitLayerAI>();
		List<UnitLayerAI> m_UnitsMovedThisTurn = new List<UnitLayerAI>();
		
		Objective m_Objective;

		bool m_HasAttackThisTurn = false;

		void Start()
		{
			// Dead units are dropped through this event. The handler is unhooked in OnDestroy so a
			// destroyed squad is never called back.
			UnitCombat.OnUnitDeath += CheckDeadUnit;
		}

		void OnDestroy()
		{
			UnitCombat.OnUnitDeath -= CheckDeadUnit;
		}
		
		/// <summary>
		/// Serializes the squad into an XML object for save/load.
		/// </summary>
		/// <returns>XML object containing saved data.</returns>
		public XElement GetSerializedState()
		{
			// Don't save an empty squad
			if (m_Units.Count == 0)
			{
				// Returning null lets SaveSquads skip the squad, so an empty squad never reaches
				// the save data.
				return null;
			}
			
			XElement data = new XElement("AISquad");
			for (int i = 0; i < units.Count; i++)
			{
				// Units are stored by combat index, not by reference, so SetupFromXML can look
				// them up again after a load.
				XElement unit = new XElement(_Unit, units[i].unit.index);
				
				data.Add(unit);
			}
			
			// Assumes m_Objective is set. A non-empty squad with no objective would throw here.
			data.SetAttributeValue(_ID, m_Objective.id);

			return data;
		}

		/// <summary>
		/// Applies serialized save state to a squad.
		/// </summary>
		/// <param name="xData">Squad XML data.</param>
		public void SetupFromXML(XElement xData)
		{
			int id;
			if (xData.Attribute(_ID) != null && int.TryParse(xData.Attribute(_ID).Value, out id))
			{
				// The base objective is cloned onto this squad's GameObject, so SetObjective or
				// Destroy never touches the shared base copy.
				m_Objective = StrategyLayerAI.instance.GetObjectiveFromID(id).Clone(gameObject);
			}
			else
			{
				Debug.LogError("Failed to parse objective");
				// Without an objective the squad stays unregistered and its GameObject is not
				// destroyed.
				return;
			}
			
			// Descendants matches nested Unit elements too, not only direct children.
			foreach (XElement unitEle in xData.Descendants().Where(el => el.Name == _Unit))
			{
				int unitIndex;
				if (int.TryParse(unitEle.Value, out unitIndex))
				{
					UnitManager unit = CombatManager.instance.GetUnitByIndex(unitIndex);
					{
						if (unit)
						{
							if (unit.ai)
							{
								Add(unit.ai);
							}
							else
							{
								Debug.LogError("Tried to add a unit with no AI");
							}
						}
						else
						{
							Debug.LogError("Found no unit with index");
						}
					}
				}
			}

			// Only a squad with at least one unit is registered. An empty one is destroyed so it
			// never takes a turn.
			if (m_Units.Count > 0)
			{
				StrategyLayerAI.instance.AddSquad(this);
			}
			else
			{
				Debug.LogError("Created empty squad from XML");
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Assumes ally player turn has started.
		/// </summary>
		public void StartTurn()
		{
			// Runs as a coroutine so unit animations and pauses can stretch over many frames.
			StartCoroutine(TakeTurn());
		}

		/// <summary>
		/// AI goes through all turn phases.
		/// </summary>
		/// <returns>The turn.</returns>
		IEnumerator TakeTurn()
		{
			List<UnitLayerAI> unitsToMove = new List<UnitLayerAI>();
			List<UnitLayerAI> unitsToAttack = new List<UnitLayerAI>();

			bool foundActionThisPass = true;
			// Keep iterating until turn is complete or all units can't/won't do anything
			while (foundActionThisPass)
			{
				foundActionThisPass = false;

				#region Movement
				// Get all units that can move
				unitsToMove = m_Units.Where(unit => unit.unit.turn.hasAction).ToList();

				while (unitsToMove.Count > 0)
				{
					for (int i = 0; i < unitsToMove.Count; i++)
					{
						// Scores are recomputed after every single move, because
						// m_UnitsMovedThisTurn and unit positions change after each one.
						unitsToMove[i].GetMoves();
					}
					// Change order they sort in
					unitsToMove = unitsToMove.OrderBy(unit => unit.bestMove).ToList();

					UnitLayerAI currentUnit = null;
					for (int i = 0; i < unitsToMove.Count; i++)
					{
						// Wants to move
						if (unitsToMove[i].bestMove != unitsToMove[i].unit.movement.position)
						{
							currentUnit = unitsToMove[i];
							break;
						}
					}

					// Ran out of units that want to move
					if (currentUnit == null)
					{
						unitsToMove.Clear();
						break;
					}

					unitsToMove.Remove(currentUnit);
					// Recorded before the move starts, so later units' GetMoves can measure their
					// distance to this unit through GetDistanceToMovedUnitsOfSquad.
					m_UnitsMovedThisTurn.Add(currentUnit);
					// Move unit if has one
					if (currentUnit.bestMoveHasAttack)
					{
						m_HasAttackThisTurn = true;
					}

					if (currentUnit.StartMovementPhase())
					{
						foundActionThisPass = true;
					}
					// Waiting here keeps units acting one at a time, and holds the squad for as
					// long as anything keeps the AI paused.
					while (currentUnit.active || StrategyLayerAI.instance.paused)
					{
						yield return null;
					}
				}
				#endregion

				#region Attack
				// Get all units that can act
				unitsToAttack = m_Units.Where(u => u.unit.turn.hasAction).ToList();
			
				//Order units then do things
				while (unitsToAttack.Count > 0)
				{
					for (int i = 0; i < unitsToAttack.Count; i++)
					{
						unitsToAttack[i].GetAttacks();
					}
					// Refine order they sort in, so we check units with attacks first
					unitsToAttack = unitsToAttack.OrderBy(unit => unit.bestMove).ToList();
				
					UnitLayerAI currentUnit = null;
					
					for (int i = 0; i < unitsToAttack.Count; i++)
					{
						// Has an attack or ability to use
						if (unitsToAttack[i].bestMoveHasAttack || unitsToAttack[i].bestMoveHasAbility)
						{
							currentUnit = unitsToAttack[i];
							break;
						}
					}

					// Ran out of units that want to attack
					if (currentUnit == null)
					{
						unitsToAttack.Clear();
						break;
					}
					
					unitsToAttack.Remove(currentUnit);
					
					// Attack if has one
					if (currentUnit.StartAttackPhase())
					{
						foundActionThisPass = true;
					}

					while (currentUnit.active || StrategyLayerAI.instance.paused)
					{
						yield return null;
					}
				}
				#endregion
			}

			m_UnitsMovedThisTurn.Clear();
			m_HasAttackThisTurn = false;

			// Clears the active unit before handing over, so the next squad starts from no
			// selection.
			CombatManager.instance.ChangeActiveUnit(null);
			// Let next squad take its turn
			StrategyLayerAI.instance.AdvanceActiveSquad();
		}

		/// <summary>
		/// Updates to a new objective.
		/// </summary>
		/// <param name="newObjective">New objective.</param>
		public void SetObjective(Objective newObjective)
		{
			// A null objective is ignored, so the current objective is kept.
			if (!newObjective)
			{
				return;
			}

			// If we already have an objective, kill it
			if (m_Objective)
			{
				// Only the component is destroyed. Units are re-pointed to the new objective just
				// below.
				Destroy(m_Objective);
			}
			
			m_Objective = newObjective;
			// Tell all units
			for (int i = 0; i < m_Units.Count; i++)
			{
				m_Units[i].objective = m_Objective;
			}
			
			name = m_Objective.squadName;
		}

		/// <summary>
		/// Add a unit to this squad. Relegates squad and objective to unit.
		/// </summary>
		/// <param name="unit">Unit.</param>
		public void Add(UnitLayerAI unit)
		{
			// Don't want double entries
			if (!m_Units.Contains(unit))
			{
				m_Units.Add(unit);
			}
			unit.objective = m_Objective;
			unit.squad = this;
		}

		/// <summary>
		/// Same as Add, but with a range of units.
		/// </summary>
		/// <param name="units">Units.</param>
		public void AddRange(List<UnitLayerAI> units)
		{
			for (int i = 0; i < units.Count; i++)
			{
				Add(units[i]);
			}
		}

		/// <summary>
		/// Gets the best move score.
		/// </summary>
		/// <returns>The best move score.</returns>
		public int GetBestMoveScore()
		{
			// int.MinValue puts an empty squad below every real score in AdvanceActiveSquad.
			if (m_Units.Count == 0)
			{
				return int.MinValue;
			}
			for (int i = 0; i < m_Units.Count; i++)
			{
				m_Units[i].GetMoves();
			}
			// Uses sorting
			m_Units = m_Units.OrderBy(unit => unit.bestMove).ToList();
			
			// First entry is "best" but might not be able to move
			for (int i = 0; i < m_Units.Count; i++)
			{
				if (m_Units[i].bestMove != (AIMoveData)null)
				{
					return m_Units[i].bestMove.score;
				}
			}

			return int.MinValue;
		}

		/// <summary>
		/// Gets the distance to all other already moved units in the squad.
		/// </summary>
		/// <returns>The distance to moved units.</returns>
		/// <param name="unit">Requesting unit.</param>
		/// <param name="move">Move target.</param>
		public int GetDistanceToMovedUnitsOfSquad(UnitLayerAI unit, AIMoveData move)
		{
			// Moved units with no path add nothing. The requesting unit is excluded, so its own
			// earlier move does not count.
			int sum = 0;
			for(int i = 0; i < m_UnitsMovedThisTurn.Count; i++)
			{
				if (m_UnitsMovedThisTurn[i] != unit)
				{
					PathInfo path = StrategyLayerAI.instance.GetBestPath(m_UnitsMovedThisTurn[i].unit, move);
					if (path != (PathInfo)null)
					{
						sum += path.lengthExcludingSelf;
					}
				}
			}
			return sum;
		}

		/// <summary>
		/// Removes unit from squad if it dies.
		/// </summary>
		/// <param name="unit">Unit.</param>
		void CheckDeadUnit(UnitManager unit)
		{
			for (int i = 0; i < m_Units.Count; i++)
			{
				if (m_Units[i].unit == unit)
				{
					// Returns after the first match, which relies on Add keeping a unit in the
					// list only once.
					m_Units.RemoveAt(i);
					if (m_Units.Count == 0)
					{
						StrategyLayerAI.instance.RemoveEmptySquad(this);
					}
					return;
				}
			}
		}
	}
}
