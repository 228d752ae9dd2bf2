/*
 * Resets the shared fader through ForceReset, then finishes immediately.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class ForceHideFader : BaseTrigger
	{
		public override void Activate()
		{			
			Fader.instance.ForceReset();
			Finish();
		}
	}   
}
