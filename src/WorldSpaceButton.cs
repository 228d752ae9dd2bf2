/*
 * Hit-tests a world-space button against its sprite's pixels. The mouse offset from the button's
 * screen point is converted into sprite pixels and bounds-checked. The texture alpha times the
 * image colour alpha must then exceed m_AlphaThreshold.
 */
using System;
using Echoes.AudioTools;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
	public class WorldSpaceButton : TransparencyButton
	{
		protected override bool TransparencyCheck()
		{
			if (!isActiveAndEnabled || !m_Image.isActiveAndEnabled)
				return false;

			//UI-to-viewport coordinate calculation variable
			float worldSimPerCameraScale = (1080f / Screen.height) / (5.4f / Camera.main.orthographicSize);

			// On a 1080-high screen with orthographic size 5.4 the factor is 1, so the offset is
			// divided only by the lossy scale.
			float posX = (Input.mousePosition.x - Camera.main.WorldToScreenPoint(transform.position).x) / transform.lossyScale.x * worldSimPerCameraScale;

			float posY = (Input.mousePosition.y - Camera.main.WorldToScreenPoint(transform.position).y) / transform.lossyScale.y * worldSimPerCameraScale;

			//The pivot should denote where the origin is in the rect
			posX += (transform as RectTransform).pivot.x * m_Image.sprite.rect.width;

			posY += (transform as RectTransform).pivot.y * m_Image.sprite.rect.height;

			if (posX < 0f || posX > m_Image.sprite.rect.width || posY < 0f || posY > m_Image.sprite.rect.height)
				return false;

			float alpha = m_Image.sprite.texture.GetPixel(Convert.ToInt32(posX), Convert.ToInt32(posY)).a * m_Image.color.a;

			if (alpha > m_AlphaThreshold)
				return true;

			return false;
		}
	}
}
