using UnityEngine;

namespace Echoes.Triggers
{
    /// <summary>
    /// Disables an objects ability to trigger a repeatable interaction
    /// </summary>
    public class DisableRepeatInteraction : BaseTrigger
    {
        [SerializeField] ObjectInteraction m_Interaction;

        public override void Activate()
        {
            // Makes the referenced interaction non-repeatable and removes its handler, so it will
            // not re-arm after it completes.
            m_Interaction.BlockInteraction();
            Finish();
        }
    }
}
