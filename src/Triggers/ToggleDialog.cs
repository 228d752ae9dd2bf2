/*
 * Suspends combat when m_Enable is set and resumes it otherwise, finishing immediately either way.
 */
using UnityEngine;


namespace Echoes.Triggers
{
	public class ToggleDialog : BaseTrigger
	{
		[SerializeField] private bool m_Enable = true;
		
		public override void Activate()
		{	
			if (m_Enable)
			{
                CombatManager.instance.SuspendCombat();
			}
			
			else
			{
				CombatManager.instance.ResumeCombat();
			}
			
			Finish();
		}
	}   
}
