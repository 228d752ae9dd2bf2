/*
 * Rescales the object each frame from its starting scale by camera zoom.
 */
using UnityEngine;

namespace Echoes
{
	public class CanvasScaler : MonoBehaviour
	{
		private Vector3 m_BaseScale = Vector3.one;

		private void Awake()
		{
			m_BaseScale = transform.localScale;
		}

		private void LateUpdate()
        {
            // Lerp clamps t, so orthographic size 5.4 gives 1.0 and size 10.8 or more caps at 1.5.
            float frameScalar = Mathf.Lerp(0.5f, 1.5f, Camera.main.orthographicSize / 10.8f);

            transform.localScale = m_BaseScale * frameScalar;
        }
	}
}
