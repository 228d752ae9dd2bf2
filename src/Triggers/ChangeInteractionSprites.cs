/*
 * A trigger that, when activated, gives the interactable object a new base and highlight sprite
 * pair and then finishes. The swap is skipped if the base sprite or the target is missing, but
 * Finish still runs, so the sequence goes on.
 */
using UnityEngine;

namespace Echoes.Triggers
{
    /// <summary>
    /// Change what sprites an interactable object uses
    /// </summary>
    public class ChangeInteractionSprites : BaseTrigger
    {
        #region Inspector_Variables
        [SerializeField] Sprite m_BaseSprite;
        [SerializeField] Sprite m_HighlightSprite;
        [SerializeField] InteractableObject m_InteractableObject;
        #endregion
        #region Methods
        public override void Activate()
        {
            if (m_BaseSprite != null && m_InteractableObject != null)
            {
                m_InteractableObject.SwitchSprites(m_BaseSprite, m_HighlightSprite);
            }
            Finish();
        }
        #endregion
    }
}
