/*
 * Fires the assigned Sparks object in the configured facing and finishes the trigger immediately,
 * without waiting for the effect.
 */
using UnityEngine;

namespace Echoes.Triggers {
	public class AnimateSparks : BaseTrigger {
		[SerializeField] private Sparks m_Sparks;
		[SerializeField] private IntVector2.Facing m_Facing = IntVector2.Facing.zero;

		public override void Activate(){
			m_Sparks.Spark(m_Facing);
			Finish();
		}
	}
}
