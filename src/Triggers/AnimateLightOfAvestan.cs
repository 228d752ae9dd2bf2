/*
 * Plays an out-of-combat mortar animation through the shared MagicMortar instance, aimed at a
 * configured point and facing and applied to the listed hit and kill targets. Activate starts the
 * coroutine and then either finishes at once or, when m_HoldForDuration is set, finishes only
 * after the yielded animation routine completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Echoes.Units;
using Echoes.Units.Abilities;

namespace Echoes.Triggers {
	public class AnimateLightOfAvestan : BaseTrigger {
		[SerializeField] private List<UnitManager> m_HitTargets = new List<UnitManager>();
		[SerializeField] private List<UnitManager> m_KillTargets = new List<UnitManager>();

		[SerializeField] private bool m_HoldForDuration = false;
		[SerializeField] private Vector2 m_Target = Vector2.zero;
		[SerializeField] private IntVector2.Facing m_Facing = IntVector2.Facing.zero;
		[SerializeField] private float m_PanTime = 1f;

		public override void Activate(){
			StartCoroutine(Animate());
			if(!m_HoldForDuration){ Finish(); }
		}
		
		private IEnumerator Animate(){
			yield return MagicMortar.instance.AnimateOutOfCombat(m_Target, (IntVector2)m_Facing, m_HitTargets, m_KillTargets, m_PanTime);
			if(m_HoldForDuration){ Finish(); }
		}
	}
}
