/*
 * Serializable description of one camera move: the point to move to, how long it takes and a zoom
 * value, set in the inspector or built in code.
 */
using UnityEngine;

namespace Echoes.CameraTools
{
	[System.Serializable]
    public class CameraMoveData
    {
        [SerializeField]
        float m_Time;

        [SerializeField]
        float m_Zoom;

        [SerializeField]
        Vector2 m_Target = Vector2.zero;

        /// <summary>
        /// Zoom keeps its default of 0 with this constructor.
        /// </summary>
        public CameraMoveData(Vector2 target, float time)
        {
            m_Target = target;
            m_Time = time;
        }

        public CameraMoveData(Vector2 target, float time, float zoom)
        {
            m_Target = target;
            m_Time = time;
            m_Zoom = zoom;
        }

        public float time
        {
            get
            {
                return m_Time;
            }
        }

        public float zoom
        {
            get
            {
                return m_Zoom;
            }
        }

        /// <summary>
        /// Only the target can change after construction; time and zoom are read-only.
        /// </summary>
        public Vector2 target
        {
            get
            {
                return m_Target;
            }
            set
            {
                m_Target = value;
            }
        }
    }
}
