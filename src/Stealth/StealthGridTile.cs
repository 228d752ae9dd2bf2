/*
 * Drives one grid tile's image and glint animation for a stealth group, and exposes the tile as a
 * special action whose click and hover are passed to the group. Setup must run first: it caches
 * the images, places the tile, and subscribes to combat reset, active-unit change and board-state
 * updates, which Disable undoes before destroying the object. On board updates the tile recomputes
 * whether any enemy is within hiding range and which unit stands on it. SetActiveImage then picks
 * the stored facing sprite or the blocked sprite, and SetGlintStateInternal decides whether the
 * glint shows.
 */
using UnityEngine;
using UnityEngine.UI;

using Echoes.Units;
using Echoes.Units.Abilities;

namespace Echoes.Stealth {
    public class StealthGridTile : MonoBehaviour, ISpecialTile, ISpecialAbility, ISpecialAction {
        #region Constants

        /// <summary>
        /// Range passed to FindRange in IsHidden; an enemy found within it makes the tile not
        /// hidden.
        /// </summary>
        private const int _HideRange = 6;
        private const string _HoverText = "Enter Stealth";
        private const string _FacingUp = "Facing Up";

        #endregion Constants

        #region Editor

        [SerializeField]
        private DirectionalTile m_Position = null;
        [SerializeField]
        private Sprite[] m_InactiveImages = new Sprite[4];
        [SerializeField]
        private Sprite[] m_ActiveImages = new Sprite[4];
        [SerializeField]
        private Sprite[] m_HighlitImages = new Sprite[4];
        [SerializeField]
        private Animator m_Animator = null;
        [SerializeField]
        private Sprite m_BlockedImage = null;

        [SerializeField]
        private Sprite m_AmbushSightedImage = null;

        #endregion Editor

        /// <summary>
        /// Starts true and is refreshed by IsHidden on each board-state update.
        /// </summary>
        private bool m_Hidden = true;

        IntVector2 ISpecialTile.position { get { return m_Position; } }
        public DirectionalTile position { get { return m_Position; } }

        private Image m_Image;
        private Image m_GlintImage;
        /// <summary>
        /// Sprite chosen by the Set*State calls; SetActiveImage shows it unless the tile is
        /// blocked.
        /// </summary>
        private Sprite m_StoredActiveImage;
        /// <summary>
        /// Glint requested through SetGlintState; it shows only while the tile is hidden and
        /// unoccupied.
        /// </summary>
        private bool m_StoredGlintState;

        public bool hidden { get { return m_Hidden; } }

        public bool canBeSeen { get { return !StealthManager.instance.inStealth; } }

        /// <summary>
        /// Unit found on this tile at the last board-state update; a unit that arrives later is not
        /// seen until the next update.
        /// </summary>
        private UnitManager m_StoredUnit;

        private StealthGroup m_Group;

        public Sprite gridSprite { get { return null; } }
        public Sprite gridSpriteLit { get { return null; } }

        #region ISpecialAbility Specifics

        /// <summary>
        /// True only when an active unit stands on this tile, stealth mode is off and no enemy is
        /// within hiding range.
        /// </summary>
        public bool canSpecialAction {
            get {
                return CombatManager.instance.activeUnit != null
                    && !StealthManager.instance.inStealth
                    && CombatManager.instance.activeUnit.movement.position == m_Position
                    && hidden;
            }
        }

        public Sprite[] buttonSprites {
            get { return m_Group.buttonSprites; }
        }

        #endregion ISpecialAbility Specifics

        public int willpowerCost { get { return 0; } }

        public string hoverText { get { return _HoverText; } }
        public string helpTextKey { get { return _HoverText; } }

        public void Setup(StealthGroup group)
        {
            m_Group = group;
            m_Image = GetComponent<Image>();
            // The animator receives the inverse of facingUp, and SetGlintStateInternal sets it the
            // same way whenever the animator is re-enabled.
            m_Animator.SetBool(_FacingUp, !m_Position.facingUp);
            m_GlintImage = m_Animator.GetComponent<Image>();

            Vector3 newGlintScale = m_GlintImage.transform.localScale;
            // Mirrors the glint horizontally when the facing has no x component, as for a vertical
            // facing; horizontal facings keep a scale of 1.
            newGlintScale.x = ((IntVector2)m_Position.facing).x == 0 ? -1 : 1;
            m_GlintImage.transform.localScale = newGlintScale;

            // The tile starts on the inactive sprite until SetActiveState or SetHighlitState
            // replaces it.
            m_StoredActiveImage = m_InactiveImages[(int)m_Position.facing];

            // Keeps the world position while reparenting, then snaps the tile to its grid tile's
            // world point.
            transform.SetParent(StealthManager.instance.tilesParent, true);
            transform.position = Grid.instance.ToWorld(m_Position);

            SetActiveImage();

            CombatManager.instance.OnResetCombat += Disable;
            CombatManager.instance.OnActiveUnitChange += UpdateVisibleState;

            StealthManager.instance.glintSync.Add(m_Animator);
            PlayerActions.instance.AddSpecialAction(this);

            Grid.instance.OnBoardStateUpdate += UpdateVisibleState;
            UpdateVisibleState();

            enabled = true;
        }

        void Disable() {
            CombatManager.instance.OnResetCombat -= Disable;
            CombatManager.instance.OnActiveUnitChange -= UpdateVisibleState;
            PlayerActions.instance.RemoveSpecialAction(this);
            Grid.instance.OnBoardStateUpdate -= UpdateVisibleState;

            Destroy(gameObject);
        }

        /// <summary>
        /// Runs on board-state updates and once from Setup: refreshes the hidden flag and the
        /// cached occupant, then redraws.
        /// </summary>
        void UpdateVisibleState() {
            bool isHidden = IsHidden();
            if (m_Hidden != isHidden) {
                m_Hidden = isHidden;
            }

            UnitManager unit = Grid.instance.GetUnit(m_Position);
            if (unit != m_StoredUnit)
            {
                m_StoredUnit = unit;
            }
            SetActiveImage();
        }

        /// <summary>
        /// Active-unit changes only redraw, because during stealth SetActiveImage compares the
        /// occupant with the active unit; the hidden flag and the occupant stay as they were.
        /// </summary>
        void UpdateVisibleState(UnitManager newActiveUnit)
        {
            SetActiveImage();
        }

        /// <summary>Determines if an Ambush tile is Hidden based on enemy unit visibility.</summary>
        /// <returns>True if the Ambush tile is hidden by its proximity to Enemies, false otherwise.</returns>
        private bool IsHidden() {
            // A tile outside the grid counts as not hidden.
            if (!Grid.instance.IsInGrid(m_Position)) {
                return false;
            }

            // FindRange fills a fresh grid-sized array, and an entry it leaves non-null marks a
            // tile within range. Any on-grid enemy standing on such a tile ends the search with
            // false.
            PathInfo[,] tiles = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
            Grid.instance.FindRange(m_Position, _HideRange, tiles, false);
            for (int i = 0; i < CombatManager.instance.allUnits.Count; ++i) {
                if (Grid.instance.IsInGrid(CombatManager.instance.allUnits[i])
                    && CombatManager.instance.allUnits[i].faction == CombatManager.Faction.Enemy
                    && tiles[CombatManager.instance.allUnits[i].movement.position.x,
                        CombatManager.instance.allUnits[i].movement.position.y] != null)
                {
                    return false;
                }
            }

            return true;
        }

        #region Public

        public void SetActiveState(bool active) {
            m_StoredActiveImage = active
                ? m_ActiveImages[(int)m_Position.facing]
                : m_InactiveImages[(int)m_Position.facing];
            SetActiveImage();
        }

        /// <summary>
        /// Clearing the highlight falls back to the active sprite, not the inactive one.
        /// </summary>
        public void SetHighlitState(bool highlit) {
            m_StoredActiveImage = highlit
                ? m_HighlitImages[(int)m_Position.facing]
                : m_ActiveImages[(int)m_Position.facing];
            SetActiveImage();
        }

        public void SetGlintState(bool active) {
            m_StoredGlintState = active;
            SetGlintStateInternal();
        }

        #endregion Public

        /// <summary>
        /// Shows the blocked sprite when an enemy stands on the tile, or, while in stealth, when
        /// anyone other than the active unit does; otherwise shows the stored sprite. The glint is
        /// refreshed afterwards because it depends on the chosen sprite.
        /// </summary>
        private void SetActiveImage() {
            if (m_StoredUnit) {
                if (m_StoredUnit.faction == CombatManager.Faction.Enemy
                    || (StealthManager.instance.inStealth
                    && CombatManager.instance.activeUnit != m_StoredUnit))
                {
                    m_Image.sprite = m_BlockedImage;
                }
                else {
                    m_Image.sprite = m_StoredActiveImage;
                }
            }
            else {
                m_Image.sprite = m_StoredActiveImage;
            }
            SetGlintStateInternal();
        }

        private void SetGlintStateInternal() {
            // The blocked state is read by comparing the shown sprite with the blocked sprite, and
            // it turns off both the animator and the glint.
            if (m_Image.sprite == m_BlockedImage)
            {
                m_Animator.enabled = false;
                m_GlintImage.enabled = false;
                return;
            }

            // When an enemy is in range, the glint becomes the static sighted sprite with the
            // animator stopped.
            if (!m_Hidden) {
                m_Animator.enabled = false;
                m_GlintImage.enabled = true;
                m_GlintImage.sprite = m_AmbushSightedImage;
            }
            else {
                m_GlintImage.enabled = m_StoredGlintState && !m_StoredUnit;
                m_Animator.enabled = m_StoredGlintState && !m_StoredUnit;
                // Reapplies the facing parameter whenever the animator ends up enabled.
                if (m_Animator.isActiveAndEnabled) {
                    m_Animator.SetBool(_FacingUp, !m_Position.facingUp);
                }
            }
        }

        public void ClickAction() {
            m_Group.ClickAction();
        }

        public void HoverAction(bool hover) {
            m_Group.HoverAction(hover);
        }
    }
}
