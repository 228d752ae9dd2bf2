/*
 * Sets the combat camera's movement bounds, in isometric or orthographic terms, and optionally
 * caps its zoom, then finishes.
 */
using Echoes.CameraTools;

namespace Echoes.Triggers
{
    public class SetCombatCameraBounds : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private bool m_BoundsAreIsometric;
        [UnityEngine.SerializeField]
        private UnityEngine.Vector2 m_MinBounds = UnityEngine.Vector2.zero;
        [UnityEngine.SerializeField]
        private UnityEngine.Vector2 m_MaxBounds = UnityEngine.Vector2.zero;
        [UnityEngine.SerializeField]
        private float m_MaxZoom = -1;

        public override void Activate()
        {
            if (m_BoundsAreIsometric)
            {
                // Both setters take the maximum bound first, then the minimum.
                CombatCamera.instance.SetIsometricBounds(m_MaxBounds, m_MinBounds);
            }
            else
            {
                CombatCamera.instance.SetOrthographicBounds(m_MaxBounds, m_MinBounds);
            }

            // Zero, or the default of -1, leaves the zoom limit untouched.
            if (m_MaxZoom > 0)
            {
                CombatCamera.instance.SetMaxZoom(m_MaxZoom);
            }

            Finish();
        }
    }

}
