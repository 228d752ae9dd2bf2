/*
 * Fades every old source out and every new source in over the same m_FadeTime. Finish is called
 * right away, so chained triggers do not wait for the fades.
 */
using Echoes.AudioTools;
using UnityEngine;

namespace Echoes.Triggers
{
	public class ChangeMusic : BaseTrigger
	{
		[SerializeField] private float m_FadeTime							= 0;
		[SerializeField] private MusicSource[] m_NewSources				=   new MusicSource[]{};
		[SerializeField] private MusicSource[] m_OldSources				=   new MusicSource[]{};

		public override void Activate()
		{
			for (int i = 0; i < m_OldSources.Length; i++)
			{
				m_OldSources[i].FadeOutOverTime( m_FadeTime );
			}

			for (int i = 0; i < m_NewSources.Length; i++)
			{
				m_NewSources[i].FadeInOverTime( m_FadeTime );
			}

			Finish();
		}
	}
}
