/*
 * Shows the help text for m_Key while the pointer is over the button, and hides all help boxes
 * when it leaves; with no key set, hovering does nothing.
 */
using UnityEngine;

namespace Echoes
{
  [RequireComponent(typeof(TransparencyButton))]
  public class HelpBoxTrigger : MonoBehaviour
  {
    private TransparencyButton m_Button;
    [SerializeField]
    private string m_Key;

    private void Start() {
      m_Button = GetComponent<TransparencyButton>();
      if (m_Key == null || m_Key == string.Empty) {
        return;
      }
      m_Button.OnHoverChange += ToggleText;
    }

    private void ToggleText(bool hovering) {
      if (hovering) {
        HelpBoxController.instance.ShowText(m_Key, HelpBoxController.HelpContext.Default, null);
      } else {
        HelpBoxController.instance.HideAll();
      }
    }
  }
}
