/*
 * Turns off one configured control zone through DisableZone and finishes straight away.
 */
namespace Echoes.Triggers
{
    public class DisableControlZone : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private ControlZone m_ControlZone;

        public override void Activate()
        {
            m_ControlZone.DisableZone();
            Finish();
        }
    }
}
