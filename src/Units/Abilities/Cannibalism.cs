/*
 * Passive ability that responds whenever its own unit is credited with a kill: it calls BuffHealth
 * with a serialized amount and plays a red-by-default power-up effect half a second later. It
 * registers itself with the unit as a passive and listens to the static kill event, which fires
 * for every unit, so the handler filters by victim and attacker.
 */
using System.Collections;
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class Cannibalism : MonoBehaviour, ISpecialAbility
	{
        const string _HelpText = "Brute Strength";

        public string helpTextKey { get { return _HelpText; } }

        public string hoverText { get { return _HelpText; } }

        private UnitManager m_Unit;
		[SerializeField]
		int m_Heal = 5;
		[SerializeField]
		Color m_PowerUpColor = Color.red;

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			UnitCombat.OnKillUnit += AddHealthOnKill;
		}

		void OnDestroy()
		{
			UnitCombat.OnKillUnit -= AddHealthOnKill;
		}

		void AddHealthOnKill(UnitManager attacker, UnitManager deadUnit)
		{
			// Once this unit is the one killed, it stops listening to kills.
			if (deadUnit == m_Unit)
			{
				UnitCombat.OnKillUnit -= AddHealthOnKill;
				return;
			}
			if (attacker != m_Unit)
			{
				return;
			}
			m_Unit.stats.BuffHealth(m_Heal);
			StartCoroutine(PowerUpAfterDelay());
		}

		IEnumerator PowerUpAfterDelay()
		{
			yield return new WaitForSeconds(0.5f);
			m_Unit.unitEffects.PowerUpAnimation(m_PowerUpColor);
		}
	}
}
