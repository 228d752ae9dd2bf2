/*
 * Shows the name of the highlighted object on a scroll panel. Other components reach a lazily
 * found single instance. ShowObjectName fills in the text, picks the small or large scroll sprite
 * and resizes the panel to it, while HideObjectName only deactivates the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    public class InteractableObjectName : MonoBehaviour
    {
        [SerializeField]
        private Text m_ObjectNameText;
        [SerializeField]
        private GameObject m_ObjectPanel;
        [SerializeField]
        private Sprite m_SmallScroll;
        [SerializeField]
        private Sprite m_LargeScroll;
        private Image m_ScrollImage;

        private static InteractableObjectName _Instance = null;
        public static InteractableObjectName instance
        {
            // Searches the scene on first use, and again after OnDestroy clears the cached
            // instance.
            get { return _Instance ?? (_Instance = FindObjectOfType<InteractableObjectName>()); }
        }

        private void Awake()
        {
            m_ObjectPanel.SetActive(false);
            m_ScrollImage = m_ObjectPanel.GetComponent<Image>();
        }

        private void OnDestroy()
        {
            _Instance = null;
        }

        public void ShowObjectName(string name, bool largeScroll)
        {
            m_ObjectNameText.text = name;
            m_ObjectPanel.SetActive(true);

            m_ScrollImage.sprite = largeScroll ? m_LargeScroll : m_SmallScroll;
            // Resizes the image to the chosen sprite's own dimensions, so the two scrolls give
            // different panel sizes.
            m_ScrollImage.SetNativeSize();
        }

        public void HideObjectName()
        {
            m_ObjectPanel.SetActive(false);
        }
    }
}
