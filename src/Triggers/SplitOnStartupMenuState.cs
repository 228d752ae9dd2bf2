/*
 * Chooses one of two trigger sequences by whether the startup menu is showing, and finishes when
 * the chosen one finishes. After the active-menu branch, it also waits for the menu to close.
 */
using UnityEngine;
using System.Collections;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class SplitOnStartupMenuState : BaseTrigger
	{
		[SerializeField] private BaseTrigger m_SequenceIfActive     = null;
        [SerializeField] private BaseTrigger m_SequenceIfInactive   = null;

        public override void Activate()
        {
            // If the active-branch sequence is missing, an active menu falls through to the
            // inactive sequence; with neither set, the trigger finishes at once.
            if ((StartupMenu.instance && StartupMenu.instance.menuActive) && m_SequenceIfActive)
            {
                m_SequenceIfActive.OnFinish += FinishWhenReady;
                m_SequenceIfActive.Activate();
            }
            
            else if (m_SequenceIfInactive)
            {
                m_SequenceIfInactive.OnFinish += Finish;
                m_SequenceIfInactive.Activate();
            }
            
            else
            {
                Finish();
            }
        }

        void FinishWhenReady()
        {
            StartCoroutine(WaitForMenu());
        }

        IEnumerator WaitForMenu()
        {
            // Checked once per frame; a missing menu instance also ends the wait.
            while((StartupMenu.instance && StartupMenu.instance.menuActive))
            {
                yield return null;
            }
            Finish();
        }
	}    
}
