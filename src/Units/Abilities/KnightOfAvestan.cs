/*
 * Passive ability that adds one to the value passed through the stats' GetSelfFlankingBonus hook.
 * Its hover text comes from the help box's name lookup for its key.
 */
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class KnightOfAvestan : MonoBehaviour, ISpecialAbility
	{
        public const string s_HelpKey = "Knight Passive";

		UnitManager m_Unit;

		public string hoverText { get { return HelpBoxController.instance.GetNameFromKey(helpTextKey, null); } }

		public string helpTextKey { get { return s_HelpKey; } }

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			m_Unit.stats.GetSelfFlankingBonus += BuffFlanking;
		}

		void BuffFlanking(ref int flanking)
		{
			flanking++;
		}
	}
}
