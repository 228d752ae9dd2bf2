/*
 * Passive dodge ability: on each turn the unit can refuse a limited number of denials, one by
 * default. Its help key depends on whether the unit is an archer.
 */
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class Slippery : MonoBehaviour, ISpecialAbility
	{
		public const string _ArcherHelpKey = "Archer Slippery";
		public const string _TahiraHelpKey = "Tahira Slippery";

		UnitManager m_Unit;
		CombatManager m_Combat;

		/// <summary>
		/// Starts at zero, so no dodge is available until the first OnStartTurn refills it.
		/// </summary>
		int m_DodgesThisTurn;
		[SerializeField]
		int m_DodgesPerTurn = 1;

        public string hoverText { get { return HelpBoxController.instance.GetNameFromKey(helpTextKey, null); } }
        public string helpTextKey { get { return m_Unit.unitType == UnitManager.UnitType.archer ? _ArcherHelpKey 
			: _TahiraHelpKey; } }

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_Unit.AddPassive(this);
			// Without a CombatManager the counter is never refilled.
			if (CombatManager.instance != null)
			{
				m_Combat = CombatManager.instance;
				m_Combat.OnStartTurn += ResetDodges;
			}
			m_Unit.combat.TryToBeDenied += Dodge;
		}

		void OnDestroy()
		{
			if (m_Combat != null)
			{
				m_Combat.OnStartTurn -= ResetDodges;
			}
		}

		void ResetDodges()
		{
			m_DodgesThisTurn = m_DodgesPerTurn;
		}

		void Dodge(ref bool canBeDenied)
		{
			if (m_DodgesThisTurn > 0)
			{
				m_DodgesThisTurn--;
				canBeDenied = false;
			}
		}
	}
}
