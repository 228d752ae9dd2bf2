/*
 * Disables the current main camera and enables another one, then finishes.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers
{
	public class SwitchCamera : BaseTrigger
	{
		[SerializeField] private Camera m_CameraToActivate	= null;
		
		public override void Activate()
		{
			// Skipped when no camera is set or the target already is Camera.main, so the main
			// camera is not simply turned off.
			if (m_CameraToActivate && m_CameraToActivate != Camera.main)
			{
				Camera.main.enabled = false;
				m_CameraToActivate.enabled = true;
			}
			
			Finish();
		}
	}   
}
