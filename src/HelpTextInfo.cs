/*
 * Holds one help entry as an array of strings in the same order as
 * HelpBoxController._ParsingStrings, filled from parsed XML. Square brackets in every value become
 * angle brackets on construction, so XML text can carry rich-text tags. The title, body and
 * shorthand getters replace the <NAME> placeholder with the given unit's help text name, or with
 * "a unit" when no unit is given.
 */
using Echoes.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    public class HelpTextInfo
    {
        private const string _NameTag = "<NAME>";
        private const string _DefaultName = "a unit";

        /// <summary>
        /// These indices must match the positions of the tag names in
        /// HelpBoxController._ParsingStrings.
        /// </summary>
        private const int _KeyIndex = 0;
        private const int _TitleIndex = 1;
        private const int _HotkeyIndex = 2;
        private const int _SubTitleIndex = 3;
        private const int _BodyIndex = 4;
        private const int _ShorthandIndex = 5;

        private string[] m_Values = new string[HelpBoxController._ParsingStrings.Length];

        public HelpTextInfo(string[] values)
        {
            // On a wrong length the all-null default array is kept, so key returns null and
            // HelpBoxController skips the entry with its missing-key error.
            if (values.Length != HelpBoxController._ParsingStrings.Length)
            {
                Debug.LogError("Incorrect number of args passed.");
                return;
            }

            m_Values = values;

            for (int i = 0; i < m_Values.Length; ++i)
            {
                if (m_Values[i] != null)
                {
                    // For example, "[b]Move[/b]" becomes "<b>Move</b>".
                    m_Values[i] = m_Values[i].Replace('[', '<');
                    m_Values[i] = m_Values[i].Replace(']', '>');
                }
            }
        }

        public string key
        {
            get
            {
                // An entry without a Key element uses its title as the key.
                return m_Values[_KeyIndex] ?? m_Values[_TitleIndex];
            }
        }

        public string hotkey
        {
            get
            {
                return m_Values[_HotkeyIndex];
            }
        }

        public string subTitle
        {
            get
            {
                return m_Values[_SubTitleIndex];
            }
        }

        public string GetTitle(UnitManager unit)
        {
            if (m_Values[_TitleIndex] == null)
            {
                return null;
            }

            if (unit == null)
            {
                return m_Values[_TitleIndex].Replace(_NameTag, _DefaultName);
            }

            return m_Values[_TitleIndex].Replace(_NameTag, unit.helpTextName);
        }

        public string GetBody(UnitManager unit)
        {
            if (m_Values[_BodyIndex] == null)
            {
                return null;
            }

            if (unit == null)
            {
                return m_Values[_BodyIndex].Replace(_NameTag, _DefaultName);
            }

            return m_Values[_BodyIndex].Replace(_NameTag, unit.helpTextName);
        }

        public string GetShorthand(UnitManager unit)
        {
            if (m_Values[_ShorthandIndex] == null)
            {
                // With no shorthand, this falls back to the full body, with the same name
                // substitution.
                return GetBody(unit);
            }

            if (unit == null)
            {
                return m_Values[_ShorthandIndex].Replace(_NameTag, _DefaultName);
            }

            return m_Values[_ShorthandIndex].Replace(_NameTag, unit.helpTextName);
        }
    }
}
