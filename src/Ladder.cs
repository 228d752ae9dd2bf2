/*
 * Places a ladder on a grid cell as a special tile and action: units spawn at it, and a unit
 * standing on it can destroy it. Setup stores the cell and objective, registers the ladder, and
 * starts a coroutine that shows it after a random delay. Spawn anchors a spawner's units to the
 * ladder's cell. ClickAction unregisters the ladder, rewards the active unit and plays the destroy
 * audio and animation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Echoes.AI;
using Echoes.AudioTools;
using Echoes.Units;
using Echoes.Units.Abilities;

namespace Echoes {
    public class Ladder : MonoBehaviour, ISpecialTile, ISpecialAbility, ISpecialAction {
        private const string s_HoverText = "Destroy Ladder";
        private const string s_Fire = "Fire";

        [SerializeField]
        private Sprite[] m_ButtonSprites = new Sprite[3];
        [SerializeField]
        private Sprite m_GridSprite;
        [SerializeField]
        private Sprite m_GridSpriteLit;
        [SerializeField]
        private AudioSource2D m_LadderUpAudio;
        [SerializeField]
        private AudioSource2D m_LadderDownAudio;

        private IntVector2 m_Position;
        private Objective m_Objective;
        /// <summary>
        /// True from Setup until ClickAction; Setup is ignored while it is true.
        /// </summary>
        private bool m_IsActive;

        private Animator m_Animator;

        public Sprite[] buttonSprites { get { return m_ButtonSprites; } }
        public IntVector2 position { get { return m_Position; } }
        public string helpTextKey { get { return s_HoverText; } }
        public string hoverText { get { return s_HoverText; } }
        public Sprite gridSprite { get { return m_GridSprite; } }
        public Sprite gridSpriteLit { get { return m_GridSpriteLit; } }
        public bool isActive { get { return m_IsActive; } }
        public bool canBeSeen { get { return true; } }
        public int willpowerCost { get { return 0; } }

        public void ClickAction() {
            m_IsActive = false;
            GridUI.instance.RemoveSpecialTile(this);
            PlayerActions.instance.RemoveSpecialAction(this);

            UnitManager activeUnit = CombatManager.instance.activeUnit;
            
            // The destroying unit turns up-left and gains 1 willpower; willpowerCost is 0, so the
            // action itself costs nothing.
            activeUnit.movement.FaceDirection(IntVector2.upLeft);
            activeUnit.stats.ChangeWillpower(1);
            PlayerActions.instance.ShowCombatOptions(CombatManager.instance.activeUnit);
            m_LadderDownAudio.Play();
            m_Animator.SetTrigger(s_Fire);
        }

        public void HoverAction(bool hover) {

        }

        public bool canSpecialAction {
            // Offered only while the active unit stands on the ladder's cell.
            get { return CombatManager.instance.activeUnit && CombatManager.instance.activeUnit.movement.position == m_Position; }
        }

        public void Spawn(UnitSpawnManager spawner) {
            // Units spawn anchored at the ladder's cell and, if the spawner has a SquadAssigner,
            // take the objective passed to Setup.
            spawner.SetSpawnAnchor(m_Position);
            if (spawner.GetComponent<SquadAssigner>()) {
                spawner.GetComponent<SquadAssigner>().ChangeObjective(m_Objective);
            }
            spawner.SpawnUnits();
        }

        public void Setup(IntVector2 position, Objective objective) {
            if (m_IsActive) {
                return;
            }

            m_Position = position;
            m_IsActive = true;
            m_Objective = objective;

            // The Animator is fetched once and reused on later Setups.
            if (!m_Animator) {
                m_Animator = GetComponent<Animator>();
            }

            StartCoroutine(MakeLadderAppear());

            GridUI.instance.AddSpecialTile(this);
            PlayerActions.instance.AddSpecialAction(this);
        }

        private System.Collections.IEnumerator MakeLadderAppear() {
            // Random.value lies between 0 and 1, so each ladder appears after up to a second and
            // only then moves to its cell's world position, staggering several ladders set up
            // together.
            yield return new WaitForSeconds(UnityEngine.Random.value);
            transform.position = Grid.instance.ToWorld(m_Position);
            m_LadderUpAudio.Play();
            m_Animator.SetTrigger(s_Fire);
        }
    }
}
