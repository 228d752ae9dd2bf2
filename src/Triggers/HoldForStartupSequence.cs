/*
 * Holds a trigger sequence until the startup sequence stops running, checking
 * StartupSequence.inProgress once per frame.
 */
using UnityEngine;
using System.Collections;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class HoldForStartupSequence : BaseTrigger
	{
		public override void Activate()
		{			
            StartCoroutine(Hold());
		}

        IEnumerator Hold()
        {
            // If startup has already ended, Finish runs on the coroutine's first step.
            while(StartupSequence.inProgress)
            {
                yield return null;
            }
            Finish();
        }
    }    
}
