/*
 * Freezes game time while this object is enabled and puts the previous time scale back when it is
 * disabled.
 */
using UnityEngine;

namespace Echoes
{
    public class HelpOverlayManager : MonoBehaviour
    {
        private float m_StoredTimeScale = -1;
        private void OnEnable()
        {
            m_StoredTimeScale = Time.timeScale;
            Time.timeScale = 0;
        }

        private void OnDisable()
        {
            // Only a positive stored scale is restored; -1 means none was stored, and a stored 0
            // leaves time stopped.
            if (m_StoredTimeScale > 0)
            {
                Time.timeScale = m_StoredTimeScale;
            }

            m_StoredTimeScale = -1;
        }
    }
}
