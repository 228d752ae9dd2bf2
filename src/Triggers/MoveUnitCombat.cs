/*
 * Moves a unit by a fixed grid offset from its current position. It completes when that unit's
 * move ends, invoking OnFinish itself once and then clearing it.
 */
using Echoes.Units;

namespace Echoes.Triggers
{
    public class MoveUnitCombat : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private UnitManager m_Unit;
        [UnityEngine.SerializeField]
        private IntVector2 m_Move;

        public override void Activate()
        {
            // A dead unit is not moved, and completion is reported immediately.
            if (m_Unit.combat.dead)
            {
                if (OnFinish != null)
                {
                    OnFinish();
                    OnFinish = null;
                }

                return;
            }

            m_Unit.movement.Move(m_Unit.movement.position + m_Move);
            UnitMovement.OnMoveEnd += End;
        }

        private void End(UnitManager movingUnit)
        {
            // The move-end event is static and shared, so moves of other units are ignored.
            if (movingUnit != m_Unit)
            {
                return;
            }

            UnitMovement.OnMoveEnd -= End;

            if (OnFinish != null)
            {
                OnFinish();
                OnFinish = null;
            }
        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();

            UnitMovement.OnMoveEnd -= End;
        }
    }
}
