/*
 * Suspends and hides combat when m_Enable is set, otherwise resumes it, then finishes immediately.
 */
using UnityEngine;


namespace Echoes.Triggers
{
	public class ToggleStoryMode : BaseTrigger
	{
		[SerializeField] private bool m_Enable = true;
		
		public override void Activate()
		{	
			if (m_Enable)
			{
                CombatManager.instance.SuspendAndHideCombat();
			}
			else
			{
				CombatManager.instance.ResumeCombat();
			}
			
			Finish();
		}
	}   
}
