/*
 * Raises the static AllowLevelLoad event for its listeners, then finishes without waiting.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class BeginLevelLoad : BaseTrigger
	{
		static public event System.Action AllowLevelLoad;
		
		public override void Activate()
		{
			// With no subscribers the event is null, so it is not invoked.
			if (AllowLevelLoad != null)
			{
				AllowLevelLoad();
			}
			Finish();
		}
	}   
}
