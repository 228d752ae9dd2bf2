/*
 * Marks one cell beside a supply cache as a special tile and action, forwarding its sprites and
 * charge state to the parent GuardRestorePoint. SetupTile registers it with PlayerActions and
 * GridUI, RemoveTile unregisters it, and a click spends one of the parent's charges.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Units.Abilities;

namespace Echoes {
    public class GuardRestoreTile : MonoBehaviour, ISpecialTile, ISpecialAbility, ISpecialAction {
        private const string _HelpKey = "Use Supplies";

        private GuardRestorePoint m_Parent;
        private IntVector2 m_Position;

        public bool canBeSeen { get { return m_Parent.charges > 0; } }
        /// <summary>
        /// Usable only while the parent has charges, an active unit stands on this tile and that
        /// unit's guard is below max, so a unit with full guard gets no option.
        /// </summary>
        public bool canSpecialAction { get { return m_Parent.charges > 0 && CombatManager.instance.activeUnit && CombatManager.instance.activeUnit.movement.position == m_Position
            && CombatManager.instance.activeUnit.stats.currentGuard < CombatManager.instance.activeUnit.stats.maxGuard; } }
        public Sprite[] buttonSprites { get { return m_Parent.buttonSprites; } }
        public Sprite gridSprite { get { return m_Parent.gridSprite; } }
        public Sprite gridSpriteLit { get { return m_Parent.gridSpriteLit; } }
        public string helpTextKey { get { return _HelpKey; } }
        public string hoverText { get { return _HelpKey; } }
        public IntVector2 position { get { return m_Position; } }
        public int willpowerCost { get { return 0; } }

        /// <summary>
        /// Must run before the tile is used, since every property that forwards to the parent reads
        /// this reference.
        /// </summary>
        public void SetupTile(IntVector2 position, GuardRestorePoint parent) {
            m_Position = position;
            m_Parent = parent;
            PlayerActions.instance.AddSpecialAction(this);
            GridUI.instance.AddSpecialTile(this);
        }

        public void RemoveTile() {
            PlayerActions.instance.RemoveSpecialAction(this);
            GridUI.instance.RemoveSpecialTile(this);
        }

        public void ClickAction() {
            // The parent spends a charge and refills the active unit's guard, so all tiles around
            // a cache draw on one shared count.
            m_Parent.UseCharge();
        }

        public void HoverAction(bool hover) {
            if (hover) {
                HelpBoxController.instance.ShowText(_HelpKey, HelpBoxController.HelpContext.PlayerAction);
            } else {
                HelpBoxController.instance.HideAll();
            }
        }
    }
}
