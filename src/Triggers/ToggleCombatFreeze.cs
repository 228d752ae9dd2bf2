/*
 * Passes m_Freeze to CombatManager.ToggleFreeze and finishes immediately without waiting.
 */
using UnityEngine;

using Echoes.Units;
using Echoes.CameraTools;

namespace Echoes.Triggers
{
	public class ToggleCombatFreeze : BaseTrigger
	{
		[SerializeField] private bool m_Freeze = false;
		
		public override void Activate()
		{
            CombatManager.instance.ToggleFreeze(m_Freeze);
			
			Finish();
		}
	}   
}
