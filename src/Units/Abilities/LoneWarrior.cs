/*
 * Passive ability that sets both the self and the ally flanking bonus values passed through this
 * unit's stats hooks to zero.
 */
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class LoneWarrior : MonoBehaviour, ISpecialAbility
	{
		public const string _HelpKey = "Lone Warrior";

		public string hoverText { get { return _HelpKey; } }

		public string helpTextKey { get { return _HelpKey; } }
		UnitManager m_Unit;

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			m_Unit.stats.GetSelfFlankingBonus += SetFlankingToZero;
			m_Unit.stats.GetAllyFlankingBonus += SetFlankingToZero;
		}

		/// <summary>
		/// Overwrites the value rather than subtracting from it.
		/// </summary>
		void SetFlankingToZero(ref int flanking)
		{
			flanking = 0;
		}
	}
}
