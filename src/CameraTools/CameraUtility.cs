/*
 * Stateless camera helpers: cosine easing between values, pan durations derived from distance,
 * rounding to two decimals, and the main camera's size relative to 5.4.
 */
using UnityEngine;

namespace Echoes.CameraTools
{
    public static class CameraUtility
    {
        const float _MinimumPanTime = 0.75f;
        const float _MediumPanThreshold = 5.4f;
        const float _MediumPanSpeed = 0.125f;

        const float _LongPanThreshold = 10.8f;
        const float _SpeedCoefficient = 10;
        const float _LongPanSpeed = 0.03f;
        const float _MinSize = 5.4f;

        /// <summary>
        /// Cosine ease-in-out: ratio 0 gives start, 0.5 gives the midpoint, 1 gives finish, and
        /// ratios outside 0 to 1 are clamped.
        /// </summary>
        public static float Serp(float start, float finish, float ratio)
		{
			ratio = System.Math.Max(0f, System.Math.Min(1f, ratio));
			return start + (finish - start) * (1 + (float)System.Math.Cos((1 + ratio) * System.Math.PI)) / 2;
		}

        public static Vector2 Serp(Vector2 start, Vector2 finish, float ratio)
		{
			ratio = System.Math.Max(0f, System.Math.Min(1f, ratio));
			Vector2 pos = new Vector2();
			pos.x = Serp(start.x, finish.x, ratio);
			pos.y = Serp(start.y, finish.y, ratio);

			return pos;
		}

        /// <summary>
        /// Pans up to 5.4 units take 0.75 s; the next 10.8 units add 0.125 s each, reaching 2.1 s
        /// at 16.2, and beyond that each unit adds 0.03 s, so 20 units gives about 2.21 s.
        /// </summary>
        public static float DynamicPanTime(Vector2 origin, Vector2 target)
		{
			float time = _MinimumPanTime;
			float distance = Vector2.Distance(target, origin);

            if (distance > _MediumPanThreshold)
			{
                distance -= _MediumPanThreshold;

				if (distance > _LongPanThreshold)
				{
					distance -= _LongPanThreshold;
					time += 1.35f;
					time += distance * _LongPanSpeed;
				}
				else
				{
                    time += distance * _MediumPanSpeed;
				}
			}

			return time;
		}

        public static float DynamicPanTimeSimple(Vector2 origin, Vector2 target)
        {
            // Distance over 10 with a floor of 0.75, so 12 units take 1.2 s.
            return Mathf.Max(_MinimumPanTime, Vector2.Distance(target, origin) / _SpeedCoefficient);
        }

        public static Vector2 Round(Vector2 position)
		{
			return new Vector2((float)System.Math.Round(position.x, 2), (float)System.Math.Round(position.y, 2));
		}

        public static void Snap(Transform target)
        {
            // The z coordinate is kept unchanged.
            target.position = new Vector3((float)System.Math.Round(target.position.x, 2), (float)System.Math.Round(target.position.y, 2), target.position.z);
        }

        public static float sizeRatio
        {
            get
            {
                // An orthographic size of 10.8 gives 2.
                return Camera.main.orthographicSize / _MinSize;
            }
        }
    }
}
