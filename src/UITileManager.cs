/*
 * Drives one grid cell's overlay image: callers stack sprites tagged with a GridPriority and the
 * image shows the highest-priority one. Update fades the overlay in over the cell's grid image
 * while any sprites are stacked and back out when none remain. Removal by priority or by the
 * active-tile group recomputes which sprite is shown.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

namespace Echoes
{
    [RequireComponent(typeof(Image))]
    public class UITileManager : MonoBehaviour
    {
        /// <summary>
        /// Fade duration in seconds; after 0.1 s the overlay alpha is 0.5 and the grid image alpha
        /// is also 0.5.
        /// </summary>
        const float _FadeInTime = 0.2f;

        [SerializeField] Image m_GridImage;

        Image m_Image;

        /// <summary>
        /// Highest priority currently stacked; Grid when nothing is.
        /// </summary>
        GridPriority m_BestPriority;

        bool m_InGrid;

        List<PriorityImage> m_ActiveImages = new List<PriorityImage>();

        float m_Timer;

        /// <summary>
        /// Declaration order is the ranking: later values win, and HideActiveTiles treats Counter
        /// and everything after it as one group.
        /// </summary>
        public enum GridPriority
        {
            Grid, ObservedMove, Move, Stealth, SpecialBase, Counter, Attack, Denial, Flanking, Focus, Path, SpecialLit
        }

        public class PriorityImage
        {
            public Sprite sprite;

            public GridPriority priority;

            public PriorityImage(Sprite s, GridPriority p)
            {
                sprite = s;
                priority = p;
            }
        }

        void Awake()
        {
            m_Image = GetComponent<Image>();

            SetBestPriority();
        }

        void Update()
        {
            // Fades in while sprites are stacked; the grid image gets the complementary alpha so
            // the two cross-fade.
            if(m_Timer < _FadeInTime && m_ActiveImages.Count > 0)
            {
                m_Timer += Time.deltaTime;
                Color c = m_Image.color;
                c.a = m_Timer / _FadeInTime;
                m_Image.color = c;
                c.a = 1 - c.a;
                m_GridImage.color = c;
            }
            // Fades out once the stack is empty; the last sprite stays on the image during the
            // fade.
            if(m_Timer > 0 && m_ActiveImages.Count == 0)
            {
                m_Timer -= Time.deltaTime;
                Color c = m_Image.color;
                c.a = m_Timer / _FadeInTime;
                m_Image.color = c;
                c.a = 1 - c.a;
                m_GridImage.color = c;
                
            }
        }

        /// <summary>
        /// Shows or hides the grid image itself, separate from the fade of its alpha.
        /// </summary>
        public void SetGridStatus(bool inGrid)
        {
            m_InGrid = inGrid;
            m_GridImage.enabled = m_InGrid;
        }

        public void AddSprite(Sprite s, GridPriority p)
        {
            // >= means a new sprite at an equal priority replaces the one shown.
            if(p >= m_BestPriority)
            {
                m_BestPriority = p;
                m_Image.sprite = s;
            }
            m_ActiveImages.Add(new PriorityImage(s, p));
        }

        public void RemoveAtPriority(GridPriority p)
        {
            // Index only advances when nothing was removed, so consecutive matches are not
            // skipped.
            for (int i = 0; i < m_ActiveImages.Count; )
            {
                if (m_ActiveImages[i].priority == p)
                {
                    m_ActiveImages.RemoveAt(i);
                }
                else
                    i++;
            }

            // Resets to Grid before the rescan because SetBestPriority only raises the current
            // best.
            if (m_BestPriority == p)
            {
                m_BestPriority = GridPriority.Grid;
                SetBestPriority();
            }
        }

        /// <summary>
        /// Clears Move and Counter-through-SpecialLit entries, leaving Grid, ObservedMove, Stealth
        /// and SpecialBase in place.
        /// </summary>
        public void HideActiveTiles()
        {
            for (int i = 0; i < m_ActiveImages.Count; )
            {
                if (m_ActiveImages[i].priority >= GridPriority.Counter || m_ActiveImages[i].priority == GridPriority.Move)
                {
                    m_ActiveImages.RemoveAt(i);
                }
                else
                    i++;
            }

            if (m_BestPriority >= GridPriority.Counter || m_BestPriority == GridPriority.Move)
            {
                m_BestPriority = GridPriority.Grid;
                SetBestPriority();
            }
        }

        /// <summary>
        /// Raises m_BestPriority to the highest stacked value and shows its sprite; with ties the
        /// last entry in the list wins, and callers must lower the best first for a rescan to go
        /// down.
        /// </summary>
        void SetBestPriority()
        {
            if (m_ActiveImages.Count == 0)
                m_BestPriority = GridPriority.Grid;
            for (int i = 0; i < m_ActiveImages.Count; i++)
            {
                if (m_ActiveImages[i].priority >= m_BestPriority)
                {
                    m_BestPriority = m_ActiveImages[i].priority;
                    m_Image.sprite = m_ActiveImages[i].sprite;
                }
            }
        }
    }
}
