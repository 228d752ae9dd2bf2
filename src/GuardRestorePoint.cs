/*
 * Offers a supply cache on the grid that refills the active unit's guard, with a limited number of
 * charges. Activate subscribes to combat reset and checkpoint events, sets the charges, and adds
 * one GuardRestoreTile to this object for each cell next to the cache. Clicking a tile calls
 * UseCharge, and the tiles are removed when the charges run out or combat resets. Update shows
 * hover help only once Activate has built the tiles. The charge count persists through checkpoints
 * as an XML element keyed by the cache's grid X and Y.
 */
using System;
using System.Xml.Linq;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Echoes.AI;
using Echoes.Triggers;
using Echoes.Units;

namespace Echoes {
    public class GuardRestorePoint : MonoBehaviour {
        private const string _GuardPoint = "GuardRestorePoint";
        /// <summary>
        /// _HelpKey and _AltKey are the help-box keys Update shows when the pointer is over the
        /// cache cell itself or over one of its adjacent tiles.
        /// </summary>
        private const string _HelpKey = "Supply Cache";
        private const string _AltKey = "Supply Adjacent";
        private const string _Charges = "Charges";
        private const string _X = "X";
        private const string _Y = "Y";
        /// <summary>
        /// Charge count restored on each Activate; Save writes nothing while the count still equals
        /// it.
        /// </summary>
        private const int _BaseCharges = 3;

        private enum HoverState {
            None,
            Cache,
            Adjacent
        }
        [SerializeField]
        private Sprite[] m_ButtonSprites = new Sprite[3];
        [SerializeField]
        private IntVector2 m_GridPosition;
        [SerializeField]
        private Sprite m_GridSprite;
        [SerializeField]
        private Sprite m_GridSpriteLit;

        private List<GuardRestoreTile> m_Tiles;
        private int m_Charges = _BaseCharges;
        private HoverState m_HoverState = HoverState.None;

        public Sprite[] buttonSprites { get { return m_ButtonSprites; } }
        public Sprite gridSprite { get { return m_GridSprite; } }
        public Sprite gridSpriteLit { get { return m_GridSpriteLit; } }
        public int charges { get { return m_Charges; } }

        private void OnDestroy() {
            CombatCheckpoint.OnLoadCombat -= Load;
            CombatCheckpoint.OnSaveCombat -= Save;
            if (CombatManager.instance) {
                CombatManager.instance.OnResetCombat -= Reset;
            }
        }

        private void Update() {
            if (m_Tiles == null) {
                return;
            }

            HoverState newHoverState = HoverState.None;
            // The cache cell is tested first, so it wins over an adjacent tile; the help box is
            // only shown or hidden when the state changes, not every frame.
            if (Inputs.tile == m_GridPosition) {
                newHoverState = HoverState.Cache;
            } else {
                for (int i = 0; i < m_Tiles.Count; ++i) {
                    if (Inputs.tile == m_Tiles[i].position) {
                        newHoverState = HoverState.Adjacent;
                        break;
                    }
                }
            }

            if (newHoverState != m_HoverState) {
                m_HoverState = newHoverState;
                if (m_HoverState != HoverState.None) {
                    HelpBoxController.instance.ShowText((m_HoverState == HoverState.Cache ? _HelpKey : _AltKey), HelpBoxController.HelpContext.Environment);
                } else {
                    HelpBoxController.instance.HideAll();
                }
            }
        }

        public void Activate() {
            CombatManager.instance.OnResetCombat += Reset;
            CombatCheckpoint.OnLoadCombat += Load;
            CombatCheckpoint.OnSaveCombat += Save;

            // Charges refill to 3, and one GuardRestoreTile component per adjacent cell is added
            // to this GameObject; each tile registers itself in SetupTile.
            m_Charges = _BaseCharges;
            m_Tiles = new List<GuardRestoreTile>();
            List<IntVector2> adjacents = Grid.instance.Adjacents(m_GridPosition);
            for (int i = 0; i < adjacents.Count; ++i) {
                GuardRestoreTile newTile = gameObject.AddComponent<GuardRestoreTile>();
                newTile.SetupTile(adjacents[i], this);
                m_Tiles.Add(newTile);
            }
        }

        public void UseCharge() {
            m_Charges--;

            // Restores the gap to maxGuard, so guard ends full: with max 10 and current 4 it
            // restores 6. The combat options are then refreshed for the same unit.
            CombatManager.instance.activeUnit.stats.RestoreGuard((CombatManager.instance.activeUnit.stats.maxGuard - CombatManager.instance.activeUnit.stats.currentGuard));
            PlayerActions.instance.ShowCombatOptions(CombatManager.instance.activeUnit);

            // At zero charges the tiles are unregistered from PlayerActions and GridUI.
            if (m_Charges <= 0) {
                Reset();
            }
        }

        private void Reset() {
            // Drops only the OnResetCombat subscription; the checkpoint Load and Save handlers
            // stay attached until OnDestroy.
            CombatManager.instance.OnResetCombat -= Reset;
            for (int i = 0; i < m_Tiles.Count; ++i) {
                m_Tiles[i].RemoveTile();
            }
        }

        private void Save(XElement saveData) {
            // Nothing is written before Activate or while charges are still full, so an absent
            // element on load leaves the count as Activate set it.
            if (m_Tiles == null || m_Charges == _BaseCharges) {
                return;
            }

            XElement guardPoint = new XElement(_GuardPoint);
            guardPoint.SetAttributeValue(_Charges, m_Charges);
            guardPoint.SetAttributeValue(_X, m_GridPosition.x);
            guardPoint.SetAttributeValue(_Y, m_GridPosition.y);

            saveData.Add(guardPoint);
        }

        private void Load(XElement loadData) {
            if (m_Tiles == null) {
                return;
            }

            // Every descendant named GuardRestorePoint is a candidate; the one for this cache is
            // picked by its X and Y below.
            var guardPoints = from el in loadData.Descendants()
                            where el.Name == _GuardPoint
                            select el;

            foreach (XElement guardPoint in guardPoints) {
                int x;
                int y;
                int charges;
                // All three attributes must exist and parse, and X and Y must equal this cache's
                // grid position; any other element is skipped.
                if (guardPoint.Attribute(_X) != null && guardPoint.Attribute(_Y) != null && guardPoint.Attribute(_Charges) != null
                    && Int32.TryParse(guardPoint.Attribute(_X).Value, out x) && x == m_GridPosition.x
                    && Int32.TryParse(guardPoint.Attribute(_Y).Value, out y) && y == m_GridPosition.y 
                    && Int32.TryParse(guardPoint.Attribute(_Charges).Value, out charges)) {
                    m_Charges = charges;
                    if (m_Charges == 0) {
                        Reset();
                    }

                    // The matched element is removed from loadData and the search stops, so it is
                    // applied once.
                    guardPoint.Remove();
                    break;
                }
            }
        }
    }
}
