/*
 * Runs a button's Animator only while the button should draw attention. Update enables it when
 * animating, the button is active and the pointer is not over it, and when turning it off calls
 * SetSprite to restore the button's normal sprite. With m_AnimateOnClick, each click toggles the
 * animation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
  public class ButtonAnimator : MonoBehaviour
  {
    [SerializeField]
    private bool m_AlwaysAnimating;
    [SerializeField]
    private bool m_AnimateOnClick;
    private bool m_Animating;
    private Animator m_Animator;
    private TransparencyButton m_Button;

    public bool animating {
      // m_AlwaysAnimating overrides the flag, so StopAnimating has no effect on such a button.
      get { return m_Animating || m_AlwaysAnimating; }
    }

    private void Awake() {
      m_Animator = GetComponent<Animator>();
      m_Button = GetComponent<TransparencyButton>();
      if (m_Animator) {
        m_Animator.enabled = false;
        if (m_Button && m_AnimateOnClick) {
          m_Button.OnClick += ToggleAnimation;
        }
      } else {
        // Without an Animator the component removes itself.
        Destroy(this);
      }
    }

    private void Update() {
      var wasEnabled = m_Animator.enabled;
      m_Animator.enabled = animating && !m_Button.hovering && m_Button.isActiveAndEnabled;
      if (wasEnabled && !m_Animator.enabled) {
        m_Button.SetSprite();
      }
    }

    private void ToggleAnimation() {
      m_Animating = !m_Animating;
    }

    public void Animate() {
      if (!m_Animating) {
        m_Animating = true;
      }
    }

    public void StopAnimating() {
      if (m_Animating) {
        m_Animating = false;
      }
    }
  }
}
