/*
 * Registers this object as a blocker on its layer with TransparencyButton while enabled, and
 * removes it when disabled.
 */
using UnityEngine;

namespace Echoes
{
  public class ButtonBlocker : MonoBehaviour
  {
    [SerializeField]
    private TransparencyButton.Layer m_Layer;

    private void OnEnable() {
      TransparencyButton.AddBlocker(this, m_Layer);
    }

    private void OnDisable() {
      TransparencyButton.RemoveBlocker(this);
    }
  }
}
