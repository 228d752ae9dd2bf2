/*
 * Passive ability that lets units with this same component shield each other. While the attacked
 * unit still has guard, each qualifying ally on the two cells beside it lowers the flanking value
 * by one, and GridUI can ask for those same allies so it can show them. An ally qualifies only if
 * it is in the grid, shares the faction, carries this component and has guard above zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class DefensiveFormation : MonoBehaviour, ISpecialAbility
	{
		public const string _HelpKey = "Defensive Formation";

		public string hoverText { get { return _HelpKey; } }
		public string helpTextKey { get { return _HelpKey; } }

		UnitManager m_Unit;

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			UnitCombat.OnStartCombat += SetEnemy;
			m_Unit.stats.GetDefensiveFlankingBonus += DefensiveFlanking;
			// GridUI may be absent, so its hook is optional.
			if (GridUI.instance)
			{
				GridUI.instance.GetDefensiveFlankers += AddDefensiveFlanking;
			}
		}

		void OnDestroy()
		{
			UnitCombat.OnStartCombat -= SetEnemy;
			if (GridUI.instance)
			{
				GridUI.instance.GetDefensiveFlankers -= AddDefensiveFlanking;
			}
		}

		/// <summary>
		/// Changes flanking through the ref parameter, so one call can lower it by at most two, one
		/// for each side.
		/// </summary>
		void DefensiveFlanking(ref int flanking, IntVector2 attackerPosition)
		{
			if (m_Unit.stats.currentGuard <= 0)
			{
				return;
			}
			// The two cells checked lie at plus and minus direction.transpose from this unit,
			// taken from the normalized vector toward the attacker.
			IntVector2 direction = (attackerPosition - m_Unit.movement.position).normalized;
			UnitManager adjacentDefender = Grid.instance.GetUnit(m_Unit.movement.position + direction.transpose);
			if (adjacentDefender && Grid.instance.IsInGrid(adjacentDefender.movement.position) &&
			    adjacentDefender.faction == m_Unit.faction && 
			    adjacentDefender.GetComponent<DefensiveFormation>() != null && adjacentDefender.stats.currentGuard > 0)
			{
				flanking--;
			}
			adjacentDefender = Grid.instance.GetUnit(m_Unit.movement.position - direction.transpose);
			if (adjacentDefender && Grid.instance.IsInGrid(adjacentDefender.movement.position) &&
			    adjacentDefender.faction == m_Unit.faction && 
			    adjacentDefender.GetComponent<DefensiveFormation>() != null && adjacentDefender.stats.currentGuard > 0)
			{
				flanking--;
			}
		}

		void SetEnemy(UnitManager aggressor, UnitManager target)
		{
			if (target != m_Unit)
			{
				return;
			}
		}

		/// <summary>
		/// Runs the same neighbour test as DefensiveFormation-flanking, but adds the qualifying
		/// allies to flankers instead of changing a count. It does nothing unless the defender it
		/// is asked about is this unit.
		/// </summary>
		void AddDefensiveFlanking(IntVector2 attackerPosition, UnitManager defender, List<UnitManager> flankers)
		{
			if (defender != m_Unit || m_Unit.stats.currentGuard <= 0)
			{
				return;
			}
			IntVector2 direction = (attackerPosition - defender.movement.position).normalized;
			UnitManager adjacentDefender = Grid.instance.GetUnit(m_Unit.movement.position + direction.transpose);
			if (adjacentDefender && Grid.instance.IsInGrid(adjacentDefender.movement.position) &&
			    adjacentDefender.faction == m_Unit.faction && adjacentDefender.GetComponent<DefensiveFormation>() != null
			    && adjacentDefender.stats.currentGuard > 0)
			{
				flankers.Add(adjacentDefender);
			}
			adjacentDefender = Grid.instance.GetUnit(m_Unit.movement.position - direction.transpose);
			if (adjacentDefender && Grid.instance.IsInGrid(adjacentDefender.movement.position) &&
			    adjacentDefender.faction == m_Unit.faction && adjacentDefender.GetComponent<DefensiveFormation>() != null
			    && adjacentDefender.stats.currentGuard > 0)
			{
				flankers.Add(adjacentDefender);
			}
		}
	}
}
