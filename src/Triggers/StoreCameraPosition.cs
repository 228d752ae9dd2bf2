/*
 * On activation, captures the story camera's position and the combat camera's orthographic size.
 * PanFromStoredValue later moves back to them and returns the move's duration.
 */
using Echoes.CameraTools;

namespace Echoes.Triggers
{
    public class StoreCameraPosition : BaseTrigger
    {
        private UnityEngine.Vector2 m_PanPosition = UnityEngine.Vector2.zero;
        /// <summary>
        /// This zoom is used if panning back happens before any capture.
        /// </summary>
        private float m_Zoom = 5.4f;

        public override void Activate()
        {
            m_PanPosition = StoryCamera.instance.transform.position;
            m_Zoom = CombatCamera.instance.cameraComponent.orthographicSize;
            Finish();
        }

        public float PanFromStoredValue()
        {
            return StoryCamera.instance.MoveDynamic(m_PanPosition, m_Zoom);
        }
	}
}
