using System;
using Echoes.AudioTools;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
	/// <summary>
	/// Hit test against the sprite's pixel rect, followed by an alpha test: texture alpha times the
	/// Image tint alpha must exceed m_AlphaThreshold.
	/// </summary>
	public class ScreenSpaceButton : TransparencyButton
	{
		[SerializeField]
		private RectTransform m_Mask;

		[SerializeField]
		private bool m_MaskInternal = true; //Is the button active inside or outside the mask

		protected override bool TransparencyCheck()
		{
			if (!isActiveAndEnabled || !m_Image.isActiveAndEnabled)
				return false;

			float posX = Input.mousePosition.x - Camera.main.WorldToScreenPoint(transform.position).x;

			float posY = Input.mousePosition.y - Camera.main.WorldToScreenPoint(transform.position).y;

			//Scaled down or up to account for sprite scaling considerations
			posX /= transform.localScale.x;

			posY /= transform.localScale.y;

			//Normalize the scale
			posX *= 1920f / Screen.width;

			posY *= 1080f / Screen.height;

			//The pivot should denote where the origin is in the rect
			posX += (transform as RectTransform).pivot.x * m_Image.sprite.rect.width;

			posY += (transform as RectTransform).pivot.y * m_Image.sprite.rect.height;

			// This bounds check runs before GetPixel so the sample stays within the sprite's size.
			// GetPixel needs a texture that is readable on the CPU.
			if (posX < 0f || posX > m_Image.sprite.rect.width || posY < 0f || posY > m_Image.sprite.rect.height)
				return false;

			if (m_Mask)
			{
				float maskPosX = Input.mousePosition.x - Camera.main.WorldToScreenPoint(m_Mask.position).x;

				float maskPosY = Input.mousePosition.y - Camera.main.WorldToScreenPoint(m_Mask.position).y;

				maskPosX /= m_Mask.localScale.x;

				maskPosY /= m_Mask.localScale.y;

				maskPosX *= 1920f / Screen.width;

				maskPosY *= 1080f / Screen.height;

				maskPosX += m_Mask.pivot.x * m_Mask.rect.width;

				maskPosY += m_Mask.pivot.y * m_Mask.rect.height;

				//If the mask is active, and the mouse isn't inside the mask,
				bool inMask = (maskPosX >= 0f) && (maskPosX <= m_Mask.rect.width) && (maskPosY >= 0f) && (maskPosY <= m_Mask.rect.height);

				if (inMask != m_MaskInternal)
					return false;
            }

			// Convert.ToInt32 rounds to the nearest integer, half to even. The sprite's rect offset
			// finds its pixels in a shared texture (an atlas or a sheet).
			float alpha = m_Image.sprite.texture.GetPixel(Convert.ToInt32(posX + m_Image.sprite.rect.x), Convert.ToInt32(posY + m_Image.sprite.rect.y)).a * m_Image.color.a;

			if (alpha > m_AlphaThreshold)
				return true;

			return false;
		}
	}
}
