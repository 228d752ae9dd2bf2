using UnityEngine;

namespace Echoes.CameraTools
{
	/// <summary>
	/// A serialized camera move: target position, duration and zoom.
	/// </summary>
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
        /// Leaves zoom at 0 when no zoom is given.
        /// </summary>
        public CameraMoveData(Vector2 ta, float ti)
        {
            m_Target = ta;
            m_Time = ti;
        }

        public CameraMoveData(Vector2 ta, float ti, float zo)
        {
            m_Target = ta;
            m_Time = ti;
            m_Zoom = zo;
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
