/*
 * Reports a story checkpoint to the achievement manager, then finishes.
 */
using UnityEngine;

using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class StoryAchievement : BaseTrigger
	{
		[SerializeField] private AchievementManager.StoryAchievementTriggers m_Trigger;
		
		public override void Activate()
		{
			// If there is no manager instance, the report is skipped and the sequence still
			// continues.
			if (AchievementManager.instance)
			{
				AchievementManager.instance.HitStoryCheck(m_Trigger);
			}
			
			Finish();
		}
	}   
}
