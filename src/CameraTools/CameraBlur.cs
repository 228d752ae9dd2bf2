using UnityEngine;

namespace Echoes.CameraTools
{
	/// <summary>
	/// Blur image effect on a camera: while enabled, the image is spread by distance.
	/// ChangeBlurOverTime drives it.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class CameraBlur : MonoBehaviour
	{
		[SerializeField] Vector2 m_Distance = Vector2.zero;

		public Vector2 distance
		{
			get { return m_Distance; }
			set { m_Distance = value; }
		}
	}
}
