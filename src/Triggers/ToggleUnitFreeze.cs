/*
 * Freezes or thaws one unit, passing StoryManager.instance to ForceFreeze or Thaw, then finishes
 * immediately without waiting.
 */
using UnityEngine;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class ToggleUnitFreeze : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit = null;
		[SerializeField] private bool m_Freeze = false;
		
		public override void Activate()
		{
			if (m_Freeze)
			{
				m_Unit.ForceFreeze(StoryManager.instance);
			}
			
			else
			{
				m_Unit.Thaw(StoryManager.instance);
			}
			
			Finish();
		}
	} 
}
