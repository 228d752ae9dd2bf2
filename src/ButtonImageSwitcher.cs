/*
 * Swaps a button between two sprite sets on each click: SwitchActiveImages installs the stored set
 * and returns the one it replaced, which is kept for the next swap.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
  [RequireComponent(typeof(TransparencyButton))]
  public class ButtonImageSwitcher : MonoBehaviour
  {
    [SerializeField]
    private Sprite[] m_AltSprites = new Sprite[3];
    private TransparencyButton m_Button;

    private TransparencyButton button {
      get { return m_Button ?? (m_Button = GetComponent<TransparencyButton>()); }
    }

    private void Awake() {
      button.OnClick += SwitchSprites;
    }

    public void SwitchSprites() {
      m_AltSprites = button.SwitchActiveImages(m_AltSprites);
    }
  }
}
