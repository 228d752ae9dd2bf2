/*
 * Pans the camera back to a position captured by a StoreCameraPosition trigger.
 */
using Echoes.CameraTools;

namespace Echoes.Triggers
{
    public class ReturnToStoredCameraPosition : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private StoreCameraPosition m_PanTarget;
        [UnityEngine.SerializeField]
        private bool m_HoldForDuration;

        public override void Activate()
        {
            float panTime = m_PanTarget.PanFromStoredValue();

            // Holds for the returned pan time only when it is positive; otherwise it finishes at
            // once.
            if (panTime > 0 && m_HoldForDuration)
            {
                StartCoroutine(EndAfterWait(panTime));
            }
            else
            {
                Finish();
            }
        }
	}
}
