/*
 * Drives a set of MusicData tracks under the volume and mute rules of its base audio class,
 * playing a single track directly or cycling through several in order forever. Volume is pushed to
 * every track each frame and whenever a setting changes, so fades only need to write m_Volume
 * through the volume property. The static ForceStopAll delegate holds the Stop of every instance
 * between its Awake and OnDestroy, so invoking it stops them all. The playlist and fade coroutines
 * are kept in fields so later calls can cancel them.
 */
using System.Collections;
using UnityEngine;

namespace Echoes.AudioTools
{
    public class MusicSource : ExtendedAudioSource
    {
        public static System.Action ForceStopAll;

        [SerializeField]
        MusicData[] m_Sources = new MusicData[0];

        MusicData m_ActiveSource;
        float m_Volume = 1f;
        public float volume
        {
            get
            {
                return m_Volume;
            }
            set
            {
                m_Volume = Mathf.Clamp01(value);
                SetSourcesVolume();
            }
        }

        public bool isPlaying
        {
            get
            {
                // A running playlist counts as playing even in the gap between two tracks.
                return m_LoopCoroutine != null || (m_ActiveSource && m_ActiveSource.isPlaying);
            }
        }

        void Awake()
        {
            OnChangeSetting += SetSourcesVolume;
            ForceStopAll += Stop;
        }

        void Start()
        {
            SetSourcesVolume();
        }

        void Update()
        {
            SetSourcesVolume();
        }

        void OnDestroy()
        {
            OnChangeSetting -= SetSourcesVolume;
            ForceStopAll -= Stop;
        }
        
        void SetSourcesVolume()
        {
            for (int i = 0; i < m_Sources.Length; i++)
            {
                // Muted or inaudible gives 0; otherwise the own volume is scaled by the master and
                // mixer volumes.
                m_Sources[i].volume = 
						_MuteInternal || !IsAudible(m_Mixer) 
						? 0f : m_Volume * masterVolume * MixerVolume(m_Mixer);
            }
        }

        public void Play()
        {
            if (isPlaying)
            {
                return;
            }

            // While paused internally, the call is deferred until the base class raises OnResume.
            if (pausedInternal)
            {
                OnResume += Play;
                return;
            }

            if (m_Sources.Length == 1)
            {
                m_ActiveSource = m_Sources[0];
                if (m_ActiveSource)
                {
                    m_ActiveSource.Play();
                }
            }
            else if (m_Sources.Length > 0)
			{
                m_LoopCoroutine = StartCoroutine(PlayLoop());
			}
        }

        Coroutine m_LoopCoroutine = null;
        /// <summary>
        /// Plays each track in array order, waiting until each one stops before the next, then
        /// starts over at the first.
        /// </summary>
        IEnumerator PlayLoop()
        {
            while (true)
            {
                for (int i = 0; i < m_Sources.Length; i++)
                {
                    m_ActiveSource = m_Sources[i];
					if (m_ActiveSource)
					{
	                    m_ActiveSource.Play();
					}
                    while (m_Sources[i].isPlaying)
                    {
                        yield return null;
                    }
                }
            }
        }

        public void Stop()
        {
            if (m_LoopCoroutine != null)
            {
                StopCoroutine(m_LoopCoroutine);
                m_LoopCoroutine = null;
            }

			for (int i = 0; i < m_Sources.Length; i++)
			{
				m_Sources[i].Stop ();
			}

            m_ActiveSource = null;
        }
        
        public override void Pause()
        {
			for (int i = 0; i < m_Sources.Length; i++)
			{
				m_Sources [i].Pause ();
			}
        }

        public override void Resume()
		{
			for (int i = 0; i < m_Sources.Length; i++)
			{
				m_Sources [i].Resume ();
			}
        }

        Coroutine m_FadeCoroutine = null;
        /// <summary>
        /// Cancels the playlist first so no new track starts during the fade; a time of zero or
        /// less stops at once.
        /// </summary>
        public void FadeOutOverTime(float time)
        {
            if (m_LoopCoroutine != null)
            {
                StopCoroutine(m_LoopCoroutine);
                m_LoopCoroutine = null;
            }
            // A fade still running would fight this one over the volume.
            if (m_FadeCoroutine != null)
            {
                StopCoroutine(m_FadeCoroutine);
            }
            if (time > 0f)
            {
                m_FadeCoroutine = StartCoroutine(Fade(time, 1f, 0f));
            }
            else
            {
                Stop();
            }
        }

        public void FadeInOverTime(float time)
        {
            // Play returns early when something is already playing, so this only starts tracks
            // when they are stopped.
            if (!isPlaying || volume < 0.01)
            {
                Play();
            }
            if (m_FadeCoroutine != null)
            {
                StopCoroutine(m_FadeCoroutine);
            }
            if (time > 0f)
            {
                volume = 0f;
                m_FadeCoroutine = StartCoroutine(Fade(time, 0f, 1f));
            }
            else
            {
                volume = 1f;
            }
        }

        /// <summary>
        /// Moves the volume from start to end: the ratio currentTime/fadeTime runs from 1 down to
        /// 0, so with fadeTime 2, after 0.5 s a fade-out gets Lerp(0, 1, 0.75) = 0.75. Lerp clamps
        /// the ratio, so an overshooting last frame lands exactly on end.
        /// </summary>
        IEnumerator Fade(float fadeTime, float start, float end)
        {
            float currentTime = fadeTime;

            while (currentTime > 0)
            {
                currentTime -= Time.deltaTime;
                volume = Mathf.Lerp(end, start, currentTime / fadeTime);
                yield return null;
            }

            // A fade that ends near silence stops the tracks instead of leaving them playing
            // muted.
            if (m_Volume < 0.01)
            {
                Stop();
            }
        }
    }
}
