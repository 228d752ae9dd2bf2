/*
 * Swaps a sprite renderer's image with a hover sprite set in the Inspector, storing whichever
 * sprite is not shown so that the next call swaps it back.
 */
using UnityEngine;

/// <summary>
/// This object has an associated interactable object but only swaps image
/// on interacting with it.
/// </summary>

namespace Echoes {
    public class SecondaryInteractableObject : MonoBehaviour {
        [SerializeField]
        Sprite m_HoverSprite;
        Sprite m_InactiveSprite;
        SpriteRenderer m_Renderer;
        void Start () {
            m_Renderer = GetComponent<SpriteRenderer>();
            // The stored sprite starts as the hover sprite. Both methods do the same swap, so each
            // call alternates the image whichever method is used.
            m_InactiveSprite = m_HoverSprite;
        }
        public void ActivateImage () {
            // With no hover sprite assigned, both methods do nothing.
            if (m_InactiveSprite != null) {
                Sprite holder = m_Renderer.sprite;
                m_Renderer.sprite = m_InactiveSprite;
                m_InactiveSprite = holder;
            }
        }
        public void DeactivateImage () {
            if (m_InactiveSprite != null) {
                Sprite holder = m_Renderer.sprite;
                m_Renderer.sprite = m_InactiveSprite;
                m_InactiveSprite = holder;
            }
        }
    }
}
