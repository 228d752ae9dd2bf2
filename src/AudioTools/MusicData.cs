/*
 * Plays a piece of music as an intro clip that hands over to an optional loop clip, crossfading
 * near the end of the intro. Play starts the intro and, when a loop source is set, the
 * SwitchTracks coroutine, which sets the two per-part gains that SetVolume multiplies by the outer
 * and base volumes. Pause and Resume share two flags so only sources that were playing get
 * unpaused, and Stop clears them and ends the coroutine.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Echoes.AudioTools
{
    public class MusicData : MonoBehaviour
    {
        [SerializeField]
        AudioSource m_Intro = null;

        [SerializeField]
        AudioSource m_Loop = null;

        /// <summary>
        /// Whether the loop source keeps repeating once the crossfade has finished; Play forces
        /// looping on until then.
        /// </summary>
        [SerializeField]
        bool m_LoopSource = true;

        /// <summary>
        /// Per-part crossfade gains written by Play and SwitchTracks; the loop starts silent.
        /// </summary>
        float m_LoopVolume = 0f;
        float m_IntroVolume = 1f;

        [SerializeField]
        [Range(0, 1)]
        float m_BaseVolume = 1f;

        float m_Volume = 1f;
        public float volume
        {
            set
            {
                m_Volume = Mathf.Clamp01(value);
                SetVolume();
            }
        }

        public bool isPlaying
        {
            get
            {
                return m_Intro.isPlaying || (m_Loop && m_Loop.isPlaying);
            }
        }

        public float length
        {
            get
            {
                return m_Intro.clip.length;
            }
        }

        bool m_PausedIntro = false;
        bool m_PausedLoop = false;

        void Awake()
        {
            if (m_Intro && m_Intro.clip)
            {
                m_Intro.clip.LoadAudioData();
            }
            if (m_Loop && m_Loop.clip)
            {
                m_Loop.clip.LoadAudioData();
            }

            if (m_Intro)
            {
                m_Intro.playOnAwake = false;
            }
            if (m_Loop)
            {
                m_Intro.loop = false;
                m_Loop.playOnAwake = false;
            }
        }
        
        /// <summary>
        /// Each source's volume is its crossfade gain times the outer volume times the base volume,
        /// e.g. 1 × 0.8 × 0.5 gives the intro 0.4.
        /// </summary>
        void SetVolume()
        {
            m_Intro.volume = m_IntroVolume * m_Volume * m_BaseVolume;
            if (m_Loop)
            {
                m_Loop.volume = m_LoopVolume * m_Volume * m_BaseVolume;
            }
        }

        public void Play()
        {
            // The gains are reset before starting so a replay begins with the intro at full and
            // the loop silent.
            m_IntroVolume = 1f;
            if (m_Loop)
            {
                m_LoopVolume = 0f;
            }
            SetVolume();

            m_Intro.Play();
            if (m_Loop)
            {
                StartCoroutine(SwitchTracks());
                m_Loop.loop = true;
            }
        }

        public void Stop()
        {
            StopAllCoroutines();
            m_Intro.Stop();
            if (m_Loop)
            {
                m_Loop.Stop();
            }
            m_PausedIntro = false;
            m_PausedLoop = false;
        }

        public void Pause()
        {
            if (m_Intro.isPlaying)
            {
                m_Intro.Pause();
                m_PausedIntro = true;
            }
            if (m_Loop && m_Loop.isPlaying)
            {
                m_Loop.Pause();
                m_PausedLoop = true;
            }
        }
        public void Resume()
        {
            if (m_PausedIntro)
            {
                m_Intro.UnPause();
                m_PausedIntro = false;
            }
            if (m_PausedLoop)
            {
                m_Loop.UnPause();
                m_PausedLoop = false;
            }
        }
        
        /// <summary>
        /// Waits until the intro is 90% through, then starts the loop offset so both clips end
        /// together: for a 20 s intro at 18 s, baseTime is 2 and a 30 s loop starts at 28 s. The
        /// gains are square roots of the remaining fraction, so halfway through both sit near 0.71
        /// rather than 0.5. The fade loop exits early once either part is flagged as paused.
        /// </summary>
        IEnumerator SwitchTracks()
        {
            while (m_Intro.time < 0.9f * m_Intro.clip.length)
            {
                yield return null;
            }
            float baseTime = m_Intro.clip.length - m_Intro.time;
            float timeRemaining = baseTime;
            m_Loop.Play();
            m_Loop.time = Mathf.Clamp(m_Loop.clip.length - timeRemaining, 0, m_Loop.clip.length);

            while (timeRemaining > 0 && !m_PausedIntro && !m_PausedLoop)
            {
                timeRemaining -= Time.deltaTime;
                m_IntroVolume = Mathf.Sqrt(Mathf.Lerp(0f, 1f, timeRemaining / baseTime));
                m_LoopVolume = Mathf.Sqrt(Mathf.Lerp(1f, 0f, timeRemaining / baseTime));
                SetVolume();
                yield return null;
            }
            // One second after the crossfade, the loop's repeat setting reverts to m_LoopSource.
            yield return new WaitForSeconds(1f);
            m_Loop.loop = m_LoopSource;
        }
    }
}
