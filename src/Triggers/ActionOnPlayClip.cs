/*
 * Relays an audio source's play event into a trigger chain: while enabled, each play activates an
 * optional follow-up trigger and then finishes this one.
 */
using UnityEngine;

using Echoes.AudioTools;

namespace Echoes.Triggers
{
	public class ActionOnPlayClip : ExternalTrigger
	{
		[SerializeField] private AudioSource2D m_Audio			= null;
		[SerializeField] private BaseTrigger m_PlaySequence		= null;
		
		public override void Activate()
		{
			if (m_PlaySequence)
			{
				// Finish runs right after the follow-up starts, without waiting for it to end.
				m_PlaySequence.Activate();
			}
			
			Finish();
		}
		
		public override void Enable()
		{
			if (m_Audio)
			{
				m_Audio.OnPlay += Activate;
			}
		}
		
		public override void Disable()
		{
			if (m_Audio)
			{
				m_Audio.OnPlay -= Activate;
			}
		}
	}   
}
