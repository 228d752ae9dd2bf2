/*
 * Draws a border around the grid's in-grid cells through BorderBuilder and lets a button toggle
 * its visibility. SetEdges runs when the grid is set up or modified. It recycles the previous
 * edges and builds new ones from a per-cell in-grid map. ToggleEdge flips the stored state and
 * fades any existing edges to match it.
 */
#region
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#endregion

namespace Echoes
{
    /// <summary>
    /// Tooggles the edges of the grid with a BorderBuilder.
    /// </summary>
    public class GridEdgeIndicator : MonoBehaviour
    {
        #region Inspector Fields
        [SerializeField] private UnityEngine.Color m_EdgeColor = UnityEngine.Color.white;
        [SerializeField] private TransparencyButton m_Button;

        [SerializeField] private Transform m_Parent;
        #endregion

        #region Private Fields
        private List<Image> m_Edges;

        private bool m_ActiveState;
        #endregion

        #region Unity Callbacks
        private void Awake()
        {
            Grid.instance.OnGridSetup += SetEdges;

            Grid.instance.OnModifyGrid += SetEdges;

            if (Grid.instance.isSetup)
            {
                SetEdges();
            }
        }
        #endregion

        #region Public Methods
        private void ToggleEdge()
        {
            // The state flips even before edges exist, and SetEdges passes it into each build.
            m_ActiveState = !m_ActiveState;
            if (m_Edges != null)
            {
                BorderBuilder.instance.Fade(m_Edges, m_ActiveState, false, false, -1f);
            }
        }
        #endregion

        #region Private Methods
        private void SetEdges()
        {
            // The button is subscribed only on the first build, when no edges exist yet, so one
            // click toggles once.
            if (m_Edges != null)
            {
                BorderBuilder.instance.Recycle(m_Edges);
            }
            else
            {
                m_Button.OnClick += ToggleEdge;
            }

                // Mark each cell true or false by IsInGrid; BuildBorder takes the border shape
                // from this map.
                bool[,] inGrid = new bool[Grid.instance.dimensions.x, Grid.instance.dimensions.y];

                for (int x = 0; x < inGrid.GetLength(0); ++x)
                {
                    for (int y = 0; y < inGrid.GetLength(1); ++y)
                    {
                        inGrid[x, y] = Grid.instance.IsInGrid(x, y);
                    }
                }

                m_Edges = BorderBuilder.instance.BuildBorder(inGrid, null, m_EdgeColor, m_Parent, false, m_ActiveState);
            }
        #endregion
    }
}
