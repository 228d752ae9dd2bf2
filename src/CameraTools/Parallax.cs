using UnityEngine;

namespace Echoes.CameraTools
{
	public class Parallax : MonoBehaviour 
	{
		[SerializeField]
		//How much parallaxing trigger point is out of centre of perfect movement with camera movement
		float m_Multiplier = 0;
		float m_Z;
		Transform m_Camera;

		//Camera position at starting frame
		[SerializeField]
		Vector2 m_CameraAnchor = Vector2.zero;
		Vector2 m_Anchor = Vector2.zero;

		void Awake()
		{
			m_Camera = Camera.main.transform;
			m_Anchor = transform.position;
			m_Z = transform.localPosition.z;
		}

		//Move background towards camera with mult * distance camera has moved from camera anchor
		void Update()
		{
			// Offset is m_Multiplier times how far the camera has moved from m_CameraAnchor; 0
			// keeps the layer fixed in the world, and a negative multiplier makes it follow the
			// camera.
			transform.position = m_Anchor + (m_CameraAnchor - (Vector2)m_Camera.position) * m_Multiplier;
			// Setting position from a Vector2 zeroes z, so the original local z is added back each
			// frame.
			transform.Translate(new Vector3(0, 0, m_Z));
		}
	}
}
