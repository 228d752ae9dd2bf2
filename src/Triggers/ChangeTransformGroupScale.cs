/*
 * Sets every listed transform to one local scale, either immediately or one per m_StaggerDelay
 * seconds in list order.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Triggers {
	public class ChangeTransformGroupScale : BaseTrigger {
		[SerializeField] private List<Transform> m_Targets = new List<Transform>();
		[SerializeField] private Vector3 m_TargetScale = Vector3.one;
		[SerializeField] private float m_StaggerDelay = 0f;

		public override void Activate(){
			if(m_StaggerDelay > 0){
				StartCoroutine(StaggeredScale());
			}
			else{
				for (int i = 0; i < m_Targets.Count; i++){
					m_Targets[i].localScale = m_TargetScale;
				}
			}
			// The trigger finishes at once in both modes; a staggered run keeps going in its
			// coroutine after Finish.
			Finish();
		}

		private IEnumerator StaggeredScale(){
			for (int i = 0; i < m_Targets.Count; i++){
				m_Targets[i].localScale = m_TargetScale;
				yield return new WaitForSeconds(m_StaggerDelay);
			}
		}
	}
}
