/*
 * Drags a handle along one axis of its parent while the left button is held, clamping its local
 * position to m_Range and reporting a 0..1 fraction through OnSlide. A drag starts only when the
 * press lands on the slider's band and ends on release. Input is ignored while a
 * TransparencyButton blocker at this layer or higher is active, or when the range is empty.
 * SetValue moves the handle from a fraction without raising OnSlide.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
	public class ScreenSpaceSlider : MonoBehaviour
	{
		public event Action<float> OnSlide;

        private Image m_Image;

		private bool m_Dragging = false;

		[SerializeField]
		private bool m_Horizontal = true; //If this is set to false, slider is set up vertically

		[SerializeField]
		private Vector2 m_Range = Vector2.zero;

		[SerializeField]
		private TransparencyButton.Layer m_Layer = TransparencyButton.Layer.OptionsMenuLayer;

		private void Awake()
        {
            m_Image = GetComponent<Image>();
        }

        private void Update()
		{
            // Equal range ends would divide by zero at the fraction step, so sliding is disabled.
            if (TransparencyButton.highestBlockedLayer >= m_Layer || m_Range.y == m_Range.x)
				return;

            if (Inputs.KeyDown(Inputs.Key.LeftClick) && TransparencyCheck())
            {
                m_Dragging = true;
            }

			if (Inputs.KeyUp(Inputs.Key.LeftClick))
			{
				m_Dragging = false;
			}

            if (m_Dragging)
            {
                Vector3 position = transform.localPosition;

                float setValue;

                if (m_Horizontal)
                {
                    // This is the mouse offset from the parent's screen point, scaled to a
                    // 1920-wide reference, so on a 960-wide screen 100 pixels becomes 200 units.
                    setValue = (Input.mousePosition.x - Camera.main.WorldToScreenPoint(transform.parent.position).x) * 1920f / Screen.width;

                    position.x = Mathf.Clamp(setValue, m_Range.x, m_Range.y);
                }
                else
                {
                    setValue = (Input.mousePosition.y - Camera.main.WorldToScreenPoint(transform.parent.position).y) * 1080f / Screen.height;

                    position.y = Mathf.Clamp(setValue, m_Range.x, m_Range.y);
                }

                transform.localPosition = position;

                // With range (-100, 100) and setValue 50, this gives 0.75, and the clamp holds
                // mouse positions past either end at 0 or 1.
                setValue = Mathf.Clamp01((setValue - m_Range.x) / (m_Range.y - m_Range.x));

				if (OnSlide != null)
					OnSlide(setValue);
            }
		}

		public void SetValue(float newValue)
		{
			newValue = Mathf.Clamp01(newValue);

			// This is the inverse of the Update mapping, so 0.25 on range (-100, 100) places the
			// handle at -50.
			newValue = newValue * (m_Range.y - m_Range.x) + m_Range.x;

			Vector3 position = transform.localPosition;

			if (m_Horizontal)
			{
				position.x = newValue;
			}
			else
			{
				position.y = newValue;
			}

			transform.localPosition = position;
		}

		private bool TransparencyCheck()
		{
			if (!isActiveAndEnabled || !m_Image.isActiveAndEnabled)
				return false;

			float posX = Input.mousePosition.x - Camera.main.WorldToScreenPoint(transform.position).x;

			float posY = Input.mousePosition.y - Camera.main.WorldToScreenPoint(transform.position).y;

			float checkPos;

			if (m_Horizontal)
			{
				checkPos = (Input.mousePosition.x - Camera.main.WorldToScreenPoint(transform.parent.position).x) * 1920f / Screen.width;
			}
			else
			{
				checkPos = (Input.mousePosition.y - Camera.main.WorldToScreenPoint(transform.parent.position).y) * 1080f / Screen.height;
			}

			//Scaled down or up to account for sprite scaling considerations
			posX /= transform.localScale.x;

			posY /= transform.localScale.y;

			//Normalize the scale
			posX *= 1920f / Screen.width;

			posY *= 1080f / Screen.height;

			//The pivot should denote where the origin is in the rect
			posX += (transform as RectTransform).pivot.x * m_Image.sprite.rect.width;

			posY += (transform as RectTransform).pivot.y * m_Image.sprite.rect.height;

			// When horizontal, the mouse must lie within the sprite's height and its
			// parent-relative x within m_Range, so a press anywhere along the track, not just on
			// the handle, starts a drag.
			if (m_Horizontal && posY >= 0f && posY <= m_Image.sprite.rect.height && m_Range.x <= checkPos && m_Range.y >= checkPos)
				return true;

			if (!m_Horizontal && posX >= 0f && posX <= m_Image.sprite.rect.width && m_Range.x <= checkPos && m_Range.y >= checkPos)
				return true;

			return false;
		}
	}
}
