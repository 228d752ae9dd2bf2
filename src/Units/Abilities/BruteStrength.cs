/*
 * Gives its unit a heal of 5 health in exchange for 1 willpower and the turn's action, and the
 * heal can be triggered by a player click or chosen by the AI. On Awake, the unit setter registers
 * the component as the unit's second special ability. A player click applies the effect through
 * TakeAction and then returns the unit to move selection. For the AI, GetAIAttacksFromParent
 * scores a single candidate that extends a parent move, and AIUseSpecialAction applies the same
 * effect without touching player input.
 */
using UnityEngine;
using System.Collections.Generic;
using Echoes.AI;

namespace Echoes.Units.Abilities
{
public class BruteStrength : MonoBehaviour, IAIAction, ISpecialAbility, ISpecialAction
{
    private const string s_HelpKey = "Barbarian Special 2";

    [SerializeField] private Sprite[] m_ButtonSprites;

    private UnitManager m_Unit;
    private int m_WillpowerCost = 1;
    private int m_HealValue = 5;

    #region Properties

    public Sprite[] buttonSprites { get { return m_ButtonSprites; } }

    /// <summary>
    /// The ability is only available while the unit can pay the willpower cost and still has its
    /// action for the turn.
    /// </summary>
    public bool canSpecialAction { get { return m_Unit.stats.willpower >= m_WillpowerCost && m_Unit.turn.hasAction; } }

    public string hoverText { get { return HelpBoxController.instance.GetNameFromKey(helpTextKey, null); } }

    public string helpTextKey { get { return s_HelpKey; } }

    public int willpowerCost { get { return m_WillpowerCost; } }

    /// <summary>
    /// Assigning the unit also registers this component as that unit's specialAbility2, so
    /// reassigning it rebinds the slot.
    /// </summary>
    public UnitManager unit { get { return m_Unit; } set { m_Unit = value; m_Unit.specialAbility2 = this; } }

    #endregion //Properties

    private void Awake()
    {
        unit = GetComponent<UnitManager>();
    }

    public void ClickAction()
    {
        TakeAction();
        m_Unit.playerInteraction.GoToSelectMove();
    }

    private void TakeAction()
    {
        m_Unit.stats.BuffHealth(m_HealValue);
        m_Unit.stats.ChangeWillpower(-m_WillpowerCost);
        m_Unit.turn.UseAction();
    }

    public void HoverAction(bool hover)
    {

    }

    #region AI Methods

    public void AIUseSpecialAction(AIMoveData action)
    {
        TakeAction();
    }

    public List<AIMoveData> GetAIAttacksFromParent(AIMoveData parent)
    {
        List<AIMoveData> output = new List<AIMoveData>();

        // The parent's accumulated willpower cost counts too, so a chain the unit cannot afford in
        // full yields no candidate.
        if (m_Unit.stats.willpower < m_WillpowerCost + parent.willpowerCost)
        {
            return output;
        }

        AIMoveData currentMoveData = new AIMoveData(parent);

        currentMoveData.willpowerCost += m_WillpowerCost;

        currentMoveData.attackScoreMajor += m_HealValue;
        // Missing willpower lowers the score. Example: heal 5, cost 1, max 4, current 3 gives 5 -
        // 1*(4-3) = 4.
        currentMoveData.attackScoreMajor -= m_WillpowerCost * (m_Unit.stats.maxWillpower - m_Unit.stats.willpower);
        currentMoveData.endAbility = this;

        output.Add(currentMoveData);

        return output;
    }

    #endregion //AI Methods
}
}
