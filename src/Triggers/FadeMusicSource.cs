/*
 * Lerps one music source's volume from m_StartVolume to m_EndVolume in a coroutine, finishing at
 * once or after the fade depending on m_HoldForDuration.
 */
using Echoes.AudioTools;
using System.Collections;
using UnityEngine;

namespace Echoes.Triggers
{
	public class FadeMusicSource : BaseTrigger
	{
		[Range(0, 1)]
		[SerializeField] private float m_EndVolume;
		[SerializeField] private MusicSource m_Source;
		[Range(0, 1)]
		[SerializeField] private float m_StartVolume		= 1;
		[SerializeField] private float m_FadeTime			= 1;

		[SerializeField] private bool m_HoldForDuration 	= true;

		public override void Activate()
		{
			StartCoroutine( Fade() );

			if (!m_HoldForDuration)
			{
				Finish();
			}
		}

		IEnumerator Fade()
		{
			float time = 0;
			// With m_FadeTime at 0, the first frame divides a positive time by zero, giving
			// infinity; Lerp clamps that to 1, so the end volume is set in one frame.
			while (time <= m_FadeTime)
			{
				time += Time.deltaTime;

				m_Source.volume = Mathf.Lerp(m_StartVolume, m_EndVolume, time / m_FadeTime);

				yield return null;
			}

			if (m_HoldForDuration)
			{
				Finish ();
			}
		}
	}
}
