using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
	/// <summary>
	/// Keeps the alpha of this object's images, texts and sprites at a base alpha times the alpha of
	/// a followed unit sprite, so a unit's badge and shadow fade with the unit. Disable it to set
	/// the alpha by hand.
	/// </summary>
	public class TransparencySetter : MonoBehaviour
	{
		[SerializeField]
		SpriteRenderer m_Sprite;
		[SerializeField, Range(0f, 1f)]
		float m_BaseAlpha = 1;

		/// <summary>
		/// The base alpha, before the followed sprite's alpha is applied.
		/// </summary>
		public float alpha
		{
			get { return m_BaseAlpha; }
		}

		public void SetBaseAlpha(float alpha)
		{
			m_BaseAlpha = alpha;
			UpdateAlpha();
		}

		public void SetSprite(SpriteRenderer sprite)
		{
			m_Sprite = sprite;
			UpdateAlpha();
		}

		void LateUpdate()
		{
			UpdateAlpha();
		}

		void UpdateAlpha()
		{
			float a = m_BaseAlpha * (m_Sprite ? m_Sprite.color.a : 1);
			foreach (Graphic graphic in GetComponentsInChildren<Graphic>())
			{
				Color c = graphic.color;
				c.a = a;
				graphic.color = c;
			}
			foreach (SpriteRenderer sprite in GetComponentsInChildren<SpriteRenderer>())
			{
				Color c = sprite.color;
				c.a = a;
				sprite.color = c;
			}
		}
	}
}
