/*
 * Runs a boot screen from one coroutine started in Awake: input is blocked, an audio clip starts
 * after one second, the logo and text fade in, hold and fade out, then music starts and a black
 * overlay fades to clear. The quit button is wired to close the application.
 */
namespace Echoes
{
    using Echoes.AudioTools;
    using UnityEngine;
    using UnityEngine.UI;

    using System.Collections;

    public class EmptyBeta : MonoBehaviour
    {
        /// <summary>
        /// White with zero alpha, so lerping to or from white changes only transparency, not tint.
        /// </summary>
        private static Color _Clear = new Color(1F, 1F, 1F, 0F);

        [SerializeField]
        private ScreenSpaceButton m_Quit;

        [SerializeField]
        private Graphic m_BootLogo;

        [SerializeField]
        private Graphic m_BootText;

        [SerializeField]
        private Graphic m_Overlay;

        [SerializeField]
        private MusicSource m_Music;

        [SerializeField]
        private float m_LogoDuration = 3;

        [SerializeField]
        private float m_FadeDuration = 1;

        [SerializeField]
        private float m_FadeInDuration = 5;

        void Awake()
        {
            m_Quit.OnClick += Application.Quit;
            StartCoroutine(BootSequence());
        }

        private IEnumerator BootSequence()
        {
            float currentTime = 0;
            Inputs.BlockInteraction(this);
            yield return new WaitForSeconds(1);
            GetComponent<AudioSource>().Play();
            // Each fade adds Time.deltaTime and lerps by elapsed over duration; Color.Lerp clamps
            // that ratio to 1, so the last frame's overshoot stops at the end colour.
            while (currentTime < m_FadeDuration)
            {
                currentTime += Time.deltaTime;
                m_BootLogo.color = Color.Lerp(_Clear, Color.white, currentTime / m_FadeDuration);
                m_BootText.color = Color.Lerp(_Clear, Color.white, currentTime / m_FadeDuration);
                yield return null;
            }

            yield return new WaitForSeconds(m_LogoDuration);
            currentTime = 0;
            while (currentTime < m_FadeDuration)
            {
                currentTime += Time.deltaTime;
                m_BootLogo.color = Color.Lerp(Color.white, _Clear, currentTime / m_FadeDuration);
                m_BootText.color = Color.Lerp(Color.white, _Clear, currentTime / m_FadeDuration);
                yield return null;
            }

            m_Music.Play();
            currentTime = 0;

            // Bounded by m_FadeDuration but lerped over m_FadeInDuration: with the defaults 1 and
            // 5, input is released when the overlay is a fifth of the way to clear, and the next
            // loop carries on to five seconds. If m_FadeInDuration is no longer than
            // m_FadeDuration, that loop does not run.
            while (currentTime < m_FadeDuration)
            {
                currentTime += Time.deltaTime;
                m_Overlay.color = Color.Lerp(Color.black, Color.clear, currentTime / m_FadeInDuration);
                yield return null;
            }

            Inputs.UnblockInteraction(this);

            while (currentTime < m_FadeInDuration)
            {
                currentTime += Time.deltaTime;
                m_Overlay.color = Color.Lerp(Color.black, Color.clear, currentTime / m_FadeInDuration);
                yield return null;
            }
        }
    }
}
