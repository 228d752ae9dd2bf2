/*
 * Enables or disables the CombatCamera component on the main camera, then finishes immediately.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers
{
	public class ToggleCombatCamera : BaseTrigger
	{
		[SerializeField] private bool m_Enable	= true;
		
		public override void Activate()
		{	
			Camera.main.GetComponent<CombatCamera>().enabled = m_Enable;
			Finish();
		}
	}   
}
