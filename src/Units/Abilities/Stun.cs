/*
 * Passive ability that stuns each target this unit hits, through the StunnedUnits singleton. It
 * listens to the static combat-hit event, which fires for all units, and ignores hits made by
 * other units.
 */
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class Stun : MonoBehaviour, ISpecialAbility
	{
        public const string s_HelpKey = "HeavyMerc Passive";

		UnitManager m_Unit;

        public string hoverText { get { return HelpBoxController.instance.GetNameFromKey(helpTextKey, null); } }

		public string helpTextKey { get { return s_HelpKey; } }

		void Awake()
        {
            m_Unit = GetComponent<UnitManager>();
            UnitCombat.OnCombatHit += StunUnit;
            m_Unit.AddPassive(this);
        }

		void OnDestroy()
		{
			UnitCombat.OnCombatHit -= StunUnit;
		}

		void StunUnit(UnitManager attacker, UnitManager target)
        {
            if (attacker != m_Unit)
            {
                return;
            }
            StunnedUnits.instance.StunUnit(target);
        }
	}
}
