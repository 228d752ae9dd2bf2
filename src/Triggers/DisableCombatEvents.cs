/*
 * Calls Disable on each listed trigger that is a CheckpointTrigger, ignores entries of other
 * trigger types, and then finishes.
 */
namespace Echoes.Triggers
{
    public class DisableCombatEvents : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private BaseTrigger[] m_EventsToDisable;

        public override void Activate()
        {
            for (int index = 0; index < m_EventsToDisable.Length; ++index)
            {
                if (m_EventsToDisable[index] is CheckpointTrigger)
                {
                    (m_EventsToDisable[index] as CheckpointTrigger).Disable();
                }
            }

            Finish();
        }
    }
}
