#region
using UnityEngine;
using System;
#endregion

namespace Echoes
{
    /// <summary>
    /// Attach to any Game Object you wish to float up the screen to create a flying effect.
    /// </summary>
    public class FloatUp : MonoBehaviour
    {
        #region Inspector Fields
        /// <summary>
        /// Hidden in the inspector; another script sets this to start the movement.
        /// </summary>
        [HideInInspector] public bool floatUp;
        #endregion

        #region Private Fields
        private float floatSpeed;

        [SerializeField] private float floatAcceleration = 0.00025f;
        #endregion

        #region Unity Callbacks
        private void Update()
        {
            if (!floatUp)
            {
                return;
            }
            // Speed grows per frame, not per second, so the rise depends on frame rate. Example:
            // after 100 frames, speed is 0.025 units per frame.
            transform.Translate(new Vector3(0, floatSpeed, 0));
            floatSpeed += floatAcceleration;
        }
        #endregion
    }
}
