/*
 * Runs each unit's player-control state machine during combat. Update reads the hovered tile and
 * clicks and, depending on State, lets the player choose a destination, choose a target, or return
 * to the action menu. The static _CurrentUnit points at the instance most recently made active,
 * and the static MoveCurrentUnit and CurrentUnitAttack forward UI commands to it. m_MoveTarget,
 * m_BufferedMoveTarget and m_EnemyUnits hold the pending choice. TakeMove and MakeAttack carry it
 * out, and AdvanceOnIdle waits for animations before attacking a queued target or reopening the
 * action menu. Every GoTo method first calls SetUnitActive, which resets the UI and the pending
 * choice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Echoes.Units.Abilities;

namespace Echoes.Units
{
public class PlayerInteraction : MonoBehaviour
{
    /// <summary>
    /// UnitActive covers the time a move or attack is playing out, and ExternalControl follows
    /// CedeControl. canSwitch is false in both states.
    /// </summary>
    public enum State
    {
        Inactive,
        SelectAction,
        SelectMove,
        SelectAttack,
        UnitActive,
        ExternalControl
    }

    public static event Action<UnitManager> OnUnitActive;
    public static event Action<UnitManager> OnUnitIdle;
    public static event Action<UnitManager> OnUnitInactive;

    /// <summary>
    /// These three are public static delegate fields rather than events, so any code can invoke or
    /// replace them, and every use here checks for null first.
    /// </summary>
    public static Action<List<UnitManager>> OnSetTargets = null;
    public static Action<List<UnitManager>> OnTargetUnits;
    public static Action<List<UnitManager>> OnClearTargets;

    /// <summary>
    /// This is the instance that receives the static move and attack commands. It is cleared
    /// whenever that instance suspends, disables, cedes control or is destroyed.
    /// </summary>
    private static PlayerInteraction _CurrentUnit;
    private UnitManager m_Unit;
    private CombatManager m_Combat;
    private List<UnitManager> m_EnemyUnits = new List<UnitManager>();

    private IntVector2 m_MoveTarget;
    /// <summary>
    /// m_CurrentPath records the tile whose path is currently lit, so the path is only relit when
    /// the hovered tile changes.
    /// </summary>
    private IntVector2 m_CurrentPath;
    /// <summary>
    /// The buffered target remembers the last chosen move so it can be restored after the cursor
    /// leaves an attack target.
    /// </summary>
    private IntVector2 m_BufferedMoveTarget;
    /// <summary>
    /// This flag is set when a move is taken with targets pending, so AdvanceOnIdle attacks once
    /// the unit arrives.
    /// </summary>
    private bool m_AttackQueued;
    private bool m_Waiting;
    private State m_State;

    public bool canSwitch { get { return m_State != State.UnitActive && m_State != State.ExternalControl; } }
    public bool waiting { get { return m_Waiting; } }

    #region Main Methods

    public static void MoveCurrentUnit()
    {
        if (_CurrentUnit != null)
        {
            _CurrentUnit.TakeMove();
        }
    }

    public static void CurrentUnitAttack()
    {
        if (_CurrentUnit != null)
        {
            _CurrentUnit.MakeAttack();
        }
    }

    #endregion //Main Methods

    private void Awake()
    {
        m_Unit = GetComponent<UnitManager>();
        // The waiting flag is cleared whenever the unit's turn ends.
        m_Unit.turn.OnEndTurn += Wake;

        if (CombatManager.instance)
        {
            m_Combat = CombatManager.instance;
            m_Combat.OnResumeCombat += ResumeCheck;
        }

        // At Awake, m_State still holds its default value Inactive, so the component always starts
        // disabled until SetUnitActive enables it.
        if (!CombatManager.instance || m_State == State.Inactive)
        {
            enabled = false;
        }
    }

    private void ResumeCheck()
    {
        // After combat resumes, only the active unit reopens its action menu, and only if it is
        // not mid-action or under external control.
        if (CombatManager.instance.activeUnit == m_Unit && canSwitch)
        {
            GoToSelectAction();
        }
    }

    private void Update()
    {
        // SelectMove is handled before the game-layer check, so path lighting and right-click
        // still work while that layer is blocked. Confirming a move additionally requires the
        // block to be below the screen UI layer.
        if (TransparencyButton.highestBlockedLayer > TransparencyButton.Layer.TutorialLayer)
        {
            return;
        }

        if (m_State == State.SelectMove)
        {
            if (Inputs.KeyUp(Inputs.Key.LeftClick, Inputs.Key.ConfirmAction) && TransparencyButton.highestBlockedLayer < TransparencyButton.Layer.ScreenUILayer)
            {
                // Clicking the tile already chosen as the move target, or the first target's tile,
                // does nothing here.
                if (m_MoveTarget == Inputs.tile || (m_EnemyUnits.Count > 0 && m_EnemyUnits[0].movement.position == Inputs.tile))
                {
                    return;
                }

                m_CurrentPath = null;

                // Clicking the unit's own tile backs out to the action menu.
                if (Inputs.tile == m_Unit.movement.position)
                {
                    GoToSelectAction();

                    return;
                }
                else if (GridUI.instance.CheckMove(Inputs.tile))
                {
                    SetMoveTarget(Inputs.tile);
                    Inputs.EatKeys();
                }
            }

            if (Inputs.tile != null && Inputs.tile != m_CurrentPath && GridUI.instance.LightPath(m_Unit, Inputs.tile))
            {
                // Moving the cursor off a previewed attack drops its targets and restores the
                // buffered move if there is one.
                if (m_EnemyUnits.Count > 0)
                {
                    UnitUI.instance.Hide();

                    if (OnClearTargets != null)
                    {
                        OnClearTargets.Invoke(m_EnemyUnits);
                    }

                    m_EnemyUnits.Clear();

                    if (m_BufferedMoveTarget != null)
                    {
                        SetMoveTarget(m_BufferedMoveTarget);
                        GridUI.instance.LightPath(m_Unit, Inputs.tile);
                    }
                    else
                    {
                        m_MoveTarget = null;
                    }
                }

                m_CurrentPath = Inputs.tile;

                // A unit under a different parent transform is treated as an opposing unit that
                // can be attacked.
                if (GridUI.instance.CheckAttack(Inputs.tile) && Inputs.unit != null && Inputs.unit.transform.parent != transform.parent)
                {
                    SetAttackMove(Inputs.tile);
                }
            }

            if (Inputs.KeyUp(Inputs.Key.RightClick))
            {
                // With a move pending, re-entering SelectMove clears it. Otherwise right-click
                // backs out to the action menu.
                if (m_MoveTarget != null)
                {
                    GoToSelectMove();
                }
                else
                {
                    GoToSelectAction();
                }

                // If the right-click sound is already playing, it is restarted rather than
                // layered.
                if (CombatManager.instance.rightClickSound.isPlaying)
                {
                    CombatManager.instance.rightClickSound.Restart();
                }
                else
                {
                    CombatManager.instance.rightClickSound.Play();
                }

                Inputs.EatKeys();
            }
        }
        else if (TransparencyButton.highestBlockedLayer >= TransparencyButton.Layer.GameLayer)
        {
            return;
        }
        else if (m_State == State.SelectAttack)
        {
            if (GridUI.instance.CheckAttack(Inputs.tile))
            {
                // The cursor is over an attackable tile, but only an opposing unit becomes the
                // target. Anything else clears the current target.
                if (Inputs.unit != null && Inputs.unit.transform.parent != m_Unit.combat.transform.parent)
                {
                    SetEnemy(Inputs.unit);
                }
                else
                {
                    SetEnemy(null);
                }
            }
            else
            {
                ClearEnemies();
            }

            if (Inputs.KeyUp(Inputs.Key.RightClick))
            {
                GoToSelectAction();

                if (CombatManager.instance.rightClickSound.isPlaying)
                {
                    CombatManager.instance.rightClickSound.Restart();
                }
                else
                {
                    CombatManager.instance.rightClickSound.Play();
                }

                Inputs.EatKeys();
            }
        }
        else if (m_State == State.SelectAction)
        {
            if (Inputs.KeyUp(Inputs.Key.RightClick))
            {
                GoToSelectMove();

                if (CombatManager.instance.rightClickSound.isPlaying)
                {
                    CombatManager.instance.rightClickSound.Restart();
                }
                else
                {
                    CombatManager.instance.rightClickSound.Play();
                }
    
                Inputs.EatKeys();
            }
            else if (Inputs.KeyUp(Inputs.Key.LeftClick, Inputs.Key.ConfirmAction) && Inputs.unit == m_Unit)
            {
                GoToSelectMove();
            }
        }
    }

    public void Wait() { m_Waiting = true; }

    public void Wake() { m_Waiting = false; }

    /// <summary>
    /// Unlike DisableUnit, this raises no events and leaves currentSpecialAttack as it is.
    /// </summary>
    public void Suspend()
    {
        m_State = State.Inactive;
        ResetAllUI();
        ClearCurrentAction();
        enabled = false;

        if (_CurrentUnit == this)
        {
            _CurrentUnit = null;
        }
    }

    private void ResetAllUI()
    {
        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        UnitUI.instance.Hide();
        PlayerActions.instance.Hide();
        GridUI.instance.HideMoves(null);
        GridUI.instance.ClearLitPath();
        GridUI.instance.UnfocusUnit();
    }

    private void ClearCurrentAction()
    {
        m_AttackQueued = false;
        m_MoveTarget = null;
        m_BufferedMoveTarget = null;
        m_CurrentPath = null;

        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        m_EnemyUnits.Clear();
    }

    public void GoToSelectMove()
    {
        // A unit with no movement left falls through to the action menu, which may in turn disable
        // it.
        if (m_Unit.turn.movement == 0)
        {
            GoToSelectAction();
            return;
        }

        SetUnitActive();
        m_Unit.currentSpecialAttack = null;
        GridUI.instance.ShowMoves(m_Unit, m_Unit.turn.hasAction, null, -1, false);

        m_State = State.SelectMove;

        if (OnUnitIdle != null)
        {
            OnUnitIdle.Invoke(m_Unit);
        }
    }

    public void GoToSelectAttack()
    {
        // The unit stays in attack selection if it can attack, if it has an action and can still
        // move, or if a special attack is chosen.
        if (!m_Unit.turn.canAttack && (!m_Unit.turn.hasAction || !m_Unit.turn.canMove) && m_Unit.currentSpecialAttack == null)
        {
            GoToSelectAction();
            return;
        }

        SetUnitActive();

        if (m_Unit.currentSpecialAttack != null)
        {
            GridUI.instance.ShowSpecialAttacks(m_Unit, null);
        }
        else
        {
            GridUI.instance.ShowAttacks(m_Unit);
        }

        m_State = State.SelectAttack;

        if (OnUnitIdle != null)
        {
            OnUnitIdle.Invoke(m_Unit);
        }
    }

    public void GoToSelectAction()
    {
        // When nothing at all is left to do, the unit is disabled instead of being shown an empty
        // menu.
        if (!m_Unit.turn.canTakeAnyAction && !m_Unit.turn.canMove && !PlayerActions.instance.canSpecialAction)
        {
            DisableUnit();
            return;
        }

        SetUnitActive();
        m_Unit.currentSpecialAttack = null;
        PlayerActions.instance.ShowCombatOptions(m_Unit);
        GridUI.instance.UnfocusUnit();

        m_State = State.SelectAction;

        if (OnUnitIdle != null)
        {
            OnUnitIdle.Invoke(m_Unit);
        }
    }

    /// <summary>
    /// This makes the instance the current unit and wipes UI and pending state, so each state
    /// starts from a clean slate.
    /// </summary>
    private void SetUnitActive()
    {
        enabled = true;
        _CurrentUnit = this;
        ResetAllUI();
        ClearCurrentAction();
    }
    
    public void DisableUnit()
    {
        // The guard makes repeated disables do nothing and keeps the events from firing twice.
        if (m_Unit == null || m_State == State.Inactive)
        {
            return;
        }

        ResetAllUI();
        ClearCurrentAction();

        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        m_EnemyUnits.Clear();

        m_Unit.currentSpecialAttack = null;

        m_State = State.Inactive;
        enabled = false;

        if (_CurrentUnit == this)
        {
            _CurrentUnit = null;
        }

        if (OnUnitIdle != null)
        {
            OnUnitIdle.Invoke(m_Unit);
        }

        if (OnUnitInactive != null)
        {
            OnUnitInactive.Invoke(m_Unit);
        }
    }

    public void TakeMove()
    {
        // This only logs an error and then continues, so GetPath is still called with whatever
        // target is set.
        if (m_MoveTarget == null || (IntVector2)GridUI.instance.GetPath(m_MoveTarget) == null)
        {
            Debug.LogError("Tried to call TakeMove when no move to take.");
        }

        ResetAllUI();

        // If targets were chosen together with the move, the attack runs after the unit arrives.
        if (m_EnemyUnits.Count > 0)
        {
            m_AttackQueued = true;
        }

        PathInfo path = GridUI.instance.GetPath(m_MoveTarget);
        m_Unit.movement.Move(path);
        m_MoveTarget = null;

        m_State = State.UnitActive;
        StartCoroutine(AdvanceOnIdle());
    }

    /// <summary>
    /// The targets passed in are replaced, then extended by the unit's OnTryTargetUnits handlers
    /// from its current tile before the attack starts.
    /// </summary>
    public void MakeAttack(List<UnitManager> targets)
    {
        m_EnemyUnits.Clear();
        m_EnemyUnits.AddRange(targets);

        if (m_Unit.combat.OnTryTargetUnits != null)
        {
            m_Unit.combat.OnTryTargetUnits.Invoke(m_EnemyUnits, m_Unit.movement.position);
        }

        MakeAttack();
    }

    public void MakeAttack()
    {
        // A pending move always runs first. TakeMove queues the attack, and AdvanceOnIdle calls
        // this method again once m_MoveTarget is null.
        if (m_MoveTarget != null)
        {
            TakeMove();
            return;
        }
        else if (m_EnemyUnits.Count == 0)
        {
            Debug.LogError("Tried to call MakeAttack when no move to take.");
            return;
        }

        GridUI.instance.UnfocusUnit();

        // A chosen special attack takes over the targets; otherwise a basic fight starts.
        if (m_Unit.currentSpecialAttack == null)
        {
            m_Unit.combat.StartFight(m_EnemyUnits);
        }
        else
        {
            m_Unit.currentSpecialAttack.StartSpecialAttack(m_EnemyUnits);
        }

        ResetAllUI();

        m_State = State.UnitActive;
        StartCoroutine(AdvanceOnIdle());
    }

    public void EnableUnit()
    {
        if (m_Unit.walking)
        {
            m_Unit.ToggleWalk(false);
        }

        GoToSelectMove();

        // OnUnitActive fires only if GoToSelectMove left the component enabled, which does not
        // happen if the unit had nothing to do and was disabled.
        if (enabled && OnUnitActive != null)
        {
            OnUnitActive.Invoke(m_Unit);
        }
    }

    /// <summary>
    /// Ceding control keeps any pending targets and lit UI, and AdvanceOnIdle waits until the
    /// component is enabled again.
    /// </summary>
    public void CedeControl()
    {
        m_State = State.ExternalControl;
        enabled = false;

        if (_CurrentUnit == this)
        {
            _CurrentUnit = null;
        }
    }

    /// <summary>
    /// The coroutine waits first for the unit to go idle and then for this component to be enabled.
    /// Without a queued attack, it removes targets one by one as each becomes idle or dead, then
    /// reopens the action menu.
    /// </summary>
    private IEnumerator AdvanceOnIdle()
    {
        while (!m_Unit.idle)
        {
            yield return null;
        }

        while (!enabled)
        {
            yield return null;
        }

        if (!m_AttackQueued)
        {
            while (m_EnemyUnits.Count > 0)
            {
                if (m_EnemyUnits[0].combat.idle || m_EnemyUnits[0].combat.dead)
                {
                    m_EnemyUnits.RemoveAt(0);
                }
                else
                {
                    yield return null;
                }
            }

            GoToSelectAction();
            yield break;
        }

        m_AttackQueued = false;
        MakeAttack();
    }

    /// <summary>
    /// The chosen tile is stored both as the live move target and as the buffer that hover changes
    /// restore.
    /// </summary>
    public void SetMoveTarget(IntVector2 target)
    {
        UnitUI.instance.Hide();

        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        m_EnemyUnits.Clear();
        GridUI.instance.ShowSubMoves(m_Unit, target);
        UnitUI.instance.ShowConfirmMove(Grid.instance.ToWorld(target));
        m_MoveTarget = target;
        m_BufferedMoveTarget = target;

        PathInfo path = GridUI.instance.GetPath(target);
        ShowDenialDamage(path, target);
    }

    public void SetAttackMove(IntVector2 target)
    {
        UnitUI.instance.Hide();

        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        m_EnemyUnits.Clear();

        // The parent of the attack node is the tile to attack from. When that is the unit's own
        // tile, no move is needed and the target stays null.
        m_MoveTarget = GridUI.instance.GetAttack(target).parent;
        if (m_MoveTarget == m_Unit.movement.position)
        {
            m_MoveTarget = null;
        }

        m_EnemyUnits.Add(Inputs.unit);

        if (m_Unit.combat.OnTryTargetUnits != null)
        {
            // A null m_MoveTarget tells handlers the attack comes from the current tile.
            // HeavyMetal's SeekExtraTargets reads it that way.
            m_Unit.combat.OnTryTargetUnits.Invoke(m_EnemyUnits, m_MoveTarget);
        }

        if (OnSetTargets != null)
        {
            OnSetTargets.Invoke(m_EnemyUnits);
        }

        for (int i = 0; i < m_EnemyUnits.Count; i++)
        {
            // Predicted damage is computed as if the attacker stood on the move target, or on its
            // current tile when none is set.
            UnitUI.instance.ShowAttackButton(m_Unit.stats.DetermineAttack(m_EnemyUnits[i], m_MoveTarget, 0, 1f), m_EnemyUnits[i].transform.position);
        }

        if (OnTargetUnits != null)
        {
            OnTargetUnits.Invoke(m_EnemyUnits);
        }

        if (m_MoveTarget != null)
        {
            PathInfo path = GridUI.instance.GetPath(m_MoveTarget);
            ShowDenialDamage(path, m_MoveTarget);
        }

        // The confirm-move button stays on the buffered tile, so the plain move can still be
        // confirmed while an attack is previewed.
        if (m_BufferedMoveTarget != null)
        {
            UnitUI.instance.ShowConfirmMove(Grid.instance.ToWorld(m_BufferedMoveTarget));
        }
    }

    public void SetEnemy(UnitManager target)
    {
        // Re-selecting the same target, or clearing when nothing is selected, does nothing, so
        // hovering does not rebuild the UI every frame.
        if (target && m_EnemyUnits.Contains(target))
        {
            return;
        }

        if (!target && m_EnemyUnits.Count == 0)
        {
            return;
        }

        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        m_EnemyUnits.Clear();
        GridUI.instance.UnfocusUnit();
        UnitUI.instance.Hide();

        if (!target)
        {
            return;
        }

        m_EnemyUnits.Add(target);

        if (m_Unit.currentSpecialAttack != null)
        {
            // Special attacks can pull in extra targets derived from the primary target.
            m_EnemyUnits.AddRange(m_Unit.currentSpecialAttack.GetSecondaryTargets(target));
        }

        if (m_Unit.combat.OnTryTargetUnits != null)
        {
            m_Unit.combat.OnTryTargetUnits.Invoke(m_EnemyUnits, m_Unit.movement.position);
        }

        if (OnSetTargets != null)
        {
            OnSetTargets.Invoke(m_EnemyUnits);
        }

        GridUI.instance.FocusUnits(m_EnemyUnits, m_Unit.movement.position);
        // The unit turns to face the primary target, which is first in the list.
        m_Unit.movement.FaceDirection(target.movement.position - m_Unit.movement.position);

        for (int i = 0; i < m_EnemyUnits.Count; i++)
        {
            if (m_Unit.currentSpecialAttack != null)
            {
                UnitUI.instance.ShowAttackButton(m_Unit.currentSpecialAttack.PredictDamage(m_EnemyUnits[i], m_Unit.movement.position), m_EnemyUnits[i].transform.position);
            }
            else
            {
                UnitUI.instance.ShowAttackButton(m_Unit.stats.DetermineAttack(m_EnemyUnits[i], null, 0, 1f), m_EnemyUnits[i].transform.position);
            }
        }

        if (OnTargetUnits != null)
        {
            OnTargetUnits.Invoke(m_EnemyUnits);
        }
    }

    public void ClearEnemies()
    {
        if (m_EnemyUnits.Count == 0)
        {
            return;
        }

        if (OnClearTargets != null)
        {
            OnClearTargets.Invoke(m_EnemyUnits);
        }

        m_EnemyUnits.Clear();
        UnitUI.instance.Hide();
        GridUI.instance.UnfocusUnit();

        // The attack range is shown again after the targets are cleared, for the kind of attack
        // currently chosen.
        if (m_Unit.currentSpecialAttack != null)
        {
            GridUI.instance.ShowSpecialAttacks(m_Unit, null);
        }
        else
        {
            GridUI.instance.ShowAttacks(m_Unit);
        }
    }

    public void GuardBoost()
    {
        // The action is spent only when the boost actually restored something, and control always
        // returns to move selection.
        int boostAmount = m_Unit.stats.GuardBoost();

        if (boostAmount != 0)
        {
            UnitUI.instance.ShowGuardRegen(boostAmount, m_Unit).SetActive(true);
            m_Unit.turn.UseAction();
        }

        GoToSelectMove();
    }

    /// <summary>
    /// The method walks the path back through its parents from the target and skips the target
    /// tile. On each other tile it adds up the attacks of the units that can deny it there.
    /// Example: deniers predicted at 2 and 3 damage show one icon of 5.
    /// </summary>
    private void ShowDenialDamage(PathInfo path, IntVector2 target)
    {
        while ((IntVector2)path != null)
        {
            if ((IntVector2)path == target)
            {
                path = path.parent;
            }
            else
            {
                int denialDamage = 0;

                List<UnitManager> deniers = Grid.instance.GetDeniers(m_Unit, path);

                for (int i = 0; i < deniers.Count; i++)
                {
                    denialDamage += deniers[i].stats.DetermineAttack(m_Unit, deniers[i].movement.position, 0, 1f);
                }

                if (denialDamage > 0)
                {
                    UnitUI.instance.ShowDamageIcon(denialDamage, Grid.instance.ToWorld(path));
                }

                path = path.parent;
            }
        }
    }

    private void OnDestroy()
    {
        if (m_Combat)
        {
            // Unsubscribing keeps the combat manager from calling back into a destroyed component.
            m_Combat.OnResumeCombat -= ResumeCheck;
        }

        if (_CurrentUnit == this)
        {
            _CurrentUnit = null;
        }
    }
}
}
