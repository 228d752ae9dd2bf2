/*
 * Runs the panel that shows details of one observed unit on the grid, along with the borders drawn
 * around units. Each frame it outlines the unit under the pointer in the player or enemy colour,
 * observes the unit under a left click and hides the panel on a right click. Observing fills in
 * the name, portrait, stats and one passives panel, then passes the unit to GridUI; hiding clears
 * it, plays the hide animation and fades the border. Observation also follows active-unit changes
 * and deployment selections, and ends when the observed unit dies or a stealth portrait is
 * clicked.
 */
using Echoes.Stealth;
using Echoes.Units;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    public class ObservedUnitPanelController : MonoBehaviour
    {
        private const string _Visible = "Visible";
        /// <summary>
        /// Subtracted from the unit's total skill count before a passives panel is picked.
        /// </summary>
        private const int _MinAbilities = 2;

        [SerializeField]
        private Animator m_Animator;

        [SerializeField]
        private UnitStatTracker m_StatTracker;

        [SerializeField]
        private Image m_UnitPortrait;

        [SerializeField]
        private Text m_UnitName;

        private UnitManager m_ObservedUnit;

        private UnitManager m_HoverUnit;

        [SerializeField]
        private UnitPassivesPanel[] m_PassivePanels = new UnitPassivesPanel[3];

        [SerializeField]
        private Color
            m_EnemyEdgeColor = Color.red,
            m_PlayerEdgeColor = Color.blue;

        /// <summary>
        /// Border images built by BorderBuilder; the hover list becomes the observed list when a
        /// unit is observed.
        /// </summary>
        private List<Image> m_ObservedUnitEdge = new List<Image>();
        private List<Image> m_HoverUnitEdge = new List<Image>();

        private static ObservedUnitPanelController _Instance = null;
        public static ObservedUnitPanelController instance
        {
            get { return _Instance ?? (_Instance = FindObjectOfType<ObservedUnitPanelController>()); }
        }

        private void Awake()
        {
            if (_Instance == null)
            {
                _Instance = this;
            }

            else if (_Instance != this)
            {
                // Only this duplicate component is destroyed, and it returns before subscribing to
                // any events.
                Destroy(this);
                return;
            }

            UnitCombat.OnUnitDeath += HideDeadUnit;
            CombatManager.instance.OnActiveUnitChange += TryObserveUnit;
            Deployment.instance.OnSelectUnit += TryObserveUnit;
            StealthGroup.OnClickUnitPortrait += HidePanel;
        }

        private void OnDestroy()
        {
            UnitCombat.OnUnitDeath -= HideDeadUnit;
            StealthGroup.OnClickUnitPortrait -= HidePanel;

            if (_Instance == this)
            {
                _Instance = null;
            }
        }

        private void LateUpdate()
        {
            // Does nothing while a UI layer at or above the screen UI layer is blocking input.
            if (TransparencyButton.highestBlockedLayer >= TransparencyButton.Layer.ScreenUILayer) { return; }

            // The hover border is rebuilt only when the pointer is over a grid tile whose unit
            // differs from the last one, not on every frame.
            if (Inputs.tile != null && Grid.instance.IsInGrid(Inputs.tile) && (Inputs.unit != m_HoverUnit))
            {
                if (m_HoverUnit)
                {
                    // Fades out and recycles the previous hover border; if the new tile has no
                    // unit, no new border is drawn.
                    BorderBuilder.instance.Fade(m_HoverUnitEdge, fadeIn: false, recycle: true, forceFade: false);
                }

                m_HoverUnit = Inputs.unit;

                if (m_HoverUnit)
                {
                    if (m_HoverUnitEdge.Count > 0)
                    {
                        BorderBuilder.instance.Fade(m_HoverUnitEdge, fadeIn: false, recycle: true, forceFade: false);
                    }

                    m_HoverUnitEdge = BorderBuilder.instance.BuildBorder(m_HoverUnit.movement.position, (m_HoverUnit.faction == CombatManager.Faction.Player ? m_PlayerEdgeColor : m_EnemyEdgeColor), GridUI.instance.externalTilesParent, fill: false);

                    BorderBuilder.instance.Fade(m_HoverUnitEdge, fadeIn: true, recycle: false, forceFade: true);
                }
            }

            if (Inputs.KeyUp(Inputs.Key.LeftClick))
            {
                // Keys are eaten so other handlers do not react to the same click; clicking a tile
                // with no unit passes null and hides the panel.
                Inputs.EatKeys();
                TryObserveUnit(Inputs.unit);
            }

            if (Inputs.KeyUp(Inputs.Key.RightClick) && m_ObservedUnit)
            {
                Inputs.EatKeys();
                HidePanel();
            }
        }



        public void TryObserveUnit(UnitManager unit)
        {
            if (unit && Grid.instance.IsInGrid(unit))
            {
                if (unit != m_ObservedUnit)
                {
                    // The show animation runs only when going from no unit to a unit; switching
                    // between units keeps the panel open.
                    if (m_ObservedUnit == null)
                    {
                        m_Animator.SetBool(_Visible, true);
                    }

                    m_ObservedUnit = unit;

                    m_UnitName.text = m_ObservedUnit.displayName;
                    m_UnitPortrait.sprite = m_ObservedUnit.largePortrait;
                    m_StatTracker.SetUnit(m_ObservedUnit);

                    // Picks one panel variant by total skills beyond two, clamped to the last
                    // panel, so a unit with more skills than any panel holds gets the largest one.
                    int abilityIndex = Mathf.Clamp(m_ObservedUnit.passives.Count + m_ObservedUnit.abilities.Count - _MinAbilities, 0, m_PassivePanels.Length - 1);

                    // For example, 1 passive and 3 abilities give index 2 with three panels, and a
                    // unit with one skill clamps to 0. Only the chosen panel is set up; the others
                    // are hidden.
                    for (int i = 0; i < m_PassivePanels.Length; ++i)
                    {
                        if (i == abilityIndex)
                        {
                            m_PassivePanels[i].Setup(m_ObservedUnit);
                        }

                        else
                        {
                            m_PassivePanels[i].Hide();
                        }
                    }

                    // The border drawn while hovering becomes the observed border and is faded
                    // out. The hover list is reset so the next hover builds a fresh border instead
                    // of fading this one again.
                    m_ObservedUnitEdge = m_HoverUnitEdge;
                    BorderBuilder.instance.Fade(m_ObservedUnitEdge, fadeIn: false, recycle: true, forceFade: false);
                    m_HoverUnitEdge = new List<Image>();

                    GridUI.instance.ObserveUnit(m_ObservedUnit);
                }
            }

            else if (m_ObservedUnit)
            {
                HidePanel();
            }
        }

        private void HideDeadUnit(UnitManager deadUnit)
        {
            if (deadUnit == m_ObservedUnit)
            {
                HidePanel();
            }
        }

        private void HidePanel()
        {
            GridUI.instance.HideObservedMoves();

            m_ObservedUnit = null;

            // The Visible bool is set only on an active, enabled animator.
            if (m_Animator.isActiveAndEnabled)
            {
                m_Animator.SetBool(_Visible, false);
            }

            BorderBuilder.instance.Fade(m_ObservedUnitEdge, fadeIn: false, recycle: true, forceFade: false);
        }
    }
}
