using UnityEngine;
using System;

namespace Echoes.Units
{
  public class UnitTurn : MonoBehaviour
  {
    int m_Actions;
    int m_Movement;

    int m_KillsThisTurn;
    int m_DamageDodgedThisTurn;
    int m_CliffKillsThisTurn;

    Type m_SpecType;

    bool m_ActiveThisTurn;

    UnitManager m_Unit;

    UnitManager unit
    {
      get
      {
        // Resolved lazily, so that handlers subscribed in Awake can compare against the owner
        // before this object's own setup order is known.
        return m_Unit ?? (m_Unit = GetComponent<UnitManager>());
      }
    }

    #region Actions and Movement

    /// <summary>
    /// Whether or not a unit has an action this turn.
    /// </summary>
    public bool hasAction
    {
      get
      {
        return m_Actions > 0;
      }
    }

    [SerializeField]
    int m_BaseMovement = 6;

    /// <summary>
    /// The movement match for a unit's turn.
    /// </summary>
    public int movement
    {
      get
      {
        return m_Movement;
      }
    }

    /// <summary>
    /// Get the number of spaces a character can move outside combat.
    /// </summary>
    public int baseMovement
    {
      get
      {
        return m_BaseMovement;
      }
    }

    /// <summary>
    /// Returns the character's base movement if they haven't taken a turn this combat,
    /// for things like ranger's pack and initiative.
    /// </summary>
    public int effectiveMovement
    {
      get
      {
        // Before the unit's first turn in combat, m_Movement is not set yet, so the base value
        // stands in for it.
        return m_ActiveThisTurn ? m_Movement : m_BaseMovement;
      }
    }

    /// <summary>
    /// The action representative of the unit's special attack. Used for menu display.
    /// </summary>
    public Type currentSpecialAttack
    {
      get
      {
        return m_SpecType;
      }
    }

    /// <summary>
    /// The number of actions each unit gets on their turn by default.
    /// </summary>
    [SerializeField]
    int m_BaseActions = 1;

    /// <summary>
    /// Determine if a unit can take an action based on their state and position.
    /// </summary>
    public bool canAct
    {
      get
      {
        // The && binds tighter than the ||, so a special action lets a living unit act even
        // without a remaining action or the ability to regenerate guard.
        return !unit.stats.dead && (hasAction && unit.stats.canGuardRegen || unit.canSpecialAction);
      }
    }

    /// <summary>
    /// Determines if a character can reach an enemy each turn.
    /// </summary>
    public bool canAttack
    {
      get
      {
        if(m_Actions <= 0) {
          return false;
        }

        // Uses grid distance from the current position only, so units that could reach a target
        // after moving do not count.
        for(int i = 0; i < CombatManager.instance.allUnits.Count; i++) {
          if(CombatManager.instance.allUnits[i].faction != unit.faction &&
            CombatManager.instance.allUnits[i].movement.position.Distance(unit.movement.position) <= unit.stats.attackRange) {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Determines if a character can move.
    /// </summary>
    public bool canMove
    {
      get
      {
        return m_Movement > 0;
      }
    }

    /// <summary>
    /// Determines if a character can take any kind of action: a basic attack, a special attack, 
    /// or a guard boost, which also accounts for exceptions like Jett's Insurgents.
    /// </summary>
    public bool canTakeAnyAction
    {
      get
      {
        return canAct || canAttack;
      }
    }

    /// <summary>
    /// Do something and report the total enemy kills total.
    /// </summary>
    public static event Action<UnitManager, int> KillsThisTurn;

    /// <summary>
    /// Report if a wrecker dodge killed anyone.
    /// </summary>
    public static event Action<UnitManager, int> DodgedThisTurn;

    /// <summary>
    /// Report total cliff kills.
    /// </summary>
    public static event Action<UnitManager, int> CliffKillsThisTurn;

    void Awake()
    {
      // These are static events, and the matching removals in OnDestroy stop destroyed units from
      // staying subscribed and receiving callbacks.
      UnitCombat.OnKillUnit += TrackKills;
      UnitMovement.OnKnockOffCliff += TrackCliffKills;
      UnitCombat.OnDenyMiss += TrackDodgedDamage;
      UnitCombat.OnUseSpecial += SetSpecAttack;
    }

    void OnDestroy()
    {
      UnitCombat.OnKillUnit -= TrackKills;
      UnitMovement.OnKnockOffCliff -= TrackCliffKills;
      UnitCombat.OnDenyMiss -= TrackDodgedDamage;
      UnitCombat.OnUseSpecial -= SetSpecAttack;
    }

    /// <summary>
    /// Every unit hears every kill, so the unit filters on itself, and the count reported is this
    /// turn's running total, not a delta.
    /// </summary>
    void TrackKills(UnitManager attacker, UnitManager defender)
    {
      if(attacker != unit) { return; }
      
      m_KillsThisTurn++; 
      if(KillsThisTurn != null) {
        KillsThisTurn(unit, m_KillsThisTurn);
      }
    }

    void TrackCliffKills(UnitManager attacker, UnitManager defender)
    {
      if(attacker != unit) { return; }
      
      m_CliffKillsThisTurn++; 
      if(CliffKillsThisTurn != null) {
        CliffKillsThisTurn(unit, m_CliffKillsThisTurn);
      }
    }

    void TrackDodgedDamage(UnitManager attacker, UnitManager defender, int dodged)
    {
      if(defender != unit) { return; }
      
      m_DamageDodgedThisTurn += dodged; 
      if(DodgedThisTurn != null) {
        DodgedThisTurn(unit, m_DamageDodgedThisTurn);
      }
    }

    void SetSpecAttack(UnitManager user, Type t)
    {
      if(user == unit) {
        m_SpecType = t;
      }
    }

    /// <summary>
    /// Do something after turn ends. Used for resetting character skin to default.
    /// </summary>
    public event Action OnEndTurn;

    /// <summary>
    /// Remove an action from a unit. Use this for standard and special attacks.
    /// </summary>
    public void UseAction()
    {
      if(m_Actions <= 0)
      {
        Debug.LogWarning(this.name + " tried to use a standard action when they had none remaining.");
      }
      else
      {
        m_Actions -= 1;

        if(OnActionsUpdate != null) { OnActionsUpdate(m_Actions); }
      }
    }

    /// <summary>
    /// Adds an action to a unit.
    /// </summary>
    public void AddActions(int i = 1)
    {
      if(i <= 0)
      {
        Debug.LogWarning("Tried to add a non-positive number of actions to " + this.name);
        return;
      }
      
      // Adding actions never goes past the base count, so extra actions only restore ones already
      // spent.
      m_Actions = Math.Min(m_Actions + i, m_BaseActions);

      if(OnActionsUpdate != null) { OnActionsUpdate(m_Actions); }
    }

    /// <summary>
    /// Fired when the number of actions a unit has changes.
    /// </summary>
    public event Action<int> OnActionsUpdate;

    /// <summary>
    /// Fired when the movement points a unit has change.
    /// </summary>
    public event Action<int> OnMovementUpdate;

    /// <summary>
    /// Adds movement to a unit. Generally used for perks which add movement, not effects that charge units.
    /// </summary>
    public void AddMovement(int i)
    {
      m_Movement += i;
      if(OnMovementUpdate != null) { OnMovementUpdate(this.effectiveMovement); }
    }

    /// <summary>
    /// Removes movement from a unit.
    /// </summary>
    public void RemoveMovement(int i)
    {
      // On overdraw, movement is zeroed and listeners are told.
      if(m_Movement - i < 0)
      {
        Debug.LogError("Tried to remove more movement than a unit has.");
        m_Movement = 0;
        if(OnMovementUpdate != null) { OnMovementUpdate(this.effectiveMovement); }
        return;
      }

      m_Movement -= i;
      if(OnMovementUpdate != null) { OnMovementUpdate(this.effectiveMovement); }
    }

    /// <summary>
    /// Set the movement points of a unit.
    /// </summary>
    /// <param name="i">The amount of movement to set. Must be nonnegative.</param>
    public void SetMovement(int i)
    {
      if(i < 0)
      {
        Debug.LogError("Tried to set movement to a negative number.");
        m_Movement = 0;
        return;
      }

      m_Movement = i;
      if(OnMovementUpdate != null) { OnMovementUpdate(this.effectiveMovement); }
    }

    /// <summary>
    /// Changes the base number of actions per round a unit has, after all modifiers. Used by King Rodric and Light Merc Captain.
    /// </summary>
    public void ChangeBaseActions(int change)
    {
      // This sets the base rather than adding a change to it, with a floor of 1. The current
      // action count is unchanged until the next StartUnitTurn.
      m_BaseActions = Math.Max(1, change);
      if(OnActionsUpdate != null) { OnActionsUpdate(m_Actions); }
    }

    #endregion

    /// <summary>
    /// Gives a unit their actions and movement, and clears their per-turn stats.
    /// </summary>
    public void StartUnitTurn()
    {
      // Set first, so the movement event at the end reports m_Movement rather than the base.
      m_ActiveThisTurn = true;

      m_Actions = m_BaseActions;
      m_Movement = m_BaseMovement;

      m_KillsThisTurn = 0;
      m_CliffKillsThisTurn = 0;
      m_DamageDodgedThisTurn = 0;

      m_SpecType = null;

      if(!unit.stats.dead && !unit.idle) {
        unit.ForceToIdleState();
      }

      if(OnActionsUpdate != null) { OnActionsUpdate(m_Actions); }
      if(OnMovementUpdate != null) { OnMovementUpdate(this.effectiveMovement); }
    }

    /// <summary>
    /// Clears a unit's turn at the end of the round.
    /// </summary>
    public void ResetUnitTurn()
    {
      // After this, effectiveMovement reports base movement again until the next StartUnitTurn.
      m_ActiveThisTurn = false;

      m_Actions = 0;
      m_Movement = 0;

      m_KillsThisTurn = 0;
      m_CliffKillsThisTurn = 0;
      m_DamageDodgedThisTurn = 0;

      m_SpecType = null;

      if(OnEndTurn != null) { OnEndTurn(); }
    }
  }
}
