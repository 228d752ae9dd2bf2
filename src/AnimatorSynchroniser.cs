/*
 * Keeps registered animators in step: their "Animating" bool is set true together for m_PlayTime
 * seconds, then false for m_DelayTime seconds, repeating for the object's lifetime. Add ignores an
 * animator that is already listed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes
{
  public class AnimatorSynchroniser : MonoBehaviour
  {
    private const string _Animating = "Animating";
    [SerializeField]
    private float m_PlayTime = 1f;
    [SerializeField]
    private float m_DelayTime = 1f;
    private List<Animator> m_Animators = new List<Animator>();

    public void Add(Animator newAnimator) {
      if (!m_Animators.Contains(newAnimator)) {
        m_Animators.Add(newAnimator);
      }
    }

    public void Remove(Animator oldAnimator) {
      m_Animators.Remove(oldAnimator);
    }

    private IEnumerator Start() {
      while (true) {
        for (int i = 0; i < m_Animators.Count; ++i) {
          // Destroyed or inactive animators are skipped but stay in the list until Remove is
          // called.
          if (m_Animators[i] && m_Animators[i].isActiveAndEnabled) {
            m_Animators[i].SetBool(_Animating, true);
          }
        }
        yield return new WaitForSeconds(m_PlayTime);
        for (int i = 0; i < m_Animators.Count; ++i) {
          if (m_Animators[i] && m_Animators[i].isActiveAndEnabled) {
            m_Animators[i].SetBool(_Animating, false);
          }
        }
        yield return new WaitForSeconds(m_DelayTime);
      }
    }
  }
}
