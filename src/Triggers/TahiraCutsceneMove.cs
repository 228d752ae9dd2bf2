/*
 * Sends Tahira to a target point, walking or not, and can hold the sequence until her move ends.
 */
using UnityEngine;

using Echoes.Units;

namespace Echoes.Triggers
{
	public class TahiraCutsceneMove : BaseTrigger
	{
		[SerializeField] private bool m_MatchCurrentTahiraWalkStatus = false;
		[SerializeField] private bool m_GridMove    = false;
		[SerializeField] private Vector2 m_MoveTarget = Vector2.zero;
		[SerializeField] private bool m_Walk				= true;
		[SerializeField] private bool m_HoldForDuration     = true;

        public override void Activate()
		{
			// With m_GridMove, the target is cast to a grid cell and converted to world space.
			// With the matching flag, her current walking state replaces m_Walk.
			Tahira.instance.TahiraMove(m_GridMove ? Grid.instance.ToWorld((IntVector2)m_MoveTarget) : m_MoveTarget, m_MatchCurrentTahiraWalkStatus ? Tahira.instance.walking : m_Walk);
			
			if (m_HoldForDuration)
			{
				Tahira.instance.OnMoveEnd += End;
			}
			
			else
			{
				Finish();
			}
		}

        void End()
		{
			// Unsubscribes first, so a later move end does not finish this trigger again.
			Tahira.instance.OnMoveEnd -= End;
			Finish();
		}
	} 
}
