using UnityEngine;

namespace Echoes {
    /// <summary>
    /// Sets the z position of an object at either edit time or start.
    /// </summary>
    [ExecuteInEditMode]
    public class ZSetter : MonoBehaviour
    {
        #region Inspector_Variables
        [SerializeField] float m_YReference;
        [SerializeField] bool m_YReferenceIsRelative;
        [SerializeField] bool m_UseYReference = true;
        #endregion
        #region Monobehaviour_Methods
        void Awake () {
            SetZPosition();
        }
        #endregion
        #region Modifiers
        public void SetOffset(float offset, bool useYref, bool yRefIsRelative) {
            m_YReference = offset;
            m_UseYReference = useYref;
            m_YReferenceIsRelative = yRefIsRelative;
            SetZPosition();
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Set the current objects Z position based on its y
        /// </summary>
        void SetZPosition () {
            Vector3 pos = transform.position;
            // Rounds x and y to two decimals, for example 1.2345 becomes 1.23. The z value,
            // however, comes from the unrounded y.
            pos.x = (float)System.Math.Round(pos.x, 2);
            pos.y = (float)System.Math.Round(pos.y, 2);
            // With a y reference, z comes from that value, or from value plus y when it is
            // relative. Otherwise it comes from y itself.
            pos.z = Grid.GetZPosition(m_UseYReference ?
                m_YReferenceIsRelative ? m_YReference + transform.position.y : m_YReference
                : transform.position.y);
            transform.position = pos;
        }
        #endregion
    }
}
