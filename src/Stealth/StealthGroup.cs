using System.Collections.Generic;
using UnityEngine;

using Echoes.Units;

namespace Echoes.Stealth {
    /// <summary>
    /// Ambush tiles sharing one "Enter Stealth" action and button. They show as active while the
    /// active unit stands on one of them, and an enemy in sight of a tile makes the ambush visible:
    /// the units hidden there come back onto it.
    /// </summary>
    public class StealthGroup : MonoBehaviour {
        #region Editor

        /// <summary>
        /// Templates: tiles destroy themselves when combat resets, so each Setup places copies.
        /// </summary>
        [SerializeField]
        private StealthGridTile[] m_Tiles = new StealthGridTile[0];
        [SerializeField]
        private Sprite[] m_ButtonSprites = new Sprite[0];

        #endregion Editor

        public static event System.Action OnClickUnitPortrait;

        private List<StealthGridTile> m_ActiveTiles = new List<StealthGridTile>();

        public Sprite[] buttonSprites { get { return m_ButtonSprites; } }

        public void Setup() {
            for (int i = 0; i < m_Tiles.Length; ++i) {
                StealthGridTile tile = Instantiate(m_Tiles[i]);
                tile.Setup(this);
                tile.SetGlintState(true);
                GridUI.instance.SetStealthTile(tile.position);
                m_ActiveTiles.Add(tile);
            }

            // Subscribed after the tiles, so their hidden state is current when UpdateState runs.
            CombatManager.instance.OnResetCombat += Disable;
            CombatManager.instance.OnActiveUnitChange += UpdateState;
            Grid.instance.OnBoardStateUpdate += UpdateState;
            UpdateState();
        }

        void Disable() {
            CombatManager.instance.OnResetCombat -= Disable;
            CombatManager.instance.OnActiveUnitChange -= UpdateState;
            Grid.instance.OnBoardStateUpdate -= UpdateState;
            m_ActiveTiles.Clear();
        }

        void UpdateState(UnitManager newActiveUnit) {
            UpdateState();
        }

        void UpdateState() {
            UnitManager activeUnit = CombatManager.instance.activeUnit;
            bool active = false;
            for (int i = 0; i < m_ActiveTiles.Count; ++i) {
                if (!m_ActiveTiles[i].hidden) {
                    StealthManager.instance.Reveal(m_ActiveTiles[i].position);
                }
                active |= activeUnit && activeUnit.movement.position == m_ActiveTiles[i].position;
            }

            for (int i = 0; i < m_ActiveTiles.Count; ++i) {
                m_ActiveTiles[i].SetActiveState(active);
            }
        }

        /// <summary>"Enter Stealth" from the tile under the active unit.</summary>
        public void ClickAction() {
            UnitManager unit = CombatManager.instance.activeUnit;
            for (int i = 0; i < m_ActiveTiles.Count; ++i) {
                if (m_ActiveTiles[i].position == unit.movement.position) {
                    StealthManager.instance.EnterStealth(unit, m_ActiveTiles[i]);
                }
            }

            // Rebuilds the menu, whose Wait slot now ends the stealth turn.
            unit.playerInteraction.GoToSelectAction();
        }

        public void HoverAction(bool hover) {
            for (int i = 0; i < m_ActiveTiles.Count; ++i) {
                m_ActiveTiles[i].SetHighlitState(hover);
            }
        }
    }
}
