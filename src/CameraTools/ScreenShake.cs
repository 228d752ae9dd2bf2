/*
 * Sums a list of ScreenShakeData entries into one 2D offset each frame and writes it as the
 * camera's local position, so shake rides on top of whatever moves the parent. AddShake registers
 * an entry and records its starting intensity and time. Update sums the waves, counts down timed
 * entries and drops expired ones. StopAllScreenShake makes the entries fade out by a given time.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Echoes.CameraTools
{
	public class ScreenShake : MonoBehaviour
	{
		/// <summary>
		/// Constant movement shake shapes
		/// </summary>
		const float _Sin30 = (float)0.5;
		const float _Cos30 = (float)0.866;

		/// <summary>
		/// Composite shake offsets
		/// Each composite shake is added up and applied as position offset
		/// </summary>
		public enum ShakeType { None, Horizontal, Vertical, Circular, IsometricXAxis, IsometricYAxis, Wobble, Random, RandomWalk }

		/// <summary>
		/// Single instance
		/// </summary>
		static ScreenShake _Instance = null;
		/// <summary>
		/// Searches Camera.main first and only adds a component when none is found; OnDestroy
		/// clears the cached reference so the next access searches again.
		/// </summary>
		public static ScreenShake instance
		{
			get
			{
				if(_Instance == null)
				{
					_Instance = Camera.main.GetComponent<ScreenShake>();
				}
				if(_Instance == null)
				{
					_Instance = Camera.main.gameObject.AddComponent<ScreenShake>();
				}
				return _Instance;
			}
		}

		/// <summary>
		/// Cached data
		/// All shakes are modified after static positioning
		/// </summary>
		Transform m_PositionReference;
		[SerializeField]
		List<ScreenShakeData> m_ScreenShakes = new List<ScreenShakeData>();

		void Awake()
		{
			// Update overwrites localPosition every frame, so the camera needs a parent to hold
			// its real position; without one, a container is made at the camera's position.
			m_PositionReference = transform.parent;
			if(!m_PositionReference)
			{
				m_PositionReference = new GameObject("Camera Container").transform;

				m_PositionReference.position = transform.position;
				transform.parent = m_PositionReference;
			}
		}

		void OnDestroy()
		{
			_Instance = null;
		}

		/// <summary>
		/// Add combat event
		/// </summary>
		public void AddShake(ScreenShakeData newScreenShake)
		{
			// The class does not override Equals, so the same object added twice is ignored, while
			// a Clone counts as a separate shake.
			if(m_ScreenShakes.Contains(newScreenShake))
			{
				return;
			}

			m_ScreenShakes.Add(newScreenShake);
			newScreenShake.initialIntensity = newScreenShake.intensity;
			if(newScreenShake.duration > 0)
			{
				newScreenShake.initialTime = newScreenShake.duration;
			}
			if(newScreenShake.type == ShakeType.Wobble)
			{
				newScreenShake.currentWobble = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
			}
		}
		public void StopAllScreenShake(float stopTime)
		{
			if(stopTime == 0f)
			{
				m_ScreenShakes.Clear();
				return;
			}
			for(int i = 0; i < m_ScreenShakes.Count; ++i)
			{
				// Entries ending sooner than stopTime, endless ones included, are made to end at
				// stopTime; longer ones keep their length and only start decaying.
				if(m_ScreenShakes[i].duration < stopTime)
				{
					if(m_ScreenShakes[i].decay && m_ScreenShakes[i].duration > 0)
					{
						// Scaled by the remaining duration before it becomes stopTime, so the
						// remaining/initial ratio, and with it the intensity, carries on unchanged.
						m_ScreenShakes[i].initialTime = stopTime * m_ScreenShakes[i].initialTime / m_ScreenShakes[i].duration;
					}
					else
					{
						// initialTime equal to duration gives a ratio of 1, so the fade starts at
						// full initialIntensity.
						m_ScreenShakes[i].initialTime = stopTime;
					}
					m_ScreenShakes[i].duration = stopTime;
				}
				m_ScreenShakes[i].decay = true;
			}
		}

		/// <summary>
		/// Camera movement
		/// </summary>
		void Update()
		{
			/// No shake without a position reference
			if(!m_PositionReference)
			{
				return;
			}

			/// Sum shake Vectors, independent of time
			Vector2 shake = Vector2.zero;
			// The index only advances when the entry stays; after RemoveAt, the next entry slides
			// into slot i.
			for(int i = 0; i < m_ScreenShakes.Count;)
			{
				switch(m_ScreenShakes[i].type)
				{
				case ShakeType.Horizontal:
					// Waves use realtimeSinceStartup, so they keep moving when timeScale is 0,
					// while the countdown below uses the scaled deltaTime.
					shake.x += Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity;
					break;
				case ShakeType.Vertical:
					shake.y += Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity;
					break;
				case ShakeType.IsometricXAxis:
					shake.x += Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity * _Cos30;
					shake.y += Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity * _Sin30;
					break;
				case ShakeType.IsometricYAxis:
					shake.x -= Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity * _Cos30;
					shake.y += Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity * _Sin30;
					break;
				case ShakeType.Circular:
					shake.x += Mathf.Sin(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity;
					shake.y += Mathf.Cos(Time.realtimeSinceStartup * m_ScreenShakes[i].speed) * m_ScreenShakes[i].intensity;
					break;
				case ShakeType.Wobble:
					// The angle steps randomly by up to speed * PI/4 radians, and a vector of
					// length intensity at that angle is added to the stored offset, so the offset
					// wanders instead of circling zero.
					m_ScreenShakes[i].currentWobble += UnityEngine.Random.Range(-m_ScreenShakes[i].speed, m_ScreenShakes[i].speed) * Mathf.PI / 4;
					Vector2 wobble = m_ScreenShakes[i].currentOffset;
					wobble.x += Mathf.Sin(m_ScreenShakes[i].currentWobble) * m_ScreenShakes[i].intensity;
					wobble.y += Mathf.Cos(m_ScreenShakes[i].currentWobble) * m_ScreenShakes[i].intensity;
					m_ScreenShakes[i].currentOffset = wobble;
					shake += m_ScreenShakes[i].currentOffset;
					break;
				default:
					break;
				}

				if(m_ScreenShakes[i].duration > 0)
				{
					m_ScreenShakes[i].duration -= Time.deltaTime;
					if(m_ScreenShakes[i].decay)
					{
						// Example: initialIntensity 2, initialTime 1, remaining 0.5 and
						// decayExponent 2 give 2 * 0.5^2 = 0.5.
						m_ScreenShakes[i].intensity = Mathf.Lerp(0f, m_ScreenShakes[i].initialIntensity, Mathf.Pow(m_ScreenShakes[i].duration / m_ScreenShakes[i].initialTime, m_ScreenShakes[i].decayExponent));
					}
					if(m_ScreenShakes[i].duration <= 0)
					{
						// Restores the starting values before removal so the same data object can
						// be added again.
						m_ScreenShakes[i].Reset();
						m_ScreenShakes.RemoveAt(i);
					}
					else
					{
						++i;
					}
				}
				else
				{
					++i;
				}
			}

			/// Calculate change to camera position
			transform.localPosition = shake;

			/// Snap position to pixel
			CameraUtility.Snap(transform);
		}
	}
}
