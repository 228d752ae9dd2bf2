/*
 * Implements a special attack that fires along diagonal rays from the unit, up to six spaces out,
 * and hits enemies farther away on later physics frames. ClickAction sends the player into attack
 * selection. StartSpecialAttack copies the chosen targets into m_Enemies, waits for the shared
 * fight setup, spends willpower and schedules two animation events. The first, MakeSpecialAttack,
 * resets m_CurrentFrame to 0. From then on FixedUpdate counts frames and strikes each enemy when
 * the count reaches the delay for its distance. The second event ends the attack through the
 * unit's combat component.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Units.Abilities
{
    public class LaserBeam : MonoBehaviour, ISpecialAbility, ISpecialAction, ISpecialAttack
    {
        private const string s_HelpKey = "Tahira Special";
        /// <summary>
        /// Maximum ray length in spaces. It also sets the default length of m_FrameDelays, which
        /// has one entry per distance.
        /// </summary>
        private static int _Range = 6;

        [SerializeField] private Sprite[] m_ButtonSprites;
        [SerializeField] private AudioTools.AudioSource2D m_BeamAudio;
        /// <summary>
        /// Entry i is the FixedUpdate count, after the hit event, at which enemies exactly i+1
        /// spaces away take damage. Awake reads the last entry as the end of the sequence. Example:
        /// {2,4,6,8,10,12} hits distance 1 on count 2 and distance 6 on count 12.
        /// </summary>
        [SerializeField] private int[] m_FrameDelays = new int[_Range];
        /// <summary>
        /// Targets of the attack in progress. SetupAttack fills it, FixedUpdate reads it each frame
        /// and EndSpecialAttack clears it.
        /// </summary>
        private List<UnitManager> m_Enemies = new List<UnitManager>();

        /// <summary>
        /// Counter for the damage sequence; any value above m_HighestFrame leaves FixedUpdate idle.
        /// </summary>
        private int m_CurrentFrame;
        private int m_HighestFrame;
        [SerializeField] private int m_WillpowerCost = 1;
        private UnitManager m_Unit;

        public UnitManager unit
        {
            get
            {
                return m_Unit;
            }

            set
            {
                // Assigning the unit also registers this component as that unit's first special
                // ability.
                m_Unit = value;
                m_Unit.specialAbility1 = this;
            }
        }

        public int willpowerCost
        {
            get
            {
                return m_WillpowerCost;
            }
        }

        public Sprite[] buttonSprites
        {
            get
            {
                return m_ButtonSprites;
            }
        }

        public bool canSpecialAction
        {
            get
            {
                // The ability is usable only with enough willpower, an unused action and at least
                // one enemy on a space returned by GetValidAttacks.
                if (m_Unit.stats.willpower < m_WillpowerCost || !m_Unit.turn.hasAction)
                {
                    return false;
                }

                List<IntVector2> _spaces = GetValidAttacks(m_Unit.movement.position);

                for (int i = 0; i < _spaces.Count; ++i)
                {
                    UnitManager _unit = Grid.instance.GetUnit(_spaces[i]);
                    if (_unit && _unit.faction != m_Unit.faction)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// m_AnimationTiming is ordered back hit, front hit, back end, front end; the back values
        /// apply when the unit faces up.
        /// </summary>
        private int backHitTime
        {
            get
            {
                return m_AnimationTiming[0];
            }
        }

        private int frontHitTime
        {
            get
            {
                return m_AnimationTiming[1];
            }
        }

        private int backEndTime
        {
            get
            {
                return m_AnimationTiming[2];
            }
        }

        private int frontEndTime
        {
            get
            {
                return m_AnimationTiming[3];
            }
        }

        public string hoverText
        {
            get
            {
                return HelpBoxController.instance.GetNameFromKey(helpTextKey);
            }
        }

        public string helpTextKey
        {
            get
            {
                return s_HelpKey;
            }
        }

        /// <summary>
        /// Last seen unit speed. FixedUpdate compares it with the current speed to pause or resume
        /// the beam audio when the speed reaches or leaves zero.
        /// </summary>
        private float m_StoredUnitSpeed = 1.0f;

        [SerializeField] private int[] m_AnimationTiming = new int[4];

        private void Awake()
        {
            unit = GetComponent<UnitManager>();

            // Example: with m_FrameDelays ending in 12, m_HighestFrame is 13. Starting the counter
            // there means no entry up to 12 matches before MakeSpecialAttack resets the counter to
            // 0.
            m_HighestFrame = m_FrameDelays[_Range - 1] + 1;
            m_CurrentFrame = m_HighestFrame;
        }

        public void StartSpecialAttack(List<UnitManager> targets)
        {
            StartCoroutine(SetupAttack(targets));
        }

        /// <summary>
        /// Targets are copied before the listeners run, and the unit faces m_Enemies[0], so targets
        /// must not be empty. Willpower is spent only after SetupFight finishes.
        /// </summary>
        private IEnumerator SetupAttack(List<UnitManager> targets)
        {
            m_Enemies.Clear();
            m_Enemies.AddRange(targets);
            
            if (UnitCombat.OnUseSpecial != null)
            {
                UnitCombat.OnUseSpecial(unit, typeof(LaserBeam));
            }
            if (m_Unit.combat.OnTryTargetUnits != null)
            {
                m_Unit.combat.OnTryTargetUnits(m_Enemies, unit.movement.position);
            }
            m_Unit.movement.FaceDirection(m_Enemies[0].movement.position - m_Unit.movement.position);

            yield return StartCoroutine(m_Unit.combat.SetupFight(m_Enemies));

            m_Unit.stats.ChangeWillpower(-willpowerCost);

            m_Unit.unitAudio.QueueSpecialAttackAudio(m_Unit.movement.facingUp);
            m_BeamAudio.Play();
            m_Unit.animator.SetTrigger("Special");
            // The hit event starts the damage sequence and the end event finishes the attack, each
            // timed from the entry for the current facing.
            m_Unit.animationEventManager.AddEvent(MakeSpecialAttack, m_Unit.movement.facingUp ? backHitTime : frontHitTime);
            m_Unit.animationEventManager.AddEvent(m_Unit.combat.EndAttack, m_Unit.movement.facingUp ? backEndTime : frontEndTime);

            if (m_Unit.combat.OnStartSpecial != null)
            {
                m_Unit.combat.OnStartSpecial();
            }
        }

        private void MakeSpecialAttack()
        {
            // The action is spent at the hit moment, not when the attack is chosen. Setting
            // m_CurrentFrame to 0 starts FixedUpdate's distance-by-distance damage.
            m_Unit.turn.UseAction();
            m_CurrentFrame = 0;

            if (m_Unit.combat.OnSpecialHit != null)
            {
                m_Unit.combat.OnSpecialHit();
            }
        }

        public int PredictDamage(UnitManager target, IntVector2 predictionPosition)
        {
            // Damage does not depend on predictionPosition; FixedUpdate makes the same
            // DetermineAttack call when the hit lands.
            return m_Unit.stats.DetermineAttack(target, null, 0, 1.0f);
        }

        public void EndSpecialAttack()
        {
            // Enemies whose delay has not yet come when this runs are no longer in m_Enemies and
            // are not struck.
            m_Enemies.Clear();
        }

        public void ClickAction()
        {
            // Records this as the unit's pending special attack, so attack selection resolves
            // through it.
            m_Unit.currentSpecialAttack = this;
            m_Unit.playerInteraction.GoToSelectAttack();
        }

        public void HoverAction(bool hover)
        {
            if (hover)
            {
                GridUI.instance.ShowSpecialAttacks(m_Unit, this);
            }
            else
            {
                GridUI.instance.HideMoves(null);
            }
        }

        public List<IntVector2> GetValidAttacks(IntVector2 v)
        {
            List<IntVector2> _all = new List<IntVector2>();

            // Spaces are listed nearest first: every direction at distance 1 comes before distance
            // 2. Off-grid spaces are skipped without ending the ray, and units in the way do not
            // block it.
            for (int distance = 1; distance <= _Range; ++distance)
            {
                for (int direction = 0; direction < IntVector2.diagonals.Length; ++direction)
                {
                    IntVector2 space = v + IntVector2.diagonals[direction] * distance;

                    if (!Grid.instance.IsInGrid(space))
                    {
                        continue;
                    }

                    _all.Add(space);
                }
            }

            return _all;
        }

        public List<UnitManager> GetSecondaryTargets(UnitManager mainTarget)
        {
            List<UnitManager> _targets = new List<UnitManager>();

            // The coordinate the main target shares with the unit picks one ray. Same x with
            // larger y uses upLeft, same x otherwise uses downRight, same y with larger x uses
            // upRight, and same y otherwise uses downLeft. Example: unit (3,3) with target (3,5)
            // scans (3,3)+upLeft*1 through *6.
            if (mainTarget.movement.position.x == m_Unit.movement.position.x)
            {
                if (mainTarget.movement.position.y > m_Unit.movement.position.y)
                {
                    for (int distance = 1; distance <= _Range; ++distance)
                    {
                        UnitManager target = Grid.instance.GetUnit(m_Unit.movement.position + IntVector2.upLeft * distance);

                        // Enemies on the ray other than the main target are collected nearest
                        // first; allies are skipped but do not end the scan.
                        if (target != null && target.faction != m_Unit.faction && (target != mainTarget))
                        {
                            _targets.Add(target);
                        }
                    }
                }
                else
                {
                    for (int distance = 1; distance <= _Range; ++distance)
                    {
                        UnitManager target = Grid.instance.GetUnit(m_Unit.movement.position + IntVector2.downRight * distance);

                        if (target != null && target.faction != m_Unit.faction && (target != mainTarget))
                        {
                            _targets.Add(target);
                        }
                    }
                }
            }
            else if (mainTarget.movement.position.y == m_Unit.movement.position.y)
            {
                if (mainTarget.movement.position.x > m_Unit.movement.position.x)
                {
                    for (int distance = 1; distance <= _Range; ++distance)
                    {
                        UnitManager target = Grid.instance.GetUnit(m_Unit.movement.position + IntVector2.upRight * distance);

                        if (target != null && target.faction != m_Unit.faction && (target != mainTarget))
                        {
                            _targets.Add(target);
                        }
                    }
                }
                else
                {
                    for (int distance = 1; distance <= _Range; ++distance)
                    {
                        UnitManager target = Grid.instance.GetUnit(m_Unit.movement.position + IntVector2.downLeft * distance);

                        if (target != null && target.faction != m_Unit.faction && (target != mainTarget))
                        {
                            _targets.Add(target);
                        }
                    }
                }
            }
            else
            {
                // A target sharing neither coordinate gets an error log and an empty list.
                Debug.LogError("Tried to find secondary targets for an invalid primary target: " + mainTarget.name);
            }
            return _targets;
        }

        private void FixedUpdate()
        {
            if (m_CurrentFrame > m_HighestFrame)
            {
                return;
            }

            if (m_StoredUnitSpeed != m_Unit.currentSpeed)
            {
                if (m_StoredUnitSpeed == 0)
                {
                    m_BeamAudio.Resume();
                }
                if (m_Unit.currentSpeed == 0)
                {
                    m_BeamAudio.Pause();
                }
                m_StoredUnitSpeed = m_Unit.currentSpeed;
            }

            // While the unit's speed is zero the counter is held, so the hits wait rather than
            // being skipped.
            if (m_StoredUnitSpeed == 0)
            {
                return;
            }

            // Each delay entry equal to the counter strikes enemies exactly i+1 spaces away, so
            // equal entries strike several distances on the same count. Example: count 4 with
            // m_FrameDelays[1] == 4 hits enemies at distance 2.
            for (int i = 0; i < m_FrameDelays.Length; ++i)
            {
                if (m_CurrentFrame == m_FrameDelays[i])
                {
                    for (int j = 0; j < m_Enemies.Count; ++j)
                    {
                        if (m_Enemies[j].movement.position.Distance(m_Unit.movement.position) == i + 1)
                        {
                            // Damage is recomputed at the moment of impact rather than taken from
                            // the earlier prediction.
                            m_Unit.combat.MakeAttack(m_Enemies[j], m_Unit.stats.DetermineAttack(m_Enemies[j], null, 0, 1.0f), true);
                            m_Enemies[j].sparks.Spark((IntVector2.Facing)m_Enemies[j].movement.facing);
                        }
                    }
                }
            }

            ++m_CurrentFrame;
        }
    }
}
