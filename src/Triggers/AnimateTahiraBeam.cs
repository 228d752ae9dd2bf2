/*
 * Starts the assigned beam's animation and finishes immediately, without waiting for the beam to
 * end.
 */
using UnityEngine;

using Echoes.AnimationManagers;

namespace Echoes.Triggers {
	public class AnimateTahiraBeam : BaseTrigger {
		[SerializeField] private BeamController m_Beam;

		public override void Activate(){
			m_Beam.StartAnimation();
			Finish();
		}
	}
}
