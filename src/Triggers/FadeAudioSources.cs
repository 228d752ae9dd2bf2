/*
 * Sets a list of 2D audio sources to m_StartVolume and moves them to m_EndVolume over m_FadeTime,
 * optionally starting them first and stopping them at the end. With a positive fade time, a
 * coroutine lerps the volume every frame; otherwise the end volume is applied at once.
 * m_HoldForDuration decides whether Finish runs immediately or after the fade.
 */
using Echoes.AudioTools;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Triggers
{
	public class FadeAudioSources : BaseTrigger
	{
		[Range(0, 1)]
		[SerializeField] private float m_EndVolume;
		[SerializeField] private bool m_PlayOnStart;
		[SerializeField] private bool m_StopOnFinish;
		[Range(0, 1)]
		[SerializeField] private float m_StartVolume		= 1;
		[SerializeField] private float m_FadeTime			= 1;
		[SerializeField] private List<AudioSource2D> m_Sources	= new List<AudioSource2D>();

		[SerializeField] private bool m_HoldForDuration 	= true;

		public override void Activate()
		{
			if (m_PlayOnStart)
			{
				for (int i = 0; i < m_Sources.Count; i++)
				{
					if (m_Sources[i])
					{
						m_Sources[i].volume = m_StartVolume;

						if (!m_Sources[i].isPlaying)
						{
							m_Sources[i].Play();
						}
					}
				}
			}

			if (m_FadeTime > 0)
			{
				for (int i = 0; i < m_Sources.Count; i++)
				{
					if (m_Sources[i])
					{
						// The start volume is applied even when m_PlayOnStart is off, so the fade
						// always begins from m_StartVolume.
						m_Sources[i].volume = m_StartVolume;
					}
				}

				StartCoroutine( Fade() );
			}
			else
			{
				for (int i = 0; i < m_Sources.Count; i++)
				{
					if (m_Sources[i])
					{
						m_Sources[i].volume = m_EndVolume;
					}
				}

				if (m_StopOnFinish)
				{
					for (int i = 0; i < m_Sources.Count; i++)
					{
						if (m_Sources[i] && m_Sources[i].isPlaying)
						{
							m_Sources[i].Stop();
						}
					}
				}
			}

			// Finishes now unless a coroutine will do it. A negative m_FadeTime takes the
			// immediate branch, but with holding on it never reaches a Finish call.
			if (!m_HoldForDuration || m_FadeTime == 0)
			{
				Finish();
			}
		}

		IEnumerator Fade()
		{
			float time = 0;
			// Example: fading 1 to 0 over 1 second at 0.25-second frames gives 0.75, 0.5, 0.25 and
			// 0. One more frame then runs at time 1.25, which Lerp clamps to 0.
			while (time <= m_FadeTime)
			{
				time += Time.deltaTime;

				float volume = Mathf.Lerp(m_StartVolume, m_EndVolume, time / m_FadeTime);

				for (int i = 0; i < m_Sources.Count; i++)
				{
					if (m_Sources[i])
					{
						m_Sources[i].volume = volume;
					}
				}

				yield return null;
			}

			if (m_StopOnFinish)
			{
				for (int i = 0; i < m_Sources.Count; i++)
				{
					if (m_Sources[i] && m_Sources[i].isPlaying)
					{
						m_Sources[i].Stop();
					}
				}
			}

			if (m_HoldForDuration)
			{
				Finish();
			}
		}
	}
}
