/*
 * Plays occasional idle animations on combat units and limits how many play at once. Update waits
 * out a per-unit cooldown and checks that both scene and unit allow idling. It then rolls a
 * one-in-a-thousand chance on each frame. IdleAnimation sets the animator trigger and schedules
 * EndIdleAnimation at a frame taken from m_IdleAnimationFrames. The static _IdlingUnits count is
 * shared by all instances, so every start must be matched by exactly one end.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Echoes.Units
{
    public class IdleAnimations : MonoBehaviour
    {
        public static event Action<UnitManager> OnIdleStart;
        public static event Action<UnitManager> OnIdleEnd;

        [SerializeField]
        bool m_CanIdleAnimation = true;
        [SerializeField]
        int[] m_IdleAnimationFrames = new int[2];

        UnitManager m_Unit;
        UnitManager unit { get { return m_Unit ?? (m_Unit = GetComponent<UnitManager>()); } }

        const string s_IdleAnimation = "Idle";
        static int _IdlingUnits = 0;
        const float _IdleCooldown = 10f;
        const int _IdleAnimRoll = 1000;
        const int _MaxIdlingUnits = 2;
        const int _IdleRange = 5;

        bool m_Idling;
        public bool idling { get { return m_Idling; } }
        float m_MostRecentIdle;

        List<object> m_Blockers = new List<object>();

        void Awake()
        {
            // A random start spreads out when units first become eligible; for example, a start of
            // 7.5 makes the unit eligible after 2.5 more seconds.
            m_MostRecentIdle = UnityEngine.Random.Range(0f, _IdleCooldown);
        }

        /// <summary>
        /// A unit disabled or destroyed mid-idle gives its place in the shared count back.
        /// </summary>
        void OnDisable()
        {
            EndIdleAnimation();
        }

        void Update()
        {
            if (m_MostRecentIdle < _IdleCooldown)
            {
                m_MostRecentIdle += Time.deltaTime;
                return;
            }
            // Any of these conditions skips the frame without resetting the cooldown, so the unit
            // tries again on the next frame.
            if (!CombatManager.inCombat || !CombatManager.instance || CombatManager.instance.suspended ||
                CombatManager.instance.activeUnit == this || !unit.idle || Stealth.StealthManager.instance.inStealth ||
				!Grid.instance.IsInGrid(m_Unit.movement.position) ||
                _IdlingUnits >= _MaxIdlingUnits || !m_CanIdleAnimation || m_Blockers.Count > 0)
            {
                return;
            }
            // Units within _IdleRange of the active unit stay still.
            if (CombatManager.instance.activeUnit && unit.movement.position.Distance(CombatManager.instance.activeUnit.movement.position) <=
                _IdleRange)
            {
                return;
            }

            if (UnityEngine.Random.Range(0, _IdleAnimRoll) == 0)
            {
                IdleAnimation();
                m_MostRecentIdle = 0;
            }
        }

        /// <summary>
        /// Any blocker in the list stops new idles; each blocker is stored only once, so one
        /// UnblockIdle call releases it.
        /// </summary>
        public void BlockIdle(object blocker)
        {
            if (!m_Blockers.Contains(blocker))
            {
                m_Blockers.Add(blocker);
            }
        }

        public void UnblockIdle(object blocker)
        {
            m_Blockers.Remove(blocker);
        }

        public void IdleAnimation()
        {
            if (!unit.idle) { return; }
            unit.unitAudio.StartIdleAudio();
            unit.animator.SetTrigger(s_IdleAnimation);
            unit.animationEventManager.AddEvent(EndIdleAnimation, unit.movement.facingUp ? m_IdleAnimationFrames[0] : 
				m_IdleAnimationFrames[1]);
            m_Idling = true;
            _IdlingUnits++;
            if (OnIdleStart != null)
            {
                OnIdleStart(unit);
            }
        }

        public void EndIdleAnimation()
        {
            // This guard stops the shared count from being lowered twice, for example by both the
            // scheduled event and OnDisable.
            if (!m_Idling) { return; }
            
            m_Idling = false;
            _IdlingUnits--;
            if (OnIdleEnd != null)
            {
                OnIdleEnd(unit);
            }
        }
    }
}
