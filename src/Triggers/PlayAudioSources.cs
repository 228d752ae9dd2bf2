/*
 * Plays each non-null 2D audio source in the list, whether or not it is already playing, then
 * finishes without waiting for playback.
 */
using Echoes.AudioTools;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Triggers
{
	public class PlayAudioSources : BaseTrigger
	{
		[SerializeField] private List<AudioSource2D> m_AudioSources	= new List<AudioSource2D>();

		public override void Activate()
		{
			for (int i = 0; i < m_AudioSources.Count; i++)
			{
				if (m_AudioSources[i])
				{
					m_AudioSources[i].Play();
				}
			}

			Finish();
		}
	}
}
