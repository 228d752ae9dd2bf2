/*
 * Passive ability that gives its unit one extra action for each kill it makes, then plays a
 * yellow-by-default power-up effect half a second later. The handler listens to the static kill
 * event, which fires for every unit, so it filters by attacker.
 */
using System.Collections;
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class KillerInstinct : MonoBehaviour, ISpecialAbility
	{
        private const string _HelpKey = "Killer Instinct";
        public string hoverText { get { return _HelpKey; } }
        public string helpTextKey { get { return _HelpKey; } }

        private UnitManager m_Unit;
		[SerializeField]
		Color m_PowerUpColor = Color.yellow;

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			UnitCombat.OnKillUnit += RefreshAction;
		}

		void OnDestroy()
		{
			UnitCombat.OnKillUnit -= RefreshAction;
		}

		void RefreshAction(UnitManager attacker, UnitManager deadUnit)
		{
			if (attacker == m_Unit)
			{
				m_Unit.turn.AddActions(1);
				StartCoroutine(PowerUpAfterDelay());
			}
		}

		IEnumerator PowerUpAfterDelay()
		{
			yield return new WaitForSeconds(0.5f);
			m_Unit.unitEffects.PowerUpAnimation(m_PowerUpColor);
		}
	}
}
