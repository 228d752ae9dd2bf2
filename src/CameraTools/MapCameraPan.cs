/*
 * Pans this object's transform from where it sits when the pan begins toward a fixed serialized
 * target over m_PanTime seconds, after an optional m_StartTime delay, each time StartPan is
 * called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Echoes.CameraTools
{
	public class MapCameraPan : MonoBehaviour
	{
		[SerializeField]
		float m_StartTime = 0f;
		[SerializeField]
		Vector2 m_PanTarget = Vector2.zero;
		[SerializeField]
		float m_PanTime = 5.0f;

		public void StartPan()
		{
			StartCoroutine(PanCamera());
		}

		IEnumerator PanCamera()
		{
			if(m_StartTime > 0)
			{
				yield return new WaitForSeconds(m_StartTime);
			}

			float currentTime = 0;
			Vector2 startPosition = transform.position;

			// Time is added before the fraction is taken, so the last step uses a fraction just
			// above 1.
			while(currentTime <= m_PanTime)
			{
				currentTime += Time.deltaTime;
				Vector2 target = CameraUtility.Serp(startPosition, m_PanTarget, currentTime / m_PanTime);
				transform.Translate(target - (Vector2)transform.position);

				yield return null;
			}
		}
	}
}
