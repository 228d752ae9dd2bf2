using UnityEngine;
using System.Collections.Generic;
using System;
using Echoes.GameManagement;

namespace Echoes.Units
{
  [RequireComponent(typeof(UnitManager))]
  public class UnitStats : MonoBehaviour
  {
    /// <summary>
    /// The character classes as of this pass.
    /// </summary>
    public enum Class
    {
      Unspecified = 0,
      Tahira      = 1,
      Knight      = 2,
      LightMerc   = 3,
      HeavyMerc   = 4,
      Footsoldier = 5,
      Archer      = 6,
      Barbarian   = 7
    }
    [SerializeField]
    Class m_Class;

    /// <summary>
    /// A struct containing all of a unit's stats at the start of combat as well as
    /// how much damage was dealt to each component. Used to communicate damage values between units when a fight
    /// starts.
    /// </summary>
    public struct DamageDealt
    {
      int[] stats;

      /// <summary>
      /// Splits a hit across guard first, then health. Example: health 10, guard 3, damage 5 gives
      /// guardDamage 3, healthDamage 2 and healthRemains 8, while guard 0 with damage 12 gives
      /// healthRemains -2, since nothing here clamps health at zero.
      /// </summary>
      public DamageDealt(int health, int guard, int damage)
      {
        int guardDamage = Mathf.Min(guard, damage);
        damage -= guardDamage;
        // Runs after damage has been reduced by the guard share, so damage now holds only what
        // reaches health, and index 1 stores that health share.
        int healthRemain = health - damage;
        int guardRemain = guard - guardDamage;
        stats = new int[]{ health, damage, healthRemain,
                            guard,  guardDamage, guardRemain };
      }

      public int healthStart
      {
        get
        {
          CheckStats();
          return stats[0];
        }
      }

      public int healthDamage
      {
        get
        {
          CheckStats();
          return stats[1];
        }
      }

      public int healthRemains
      {
        get
        {
          CheckStats();
          return stats[2];
        }
      }

      public int guardStart
      {
        get
        {
          CheckStats();
          return stats[3];
        }
      }

      public int guardDamage
      {
        get
        {
          CheckStats();
          return stats[4];
        }
      }

      public int guardRemains
      {
        get
        {
          CheckStats();
          return stats[5];
        }
      }

      /// <summary>
      /// A default-constructed struct has a null array, so every getter passes through here and
      /// reads zeros rather than throwing.
      /// </summary>
      private void CheckStats()
      {
        if(stats == null || stats.Length < 6) {
          stats = new int[6];
        }
      }
    }

    /// <summary>
    /// Set a flag to enable critical hits.
    /// </summary>
    public static event ReferenceAction<bool> CheckCritsPermitted;

    /// <summary>
    /// The various levels a unit can attain.
    /// </summary>
    public enum Rank
    {
      None        = 0,
      Recruit     = 1,
      Experienced = 2,
      Elite       = 3,
      Hero        = 4
    }

    private int m_BaseWillpower;

    public int willpower
    {
      get
      {
        return m_Willpower;
      }
    }

    private int m_Kills;

    UnitManager m_Unit;

    public UnitStats.Class characterClass
    {
      get
      {
        return m_Class;
      }
    }

    public UnitManager unit
    {
      get
      {
        return m_Unit;
      }
    }

    /// <summary>
    /// Return if the unit's character class is the player's side.
    /// </summary>
    /// <param name="c">The class in question.</param>
    public static CombatManager.Faction GetFactionByClass(UnitStats.Class c)
    {
      if(c == UnitStats.Class.Tahira || c == UnitStats.Class.LightMerc || c == UnitStats.Class.HeavyMerc || c == UnitStats.Class.Knight) {
        return CombatManager.Faction.Player;
      }
      else {
        return CombatManager.Faction.Enemy;
      }
    }

    public bool guardIsBroken
    {
      get
      {
        return m_CurrentGuard == 0;
      }
    }

    public bool canDeny
    {
      get
      {
        return m_AttackRange == 1;
      }
    }

    public bool dead
    {
      get
      {
        return m_CurrentHP <= 0;
      }
    }

    public bool canGuardRegen
    {
      get
      {
        return m_Willpower > 0 && currentGuard < maxGuard;
      }
    }

    public UnitQueue.Speed speed
    {
      get
      {
        return m_Speed;
      }
    }

    /// <summary>
    /// The number of kills with which this unit ranks up.
    /// </summary>
    /// <param name="c">The unit's class.</param>
    public static int RankUpKillsByClass(UnitStats.Class c)
    {
      // Light mercs need 7 kills per rank and every other class needs 5.
      return (c == Class.LightMerc) ? 7 : 5;
    }

    [SerializeField]
    int[] m_DifficultyBasedAttack = new int[4];
    [SerializeField]
    int[] m_DifficultyBasedGuard = new int[4];
    [SerializeField]
    int[] m_DifficultyBasedHP = new int[4];
    [SerializeField]
    int[] m_DifficultyBasedWillpower = new int[4];

    // Basic stats
    [SerializeField]
    int m_AttackRange = 1;
    [SerializeField]
    int m_AbilityRange = 1;
    [SerializeField]
    int m_GuardBoostRegen = 5;
    [SerializeField]
    int m_MaxWillpower = 5;
    [SerializeField]
    int m_CritPercent = 25;

    // Combat stats
    
    int m_Attack = 5;
    int m_MaxHP = 10;
    int m_CurrentHP = 10;
    int m_MaxGuard = 10;
    int m_CurrentGuard = 10;
    int m_Willpower = 2;

    // Promo stats
    [SerializeField]
    string[] m_RankNames = new string[4];


    // Queue speed
    [SerializeField]
    private UnitQueue.Speed m_Speed = UnitQueue.Speed.MediumSlow;

    void Awake()
    {
      m_Unit = GetComponent<UnitManager>();

    }

    /// <summary>
    /// Applies difficulty-dependent multipliers to the unit's combat stats. Should be called after loading to apply difficulty adjustments.
    /// </summary>
    public void AddToCombat()
    {
      int difficultyIndex = SaveGameManager.difficulty;

      // Each difficulty table is indexed by the saved difficulty and capped at its last entry, so
      // a table shorter than four still works, although an empty table would throw.
      this.m_MaxGuard = m_DifficultyBasedGuard[Math.Min(difficultyIndex, m_DifficultyBasedGuard.Length - 1)];
      this.m_CurrentGuard = m_DifficultyBasedGuard[Math.Min(difficultyIndex, m_DifficultyBasedGuard.Length - 1)];
      
      this.m_MaxHP = m_DifficultyBasedHP[Math.Min(difficultyIndex, m_DifficultyBasedHP.Length - 1)];
      this.m_CurrentHP = m_DifficultyBasedHP[Math.Min(difficultyIndex, m_DifficultyBasedHP.Length - 1)];

      this.m_Attack = m_DifficultyBasedAttack[Math.Min(difficultyIndex, m_DifficultyBasedAttack.Length - 1)];

      this.m_Willpower = m_DifficultyBasedWillpower[Math.Min(difficultyIndex, m_DifficultyBasedWillpower.Length - 1)];
      // Captures the difficulty willpower as the base that ResetUnit restores at the end of
      // combat.
      this.m_BaseWillpower = m_Willpower;
      if(OnHealthUpdate != null) { OnHealthUpdate(currentHP); }
      if(OnGuardUpdate != null) { OnGuardUpdate(currentGuard); }
      if(OnWillpowerUpdate != null) { OnWillpowerUpdate(willpower); }
      if(OnAttackUpdate != null) { OnAttackUpdate(attack); }
    }

    /// <summary>
    /// Sets the values for current and max health, guard, and willpower.
    /// </summary>
    public void SetStats(int health, int guard, int will, bool setMaxima = false)
    {
      m_CurrentHP = health;
      m_CurrentGuard = guard;
      m_Willpower = will;

      if(setMaxima) {
        m_MaxHP = m_CurrentHP;
        m_MaxGuard = m_CurrentGuard;
        m_BaseWillpower = m_Willpower;
      } else {
        // Without setMaxima the maxima only grow, so setting health above the old max raises the
        // max and setting it below leaves the max unchanged.
        m_MaxHP = Math.Max(m_MaxHP, m_CurrentHP);
        m_MaxGuard = Math.Max(m_MaxGuard, m_CurrentGuard);
      }

      if(OnHealthUpdate != null) { OnHealthUpdate(currentHP); }
      if(OnGuardUpdate != null) { OnGuardUpdate(currentGuard); }
      if(OnWillpowerUpdate != null) { OnWillpowerUpdate(willpower); }
      if(OnAttackUpdate != null) { OnAttackUpdate(attack); }
    }




    public int currentHP
    {
      get
      {
        return m_CurrentHP;
      }
    }

    public int maxHP
    {
      get
      {
        return m_MaxHP;
      }
    }

    public int maxGuard
    {
      get
      {
        return m_MaxGuard;
      }
    }

    public int currentGuard
    {
      get
      {
        return m_CurrentGuard;
      }
    }

    public int currentResilience
    {
      get
      {
        return m_CurrentGuard + m_CurrentHP;
      }
    }

    public int attackRange
    {
      get
      {
        return m_AttackRange;
      }
    }

    public int abilityRange
    {
      get
      {
        return m_AbilityRange;
      }
    }

    public int maxWillpower
    {
      get
      {
        return m_MaxWillpower;
      }
    }

    public int baseAttack
    {
      get
      {
        return m_Attack;
      }
    }

    /// <summary>
    /// Return the attack stat, accounting for a guard penalty if the unit doesn't have bonus guard.
    /// </summary>
    public int attack
    {
      get
      {
        // With guard at zero, attack loses 1 point but never drops below 1, so attack 5 becomes 4
        // and attack 1 stays 1.
        return m_CurrentGuard > 0 ? m_Attack : Mathf.Max(m_Attack - 1, 1);
      }
    }

    public int kills
    {
      get
      {
        return m_Kills;
      }

      set
      {
        m_Kills = value;
      }
    }

    /// <summary>
    /// The rank as a segment of the unit's larger title.
    /// </summary>
    public Rank rank
    {
      get
      {
        return m_Rank;
      }
    }

    [SerializeField]
    Rank m_Rank;

    /// <summary>
    /// Return the rank name for a unit.
    /// </summary>
    public string rankName
    {
      get
      {
        // Subtracting 1 because there's no label for a ring 0 notable unit.
        return m_RankNames[(int)m_Rank - 1];
      }
    }

    // Buffs

    /// <summary>
    /// Adjust a unit's health with a buff value.
    /// </summary>
    public void BuffHealth(int buff)
    {
      // A negative buff never lowers max health, while current health drops but stays at least 1,
      // so a buff can never kill a unit.
      this.m_MaxHP = Math.Max(m_MaxHP, m_MaxHP + buff);
      this.m_CurrentHP = Math.Max(1, m_CurrentHP + buff);

      if(OnHealthUpdate != null) { OnHealthUpdate(currentHP); }
    }

    /// <summary>
    /// Adjust a unit's guard and guard boost values.
    /// </summary>
    /// <param name="buff">The amount to change current and max guard by.</param>
    /// <param name="boostBuff">The amount to change the guard boost value by.</param>
    public void BuffGuard(int buff, int boostBuff = 0)
    {
      // Max guard only rises. Current guard is floored at 0, so a debuff can break guard and lower
      // attack, which is why the attack event also fires.
      this.m_MaxGuard = Math.Max(m_MaxGuard, m_MaxGuard + buff);
      this.m_CurrentGuard = Math.Max(0, m_CurrentGuard + buff);
      this.m_GuardBoostRegen = Math.Max(0, m_GuardBoostRegen + boostBuff);

      if(OnGuardUpdate != null) { OnGuardUpdate(currentGuard); }
      if(OnAttackUpdate != null) { OnAttackUpdate(attack); }
    }

    /// <summary>
    /// Adjust a unit's attack stat.
    /// </summary>
    public void BuffAttack(int buff)
    {
      m_Attack = Mathf.Max(0, m_Attack + buff);

      if(OnAttackUpdate != null) { OnAttackUpdate(this.attack); }
    }

    /// <summary>
    /// Adjust a unit's willpower and maximum willpower.
    /// </summary>
    public void BuffWillpower(int currentBuff, int maxBuff = 0)
    {
      m_MaxWillpower = Math.Max(m_MaxWillpower, m_MaxWillpower + maxBuff);
      m_Willpower = Math.Max(0, m_Willpower + currentBuff);
      // Keeps the invariant that current willpower never exceeds max willpower, even when a
      // current buff overshoots.
      if(m_Willpower > m_MaxWillpower) { m_MaxWillpower = m_Willpower; }
      if(OnWillpowerUpdate != null) { OnWillpowerUpdate(m_Willpower); }
    }

    /// <summary>
    /// Set an absolute rank value. Can be used to rank up or down.
    /// </summary>
    /// <param name="newRank"></param>
    /// <param name="changeHP">False when a difficulty-adjusted value will override both hp and guard, for instance.</param>
    public void SetRank(Rank newRank, bool changeHP = true)
    {
      // Recruit and None add no stats. Each rank above Recruit adds 2 health and 2 guard and 1
      // attack, so Elite (3) gives +4 health, +4 guard and +2 attack. The bonuses stack on the
      // current values, so calling this twice applies them twice.
      if(newRank > Rank.Recruit)
      {
        int rankMod = (int)newRank - 1;

        if(changeHP)
        {
          m_CurrentHP += 2*rankMod;
          m_MaxHP += 2*rankMod;
          m_CurrentGuard += 2*rankMod;
          m_MaxGuard += 2*rankMod;
        }

        m_Attack += rankMod;

      }

      this.m_Rank = newRank;

      if(OnHealthUpdate != null) { OnHealthUpdate(currentHP); }
      if(OnGuardUpdate != null) { OnGuardUpdate(currentGuard); }
      if(OnAttackUpdate != null) { OnAttackUpdate(attack); }
      if(OnSetRank != null) { OnSetRank(rank); }
    }

    /// <summary>
    /// Changes the amount of willpower a unit has.
    /// </summary>
    /// <param name="delta">The amount to change willpower by. Pass a negative to subtract willpower.</param>
    public void ChangeWillpower(int delta)
    {
      // Clamped to the range 0 to max, so the UI and event fire only when the value actually
      // moves, and the popup shows the clamped change rather than the requested delta.
      int newWill = Mathf.Clamp(m_Willpower + delta, 0, m_MaxWillpower);
      if(newWill != m_Willpower)
      {
        UnitUI.instance.ShowWillpowerChange(this.unit, newWill - m_Willpower);
        m_Willpower = newWill;

        if(OnWillpowerUpdate != null) { OnWillpowerUpdate(m_Willpower); }
      }
    }


    /// <summary>
    /// Clears all the buffs from a unit at the end of combat.
    /// </summary>
    public void ResetUnit()
    {
      // Health and guard return to their maxima, which keep any buffs. Attack and rank are left as
      // they are.
      m_CurrentHP = m_MaxHP;
      m_CurrentGuard = m_MaxGuard;
      m_Willpower = m_BaseWillpower;
      m_Kills = 0;
    }

    /// <summary>
    /// Add a kill and rank a unit up if they've reached a certain number of kills.
    /// </summary>
    public void KillEnemy()
    {
      m_Kills += 1;
      ChangeWillpower(1);
      if(m_Unit.faction == CombatManager.Faction.Player)
      {
        // Ranks up on every multiple of the class threshold, so a Footsoldier gains ranks at kills
        // 5, 10 and so on, and the rank cannot go past Elite through kills. Each rank-up adds +2
        // health, +2 guard and +1 attack.
        if(m_Kills % RankUpKillsByClass(m_Class) == 0 && m_Rank < Rank.Elite)
        {
          m_Rank += 1;
          m_CurrentHP += 2;
          m_MaxHP += 2;
          m_CurrentGuard += 2;
          m_MaxGuard += 2;
          m_Attack += 1;
  
          if(OnHealthUpdate != null) { OnHealthUpdate(currentHP); }
          if(OnGuardUpdate != null) { OnGuardUpdate(currentGuard); }
          if(OnAttackUpdate != null) { OnAttackUpdate(attack); }
          if(OnRankUpdate != null) { OnRankUpdate(rank); }
          if(OnAnyRankUp != null) { OnAnyRankUp(); }
        }
      }
    }

    /// <summary>
    /// Adds a unit's boost guard value to their current guard. May not exceed the max.
    /// Decrements willpower.
    /// </summary>
    public int GuardBoost()
    {
      // Capped by the missing guard, so at full guard this returns 0 but still spends a willpower.
      int healAmt = Math.Min(
        m_GuardBoostRegen,
        m_MaxGuard - m_CurrentGuard
        );

      ChangeWillpower(-1);

      m_CurrentGuard += healAmt;

      if(OnGuardBoost != null) { OnGuardBoost(); }
      if(OnGuardUpdate != null) { OnGuardUpdate(m_CurrentGuard); }
      if(OnAttackUpdate != null) { OnAttackUpdate(attack); }

      return healAmt;
    }

    /// <summary>
    /// Restores some guard points, generally using another ability as a base.
    /// </summary>
    public int RestoreGuard(int healValue)
    {
      // A healValue above the missing guard is trimmed. A negative healValue is not, and it lowers
      // guard.
      healValue = Math.Min(healValue, m_MaxGuard - m_CurrentGuard);

      m_CurrentGuard += healValue;

      if(OnGuardUpdate != null) { OnGuardUpdate(m_CurrentGuard); }
      if(OnAttackUpdate != null) { OnAttackUpdate(attack); }

      return healValue;
    }

    /// <summary>
    /// Calculates damage numbers and adjusts defender stats. 
    /// Handles the broader "logic" thought of as modifying hp and guard points.
    /// </summary>
    /// <param name="defender"></param>
    /// <param name="damage"></param>
    public void DealDamage(UnitManager defender, int damage)
    {
      bool crit = false;

      // If we're the player and the defender has broken guard, we might crit
      if(unit.faction == CombatManager.Faction.Player && defender.stats.guardIsBroken) {

        bool critsPermitted = true;

        // See if crits are generally permitted (so not a challenge, escort, or other objective mission)
        if(CheckCritsPermitted != null) { CheckCritsPermitted(ref critsPermitted); }

        // Check unit-specific events for determining whether crits are permitted (such as Tahira's mastery challenge).
        if(CheckCanCrit != null) { CheckCanCrit(ref critsPermitted); }

        // If crits are permitted
        if(critsPermitted && UnityEngine.Random.Range(0, 100) < m_CritPercent) {
          damage *= 2;
          crit = true;
        }
      }

      // Generates a struct that records the starting values and breakdown of damage, if any should be dealt.
      DamageDealt result = new DamageDealt(defender.stats.currentHP, defender.stats.currentGuard, damage);

      // Send the overall damage event for things like warmaster willpower and damage dodged tracking.
      if(OnDamageDealt != null) { OnDamageDealt(unit, defender, result); }

      // Apply damage numbers to the defender.
      defender.stats.m_CurrentGuard = result.guardRemains;
      // Health can go negative here, and dead treats any value of zero or less as dead.
      defender.stats.m_CurrentHP = result.healthRemains;

      // Call various update events for the defender.
      if(defender.stats.OnGuardUpdate != null) { defender.stats.OnGuardUpdate(defender.stats.m_CurrentGuard); }
      if(defender.stats.OnHealthUpdate != null) { defender.stats.OnHealthUpdate(defender.stats.m_CurrentHP); }

      // If you're breaking their guard, show updates for the ripple effects.
      if(defender.stats.OnAttackUpdate != null) { defender.stats.OnAttackUpdate(defender.stats.attack); }

      // Display the damage (and that it was a crit) over the defender.
      UnitUI.instance.ShowDamage(defender, result.healthDamage, result.guardDamage, crit);
    }

    /// <summary>
    /// Oneshot or very quickly kill a unit.
    /// </summary>
    public void Kill()
    {
      m_CurrentGuard = 0;
      m_CurrentHP = 0;
      if(OnGuardUpdate != null) { OnGuardUpdate(m_CurrentGuard); }
      if(OnHealthUpdate != null) { OnHealthUpdate(m_CurrentHP); }
    }

    /// <summary>
    /// Calculates the damage points to be dealt from a base value, before any defense.
    /// </summary>
    /// <param name="defender">The defending unit.</param>
    /// <param name="attackerPosition">The position relative to the defender to start the attack. By default the attacker's current position.</param>
    /// <param name="damageBonus">Additional flat damage to add on top of the base value.</param>
    /// <param name="damageMultiplier">Term to multiply the base value by, after the damageBonus is added.</param>
    public int DetermineAttack(UnitManager defender, IntVector2 attackerPosition = null, int damageBonus = 0, float damageMultiplier = 1)
    {
      if(attackerPosition == null)
      {
        attackerPosition = unit.movement.position;
      }

      // Order matters: the flat bonus and flanking are added first, then the multiplier is applied
      // and truncated, and only then do the defender and positional hooks adjust the result. For
      // example, attack 5 with bonus 1, one flanker worth 1 and multiplier 1.5 gives (int)(7 *
      // 1.5) = 10.
      int reducedAttack = attack + damageBonus;

      List<UnitManager> adjacent = Grid.instance.AdjacentUnits(defender.movement.position);
      for(int i = 0; i < adjacent.Count; i++)
      {
        // Only same-faction units next to the defender count, and the attacker is excluded.
        // Flanking is checked at the defender's cell whatever attackerPosition is.
        if(adjacent[i].faction == unit.faction && adjacent[i] != unit)
        {
          reducedAttack += FlankingBonus(adjacent[i]);
        }
      }

      // Factor in the atk buff/debuffs
      reducedAttack = (int)(reducedAttack * damageMultiplier);

      if(defender.stats.GetDefensiveFlankingBonus != null) { defender.stats.GetDefensiveFlankingBonus(ref reducedAttack, attackerPosition); }

      if(GetPositionalAttackModifier != null) { GetPositionalAttackModifier(ref reducedAttack, attackerPosition, defender); }

      return reducedAttack;
    }

    /// <summary>
    /// Returns the allies a unit has flanking a target.
    /// </summary>
    /// <param name="defender">The defending unit.</param>
    public List<UnitManager> GetAlliedFlankers(UnitManager defender)
    {
      List<UnitManager> flankers = new List<UnitManager>();
      List<UnitManager> adjacent = Grid.instance.AdjacentUnits(defender.movement.position);
      for(int i = 0; i < adjacent.Count; i++)
      {
        if(adjacent[i].faction == unit.faction && adjacent[i] != unit && FlankingBonus(adjacent[i]) > 0)
        {
          flankers.Add(adjacent[i]);
        }
      }

      return flankers;
    }

    /// <summary>
    /// Calculates the damage bonus from an ally unit attacking from behind or the flank.
    /// </summary>
    public int FlankingBonus(UnitManager ally)
    {
      // The baseline bonus of 1 point of damage.
      int bonus = 1;

      if(GetSelfFlankingBonus != null) { GetSelfFlankingBonus(ref bonus); }

      // Broken flanks don't count.
      if(bonus == 0) { return bonus; }

      // Check the ally's reporting bonus.
      if(ally.stats.GetAllyFlankingBonus != null) { ally.stats.GetAllyFlankingBonus(ref bonus); }

      // Give the final number after checking all perks.
      return bonus;
    }

    /// <summary>
    /// Delegate for a function that allows by-reference modifying a positional bonus, like for flanking.
    /// </summary>
    public delegate void PositionalStatChange(ref int baseValue, IntVector2 projectedPosition);

    /// <summary>
    /// Versions of positional bonus functions for positional offense and defense, respectively.
    /// 
    /// Want the value at that direction, and also the faction of the unit at that direction, so we need a reference to the defender.
    /// </summary>
    public delegate void RelativePositionStatChange(ref int baseValue, IntVector2 projectedPosition, UnitManager defender);

    /// <summary>
    /// Defines an action that's influenced by a reference value, which it can modify.
    /// </summary>
    public delegate void ReferenceAction<T>(ref T reference);

    /// <summary>
    /// Do something after damage is dealt. Used for challenge message reporting.
    /// </summary>
    public static event Action<UnitManager, UnitManager, DamageDealt> OnDamageDealt;

    /// <summary>
    /// Do something after a unit ranks up. Used for challenge message reporting.
    /// </summary>
    public static event Action OnAnyRankUp;

    /// <summary>
    /// Do something after a guard boost is issued.
    /// </summary>
    public event Action OnGuardBoost;

    /// <summary>
    /// Check bonuses to enemies based on unit perks.
    /// </summary>
    public event ReferenceAction<int> GetAllyFlankingBonus;

    /// <summary>
    /// Check bonuses to allies based on unit perks.
    /// </summary>
    public event ReferenceAction<int> GetSelfFlankingBonus;

    /// <summary>
    /// Check if a crit should apply.
    /// </summary>
    public event ReferenceAction<bool> CheckCanCrit;

    /// <summary>
    /// The defensive counterpart to the bonuses from behind and from the side.
    /// </summary>
    public event PositionalStatChange GetDefensiveFlankingBonus;

    /// <summary>
    /// A generalized positional damage change featuring faction information at runtime.
    /// </summary>
    public event RelativePositionStatChange GetPositionalAttackModifier;

    // Called anytime something happens to a unit's guard
    public event Action<int> OnGuardUpdate;

    // Called anytime something happens to a unit's HP
    public event Action<int> OnHealthUpdate;

    // Called when a unit's willpower changes
    public event Action<int> OnWillpowerUpdate;


    // Called when a unit changes guard or health
    public event Action<int> OnAttackUpdate;

    // Called when a unit's rank is set for any reason.
    public event Action<Rank> OnSetRank;

    // Called when a unit gets a new rank through kills.
    public event Action<Rank> OnRankUpdate;

    
  }
}
