/*
 * Pans the story camera to a Transform's current position over a fixed time, and also zooms when
 * m_Zoom is positive. It finishes after that time when holding; a missing object makes it finish
 * at once.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers {
	public class CameraPanToObject : BaseTrigger {
		[SerializeField] private Transform m_Object;
		[SerializeField] private float m_Zoom;
		[SerializeField] private float m_MoveTime = 1f;
		[SerializeField] private bool m_HoldForDuration = true;

		public override void Activate(){
			if(!m_Object){
				Finish();
				return;
			}
			
			StoryCamera.instance.Move((Vector2)m_Object.position, m_MoveTime);
			if(m_Zoom > 0){
				StoryCamera.instance.Zoom(m_Zoom, m_MoveTime);
			}
			if(m_HoldForDuration){ StartCoroutine(EndAfterWait(m_MoveTime)); }
			else{ Finish(); }
		}
	}
}
