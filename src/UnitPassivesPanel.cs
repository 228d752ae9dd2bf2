/*
 * Shows a unit's abilities and passives as a row of icon buttons with help-box tooltips. Setup
 * fills abilities into the first slots and passives after them, and hovering a slot shows the help
 * text for its key. Hide fades the panel and makes a fresh, empty tooltip array sized to the
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;

using Echoes.Units;

namespace Echoes
{
    public class UnitPassivesPanel : MonoBehaviour
    {
        Image m_Image;

        UnitManager m_Unit;

        [SerializeField] TransparencyButton[] m_Buttons = new TransparencyButton[0];

        [SerializeField] Sprite[] m_PassiveIcons = new Sprite[3];

        [SerializeField] Sprite[] m_AbilityIcons = new Sprite[3];

        /// <summary>
        /// Starts empty; Hide in Awake resizes it to one entry per button, and Setup's loops stop
        /// at its length.
        /// </summary>
        string[] m_Tooltips = new string[0];

        void Awake()
        {
            m_Image = GetComponent<Image>();
            Hide();
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                m_Buttons[i].SetClickInt(i);
                m_Buttons[i].OnHoverChangeInt += ToggleTooltip;
            }
        }

        /// <summary>
        /// With 2 abilities, 1 passive and 4 buttons: slots 0 and 1 get ability icons, slot 2 a
        /// passive icon, and slot 3 keeps whatever tooltip and icon it already had.
        /// </summary>
        public void Setup(UnitManager newUnit)
        {
            SetAllAlpha(1f);

            m_Unit = newUnit;

            for (int i = 0; i < m_Unit.abilities.Count; i++)
            {
                if (i >= m_Tooltips.Length)
                    break;

                m_Tooltips[i] = m_Unit.abilities[i].helpTextKey;
                m_Buttons[i].SwitchActiveImages(m_AbilityIcons);
            }

            // Passive slots start after the last ability, and the passive index is the slot minus
            // the ability count.
            for (int i = m_Unit.abilities.Count; i < m_Unit.abilities.Count + m_Unit.passives.Count; i++)
            {
                if (i >= m_Tooltips.Length)
                    break;

                m_Tooltips[i] = m_Unit.passives[i - m_Unit.abilities.Count].helpTextKey;
                m_Buttons[i].SwitchActiveImages(m_PassiveIcons);
            }
        }

        public void Hide()
        {
            SetAllAlpha(0f);
            // Every tooltip becomes null, so hovering a hidden panel only hides the help box.
            m_Tooltips = new string[m_Buttons.Length];
        }

        /// <summary>
        /// Changes only alpha, keeping each graphic's colour.
        /// </summary>
        void SetAllAlpha(float alpha)
        {
            Color c = m_Image.color;
            c.a = alpha;
            m_Image.color = c;

            for (int i = 0; i < m_Buttons.Length; i++)
            {
                c = m_Buttons[i].graphic.color;
                c.a = alpha;
                m_Buttons[i].graphic.color = c;
            }
        }

        void ToggleTooltip(bool hover, int index)
        {
            // Slots without a tooltip, and every hover exit, hide the help box.
            if (hover && m_Tooltips[index] != null)
            {
                HelpBoxController.instance.ShowText(m_Tooltips[index], HelpBoxController.HelpContext.Default, m_Unit);
            }
            else
                HelpBoxController.instance.HideAll();
        }
    }
}
