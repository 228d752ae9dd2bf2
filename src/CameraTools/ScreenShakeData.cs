/*
 * Holds one shake's settings plus runtime state that ScreenShake fills in: AddShake records the
 * initial intensity and time, Update changes intensity, duration and wobble, and Reset puts the
 * settings back.
 */
using UnityEngine;

namespace Echoes.CameraTools
{
	[System.Serializable]
	public class ScreenShakeData
	{
		public ScreenShake.ShakeType type;
		public float speed = 1.0f;
		public float intensity = 1.0f;
		/// <summary>
		/// Zero or less means the shake never ends on its own.
		/// </summary>
		public float duration = -1.0f;
		public float decayExponent = 1.0f;
		public bool decay = false;

		float m_CurrentWobble;
		float m_InitialTime;
		float m_InitialIntensity;
		Vector2 m_CurrentOffset = Vector2.zero;

		public float currentWobble
		{
			get { return m_CurrentWobble; }
			set { m_CurrentWobble = value;}
		}
		public float initialTime
		{
			get { return m_InitialTime; }
			set { m_InitialTime = value; }
		}
		public float initialIntensity
		{
			get { return m_InitialIntensity; }
			set { m_InitialIntensity = value; }
		}
		public Vector2 currentOffset
		{
			get { return m_CurrentOffset; }
			set { m_CurrentOffset = value; }
		}

		public void Reset()
		{
			intensity = m_InitialIntensity;
			duration = m_InitialTime;
			m_CurrentWobble = 0;
			m_CurrentOffset = Vector2.zero;
		}
		public ScreenShakeData Clone()
		{
			// Copies the initial fields from the current intensity and duration, so Reset on a
			// clone returns to these values.
			return new ScreenShakeData() { type = type, speed = speed, intensity = intensity, duration = duration, decayExponent = decayExponent, decay = decay, m_InitialIntensity = intensity, m_InitialTime = duration };
		}
	}
}
