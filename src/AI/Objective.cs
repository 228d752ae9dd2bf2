using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes.AI
{
	/// <summary>
	/// The goal of an AI squad. Each squad holds its own copy (Clone), and the id names the base
	/// objective in saves. Moves closer to the goal score higher: closer to the area when one is
	/// set, otherwise closer to the nearest enemy unit.
	/// </summary>
	public class Objective : MonoBehaviour
	{
		[SerializeField]
		int m_ID = 0;
		[SerializeField]
		string m_SquadName = "Squad";
		[SerializeField]
		IntRect m_Area = new IntRect(0, 0, 0, 0);

		public int id { get { return m_ID; } }
		public string squadName { get { return m_SquadName; } }

		/// <summary>
		/// Adds a copy of this objective to the owner.
		/// </summary>
		public Objective Clone(GameObject owner)
		{
			Objective copy = (Objective)owner.AddComponent(GetType());
			copy.m_ID = m_ID;
			copy.m_SquadName = m_SquadName;
			copy.m_Area = m_Area;
			return copy;
		}

		/// <summary>
		/// Lowers the move's objective score by the steps still needed to reach the goal.
		/// </summary>
		public void ApplyObjectiveModifiers(UnitLayerAI unit, AIMoveData move)
		{
			PathInfo path = null;
			if (m_Area.tiles.Count > 0)
			{
				// Searched once, then cached by the area
				m_Area.DetermineDistances();
				path = m_Area.GetBestPath(move);
			}
			else
			{
				List<UnitManager> enemies = CombatManager.instance.GetUnitsInFaction(CombatManager.OtherFaction(unit.unit.faction));
				if (enemies.Count > 0)
				{
					path = StrategyLayerAI.instance.GetBestPathToUnits(enemies, move);
				}
			}

			if (path != (PathInfo)null)
			{
				move.objectiveScore -= path.lengthExcludingSelf;
			}
		}
	}
}
