/*
 * Shows a tile over every grid cell that some enemy could move to and attack. Setup keeps one
 * disabled Image per cell and reuses the previous images when the grid is set up again. ObserveAll
 * lights the cells within each enemy's base movement plus attack range. The button toggles between
 * ObserveAll and HideObserved. While the tiles are shown, a unit death or an active-unit change
 * recomputes them.
 */
#region
using Echoes.Units;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#endregion

namespace Echoes
{
    public class EnemyRangeIndicator : MonoBehaviour
    {
        #region Inspector Fields
        [SerializeField] private Image m_EnemyRangeTile;
        [SerializeField] private Transform m_ImagesParent;
        [SerializeField] private TransparencyButton m_Button;
        #endregion

        #region Private Fields
        private bool m_ObservingAll;

        private Image[,] m_ObservedTiles;
        #endregion

        #region Unity Callbacks
        private void Awake()
        {
            m_Button.OnClick += ToggleObserveAll;

            // Build now if the grid is already ready; OnGridSetup rebuilds it on every later
            // setup.
            if (Grid.instance.isSetup)
            {
                Setup();
            }
            Grid.instance.OnGridSetup += Setup;
        }

        private void Setup()
        {
            Queue<Image> recycled = new Queue<Image>();
            // Collect the old grid's images so a rebuild reuses them before instantiating new
            // ones.
            if (m_ObservedTiles != null)
            {
                for (int x = 0; x < m_ObservedTiles.GetLength(0); ++x)
                {
                    for (int y = 0; y < m_ObservedTiles.GetLength(1); ++y)
                    {
                        recycled.Enqueue(m_ObservedTiles[x, y]);
                    }
                }
            }

            m_ObservedTiles = new Image[Grid.instance.dimensions.x, Grid.instance.dimensions.y];

            UnitCombat.OnUnitDeath += UpdateObserved;

            CombatManager.instance.OnActiveUnitChange += UpdateObserved;

            for (int x = 0; x < Grid.instance.dimensions.x; ++x)
            {
                for (int y = 0; y < Grid.instance.dimensions.y; ++y)
                {
                    // Example: going from a 10x10 grid to a 12x12 grid reuses 100 images and
                    // instantiates 44.
                    Image newImage = (recycled.Count > 0) ? recycled.Dequeue() : Instantiate<Image>(m_EnemyRangeTile);
                    newImage.transform.position = Grid.instance.ToWorld(x, y);
                    // worldPositionStays is true so the position just set from ToWorld survives
                    // the reparenting.
                    newImage.transform.SetParent(m_ImagesParent, true);
                    newImage.enabled = false;
                    m_ObservedTiles[x, y] = newImage;
                }
            }
        }

        private void OnDestroy()
        {
            UnitCombat.OnUnitDeath -= UpdateObserved;
        }
        #endregion

        #region Public Methods
        public void ToggleObserveAll()
        {
            if (m_ObservingAll)
            {
                HideObserved();
            }
            else
            {
                ObserveAll();
            }
        }
        #endregion

        #region Private Methods
        private void ObserveAll()
        {
            // Clear everything first so cells that have left every enemy's range are switched off.
            HideObserved();

            List<UnitManager> enemies = CombatManager.instance.GetUnitsInFaction(CombatManager.Faction.Enemy);

            for (int x = 0; x < m_ObservedTiles.GetLength(0); ++x)
            {
                for (int y = 0; y < m_ObservedTiles.GetLength(1); ++y)
                {
                    for (int i = 0; i < enemies.Count; ++i)
                    {
                        // A cell lights when its distance from an enemy's position is at most that
                        // enemy's baseMovement plus attackRange; with movement 3 and range 2,
                        // cells up to distance 5 light. The break stops checking other enemies
                        // once the cell is lit.
                        if (Grid.instance.IsInGrid(x, y)
                            && enemies[i].movement.position.Distance(x, y) <=
                            enemies[i].turn.baseMovement + enemies[i].stats.attackRange)
                        {
                            m_ObservedTiles[x, y].enabled = true;
                            break;
                        }
                    }
                }
            }
            m_ObservingAll = true;
        }

        private void HideObserved()
        {
            // Loops over the grid's dimensions, which match the array because Setup sizes it from
            // the same values.
            for (int x = 0; x < Grid.instance.dimensions.x; ++x)
            {
                for (int y = 0; y < Grid.instance.dimensions.y; ++y)
                {
                    m_ObservedTiles[x, y].enabled = false;
                }
            }
            m_ObservingAll = false;
        }

        private void UpdateObserved(UnitManager unit)
        {
            // Recompute only while tiles are shown; the unit argument is not used.
            if (m_ObservingAll)
            {
                ObserveAll();
            }
        }
        #endregion
    }
}
