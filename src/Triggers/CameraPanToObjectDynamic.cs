/*
 * Pans dynamically to a Transform, letting MoveDynamic choose the duration that the hold then
 * waits; with no target the trigger finishes immediately.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers {
	public class CameraPanToObjectDynamic : BaseTrigger {
		[SerializeField] private Transform m_Target;
		[SerializeField] private float m_Zoom;
		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate(){
			if(m_Target == null){ Finish(); return; }
			var useTime = StoryCamera.instance.MoveDynamic(m_Target.position, m_Zoom);

			if(m_HoldForDuration){ StartCoroutine(EndAfterWait(useTime)); }
			else{ Finish(); }
		}
	}
}
