using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

using Echoes.Units;

namespace Echoes.Stealth {
    /// <summary>
    /// Stealth state of a combat. A unit that takes "Enter Stealth" on a StealthGridTile starts its
    /// stealth turn: no other unit can be made active and its Wait slot ends the stealth turn. When
    /// the unit then becomes inactive still on its unseen tile, it hides there: it leaves the grid
    /// and is switched off, but stays in combat and keeps its turns until StealthGroup reveals it.
    /// </summary>
    public class StealthManager : MonoBehaviour {
        private const string _State = "StealthState";

        #region Editor

        [SerializeField]
        private Transform m_TilesParent = null;
        [SerializeField]
        private AnimatorSynchroniser m_GlintSync = null;

        #endregion Editor

        private static StealthManager _Instance = null;

        public static StealthManager instance {
            get { return _Instance ?? (_Instance = FindObjectOfType<StealthManager>()); }
        }

        public event System.Action OnStealthStart;

        private bool m_InStealth;
        private UnitManager m_StealthUnit;
        private StealthGridTile m_StealthTile;
        private Dictionary<UnitManager, DirectionalTile> m_HiddenUnits = new Dictionary<UnitManager, DirectionalTile>();

        public bool inStealth { get { return m_InStealth; } }
        public Transform tilesParent { get { return m_TilesParent; } }
        public AnimatorSynchroniser glintSync { get { return m_GlintSync; } }

        private void Awake() {
            CombatManager.instance.OnResetCombat += Reset;
        }

        /// <summary>
        /// Subscribed after every Awake, so PlayerTurnManager has already looked for a next unit
        /// (and found none, stealth being on) when the stealth turn ends.
        /// </summary>
        private void Start() {
            PlayerInteraction.OnUnitInactive += EndStealthTurn;
        }

        private void OnDestroy() {
            _Instance = null;
            PlayerInteraction.OnUnitInactive -= EndStealthTurn;
        }

        private void Reset() {
            m_InStealth = false;
            m_StealthUnit = null;
            m_StealthTile = null;
            m_HiddenUnits.Clear();
        }

        /// <summary>True for a hidden unit: off the grid, still taking its turns.</summary>
        public bool Contains(UnitManager unit) {
            return m_HiddenUnits.ContainsKey(unit);
        }

        public void EnterStealth(UnitManager unit, StealthGridTile tile) {
            m_StealthUnit = unit;
            m_StealthTile = tile;
            m_InStealth = true;
            if (OnStealthStart != null) {
                OnStealthStart();
            }
        }

        /// <summary>
        /// The stealth turn ends when its unit becomes inactive: "End Stealth Turn", nothing left to
        /// do, or another unit chosen. A unit still alive on its tile, with no enemy in sight, hides.
        /// </summary>
        private void EndStealthTurn(UnitManager unit) {
            if (!m_InStealth || unit != m_StealthUnit) {
                return;
            }

            m_InStealth = false;
            if (unit.movement.position == m_StealthTile.position && m_StealthTile.hidden && !unit.stats.dead) {
                Hide(unit, m_StealthTile.position);
            }

            // No unit is left active only when PlayerTurnManager's search ran during stealth.
            if (!CombatManager.instance.activeUnit) {
                PlayerTurnManager.instance.CycleThroughUnits();
            }
        }

        private void Hide(UnitManager unit, DirectionalTile tile) {
            m_HiddenUnits[unit] = tile;
            Grid.instance.RemoveUnit(unit);
            unit.movement.ResetMovement();
            unit.gameObject.SetActive(false);
        }

        /// <summary>Puts the units hidden at the position back on their tile, facing its way.</summary>
        public void Reveal(IntVector2 position) {
            foreach (KeyValuePair<UnitManager, DirectionalTile> hidden in m_HiddenUnits.Where(h => h.Value == position).ToList()) {
                m_HiddenUnits.Remove(hidden.Key);
                hidden.Key.gameObject.SetActive(true);
                hidden.Key.movement.Jump(hidden.Value);
                hidden.Key.movement.FaceDirection(hidden.Value.facing);
            }
        }

        #region Save/Load

        /// <summary>
        /// Hidden units are switched off, so CombatManager.Save skips them; they are written here in
        /// its format, at their tile, and CombatManager.Load puts them back before ResumeFromSave.
        /// </summary>
        public XElement GetSerializedState() {
            XElement state = new XElement(_State);
            foreach (KeyValuePair<UnitManager, DirectionalTile> hidden in m_HiddenUnits) {
                UnitManager unit = hidden.Key;
                XElement u = new XElement(CombatManager._Unit);
                u.SetAttributeValue(CombatManager._Type, (int)unit.unitType);
                u.SetAttributeValue(CombatManager._X, hidden.Value.x);
                u.SetAttributeValue(CombatManager._Y, hidden.Value.y);
                u.SetAttributeValue(CombatManager._Index, unit.index);
                u.SetAttributeValue(CombatManager._Facing, (int)hidden.Value.facing);
                u.SetAttributeValue(CombatManager._HP, unit.stats.currentHP);
                u.SetAttributeValue(CombatManager._Guard, unit.stats.currentGuard);
                u.SetAttributeValue(CombatManager._Will, unit.stats.willpower);
                u.SetAttributeValue(CombatManager._Rank, ((int)unit.stats.rank).ToString());
                if (unit.stats.kills > 0) {
                    u.SetAttributeValue(CombatManager._Kills, unit.stats.kills);
                }
                state.Add(u);
            }
            return state;
        }

        /// <summary>Hides again the loaded units that were saved hidden.</summary>
        public void ResumeFromSave(XElement data) {
            foreach (XElement u in data.Descendants(_State).Elements(CombatManager._Unit)) {
                int index;
                UnitManager unit;
                if (u.Attribute(CombatManager._Index) != null && int.TryParse(u.Attribute(CombatManager._Index).Value, out index)
                    && (unit = CombatManager.instance.GetUnitByIndex(index)) != null)
                {
                    IntVector2 position = unit.movement.position;
                    Hide(unit, new DirectionalTile(position.x, position.y, (IntVector2.Facing)unit.movement.facing));
                }
            }
        }

        #endregion Save/Load
    }
}
