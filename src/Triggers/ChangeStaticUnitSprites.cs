/*
 * Gives a list of sprite renderers a new sprite, if one is set, and a target scale. The changes
 * apply either all at once or one by one with a stagger delay, optionally running from last to
 * first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Triggers {
	public class ChangeStaticUnitSprites : BaseTrigger {
		[SerializeField] private List<SpriteRenderer> m_Targets = new List<SpriteRenderer>();
		[SerializeField] private Sprite m_NewSprite;
		[SerializeField] private Vector3 m_TargetScale = Vector3.one;
		[SerializeField] private float m_StaggerDelay = 0f;
		[SerializeField] private bool m_ReverseOrder = false;

		public override void Activate(){
			if(m_StaggerDelay > 0){
				StartCoroutine(StaggeredScale());
			}
			else{
				for (int i = 0; i < m_Targets.Count; i++){
					// When m_NewSprite is unset, only the scale changes.
					if(m_NewSprite){ m_Targets[i].sprite = m_NewSprite; }
					m_Targets[i].transform.localScale = m_TargetScale;
				}
			}
			// Finish runs right away even when staggering, so later triggers proceed while the
			// staggered changes continue in the coroutine.
			Finish();
		}

		private IEnumerator StaggeredScale(){
			if(m_ReverseOrder){
				for (int i = m_Targets.Count - 1; i >= 0; i--){
					if(m_NewSprite){ m_Targets[i].sprite = m_NewSprite; }
					m_Targets[i].transform.localScale = m_TargetScale;
					yield return new WaitForSeconds(m_StaggerDelay);
				}
			}
			else{
				for (int i = 0; i < m_Targets.Count; i++){
					if(m_NewSprite){ m_Targets[i].sprite = m_NewSprite; }
					m_Targets[i].transform.localScale = m_TargetScale;
					yield return new WaitForSeconds(m_StaggerDelay);
				}
			}
		}
	}
}
