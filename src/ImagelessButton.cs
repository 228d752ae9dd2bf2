namespace Echoes
{
	/// <summary>
	/// Hit test uses only the RectTransform bounds, with no sprite alpha, so it works on a Text
	/// that has no Image.
	/// </summary>
	[UnityEngine.RequireComponent(typeof(UnityEngine.UI.Text))]
	public class ImagelessButton : TransparencyButton
	{
		private UnityEngine.UI.Text m_Text;

		[UnityEngine.SerializeField]
		private UnityEngine.RectTransform m_Mask;

		[UnityEngine.SerializeField]
		private bool m_MaskInternal = true; //Is the button active inside or outside the mask

		public UnityEngine.UI.Text text
        {
            get
            {
                return m_Text ?? (m_Text = GetComponent<UnityEngine.UI.Text>());
            }
        }

        protected override bool TransparencyCheck()
		{
			if (!isActiveAndEnabled)
				return false;

			// The offset from the pivot in screen pixels is divided by local scale and mapped onto
			// a 1920x1080 reference before it is compared with rect sizes. For example, a 200 px
			// offset on a 3840-wide screen at scale 1 becomes 100.
			float posX = UnityEngine.Input.mousePosition.x - UnityEngine.Camera.main.WorldToScreenPoint(transform.position).x;

			float posY = UnityEngine.Input.mousePosition.y - UnityEngine.Camera.main.WorldToScreenPoint(transform.position).y;

			//Scaled down or up to account for sprite scaling considerations
			posX /= transform.localScale.x;

			posY /= transform.localScale.y;

			//Normalize the scale
			posX *= 1920f / UnityEngine.Screen.width;

			posY *= 1080f / UnityEngine.Screen.height;

			//The pivot should denote where the origin is in the rect
			posX += (transform as UnityEngine.RectTransform).pivot.x * (transform as UnityEngine.RectTransform).rect.width;

			posY += (transform as UnityEngine.RectTransform).pivot.y * (transform as UnityEngine.RectTransform).rect.height;

			if (m_Mask)
			{
				float maskPosX = UnityEngine.Input.mousePosition.x - UnityEngine.Camera.main.WorldToScreenPoint(m_Mask.position).x;

				float maskPosY = UnityEngine.Input.mousePosition.y - UnityEngine.Camera.main.WorldToScreenPoint(m_Mask.position).y;

				maskPosX /= m_Mask.localScale.x;

				maskPosY /= m_Mask.localScale.y;

				maskPosX *= 1920f / UnityEngine.Screen.width;

				maskPosY *= 1080f / UnityEngine.Screen.height;

				maskPosX += m_Mask.pivot.x * m_Mask.rect.width;

				maskPosY += m_Mask.pivot.y * m_Mask.rect.height;

				//If the mask is active, and the mouse isn't inside the mask,
				bool inMask = (maskPosX >= 0f) && (maskPosX <= m_Mask.rect.width) && (maskPosY >= 0f) && (maskPosY <= m_Mask.rect.height);

				// With m_MaskInternal true the button responds only inside the mask, and with it
				// false only outside. Points on the mask edge count as inside.
				if (inMask != m_MaskInternal)
					return false;
            }

			// The rect edges are inclusive.
			if (posX < 0f || posX > (transform as UnityEngine.RectTransform).rect.width || posY < 0f || posY > (transform as UnityEngine.RectTransform).rect.height)
				return false;

			return true;
		}
	}
}
