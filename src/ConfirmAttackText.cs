/*
 * Makes this object's Text black while the linked confirm-attack button is hovered and white
 * otherwise. Start caches the Text and then subscribes to the button's hover-change event.
 */
#region
using UnityEngine;
using UnityEngine.UI;

#endregion


namespace Echoes
{
    [RequireComponent(typeof(Text))]
    public class ConfirmAttackText : MonoBehaviour
    {
        #region Inspector Fields
        [SerializeField] private WorldSpaceButton confirmAttackButton;
        #endregion

        #region private Fields
        private Text attackDamage;
        #endregion

        #region Unity Callbacks
        private void Start()
        {
            // Cached before subscribing, because the hover handler writes to it.
            attackDamage = GetComponent<Text>();
            confirmAttackButton.OnHoverChange += TextColourToggle;
        }
        private void TextColourToggle(bool hovering)
        {
            attackDamage.color = hovering ? new Color(0f, 0f, 0f) : new Color(1f, 1f, 1f);
        }
        #endregion
    } 
}
