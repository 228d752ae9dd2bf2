using Echoes.GameManagement;
using Echoes.Units;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    /// <summary>
    /// Singleton help tooltip box that loads every entry from the XML assets once and shows one at
    /// a time, hiding itself unless refreshed each frame.
    /// </summary>
    public class HelpBoxController : MonoBehaviour
    {
        public enum HelpContext { Default, PlayerAction, Environment }

        #region XML Constants

        private const string _HelpText = "HelpText";
        private const string _EnvTooltips = "EnvironmentTooltips";
        private const string _ActionTooltips = "PlayerActionTooltips";

        private const int _BaseFontSize = 18;
        private const int _MuchTextFontSize = 14;

        #endregion

        #region Unity Inspector Variables

        [SerializeField]
        private TextAsset[] m_HelpTextData;

        [SerializeField]
        private Text
            m_Title;
        [SerializeField]
        private Text
            m_HotkeyTitle,
            m_Hotkey;
        [SerializeField]
        private Text
            m_Subtitle,
            m_Body;
        [SerializeField]
        private Text
            m_BodyNoSub;
        [SerializeField]
        private GameObject
            m_PassivesIcon,
            m_AbilitiesIcon;

        #endregion

        #region Private Variables

        private bool m_VisibleThisFrame;
        /// <summary>
        /// Keyed by each entry's key, or its title when the key tag is absent; the first entry with
        /// a given key wins.
        /// </summary>
        private Dictionary<string, HelpTextInfo> m_Dictionary = new Dictionary<string, HelpTextInfo>();

        #endregion

        private static HelpBoxController _Instance = null;
        public static HelpBoxController instance {
            // Falls back to a scene search on first access, so callers can reach it before its
            // Awake has run.
            get { return _Instance ?? (_Instance = FindObjectOfType<HelpBoxController>()); }
        }

        //This array determines the format of help text - e.g. to mark something as Key 0, make it a Key opening tag, then some text, then the closing tag (Key)
        //Combine clever ordering in this array with judicious use of keys to structure XML when several entries are fairly similar
        //Duplicates won't error here because they'll be skipped when the xml is parsed
        //Be wary of the subtitle and shorthand tags - they default to the title/body respectively, but duplicates in different contexts will overwrite eachother
        public static readonly string[] _ParsingStrings = { "Key", "Title", "Hotkey", "Subtitle", "Body", "Shorthand" };

        #region Unity Functions

        private void Awake()
        {
            // If the lazy getter already found this object, the assignment below is skipped; the
            // dictionary still loads either way.
            if (instance == null)
            {
                _Instance = this;
            }

            foreach (TextAsset textAsset in m_HelpTextData)
            {
                // Every HelpText element anywhere in the document counts, however deeply it is
                // nested.
                List<XElement> helpTags = XDocument.Parse(textAsset.text).Descendants(_HelpText).ToList();

                for (int i = 0; i < helpTags.Count; ++i)
                {
                    string[] values = new string[_ParsingStrings.Length];

                    for (int j = 0; j < _ParsingStrings.Length; j++)
                    {
                        // Descendants rather than Elements, so a tag nested inside another tag is
                        // still found; only the first match is used.
                        List<XElement> docList = helpTags[i].Descendants(_ParsingStrings[j]).ToList();
                        values[j] = docList.Count > 0 ? docList[0].Value : null;
                    }

                    HelpTextInfo info = new HelpTextInfo(values);

                    // Key falls back to the title, so this only fires when both tags are missing.
                    if (info.key == null)
                    {
                        Debug.LogError("Missing key");
                        continue;
                    }

                    // Duplicates are logged and skipped rather than overwriting, so the earlier
                    // asset in the array takes priority.
                    if (m_Dictionary.ContainsKey(info.key))
                    {
                        Debug.LogError("Duplicate key: " + info.key);
                        continue;
                    }

                    m_Dictionary.Add(info.key, info);
                }
            }

            //Do this to make sure we aren't active by default, but still do all the initialization above
            gameObject.SetActive(false);
        }

        private void OnDestroy()
        {
            _Instance = null;
        }

        #endregion

        #region Display Functions

        public void ShowText(string key, HelpContext context, UnitManager unit = null)
        {
            // Both settings default to on when unset; Default context is never filtered.
            if ((context == HelpContext.Environment && !GlobalVariableManager.settings.GetBoolean(_EnvTooltips, true))
                || (context == HelpContext.PlayerAction && !GlobalVariableManager.settings.GetBoolean(_ActionTooltips, true)))
            {
                return;
            }

            if (unit == null)
            {
                // With no unit given, the NAME placeholder is filled from the active combat unit,
                // and only falls back to the generic name if that is also null.
                unit = CombatManager.instance.activeUnit;
            }

            //No warning or error here because we want to be able to sparsely define help text in xml later
            HelpTextInfo helpInfo;
            if (!m_Dictionary.TryGetValue(key, out helpInfo)) { return; }

            // Activated before the text is set, so the panel is enabled by the time it is filled
            // in.
            gameObject.SetActive(true);
            m_PassivesIcon.SetActive(false);
            m_AbilitiesIcon.SetActive(false);

            m_Title.text = helpInfo.GetTitle(unit);

            if (helpInfo.hotkey == null)
            {
                m_HotkeyTitle.enabled = false;
                m_Hotkey.enabled = false;
            }

            else
            {
                m_HotkeyTitle.enabled = true;
                m_Hotkey.enabled = true;
                m_Hotkey.text = helpInfo.hotkey;
            }

            // No subtitle switches to the single body field and restores the base font size; the
            // smaller size constant is not applied anywhere here.
            if (helpInfo.subTitle == null)
            {
                m_Subtitle.enabled = false;
                m_Body.enabled = false;

                m_BodyNoSub.enabled = true;

                m_BodyNoSub.fontSize = _BaseFontSize;
                m_BodyNoSub.text = helpInfo.GetBody(unit);
            }

            else
            {
                m_Subtitle.enabled = true;
                m_Body.enabled = true;

                m_BodyNoSub.enabled = false;

                m_Subtitle.text = helpInfo.subTitle;

                m_Body.text = helpInfo.GetBody(unit);
            }

            // Lets a HideAll call later in the same frame leave the box up; LateUpdate clears it
            // so HideAll works the next frame.
            m_VisibleThisFrame = true;
        }

        public void HideAll()
        {
            if (!m_VisibleThisFrame)
            {
                gameObject.SetActive(false);
            }

        }

        private void LateUpdate()
        {
            m_VisibleThisFrame = false;
        }

        public string GetNameFromKey(string key, UnitManager unit = null)
        {
            if (m_Dictionary.ContainsKey(key))
            {
                return m_Dictionary[key].GetTitle(unit);
            }

            // Unknown keys return the literal tag name "Title" rather than null.
            return _ParsingStrings[1];
        }

        #endregion
    }
}
