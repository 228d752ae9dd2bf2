/*
 * Fades a set of UI graphics in when Tahira's player control starts and out when it ends, starting
 * them hidden if there is no Tahira or control is off. Only one fade runs at a time, because a new
 * request stops the previous coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Echoes.Units;

namespace Echoes
{
  public class AdventureUI : MonoBehaviour
  {
    private const float _FadeTime = 0.1f;
    [SerializeField]
    private Graphic[] m_Graphics = new Graphic[0];
    private Coroutine m_FadeCoroutine;

    private void Awake() {
      // Without a Tahira instance no events are wired, and the graphics stay as Start left them.
      if (Tahira.instance) {
        Tahira.instance.OnPlayerControlStart += ShowUI;
        Tahira.instance.OnPlayerControlEnd += HideUI;
      }
    }

    private void Start() {
      if (!Tahira.instance || !Tahira.instance.playerControl) {
        for (int i = 0; i < m_Graphics.Length; ++i) {
          Color outColor = m_Graphics[i].color;
          outColor.a = 0f;
          m_Graphics[i].color = outColor;
        }
      }
    }

    private void HideUI() {
      if (m_FadeCoroutine != null) {
        StopCoroutine(m_FadeCoroutine);
      }
      m_FadeCoroutine = StartCoroutine(FadeAllGraphics(false));
    }

    private void ShowUI() {
      if (m_FadeCoroutine != null) {
        StopCoroutine(m_FadeCoroutine);
      }
      m_FadeCoroutine = StartCoroutine(FadeAllGraphics(true));
    }

    private IEnumerator FadeAllGraphics(bool fadeIn) {
      float time = 0f;
      while (time < _FadeTime) {
        time += Time.deltaTime;
        // Each fade starts from fully transparent or fully opaque rather than the current alpha,
        // and runs over _FadeTime seconds.
        float alpha = Mathf.Lerp(fadeIn ? 0 : 1, fadeIn ? 1 : 0, time / _FadeTime);
        for (int i = 0; i < m_Graphics.Length; ++i) {
          Color outColor = m_Graphics[i].color;
          outColor.a = alpha;
          m_Graphics[i].color = outColor;
        }
        yield return null;
      }
      m_FadeCoroutine = null;
    }
  }
}
