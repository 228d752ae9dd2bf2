/*
 * Links every instance into one hover group. Hovering any of their buttons swaps all of them to a
 * hover sprite with black text, and leaving swaps them all back to the base sprite with white
 * text.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(TransparencyButton))]
    public class MakeAllHover : MonoBehaviour
    {
        private Image m_Image;
        private Text m_Text;
        private TransparencyButton m_Button;

        [SerializeField]
        private Sprite
            m_Base,
            m_Hover;

        /// <summary>
        /// Shared by all instances; each instance adds itself in Awake and removes itself in
        /// OnDestroy.
        /// </summary>
        private static List<MakeAllHover> _AllExisting = new List<MakeAllHover>();

        private void Awake ()
        {
            m_Button = GetComponent<TransparencyButton>();
            m_Image = GetComponent<Image>();
            m_Text = transform.GetComponentInChildren<Text>();

            _AllExisting.Add(this);
            m_Button.OnHoverChange += ForceHoverAll;
        }

        private void OnDestroy()
        {
            _AllExisting.Remove(this);
        }

        private void ForceHoverAll(bool hover)
        {
            foreach (MakeAllHover hoverButton in _AllExisting)
            {
                if (hoverButton != null)
                {
                    // The sprites come from the instance whose button raised the event, not from
                    // each target button.
                    hoverButton.m_Image.sprite = hover ? m_Hover : m_Base;
                    hoverButton.m_Text.color = hover ? Color.black : Color.white;
                }

            }
        }
    }
}
