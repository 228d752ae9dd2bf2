/*
 * Fades the alpha of a fixed set of UI graphics together. Awake sets them all fully visible or
 * invisible and, when enabled, matches the GameObject's active state. Fade activates the object if
 * needed, stops any running fade and starts FadeAll. FadeAll moves every graphic's alpha toward 1
 * or 0 over the given time, can block input while it runs, and deactivates the object after a
 * managed fade-out.
 */
#region
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
#endregion

namespace Echoes
{
    public class FadeImageGroup : MonoBehaviour
    {
        #region Inspector Fields
        [HideInInspector]
        [SerializeField] private Graphic[] m_FadeObjects = new Graphic[0];

        [SerializeField] private bool m_VisibleOnAwake;

        [SerializeField] private bool m_BlockInteractionForDuration;

        [SerializeField] private bool m_ManageObjectActiveState;
        #endregion

        #region Private Fields
        private Coroutine m_CurrentFade;
        #endregion

        #region Unity Callbacks
        private void Awake()
        {
            float alpha = m_VisibleOnAwake ? 1f : 0f;

            for (int i = 0; i < m_FadeObjects.Length; ++i)
            {
                Color c = m_FadeObjects[i].color;
                c.a = alpha;
                m_FadeObjects[i].color = c;
            }

            if (m_ManageObjectActiveState)
            {
                gameObject.SetActive(m_VisibleOnAwake);
            }
        }
        #endregion

        #region Public Methods
        public void Fade(float fadeTime, bool fadeIn)
        {
            if (m_ManageObjectActiveState)
            {
                // Activated before StartCoroutine, since Unity cannot start a coroutine on an
                // inactive object.
                gameObject.SetActive(true);
            }
            if (m_CurrentFade != null)
            {
                // Stop the earlier fade so two coroutines never write alpha at once.
                StopCoroutine(m_CurrentFade);
            }
            m_CurrentFade = StartCoroutine(FadeAll(fadeTime, fadeIn));
        }
        #endregion

        #region Private Methods
        private System.Collections.IEnumerator FadeAll(float time, bool fadeIn)
        {
            float startAlpha = -1f;

            // The first non-null graphic provides the starting alpha; if every entry is null, the
            // fade ends at once.
            for (int i = 0; i < m_FadeObjects.Length; ++i)
            {
                if (m_FadeObjects[i])
                {
                    startAlpha = m_FadeObjects[i].color.a;
                    break;
                }
            }

            if (startAlpha < 0f)
            {
                yield break;
            }

            if (m_BlockInteractionForDuration)
            {
                Inputs.BlockInteraction(this);
            }

            float endAlpha = fadeIn ? 1f : 0f;

            // Start partway through so the fade continues from the current alpha. For example,
            // with time 2 and a fade in from alpha 0.25, currentTime starts at 0.5, and the lerp
            // from 0 to 1 at 0.25 gives back 0.25.
            float currentTime = time * (1f - Mathf.Abs(endAlpha - startAlpha));
            while (currentTime < time)
            {
                currentTime += Time.deltaTime;
                // Lerp clamps its factor, so a last frame that overshoots time lands exactly on
                // endAlpha.
                float alpha = Mathf.Lerp(1f - endAlpha, endAlpha, currentTime / time);

                for (int i = 0; i < m_FadeObjects.Length; ++i)
                {
                    if (m_FadeObjects[i])
                    {
                        Color c = m_FadeObjects[i].color;
                        c.a = alpha;
                        m_FadeObjects[i].color = c;
                    }
                }
                yield return null;
            }

            if (m_BlockInteractionForDuration)
            {
                Inputs.UnblockInteraction(this);
            }

            m_CurrentFade = null;

            // Deactivated only after a fade out has finished, so the graphics are invisible first.
            if (m_ManageObjectActiveState && !fadeIn)
            {
                gameObject.SetActive(false);
            }
        }
        #endregion
    }
}
