/*
 * Sends one unit to the target transform's position plus an offset, first matching the unit's walk
 * mode to the configured one. It then either finishes immediately or waits for that unit's
 * OnMoveEnd.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
    public class MoveUnitRelativeToObject : BaseTrigger
    {
        [SerializeField] private UnitManager m_Unit;
        [SerializeField] private Transform m_Target;

        [SerializeField] private bool m_Walking;

        [SerializeField] private Vector2 m_Offset = Vector2.zero;
        [SerializeField] private bool m_HoldForDuration = true;

        public override void Activate()
        {
            if(m_Unit.walking != m_Walking)
                m_Unit.ToggleWalk(m_Walking);

            m_Unit.movement.Move((Vector2)m_Target.transform.position + m_Offset);

            if(!m_HoldForDuration) Finish();
            else
                UnitMovement.OnMoveEnd += EndMove;
        }

        private void EndMove(UnitManager unit)
        {
            // OnMoveEnd is raised for every unit, so move ends of other units are ignored.
            if(unit != m_Unit) return;

            UnitMovement.OnMoveEnd -= EndMove;

            Finish();
        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();
            // Removes the move-end listener in case the move never completed while the trigger was
            // held.
            UnitMovement.OnMoveEnd -= EndMove;
        }
    }
}
