/*
 * Colours a text label from its ImagelessButton's hover and active events. While active and
 * hovered it uses the hover colour and an enabled outline, while active only the base colour, and
 * otherwise the inactive colour. Awake wires the events and applies the starting state, and each
 * colour setter reapplies the state at once.
 */
namespace Echoes
{
	[UnityEngine.RequireComponent(typeof(UnityEngine.UI.Outline))]
	[UnityEngine.RequireComponent(typeof(UnityEngine.UI.Text))]
    [UnityEngine.RequireComponent(typeof(ImagelessButton))]
	public class TextHighlight : UnityEngine.MonoBehaviour
	{
		private UnityEngine.UI.Text m_Text;

		[UnityEngine.SerializeField]
		private UnityEngine.Color m_BaseColor = UnityEngine.Color.black;

		[UnityEngine.SerializeField]
		private UnityEngine.Color m_HoverColor = UnityEngine.Color.black;

        [UnityEngine.SerializeField]
        private UnityEngine.Color m_InactiveColor = UnityEngine.Color.black;

		private bool m_ButtonIsHovered = false;

		private ImagelessButton m_Button;

        private UnityEngine.UI.Outline m_Outline;

        private bool m_ButtonIsActive = true;

		private void Awake()
		{
			m_Text = GetComponent<UnityEngine.UI.Text>();

            m_Button = GetComponent<ImagelessButton>();

            m_Outline = GetComponent<UnityEngine.UI.Outline>();

			m_Button.OnHoverChange += ToggleTextGlow;

            m_Button.OnActiveChange += ToggleTextActive;

			m_Text.color = m_BaseColor;

            m_Outline.enabled = false;

            // Seeds the state from the button's enabled flag instead of waiting for an
            // active-change event.
            ToggleTextActive(m_Button.enabled);
		}

		private void ToggleTextGlow(bool glow)
		{
			m_ButtonIsHovered = glow;

            SetButtonState();
		}

        private void ToggleTextActive(bool isActive)
        {
            m_ButtonIsActive = isActive;

            SetButtonState();
        }

        private void SetButtonState()
        {
            m_Text.color = m_ButtonIsActive ? (m_ButtonIsHovered ? m_HoverColor : m_BaseColor) : m_InactiveColor;

            // The outline serves as the glow, shown only when active and hovered, so an inactive
            // button never glows even under the mouse.
            m_Outline.enabled = m_ButtonIsActive && m_ButtonIsHovered;
        }

        public void SetBaseColor(UnityEngine.Color c)
        {
            m_BaseColor = c;
            // Reapplying at once lets a colour change show without waiting for the next hover or
            // active event.
            SetButtonState();
        }

        public void SetHoverColor(UnityEngine.Color c)
        {
            m_HoverColor = c;
            SetButtonState();
        }

        public void SetInactiveColor(UnityEngine.Color c)
        {
            m_InactiveColor = c;
            SetButtonState();
        }
	}
}
