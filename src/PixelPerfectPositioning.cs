/*
 * Rounds this object's world x and y to two decimals in LateUpdate, which runs after every Update.
 */
using System;
using UnityEngine;

namespace Echoes
{
	public class PixelPerfectPositioning : MonoBehaviour
	{
		void LateUpdate()
		{
			Vector3 position = transform.position;
			position.x = (float)Math.Round(position.x, 2);
			position.y = (float)Math.Round(position.y, 2);
			transform.position = position;
		}
	}
}
