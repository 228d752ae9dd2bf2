/*
 * Asks the LayeredMusic singleton to play each track to add and then stop each track to remove;
 * without an instance, nothing changes, but the trigger still finishes.
 */
using Echoes.AudioTools;
using UnityEngine;

namespace Echoes.Triggers
{
	public class LayeredMusicChange : BaseTrigger 
	{
		[SerializeField] private MusicSource[] m_TracksToAdd		=	new MusicSource[]{};
		[SerializeField] private MusicSource[] m_TracksToRemove		=	new MusicSource[]{};

		public override void Activate()
		{
			if (LayeredMusic.instance != null)
			{
				for (int i = 0; i < m_TracksToAdd.Length; i++)
				{
					LayeredMusic.instance.Play( m_TracksToAdd[i] );
				}

				// Removals run after additions, so a track listed in both arrays ends up stopped.
				for (int i = 0; i < m_TracksToRemove.Length; i++)
				{
					LayeredMusic.instance.Stop( m_TracksToRemove[i] );
				}
			}

			Finish();
		}
	}
}
