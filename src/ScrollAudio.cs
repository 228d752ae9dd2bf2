/*
 * Plays the dialogue scroll's sound effects through three AudioSources, each routed to the UI
 * sound-effects mixer group at Start. Opening picks a random clip every time, and closing plays
 * whatever clip the close source already holds. Advancing picks a random clip that differs from
 * the previous one.
 */
using Echoes.AudioTools;
using UnityEngine;

namespace Echoes
{
    public class ScrollAudio : MonoBehaviour
    {
        #region Variables
        [SerializeField]
        private AudioSource m_ScrollOpen;
        [SerializeField]
        private AudioSource m_ScrollClose;
        [SerializeField]
        private AudioSource m_AdvanceScroll;
        [SerializeField]
        private AudioClip[] m_OpenClips;
        [SerializeField]
        private AudioClip[] m_AdvanceClips;
        /// <summary>
        /// Index of the last advance clip played; -1 until the first advance.
        /// </summary>
        private int m_PreviousAdvanceIndex = -1;
        #endregion

        #region Functions
        private void Start()
        {
            m_ScrollOpen.outputAudioMixerGroup = SceneSettings.GetMixer(ExtendedAudioSource.MixerType.UISFX);
            m_ScrollClose.outputAudioMixerGroup = SceneSettings.GetMixer(ExtendedAudioSource.MixerType.UISFX);
            m_AdvanceScroll.outputAudioMixerGroup = SceneSettings.GetMixer(ExtendedAudioSource.MixerType.UISFX);
        }

        public void PlayScrollOpen()
        {
            // Random.Range with integers excludes its upper bound, so every index from 0 to Length
            // - 1 can be drawn.
            m_ScrollOpen.clip = m_OpenClips[Random.Range(0, m_OpenClips.Length)];
            m_ScrollOpen.Play();
        }

        public void PlayScrollClose()
        {
            m_ScrollClose.Play();
        }

        public void PlayAdvanceScroll()
        {
            // The first call has no previous clip to avoid, so any index is allowed.
            if (m_PreviousAdvanceIndex < 0)
            {
                m_PreviousAdvanceIndex = Random.Range(0, m_AdvanceClips.Length);
                m_AdvanceScroll.clip = m_AdvanceClips[m_PreviousAdvanceIndex];
                m_AdvanceScroll.Play();
                return;
            }

            // Draws from one fewer index and shifts any value at or above the previous index up by
            // one, which skips it. Example: with 4 clips and previous index 2, Random.Range(0, 3)
            // yields 0, 1 or 2, and 2 becomes 3, so the result is 0, 1 or 3.
            int randIndex = Random.Range(0, m_AdvanceClips.Length - 1);
            if (randIndex >= m_PreviousAdvanceIndex)
                ++randIndex;
            m_PreviousAdvanceIndex = randIndex;
            m_AdvanceScroll.clip = m_AdvanceClips[m_PreviousAdvanceIndex];
            m_AdvanceScroll.Play();
        }
        #endregion
    }
}
