/*
 * Moves or zooms the story camera with serialized CameraMoveData, converting the target from grid
 * coordinates first when flagged. It finishes after the move time when holding, and immediately
 * when not holding or when the time is zero.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers {
	public class CameraPan : BaseTrigger {
		[SerializeField] private CameraMoveData m_Pan;
		[SerializeField] private bool m_TreatAsGridCoords = false;
		[SerializeField] private bool m_ZoomOnly = false;
		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate(){
			if(m_TreatAsGridCoords){
				m_Pan.target = Grid.instance.ToWorld((IntVector2)m_Pan.target);
			}

			if(m_ZoomOnly){ StoryCamera.instance.Zoom(m_Pan.zoom, m_Pan.time); }
			else{ StoryCamera.instance.Move(m_Pan); }

			if(m_HoldForDuration && m_Pan.time > 0){ StartCoroutine(EndAfterWait(m_Pan.time)); }
			else{ Finish(); }
		}
	}
}
