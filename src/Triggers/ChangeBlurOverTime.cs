/*
 * Enables a camera blur and interpolates its distance x toward m_EndDistance over m_ChangeTime
 * while keeping y. The trigger finishes immediately, or after the change when holding.
 */
using System.Collections;
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers {
	public class ChangeBlurOverTime : BaseTrigger {
		[SerializeField] private CameraBlur m_Blur;
		[SerializeField] private bool m_HoldForDuration = false;
		[SerializeField] private float m_EndDistance = 1f;
		[SerializeField] private float m_ChangeTime = 1f;

		public override void Activate(){
			StartCoroutine(EnableBlur());
			if(!m_HoldForDuration){ Finish(); }
		}

		private IEnumerator EnableBlur(){
			m_Blur.enabled = true;
			var startBlur = m_Blur.distance;
			// Only the x component changes: going from (0, 2) to an end of 1 over 1 s gives (0.5,
			// 2) half a second in.
			var endBlur = new Vector2(m_EndDistance, startBlur.y);

			var time = 0f;
			while(time < m_ChangeTime){
				time += Time.deltaTime;
				m_Blur.distance = Vector2.Lerp(startBlur, endBlur, time / m_ChangeTime);
				yield return null;
			}

			if(m_HoldForDuration){ Finish(); }
		}
	}
}
