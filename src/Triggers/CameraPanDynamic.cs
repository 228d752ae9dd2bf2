/*
 * Moves the story camera to a target, converted from grid to world coordinates when flagged, and
 * lets MoveDynamic choose the duration. When holding, the trigger finishes only after that
 * returned time.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers {
	public class CameraPanDynamic : BaseTrigger {
		[SerializeField] private float m_Zoom;
		[SerializeField] private bool m_CoordsAreGridPosition;
		[SerializeField] private Vector2 m_Target = Vector2.zero;
		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate(){
			var useTime = StoryCamera.instance.MoveDynamic(m_CoordsAreGridPosition ? Grid.instance.ToWorld((IntVector2)m_Target) : m_Target, m_Zoom);

			if(m_HoldForDuration){ StartCoroutine(EndAfterWait(useTime)); }
			else{ Finish(); }
		}
	}
}
