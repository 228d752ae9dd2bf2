/*
 * Stops every listed 2D audio source in order and finishes immediately; unlike the play trigger,
 * it does not check for empty slots.
 */
using Echoes.AudioTools;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Triggers
{
	public class StopAudioSources : BaseTrigger
	{
		[SerializeField] private List<AudioSource2D> m_Sources	= new List<AudioSource2D>();

		public override void Activate()
		{
			for (int i = 0; i < m_Sources.Count; i++)
			{
				m_Sources[i].Stop();
			}

			Finish();
		}
	}
}
