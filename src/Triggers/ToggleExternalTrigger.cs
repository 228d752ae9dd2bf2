/*
 * Calls Enable or Disable on an external trigger, turning its event subscription on or off, then
 * finishes immediately.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class ToggleExternalTrigger : BaseTrigger
	{
		[SerializeField] private ExternalTrigger m_ExternalTrigger	= null;
		[SerializeField] private bool m_EnableTrigger				= false;
		
		public override void Activate()
		{
			if (m_EnableTrigger)
			{
				m_ExternalTrigger.Enable();
			}
			
			else
			{
				m_ExternalTrigger.Disable();
			}
			
			Finish();
		}
	}   
}
