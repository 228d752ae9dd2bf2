/*
 * Draws tutorial pointers over the game: a blank overlay, or one of a screen-space arrow, a
 * world-space arrow or a move icon at a given point. ShowArrow always clears to the blank canvas
 * before enabling the chosen marker, so at most one marker shows at a time.
 */
using UnityEngine;

using Echoes.Units;
using Echoes.AudioTools;

namespace Echoes
{
    public class TutorialOverlay : MonoBehaviour
    {
        public enum ArrowType
        {
            None,
            ScreenSpaceArrow,
            WorldSpaceArrow,
            MoveIcon
        }

        [SerializeField] Transform m_ScreenSpaceArrow;

        [SerializeField] Transform m_WorldSpaceArrow;

        [SerializeField] Transform m_MovementIcon;

        [SerializeField] GameObject m_RootObject;

        static TutorialOverlay _Instance = null;
        public static TutorialOverlay instance
        {
            get
            {
                return _Instance ?? (_Instance = FindObjectOfType<TutorialOverlay>());
            }
        }

        void Awake()
        {
            Hide();
        }

        /// <summary>
        /// Enables the overlay root with every marker off.
        /// </summary>
        public void ShowBlankCanvas()
        {
            m_ScreenSpaceArrow.gameObject.SetActive(false);
            m_WorldSpaceArrow.gameObject.SetActive(false);
            m_MovementIcon.gameObject.SetActive(false);
            m_RootObject.SetActive(true);
        }

        public void ShowArrow(ArrowType arrow, Vector2 position, float rotation, bool isGridCoords)
        {
            ShowBlankCanvas();

            // Grid positions are cast to IntVector2 and converted with Grid.ToWorld; the result is
            // then assigned as each marker's local position, relative to its parent.
            Vector2 worldCoords = isGridCoords ? Grid.instance.ToWorld((IntVector2)position) : position;
            // ArrowType.None matches no branch and leaves just the blank overlay.
            if (arrow == ArrowType.ScreenSpaceArrow)
            {
                m_ScreenSpaceArrow.gameObject.SetActive(true);
                m_ScreenSpaceArrow.localPosition = worldCoords;
            }
            else if(arrow == ArrowType.MoveIcon)
            {
                m_MovementIcon.gameObject.SetActive(true);
                m_MovementIcon.localPosition = worldCoords;
            }
            else if(arrow == ArrowType.WorldSpaceArrow)
            {
                m_WorldSpaceArrow.gameObject.SetActive(true);
                m_WorldSpaceArrow.localPosition = worldCoords;
            }
        }

        public void Hide()
        {
            m_ScreenSpaceArrow.gameObject.SetActive(false);
            m_WorldSpaceArrow.gameObject.SetActive(false);
            m_MovementIcon.gameObject.SetActive(false);
            m_RootObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (_Instance == this)
            {
                _Instance = null;
            }
        }
    }
}
