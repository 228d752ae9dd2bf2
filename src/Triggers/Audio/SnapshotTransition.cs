/*
 * Moves the audio mixer to the assigned snapshot over m_TransitionTime seconds and finishes
 * without waiting for the blend.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Echoes.Triggers.Audio
{
	public class SnapshotTransition : BaseTrigger 
	{
		[SerializeField] AudioMixerSnapshot m_Snapshot;
		[SerializeField] float m_TransitionTime;

		public override void Activate ()
		{
			m_Snapshot.TransitionTo (m_TransitionTime);

			Finish ();
		}
	}
}
