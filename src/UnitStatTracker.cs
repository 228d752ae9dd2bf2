/*
 * Fills a panel of text fields with one unit's health, guard, willpower, attack, movement and
 * rank. SetUnit moves the event subscriptions from the previous unit to the new one and pushes the
 * current values. A null unit blanks every field and paints it black, which Awake does at start.
 * Each update handler writes the current value, the maximum where there is one, and picks a colour
 * from a serialized array by how the value compares to its maximum or base.
 */
using UnityEngine;
using UnityEngine.UI;

using Echoes.Units;

namespace Echoes
{
	public class UnitStatTracker : MonoBehaviour
	{
		[SerializeField]
		private Text m_CurrentHP = null;
		[SerializeField]
		private Text m_HPSeparator = null;
		private const string _None = "";
		[SerializeField]
		private Text m_MaxHP = null;
		private const string _Separator = "/";
		[SerializeField]
		private Text m_CurrentGuard = null;
		[SerializeField]
		private Text m_GuardSeparator = null;
		[SerializeField]
		private Text m_MaxGuard = null;
		[SerializeField]
		private Text m_Rank = null;
		[SerializeField]
		private Text m_Will = null;
		[SerializeField]
		private Text m_WillSeparator = null;
		[SerializeField]
		private Text m_MaxWill = null;
		[SerializeField]
		private Text m_Attack = null;
		[SerializeField]
		private Text m_Movement = null;
		[SerializeField]
		private Text m_MovementSeparator = null;
		[SerializeField]
		private Text m_MaxMovement = null;
		/// <summary>
		/// Indexed 0 at full, 1 above 70 %, 2 above 30 %, 3 otherwise and 4 at zero, so it needs
		/// five entries; m_HPColors follows the same layout.
		/// </summary>
		[Header("Colors")]
		[SerializeField]
		private Color[] m_GuardColors = new Color[0];
		private const float _HighThreshold = 0.7f;
		private const float _LowThreshold = 0.3f;
		[SerializeField]
		private Color[] m_HPColors = new Color[0];
		/// <summary>
		/// Entry 0 when attack equals base attack, entry 1 otherwise.
		/// </summary>
		[SerializeField]
		private Color[] m_AttackColors = new Color[0];
		/// <summary>
		/// Entry 0 while willpower is above zero, entry 1 otherwise; m_MoveColors uses the same
		/// rule for movement.
		/// </summary>
		[SerializeField]
		private Color[] m_WillColors = new Color[0];
		[SerializeField]
		private Color[] m_MoveColors = new Color[0];

		private UnitManager m_Unit = null;

		private void Awake()
		{
			SetUnit(null);
		}

		public void SetUnit(UnitManager unit)
		{
			// The old unit is unsubscribed, when it still exists by Unity's null check, so the
			// panel stops following it before switching.
			if (m_Unit)
			{
				//Unsubscribe to the old unit
				m_Unit.stats.OnGuardUpdate -= UpdateGuard;
				m_Unit.stats.OnHealthUpdate -= UpdateHealth;
				m_Unit.stats.OnWillpowerUpdate -= UpdateWillpower;
				m_Unit.stats.OnAttackUpdate -= UpdateAttack;
				m_Unit.turn.OnMovementUpdate -= UpdateMovement;
				m_Unit.stats.OnRankUpdate -= UpdateRank;
				m_Unit.stats.OnSetRank -= UpdateRank;
			}
			m_Unit = unit;
			if (!m_Unit)//If unit is removed or null
			{
				m_CurrentHP.text = string.Empty;
				m_HPSeparator.text = string.Empty;
				m_MaxHP.text = string.Empty;
				m_CurrentGuard.text = string.Empty;
				m_GuardSeparator.text = string.Empty;
				m_MaxGuard.text = string.Empty;
				m_Rank.text = string.Empty;
				m_Will.text = string.Empty;
				m_WillSeparator.text = string.Empty;
				m_MaxWill.text = string.Empty;
				m_Attack.text = string.Empty;
				m_Movement.text = string.Empty;
				m_MovementSeparator.text = string.Empty;
				m_MaxMovement.text = string.Empty;
				m_CurrentHP.color = Color.black;
				m_HPSeparator.color = Color.black;
				m_MaxHP.color = Color.black;
				m_CurrentGuard.color = Color.black;
				m_GuardSeparator.color = Color.black;
				m_MaxGuard.color = Color.black;
				m_Rank.color = Color.black;
				m_Attack.color = Color.black;
				m_Movement.color = Color.black;
				m_MovementSeparator.color = Color.black;
				m_MaxMovement.color = Color.black;
				m_Will.color = Color.black;
				m_WillSeparator.color = Color.black;
				m_MaxWill.color = Color.black;
			}
			else//If unit is added
			{
				//Subscribe to the new unit
				m_Unit.stats.OnGuardUpdate += UpdateGuard;
				m_Unit.stats.OnHealthUpdate += UpdateHealth;
				m_Unit.stats.OnWillpowerUpdate += UpdateWillpower;
				m_Unit.stats.OnAttackUpdate += UpdateAttack;
				m_Unit.stats.OnRankUpdate += UpdateRank;
				// The same handler serves both rank events, since it only reads the rank name.
				m_Unit.stats.OnSetRank += UpdateRank;
				m_Unit.turn.OnMovementUpdate += UpdateMovement;
				//Set starting values
				UpdateGuard(m_Unit.stats.currentGuard);
				UpdateHealth(m_Unit.stats.currentHP);
				UpdateWillpower(m_Unit.stats.willpower);
				UpdateAttack(m_Unit.stats.attack);
				UpdateMovement(m_Unit.turn.effectiveMovement);
				UpdateRank(m_Unit.stats.rank);
			}
		}

		private void UpdateGuard(int newValue)
		{
			m_CurrentGuard.text = newValue.ToString();
			m_MaxGuard.text = m_Unit.stats.maxGuard.ToString();
			m_MaxGuard.color = m_GuardColors[0];
			m_GuardSeparator.text = _Separator;
			// Full guard is checked before zero, so a maximum of zero shows the full colour.
			// Example with maximum 10: 5 gives 0.5 and entry 2; 3 gives exactly 0.3, which is not
			// above the low threshold, so entry 3.
			if (newValue == m_Unit.stats.maxGuard)
			{
				m_CurrentGuard.color = m_GuardColors[0];
			}
			else if (newValue == 0)
			{
				m_CurrentGuard.color = m_GuardColors[4];
			}
			else if ((float)newValue / m_Unit.stats.maxGuard > _HighThreshold)	//If our value is high
			{
				m_CurrentGuard.color = m_GuardColors[1];
			}
			else if ((float)newValue / m_Unit.stats.maxGuard > _LowThreshold)  //If our value is less than maximum but high
			{
				m_CurrentGuard.color = m_GuardColors[2];
			}
			else//If we're at a low value
			{
				m_CurrentGuard.color = m_GuardColors[3];
			}
		}

		private void UpdateAttack(int newValue)
		{
			m_Attack.text = newValue.ToString();
			m_Attack.color = newValue == m_Unit.stats.baseAttack ? m_AttackColors[0] : m_AttackColors[1];
		}

		private void UpdateHealth(int newValue)
		{
			m_CurrentHP.text = newValue.ToString();
			m_MaxHP.text = m_Unit.stats.maxHP.ToString();
			m_MaxHP.color = m_HPColors[0];
			m_HPSeparator.text = _Separator;
			// Same banding as guard; the float cast keeps 7 / 10 from truncating to 0.
			if (newValue == m_Unit.stats.maxHP)
			{
				m_CurrentHP.color = m_HPColors[0];
			}
			else if (newValue == 0)
			{
				m_CurrentHP.color = m_HPColors[4];
			}
			else if ((float)newValue / m_Unit.stats.maxHP > _HighThreshold)	//If our value is over healthy
			{
				m_CurrentHP.color = m_HPColors[1];
			}
			else if ((float)newValue / m_Unit.stats.maxHP > _LowThreshold)  //If our value is less than maximum but not low
			{
				m_CurrentHP.color = m_HPColors[2];
			}
			else//If we're at a low value
			{
				m_CurrentHP.color = m_HPColors[3];
			}
		}

		private void UpdateWillpower(int newValue)
		{
			m_Will.text = newValue.ToString();
			m_MaxWill.text = m_Unit.stats.maxWillpower.ToString();
			m_WillSeparator.text = _Separator;
			// Only the current number is coloured; the separator and maximum keep whatever colour
			// they already had.
			m_Will.color = newValue > 0 ? m_WillColors[0] : m_WillColors[1];
		}

		private void UpdateRank(UnitStats.Rank newValue)
		{
			// Ignores newValue and shows the stats' rank name.
			m_Rank.text = m_Unit.stats.rankName;
		}

		private void UpdateMovement(int newValue)
		{
			m_Movement.text = newValue.ToString();
			m_MaxMovement.text = m_Unit.turn.baseMovement.ToString();
			m_MovementSeparator.text = _Separator;
			m_Movement.color = newValue > 0 ? m_MoveColors[0] : m_MoveColors[1];
		}
	}
}
