/*
 * Passive ability that makes the unit impossible to deny from the moment its guard is boosted
 * until the next turn starts. DisableDenial adds the blocking handlers along with a turn-start
 * handler, and that handler removes all three.
 */
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class SuperiorTraining : MonoBehaviour, ISpecialAbility
	{
		public const string s_HelpKey = "Knight Passive 2";

        UnitManager m_Unit;

        public string hoverText { get { return HelpBoxController.instance.GetNameFromKey(helpTextKey, null); } }

        public string helpTextKey { get { return s_HelpKey; } }

        void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			m_Unit.stats.OnGuardBoost += DisableDenial;
		}

		void DisableDenial()
		{
			// Both hooks are needed because CheckCanBeDenied and TryToBeDenied are separate
			// queries on the unit's combat.
			m_Unit.combat.CheckCanBeDenied += PreventDenial;
			m_Unit.combat.TryToBeDenied += PreventDenial;
			CombatManager.instance.OnStartTurn += ReenableDenial;
		}

		void ReenableDenial()
		{
			m_Unit.combat.CheckCanBeDenied -= PreventDenial;
			m_Unit.combat.TryToBeDenied -= PreventDenial;
			CombatManager.instance.OnStartTurn -= ReenableDenial;
		}

		void PreventDenial(ref bool canBeDenied)
		{
			canBeDenied = false;
		}
	}
}
