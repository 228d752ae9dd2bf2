/*
 * Marks an object the player can interact with, using one SpriteRenderer in two independent ways.
 * Show and Hide enable or disable the renderer, while MakeActive and MakeInactive swap between the
 * highlighted and normal sprites.
 */
using UnityEngine;

namespace Echoes
{
    public class InteractionIndicator : MonoBehaviour
    {
        private SpriteRenderer m_Sprite;
        [SerializeField]
        private Sprite m_InactiveSprite;
        [SerializeField]
        private Sprite m_ActiveSprite;

        private SpriteRenderer sprite
        {
            get { return m_Sprite ?? (m_Sprite = GetComponent<SpriteRenderer>()); }
        }

        public bool visible
        {
            // Visible only when the renderer is enabled and its GameObject is active in the
            // hierarchy.
            get { return sprite.gameObject.activeInHierarchy && sprite.enabled; }
        }

        public void Show()
        {
            sprite.enabled = true;
        }

        public void Hide()
        {
            sprite.enabled = false;
        }

        public void MakeActive()
        {
            sprite.sprite = m_ActiveSprite;
        }

        public void MakeInactive()
        {
            sprite.sprite = m_InactiveSprite;
        }
    }
}
