/*
 * Runs one unit's side of a turn-based fight: attacking, being hit, reacting, counter-attacking,
 * denying a tile and dying, tracked by a private state field. StartFight turns the unit toward its
 * targets, registers everyone with CombatEventManager through SetupFight, then schedules
 * AttackAllEnemies and EndAttack as animation events at frame delays taken from the serialized
 * timing array. EndAttack decides counter-attacks, thaws frozen enemies, hands a queued denial to
 * the next denier and returns the unit to Idle. Static events report combat steps to other
 * systems, and ref-bool check events let listeners veto denials and counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Units
{
    public class UnitCombat : MonoBehaviour
    {
        /// <summary>
        /// Animator trigger names passed to SetTrigger; they have to match trigger parameters in
        /// the unit's animator controller.
        /// </summary>
        public const string _Hit = "Hit";
        public const string _Dead = "Dead";
        public const string _Special = "Special";
        public const string _Attack = "Attack";
        public const string _AltSpec = "Alt Special";

        public static event System.Action OnStartDenial;
        public static event System.Action OnEndDenial;
        public static event System.Action<UnitManager> OnUnitBecomeIdle;
        public static event System.Action<UnitManager> OnUnitDeath;
        public static event System.Action<UnitManager> OnUnitIsDead;
        public static event System.Action<UnitManager> OnPrepareToDeny;
        public static event System.Action<UnitManager, UnitManager, int> OnDenyMiss;
        public static System.Action<UnitManager, System.Type> OnUseSpecial;
        public static event System.Action<UnitManager, UnitManager> OnStartCombat;
        public static event System.Action<UnitManager, UnitManager> OnCombatHit;
        public static event System.Action<UnitManager, UnitManager> OnKillUnit;
        public static event System.Action<UnitManager, UnitManager> OnStartCounterAttack;
        /// <summary>
        /// Listeners may add objects to the third argument; SetupFight waits a frame at a time
        /// until that list is empty again, so a listener that adds an entry holds the fight until
        /// it removes it.
        /// </summary>
        public static event System.Action<UnitManager, List<UnitManager>, List<object>> OnUnitStartAttack;
        public System.Action OnStartSpecial, OnAttackHit, OnSpecialHit;
        public System.Action<List<UnitManager>, IntVector2> OnTryTargetUnits;

        /// <summary>
        /// Listeners receive the flag by ref and can change it to veto or allow; the static
        /// handlers apply to every unit, the instance ones only to this unit.
        /// </summary>
        public static event UnitStats.ReferenceAction<bool> CheckDenyPermitted;
        public static event UnitStats.ReferenceAction<bool> CheckCounterPermitted;
        public event UnitStats.ReferenceAction<bool> CheckCanDeny;
        public event UnitStats.ReferenceAction<bool> CheckCanBeDenied;
        public event UnitStats.ReferenceAction<bool> TryToBeDenied;
        public event UnitStats.ReferenceAction<bool> TryToCounter;

        #region Resetters

        /// <summary>
        /// Nulls this fixed set of static handlers so their subscribers do not carry over; static
        /// handlers not named here keep their subscribers.
        /// </summary>
        public static void ResetCombat()
        {
            OnUnitBecomeIdle = null;
            OnUnitDeath = null;
            OnStartCombat = null;
            OnCombatHit = null;
            OnKillUnit = null;
            OnStartCounterAttack = null;
            OnUnitStartAttack = null;
            CheckDenyPermitted = null;
            CheckCounterPermitted = null;
        }

        #endregion

        #region Cached Variables

        private UnitManager m_Unit;

        /// <summary>
        /// Fetches the UnitManager on first access and caches it; m_Unit is read directly later in
        /// the file.
        /// </summary>
        private UnitManager unit
        {
            get { return m_Unit ?? (m_Unit = GetComponent<UnitManager>()); }
        }

        #endregion

        public bool dead { get { return m_State == State.Dead; } }
        public bool idle { get { return m_State == State.Idle; } }
        /// <summary>
        /// Idle, Dying and Dead are the states that do not count as in combat.
        /// </summary>
        public bool inCombat { get { return m_State == State.Combat || m_State == State.Counter || m_State == State.React || m_State == State.Deny; } }
        /// <summary>
        /// Same checks as the start of CanDeny without the faction test or the target's veto; the
        /// unit's own handlers run first, so a static handler sees their result and can still
        /// change it.
        /// </summary>
        public bool isAbleToDeny
        {
            get
            {
                if (unit.stats.dead) return false;
                var denyPermitted = true;
                if (CheckCanDeny != null) CheckCanDeny(ref denyPermitted);
                if (CheckDenyPermitted != null) CheckDenyPermitted(ref denyPermitted);
                return denyPermitted;
            }
        }
        
        private List<UnitManager> m_Enemies = new List<UnitManager>();
        
        /// <summary>
        /// Facing remembered when a denial is queued; DenyTile prefers it over the current
        /// positions when the denial finally runs, then clears it.
        /// </summary>
        private IntVector2 m_DenyFacing;

        [SerializeField] private CombatTimings m_FrameDelays;
        
        private State m_State;

        /// <summary>
        /// Unlike Reset, this fires OnUnitBecomeIdle and leaves running coroutines alone.
        /// </summary>
        public void ForceIdle()
        {
            m_State = State.Idle;
            CombatEventManager.instance.RemoveUnit(unit);
            if (OnUnitBecomeIdle != null) OnUnitBecomeIdle(unit);
        }

        public void MakeCombatIdle()
        {
            StartCoroutine(MakeUnitIdle());
        }

        /// <summary>
        /// Waits out any fall so the unit is not reported idle mid-air.
        /// </summary>
        IEnumerator MakeUnitIdle()
        {
            while (unit.movement.falling) yield return null;
            ForceIdle();
        }

        /// <summary>
        /// Stops every coroutine on this component, including a pending death or counter-attack,
        /// and returns to Idle without raising OnUnitBecomeIdle.
        /// </summary>
        public void Reset()
        {
            StopAllCoroutines();
            m_State = State.Idle;
            m_DenyFacing = null;
            CombatEventManager.instance.RemoveUnit(unit);
        }

        /// <summary>
        /// A null list logs an error and ends without touching state or tracking. Each enemy is
        /// turned to face this unit, announced with OnStartCombat and registered after the attacker
        /// itself.
        /// </summary>
        public IEnumerator SetupFight(List<UnitManager> enemies)
        {
            if (enemies == null)
            {
                Debug.LogError("No enemies defined");
                yield break;
            }

            m_Enemies.Clear();
            m_Enemies.AddRange(enemies);

            CombatEventManager.instance.AddUnit(unit);

            for (var i = 0; i < m_Enemies.Count; i++)
            {
                m_Enemies[i].movement.FaceDirection(unit.movement.position - m_Enemies[i].movement.position);

                if (OnStartCombat != null) OnStartCombat(unit, m_Enemies[i]);

                CombatEventManager.instance.AddUnit(m_Enemies[i]);
            }

            // Combat is set only after all enemies are registered; if no listener holds the fight,
            // everything up to here runs in the same frame as the call.
            m_State = State.Combat;

            var hold = new List<object>();
            if (OnUnitStartAttack != null) OnUnitStartAttack(unit, m_Enemies, hold);

            while (hold.Count > 0) yield return null;
        }

        public void StartFight(List<UnitManager> enemies)
        {
            StartCoroutine(StartFightInternal(enemies));
        }

        /// <summary>
        /// With a null or empty list the facing, setup and UseAction steps are skipped, yet the
        /// swing still plays and AttackAllEnemies and EndAttack still fire against whatever
        /// m_Enemies holds.
        /// </summary>
        IEnumerator StartFightInternal(List<UnitManager> enemies)
        {
            if (enemies != null && enemies.Count > 0)
            {
                unit.movement.FaceDirection(enemies[0].movement.position - unit.movement.position);
                yield return StartCoroutine(SetupFight(enemies));

                // The turn action is spent on the same frame as the hit; facing up selects the
                // back timings.
                unit.animationEventManager.AddEvent(unit.turn.UseAction,
                                                    unit.movement.facingUp ? m_FrameDelays.attackBack : m_FrameDelays.attackFront);
            }

            unit.animationEventManager.AddEvent(new System.Action(AttackAllEnemies),
                                                unit.movement.facingUp ? m_FrameDelays.attackBack : m_FrameDelays.attackFront);
            unit.animationEventManager.AddEvent(new System.Action(EndAttack),
                                                unit.movement.facingUp ? m_FrameDelays.attackEndBack : m_FrameDelays.attackEndFront);

            unit.unitAudio.QueueAttackAudio(unit.movement.facingUp);
            unit.animator.SetTrigger(UnitManager._AnimTriggers[(int)UnitManager.AnimType.Attack]);
            unit.animator.SetTrigger(UnitManager._AnimTriggers[(int)UnitManager.AnimType.Fire]);
        }

        /// <summary>
        /// A destroyed enemy fails Unity's bool check and gets 0 damage, which MakeAttack treats as
        /// a miss. With no enemies OnAttackHit still fires once; otherwise MakeAttack fires it once
        /// per enemy.
        /// </summary>
        void AttackAllEnemies()
        {
            for (var a = 0; a < m_Enemies.Count; a++)
            {
                MakeAttack(m_Enemies[a], m_Enemies[a] ? unit.stats.DetermineAttack(m_Enemies[a]) : 0);
            }
            if (m_Enemies.Count == 0 && OnAttackHit != null) OnAttackHit();
        }

        public void MakeAttackAfterDelay(UnitManager target, int damage, float delay)
        {
            StartCoroutine(AttackWithDelay(target, damage, delay));
        }

        IEnumerator AttackWithDelay(UnitManager target, int damage, float delay)
        {
            // The delay is handed to HoldForAnimationTime before the hit is applied.
            yield return StartCoroutine(UnitManager.HoldForAnimationTime(m_Unit, delay));
            MakeAttack(target, damage);
        }

        public void MakeAttack(UnitManager target, int attackDamage, bool canKill = true)
        {
            if (OnAttackHit != null) OnAttackHit();
            // This uses Unity's overloaded bool check, so targets that have been destroyed are
            // only dropped from the combat event tracking, as null ones and zero damage are.
            // OnAttackHit has already fired by this point.
            if (target == false || attackDamage == 0)
            {
                CombatEventManager.instance.RemoveUnit(target);
                return;
            }

            // Damage is applied before any death or reaction check, so those checks see the
            // updated HP.
            unit.stats.DealDamage(target, attackDamage);

            if (target.idleAnimation.idling) target.ForceToIdleState();

            // With canKill false a target at 0 HP or less is not killed and falls through to the
            // reaction branch instead.
            if (target.stats.currentHP <= 0 && canKill)
            {
                // Passing -1 makes KillUnit use the facing-based death timing.
                target.combat.Kill(-1);
                unit.stats.KillEnemy();
                if (OnKillUnit != null) OnKillUnit(unit, target);
            }
            else
            {
                if (target.combat.m_State == State.Deny) target.ForceToIdleState();
                // Only an idle, stationary target with a nonzero currentSpeed reacts; a target at
                // speed 0 takes the damage without turning or playing the hit animation.
                if (target.combat.idle && !target.movement.moving && target.currentSpeed != 0)
                {
                    target.movement.FaceDirection(unit.movement.position - target.movement.position);
                    target.combat.React();
                    target.unitAudio.PlayReactVocals();
                }
            }
            
            // Fires on both the kill and survive paths, but not on the early return above.
            if (OnCombatHit != null) OnCombatHit(unit, target);
            target.unitAudio.PlayReactAudio(unit.stats.characterClass);
        }
        
        public void AltSpecialAttack()
        {
            m_State = State.Combat;
            unit.animator.SetTrigger(_AltSpec);
        }

        /// <summary>
        /// Vetoes run in order: this unit's handlers, the static handlers, then the enemy's
        /// CheckCanBeDenied, which is skipped once the answer is already false.
        /// </summary>
        public bool CanDeny(UnitManager enemy)
        {
            if (enemy == null)
            {
                Debug.Log("no enemy");
                return false;
            }

            if (unit.stats.dead || enemy.faction == unit.faction) return false;
            var denyPermitted = true;
            if (CheckCanDeny != null) CheckCanDeny(ref denyPermitted);
            if (CheckDenyPermitted != null) CheckDenyPermitted(ref denyPermitted);
            if (denyPermitted && enemy.combat.CheckCanBeDenied != null) enemy.combat.CheckCanBeDenied(ref denyPermitted);

            return denyPermitted;
        }

        /// <summary>
        /// No faction test is made here. Vetoes from this unit or the static handlers end the call
        /// silently; a veto from the enemy's TryToBeDenied turns the attempt into a miss.
        /// </summary>
        public void DenyTile(UnitManager enemy)
        {
            if (unit.stats.dead) return;
            var denyPermitted = true;
            if (CheckCanDeny != null) CheckCanDeny(ref denyPermitted);
            if (CheckDenyPermitted != null) CheckDenyPermitted(ref denyPermitted);
            if (!denyPermitted) return;

            if (enemy.combat.TryToBeDenied != null) enemy.combat.TryToBeDenied(ref denyPermitted);
            if (!denyPermitted)
            {
                // Only an idle denier acts on a miss; it clears its targets, so the swing hits no
                // one and AttackAllEnemies just fires OnAttackHit, and OnDenyMiss reports the
                // unit's attack value.
                if (m_State == State.Idle)
                {
                    m_Enemies.Clear();
                    m_State = State.Deny;
                    unit.movement.FaceDirection(enemy.movement.position - unit.movement.position);
                    
                    unit.animator.SetTrigger(_Attack);
                    unit.animationEventManager.AddEvent(new System.Action(AttackAllEnemies),
                                                        unit.movement.facingUp ? m_FrameDelays.attackBack : m_FrameDelays.attackFront);
                    unit.animationEventManager.AddEvent(new System.Action(EndAttack),
                                                        unit.movement.facingUp ? m_FrameDelays.attackEndBack : m_FrameDelays.attackEndFront);

                    unit.unitAudio.QueueAttackVocals(unit.movement.facingUp);
                    if (OnDenyMiss != null) OnDenyMiss(unit, enemy, unit.stats.attack);
                }
                return;
            }

            m_Enemies = new List<UnitManager> { enemy };

            // While another denial runs, this unit is queued with AddDenier and only turns to
            // face; ResumeDeny replays the call later from the stored target.
            if (CombatEventManager.denialInProgress)
            {
                CombatEventManager.instance.AddDenier(unit);
                m_DenyFacing = m_Enemies[0].movement.position - unit.movement.position;
                unit.movement.FaceDirection(m_DenyFacing);
                return;
            }

            // The target is frozen with this component as the key; EndAttack thaws it with the
            // same key.
            m_Enemies[0].ForceFreeze(this);
            m_Enemies[0].unitAudio.ToggleBlockAudio(true);

            m_State = State.Deny;
            unit.movement.FaceDirection(m_DenyFacing ?? m_Enemies[0].movement.position - unit.movement.position);
            m_DenyFacing = null;
            // Marks a denial as running on the event manager; EndAttack switches it off and passes
            // control to the next queued denier.
            CombatEventManager.instance.ToggleDenialAttackState(true);

            unit.animator.SetTrigger(_Attack);
            unit.unitAudio.QueueAttackAudio(unit.movement.facingUp);
            unit.animationEventManager.AddEvent(new System.Action(AttackAllEnemies),
                                                unit.movement.facingUp ? m_FrameDelays.attackBack : m_FrameDelays.attackFront);
            unit.animationEventManager.AddEvent(new System.Action(EndAttack),
                                                unit.movement.facingUp ? m_FrameDelays.attackEndBack : m_FrameDelays.attackEndFront);

            if (OnStartDenial != null) OnStartDenial();
        }

        public void Kill(int delay = -1, bool cliffDeath = false)
        {
            StartCoroutine(KillUnit(delay, cliffDeath));
        }

        /// <summary>
        /// A second kill while Dying or Dead is ignored. While the combat manager is suspended, a
        /// unit whose currentSpeed is 0 waits before dying.
        /// </summary>
        IEnumerator KillUnit(int delay, bool cliffDeath)
        {
            if (m_State == State.Dead || m_State == State.Dying) yield break;
            while (CombatManager.instance != null && (CombatManager.instance.suspended && unit.currentSpeed == 0)) yield return null;
            CombatEventManager.instance.ClearDenial();
            unit.animator.SetTrigger(_Dead);
            unit.unitAudio.PlayDeathAudio();
            if (unit.movement.moving) unit.movement.Stop();
            m_State = State.Dying;
            if (!m_Unit.stats.dead) m_Unit.stats.Kill();
            if (OnUnitDeath != null) OnUnitDeath(unit);

            m_Unit.turn.ResetUnitTurn();
            if (m_Unit.playerInteraction) m_Unit.playerInteraction.DisableUnit();

            CombatEventManager.instance.RemoveUnit(unit);
            CombatManager.instance.RemoveUnitFromCombat(unit);

            // Frame counts become seconds at 24 frames a second; a positive delay overrides the
            // timing table. For example a deathFront entry of 22 plus the buffer of 2 gives 24
            // frames, so 1 second.
            var delayTime = (delay > 0 ? delay : unit.movement.facingUp ? m_FrameDelays.deathBack : m_FrameDelays.deathFront) / 24f;
            while (delayTime > 0)
            {
                // The countdown scales with animator speed and pauses while the animator is
                // inactive; at speed 0.5 the 1 second above takes 2 real seconds.
                delayTime -= unit.animator.isActiveAndEnabled ? Time.deltaTime * unit.animator.speed : 0f;
                yield return null;
            }

            m_State = State.Dead;
            // The second argument is the inverse of cliffDeath.
            CombatManager.instance.CleanupDeadUnit(unit, !cliffDeath);
            if (OnUnitIsDead != null) OnUnitIsDead(unit);
        }
        
        /// <summary>
        /// The counter-attack state is cleared first and switched back on only if some enemy starts
        /// a counter below.
        /// </summary>
        public void EndAttack()
        {
            CombatEventManager.instance.ToggleCounterAttackState(false);
            CombatEventManager.instance.RemoveUnit(unit);

            if (m_Enemies.Count > 0)
            {
                for (var a = 0; a < m_Enemies.Count; a++)
                {
                    var counterPermitted = true;
                    if (m_Enemies[a].combat.TryToCounter != null) m_Enemies[a].combat.TryToCounter(ref counterPermitted);
                    if (CheckCounterPermitted != null) CheckCounterPermitted(ref counterPermitted);
                    // An enemy counters only if it still has an action, this unit is within its
                    // attack range, it is alive, no denial is running and no veto cleared the
                    // flag; an attackRange of 1 against a distance of 2 gives no counter.
                    if (m_Enemies[a].turn.hasAction &&
                        m_Enemies[a].stats.attackRange >= unit.movement.position.Distance(m_Enemies[a].movement.position) &&
                        !m_Enemies[a].stats.dead &&
                        m_Enemies[a].turn.hasAction &&
                        !CombatEventManager.denialInProgress && counterPermitted)
                    {
                        // The coroutine runs on the enemy's component, so it is not stopped by
                        // this unit's StopAllCoroutines.
                        m_Enemies[a].combat.StartCoroutine(m_Enemies[a].combat.MakeCounterAttack(unit));
                        CombatEventManager.instance.ToggleCounterAttackState(true);
                    }
                }
            }

            if (unit.currentSpecialAttack != null) unit.currentSpecialAttack.EndSpecialAttack();
            unit.currentSpecialAttack = null;

            for (var a = 0; a < m_Enemies.Count; a++)
            {
                m_Enemies[a].Thaw(this);
                m_Enemies[a].unitAudio.ToggleBlockAudio(false);
            }
            // The denial hand-off happens only when this unit had targets; the next denier picked
            // from the queue resumes its stored denial.
            if (CombatEventManager.denialInProgress && m_Enemies.Count > 0)
            {
                CombatEventManager.instance.ToggleDenialAttackState(false);
                if (OnEndDenial != null) OnEndDenial();
                var next = CombatEventManager.instance.GetDenier();
                if (next) next.combat.ResumeDeny();
            }

            if (OnUnitBecomeIdle != null) OnUnitBecomeIdle(unit);

            // OnUnitBecomeIdle fires before the state and target list are reset, so listeners
            // still see the previous state and targets.
            m_State = State.Idle;
            m_Enemies.Clear();
        }

        /// <summary>
        /// Returns to Idle through MakeCombatIdle after the react frames, waiting out any fall.
        /// </summary>
        public void React()
        {
            m_State = State.React;
            unit.animator.SetTrigger(_Hit);
            unit.animationEventManager.AddEvent(new System.Action(MakeCombatIdle),
                                                unit.movement.facingUp ? m_FrameDelays.reactBack : m_FrameDelays.reactFront);
        }

        /// <summary>
        /// Waits until this unit is idle, for example after its React finishes. OnTryTargetUnits
        /// can change the target list before the fight starts.
        /// </summary>
        IEnumerator MakeCounterAttack(UnitManager attacker)
        {
            while (!idle) yield return null;

            List<UnitManager> enemies = new List<UnitManager> { attacker };
            if (OnTryTargetUnits != null) OnTryTargetUnits(enemies, unit.movement.position);

            StartFight(enemies);
            CombatEventManager.instance.AddUnit(unit);

            // Overrides the Combat state that SetupFight sets when it runs through without
            // waiting; m_Enemies has been refilled by then.
            m_State = State.Counter;
            if (OnStartCounterAttack != null) OnStartCounterAttack(m_Unit, m_Enemies[0]);
        }

        /// <summary>
        /// Called from the previous denier's EndAttack; reruns DenyTile, which now uses the facing
        /// stored when this unit was queued.
        /// </summary>
        void ResumeDeny()
        {
            if (m_Enemies.Count == 0) return;
            DenyTile(m_Enemies[0]);
        }

        enum State
        {
            Idle,
            Combat,
            React,
            Counter,
            Deny,
            Dying,
            Dead
        }

        /// <summary>
        /// Two extra frames added to the end, death and react timings but not to the hit timings.
        /// </summary>
        private const int _AnimationBuffer = 2;

        /// <summary>
        /// Reads eight frame counts by position from the serialized array, back before front in
        /// each pair, so the array needs at least eight entries.
        /// </summary>
        [Serializable]
        struct CombatTimings
        {
            [SerializeField] private int[] m_TimingArray;

            public int attackBack { get { return m_TimingArray[0]; } }
            public int attackFront { get { return m_TimingArray[1]; } }
            public int attackEndBack { get { return m_TimingArray[2] + _AnimationBuffer; } }
            public int attackEndFront { get { return m_TimingArray[3] + _AnimationBuffer; } }
            public int deathBack { get { return m_TimingArray[4] + _AnimationBuffer; } }
            public int deathFront { get { return m_TimingArray[5] + _AnimationBuffer; } }
            public int reactBack { get { return m_TimingArray[6] + _AnimationBuffer; } }
            public int reactFront { get { return m_TimingArray[7] + _AnimationBuffer; } }
        }
    }
}
