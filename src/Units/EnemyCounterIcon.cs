/*
 * Controls a sprite on a child of a unit. The sprite becomes visible when the unit's class ends
 * its turn while the unit still has an action. It hides at the start of a turn and when the unit
 * starts a counterattack, dies or is stunned. Its only state is the sprite's enabled flag, which
 * static combat events and the CombatManager and StunnedUnits singletons switch on and off.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Units
{
	public class EnemyCounterIcon : MonoBehaviour
	{
		UnitManager m_Unit;
		SpriteRenderer m_Sprite;
		CombatManager m_Combat;
		StunnedUnits m_Stuns;
		void Awake()
		{
			// Outside combat nothing is hooked up and the sprite keeps whatever state the scene
			// gave it.
			if (CombatManager.instance == null) { return; }
			m_Unit = transform.parent.GetComponent<UnitManager>();
			m_Sprite = GetComponent<SpriteRenderer>();
			m_Sprite.enabled = false;
			UnitCombat.OnStartCounterAttack += CheckCounterAttack;
			UnitCombat.OnKillUnit += CheckDeath;
			m_Combat = CombatManager.instance;
			m_Combat.OnClassEndTurn += CheckAfterClassTurnEnd;
			m_Combat.OnStartTurn += ResetTurn;
			m_Stuns = StunnedUnits.instance;
			m_Stuns.OnStunUnit += CheckStun;
		}

		void OnDestroy()
		{
			UnitCombat.OnStartCounterAttack -= CheckCounterAttack;
			UnitCombat.OnKillUnit -= CheckDeath;
			if (m_Combat)
			{
				m_Combat.OnClassEndTurn -= CheckAfterClassTurnEnd;
				m_Combat.OnStartTurn -= ResetTurn;
			}
			if (m_Stuns)
			{
				m_Stuns.OnStunUnit -= CheckStun;
			}
		}

		void CheckCounterAttack(UnitManager attacker, UnitManager defender)
		{
			if (attacker != m_Unit) { return; }
			m_Sprite.enabled = false;
		}

		void CheckDeath(UnitManager attacker, UnitManager defender)
		{
			if (defender != m_Unit) { return; }
			m_Sprite.enabled = false;
		}

		void CheckAfterClassTurnEnd(UnitStats.Class classTurn, List<object> irrelevant)
		{
			if (classTurn != m_Unit.stats.characterClass) { return; }
			m_Sprite.enabled = m_Unit.turn.hasAction;
		}

		void CheckStun(UnitManager stunnedUnit)
		{
			if (stunnedUnit == m_Unit)
			{
				m_Sprite.enabled = false;
			}
		}

		void ResetTurn()
		{
			m_Sprite.enabled = false;
		}
	}
}
