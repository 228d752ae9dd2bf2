/*
 * Sets the assigned Animator's enabled flag to the configured value and finishes without waiting.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class EnableDisableAnimator : BaseTrigger
	{
		[SerializeField] private Animator m_Animator;
		[SerializeField] private bool m_Enable = true;

		public override void Activate()
		{
			m_Animator.enabled = m_Enable;

			Finish();
		}
	}
}
