/*
 * Does nothing but finish at once, passing control straight through a sequence.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class EditorOnlyTrigger : BaseTrigger
	{
		public override void Activate()
		{
			Finish();
		}
	}  
}
