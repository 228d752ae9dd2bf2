/*
 * Runs the jump of each configured scripted movement, skipping empty entries and dead units, and
 * finishes without waiting.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class JumpUnits : BaseTrigger
	{
		[SerializeField] private ScriptedMovement[] m_Moves = new ScriptedMovement[0];

		public override void Activate()
		{
			for(int i = 0; i < m_Moves.Length; ++i)
			{
				if(m_Moves[i] != null && !m_Moves[i].unit.combat.dead) m_Moves[i].Jump();
			}

			Finish();
		}
	}
}
