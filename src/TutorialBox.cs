/*
 * Shows tutorial lines one at a time in a box with optional okay and skip buttons, raising
 * OnClickOkay and OnSkipTutorial when they are clicked. SetTutorialText must run first to parse
 * the lines; each ShowText call then advances to the next one, and Hide closes the box and stops
 * the okay reminder sound.
 */
using UnityEngine;
using UnityEngine.UI;

using System;
using System.Linq;
using System.Xml.Linq;
using Echoes.AudioTools;

namespace Echoes
{
    public class TutorialBox : MonoBehaviour
    {
        const string _Text = "Text";

        [SerializeField] Text m_Text;

        [SerializeField] TransparencyButton m_OkayButton;

        [SerializeField] TransparencyButton m_SkipButton;

        [SerializeField] GameObject m_RootObject;

        [SerializeField] AudioSource2D m_OkayReminder;

        string[] m_TutorialTexts;

        /// <summary>
        /// Index of the line on screen; -1 means none shown yet, so the first ShowText lands on 0.
        /// </summary>
        int m_CurrentTextIndex = -1;

        public event Action OnClickOkay;

        public event Action OnSkipTutorial;

        static TutorialBox _Instance = null;
        public static TutorialBox instance
        {
            get
            {
                return _Instance ?? (_Instance = FindObjectOfType<TutorialBox>());
            }
        }

        void Awake()
        {
            m_OkayButton.OnClick += OkayClick;
            m_SkipButton.OnClick += SkipClick;
            m_RootObject.SetActive(false);
        }

        /// <summary>
        /// Every descendant element becomes one line, nested ones included; XElement.Value joins
        /// all inner text, so text in a nested element appears both in its parent's entry and its
        /// own.
        /// </summary>
        public void SetTutorialText(string text)
        {
            XElement root = XElement.Parse(text);
            m_TutorialTexts = new string[root.Descendants().Count()];
            int i = 0;
            foreach(XElement e in root.Descendants())
            {
                // Square brackets become angle brackets, letting rich-text tags be written inside
                // the XML without being parsed as elements, for example [b]Go[/b] becomes
                // <b>Go</b>.
                m_TutorialTexts[i] = e.Value.Replace('[', '<').Replace(']', '>');
                i++;
            }

            // Loading new text restarts the sequence.
            m_CurrentTextIndex = -1;
        }

        public void ShowText(bool showOkayButton, bool showSkipButton)
        {
            if (m_TutorialTexts == null)
            {
                Debug.LogError("Poorly Sequenced Tutorial - Text not yet parsed");
                return;
            }

            m_RootObject.SetActive(true);
            // Advances before the bounds check, so after three lines a fourth call leaves the
            // index at 3, logs an error and keeps the old text on screen.
            m_CurrentTextIndex++;

            if(m_CurrentTextIndex >= m_TutorialTexts.Length)
            {
                Debug.LogError("More calls to change tutorial text than there are tutorial lines.");
                return;
            }

            m_Text.text = m_TutorialTexts[m_CurrentTextIndex];

            // The buttons' parent objects are toggled, so any frame around each button shows and
            // hides with it.
            m_OkayButton.transform.parent.gameObject.SetActive(showOkayButton);
            m_SkipButton.transform.parent.gameObject.SetActive(showSkipButton);

            // The reminder plays while an okay button is waiting and stops on lines that have
            // none.
            if(showOkayButton && !m_OkayReminder.isPlaying)
            {
                m_OkayReminder.Play();
            }

            if(!showOkayButton && m_OkayReminder.isPlaying)
            {
                m_OkayReminder.Stop();
            }
        }

        /// <summary>
        /// Passing true stops the reminder; passing false restarts it only if the box is showing.
        /// </summary>
        void ToggleOkayReminder(bool active)
        {
            if (active)
                m_OkayReminder.Stop();
            else if (m_RootObject.activeInHierarchy)
                m_OkayReminder.Play();
        }

        public void Hide()
        {
            m_RootObject.SetActive(false);
            if (m_OkayReminder.isPlaying)
                m_OkayReminder.Stop();
        }

        void OkayClick()
        {
            // Null when nothing is subscribed, so the check avoids invoking an empty event.
            if (OnClickOkay != null)
                OnClickOkay();
        }

        public void SkipClick()
        {
            if (OnSkipTutorial != null)
                OnSkipTutorial();
        }

        void OnDestroy()
        {
            if (_Instance == this)
            {
                _Instance = null;
            }
        }
    }
}
