using UnityEngine;

using Echoes.GameManagement;

namespace Echoes.Triggers
{
	/// <summary>
	/// Records one of the story's interactions, by its index, for the achievement for all
	/// interactions, if there is an achievement manager.
	/// </summary>
	public class RecordInteraction : BaseTrigger
	{
		[SerializeField] private int m_InteractionIndex = -1;

		public override void Activate()
		{
			if (AchievementManager.instance)
			{
				AchievementManager.instance.SetInteractionIndex(m_InteractionIndex);
			}

			Finish();
		}
	}
}
