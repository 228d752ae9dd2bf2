/*
 * Waits for one chosen unit to be killed, then freezes and suspends combat and plays a
 * conversation. When the conversation ends, combat resumes. Activate finishes at once, so the
 * sequence moves on while the kill listener stays subscribed until that unit dies or the trigger
 * is cleaned up.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class DialogOnUnitDeath : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit;
        [SerializeField] private int m_Conversation = -1;

		public override void Activate()
		{
			UnitCombat.OnKillUnit += RunDialog;
			Finish();
		}

		private void RunDialog(UnitManager attacker, UnitManager deadUnit)
		{
			// OnKillUnit fires for every kill, so deaths of other units are ignored and the
			// listener stays in place.
			if(deadUnit != m_Unit) return;

            UnitCombat.OnKillUnit -= RunDialog;
			
			CombatManager.instance.ToggleFreeze(true);
			CombatManager.instance.SuspendCombat();
			
			StoryManager.instance.StartConversation(m_Conversation);
			StoryManager.instance.OnEndConversation += End;
		}

		private void End()
		{
			StoryManager.instance.OnEndConversation -= End;
			
			CombatManager.instance.ResumeCombat();
			CombatManager.instance.ToggleFreeze(false);
		}

		protected override void CleanupTrigger()
		{
			base.CleanupTrigger();
			UnitCombat.OnKillUnit -= RunDialog;
		}
	}
}
