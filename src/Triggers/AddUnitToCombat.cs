/*
 * Brings a unit into combat on a target tile, either placing it at once (jump) or walking it there
 * and adding it on arrival. The walk path subscribes to the static move-end event. When holding,
 * it finishes only after arrival; otherwise it finishes immediately while the walk goes on.
 */
namespace Echoes.Triggers
{
    public class AddUnitToCombat : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private Units.UnitManager m_Unit;
        [UnityEngine.SerializeField]
        private DirectionalTile m_Target;
        [UnityEngine.SerializeField]
        private bool m_Jump = true;
        [UnityEngine.SerializeField]
        private bool m_HoldForDuration = true;

        public override void Activate()
        {
            // A dead unit is not moved or added; the trigger just finishes.
            if (m_Unit.combat.dead)
            {
                Finish();
                return;
            }

            //Returns the unit to non-walking animation
            m_Unit.ToggleWalk(false);

            if (m_Jump)
            {
                m_Unit.AddToCombat(m_Target, m_Target.facing);
                Finish();
            }
            else
            {
                m_Unit.movement.Move(m_Target);
                // The event is static and fires for any moving unit, so EndSequence checks which
                // unit it is.
                Units.UnitMovement.OnMoveEnd += EndSequence;

                if (!m_HoldForDuration)
                {
                    Finish();
                }
            }
        }

        private void EndSequence(Units.UnitManager unit)
        {
            if (unit != m_Unit)
            {
                return;
            }

            // Unsubscribing first means later moves of this unit do not add it to combat again.
            Units.UnitMovement.OnMoveEnd -= EndSequence;
            m_Unit.AddToCombat(m_Target, m_Target.facing);

            if (m_HoldForDuration)
            {
                Finish();
            }
        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();

            Units.UnitMovement.OnMoveEnd -= EndSequence;
        }
    }
}
