/*
 * Passive ability for ranged units. Through hooks on the unit's combat and stats, it stops the
 * unit from denying, sets its self and ally flanking bonuses to zero, and prevents critical hits.
 */
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class Ranged : MonoBehaviour, ISpecialAbility
	{
		public const string _HelpKey = "Ranged";		

		public string hoverText { get { return _HelpKey; } }
		public string helpTextKey { get { return _HelpKey; } }

		UnitManager m_Unit;

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			m_Unit.combat.CheckCanDeny += PreventDenial;
			m_Unit.stats.GetAllyFlankingBonus += SetFlankingToZero;
			m_Unit.stats.GetSelfFlankingBonus += SetFlankingToZero;
			m_Unit.stats.CheckCanCrit += PreventCrit;
		}

		void PreventDenial(ref bool canDeny)
		{
			canDeny = false;
		}

		void SetFlankingToZero(ref int flanking)
		{
			flanking = 0;
		}

		void PreventCrit(ref bool canCrit)
		{
			canCrit = false;
		}
	}
}
