/*
 * A trigger that calls ClearInteraction on the configured interactable object when activated and
 * then finishes; the object field is used without a null check, so it must be set.
 */
using UnityEngine;

namespace Echoes.Triggers
{
    /// <summary>
    /// Clears the interaction of an interactable object
    /// </summary>
    public class DisableObjectInteraction : BaseTrigger
    {
        #region Inspector_Variables
        [SerializeField] InteractableObject m_InteractableObject;
        #endregion
        #region Methods
        public override void Activate()
        {
            m_InteractableObject.ClearInteraction();
            Finish();
        }
        #endregion
    }
}
