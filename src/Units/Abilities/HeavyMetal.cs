/*
 * Activating the ability subscribes five handlers: the static combat-hit event, the unit's target
 * search, end of turn, the positional attack modifier and combat reset. RemoveKnockback
 * unsubscribes exactly the same five and takes back the attack buff, so the two lists must stay
 * matched. While the ability is active, SeekExtraTargets adds enemies standing directly behind an
 * adjacent target, and KnockbackUnit pushes an adjacent hit target one tile straight away.
 * CheckForCliff makes predicted damage equal the defender's remaining resilience whenever that
 * push would land on a cliff or ledge. m_KnockbackEnabled stops reactivation, which would
 * otherwise subscribe every handler a second time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Echoes.Units.Abilities
{
/// <summary>
/// Special ability that spends 1 willpower (the action it requires is kept for the attack) for +2
/// attack and a knockback on melee hits, lasting until the turn ends or combat resets.
/// </summary>
public class HeavyMetal : MonoBehaviour, ISpecialAbility, ISpecialAction
{
    private const string s_HelpKey = "HeavyMerc Special 2";

    [SerializeField] private Sprite[] m_ButtonSprites;
    [SerializeField] private Color m_AbilityColor = Color.yellow;

    private UnitManager m_Unit;
    private bool m_KnockbackEnabled;
    private int m_WillpowerCost = 1;
    private int m_AttackBonus = 2;

    #region Properties

    public Sprite[] buttonSprites { get { return m_ButtonSprites; } }

    /// <summary>
    /// The unit must have its action and still be able to move or attack, because TakeAction does
    /// not spend the action.
    /// </summary>
    public bool canSpecialAction { get { return m_Unit.stats.willpower >= m_WillpowerCost && !m_KnockbackEnabled && m_Unit.turn.hasAction && (m_Unit.turn.canMove || m_Unit.turn.canAttack); } }

    public string hoverText { get { return HelpBoxController.instance.GetNameFromKey(helpTextKey, null); } }

    public string helpTextKey { get { return s_HelpKey; } }

    public int willpowerCost { get { return m_WillpowerCost; } }

    public UnitManager unit { get { return m_Unit; } set { m_Unit = value; m_Unit.specialAbility2 = this; } }

    #endregion //Properties

    private void Awake()
    {
        unit = GetComponent<UnitManager>();
    }

    public void ClickAction()
    {
        TakeAction();
        // The action is still unspent, so control returns to the action menu rather than to move
        // selection.
        m_Unit.playerInteraction.GoToSelectAction();
    }

    private void TakeAction()
    {
        // OnCombatHit is static and fires for hits by any unit, which is why KnockbackUnit checks
        // the aggressor.
        UnitCombat.OnCombatHit += KnockbackUnit;
        m_Unit.combat.OnTryTargetUnits += SeekExtraTargets;
        // Both end of turn and combat reset lead to RemoveKnockback, and whichever fires first
        // unsubscribes the other.
        m_Unit.turn.OnEndTurn += RemoveKnockback;
        m_Unit.stats.GetPositionalAttackModifier += CheckForCliff;
        CombatManager.instance.OnResetCombat += RemoveKnockback;
        m_Unit.stats.ChangeWillpower(-m_WillpowerCost);
        m_Unit.unitEffects.PowerUpAnimation(m_AbilityColor);
        m_Unit.stats.BuffAttack(m_AttackBonus);
        m_KnockbackEnabled = true;
    }

    public void HoverAction(bool hover)
    {

    }

    private void RemoveKnockback()
    {
        UnitCombat.OnCombatHit -= KnockbackUnit;
        m_Unit.combat.OnTryTargetUnits -= SeekExtraTargets;
        m_Unit.turn.OnEndTurn -= RemoveKnockback;
        m_Unit.stats.GetPositionalAttackModifier -= CheckForCliff;
        CombatManager.instance.OnResetCombat -= RemoveKnockback;
        m_Unit.stats.BuffAttack(-m_AttackBonus);
        m_KnockbackEnabled = false;
    }

    private void SeekExtraTargets(List<UnitManager> units, IntVector2 position)
    {
        // A null position means the attack comes from the unit's current tile. PlayerInteraction
        // passes null when no move precedes the attack.
        if (position == null)
        {
            position = unit.movement.position;
        }

        // The count is captured before the loop, so units added here are never examined themselves
        // and the chain stays one tile deep.
        for (int i = units.Count, j = 0; j < i; j++)
        {
            if (units[j].movement.position.Distance(position) != 1)
            {
                continue;
            }

            // This is the tile just beyond the target. Example: position (3,3) and target at (4,3)
            // give (3,3) + 2*(1,0) = (5,3).
            UnitManager hit = Grid.instance.GetUnit(position + (2 * (units[j].movement.position - position)));

            if (hit && hit.faction != m_Unit.faction)
            {
                units.Add(hit);
            }
        }
    }

    private void KnockbackUnit(UnitManager aggressor, UnitManager target)
    {
        // Only this unit's own hits on adjacent targets cause a push.
        if (aggressor != m_Unit || m_Unit.movement.position.Distance(target.movement.position) > 1)
        {
            return;
        }

        IntVector2 pushTarget = m_Unit.movement.position + (2 * (target.movement.position - m_Unit.movement.position));

        // Pushing a unit onto a cliff or ledge tile knocks it off, and both cases are credited to
        // this unit as a kill.
        if (Grid.instance.IsCliffTile(pushTarget))
        {
            target.movement.KnockOffCliff(pushTarget, unit);
            m_Unit.stats.KillEnemy();
        }
        else if (Grid.instance.IsLedgeTile(pushTarget))
        {
            target.movement.KnockOffLedge(pushTarget, unit);
            m_Unit.stats.KillEnemy();
        }
        else if (Grid.instance.IsInGrid(pushTarget) && !target.stats.dead)
        {
            // An empty tile gives a full slide, and a tile held by the target's own faction gives
            // a half slide. A tile held by any other unit leaves the target in place.
            if (!Grid.instance.GetUnit(pushTarget))
            {
                target.movement.Slide(pushTarget);
            }
            else if (Grid.instance.GetUnit(pushTarget).faction == target.faction)
            {
                target.movement.HalfSlide(pushTarget);
            }
        }
    }

    /// <summary>
    /// This handler adjusts the damage prediction through the ref parameter, using the same
    /// push-tile arithmetic as KnockbackUnit.
    /// </summary>
    private void CheckForCliff(ref int damage, IntVector2 attackerPosition, UnitManager defender)
    {
        if (attackerPosition.Distance(defender.movement.position) > 1)
        {
            return;
        }

        IntVector2 sendTarget = attackerPosition + (2 * (defender.movement.position - attackerPosition));

        if (Grid.instance.IsCliffTile(sendTarget) || Grid.instance.IsLedgeTile(sendTarget))
        {
            // Setting damage to the defender's current resilience presents a cliff or ledge push
            // as a hit that uses up all of it.
            damage = defender.stats.currentResilience;
        }
    }
}
}
