/*
 * Shows its Image only while the assigned TransparencyButton is hovered, subscribing in Start and
 * unsubscribing in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{	
	[RequireComponent(typeof(Image))]
	public class ToggleActive : MonoBehaviour
	{
		[SerializeField]
		private TransparencyButton toggler;

		public Image targetImage
		{
			get
			{
				// The lazy lookup lets ToggleImage work even when called before Start or from
				// another object.
				if (m_TargetImage == null)
				{
					m_TargetImage = GetComponent<Image>();
				}

				return m_TargetImage;
			}
		}

		private Image m_TargetImage;

		private void Start()
		{
			if (toggler != null)
			{
				toggler.OnHoverChange += ToggleImage;
			}

		}

		private void OnDestroy()
		{
			if (toggler != null)
			{
				toggler.OnHoverChange -= ToggleImage;
			}
		}

		public void ToggleImage(bool toggleValue)
		{
			targetImage.enabled = toggleValue;
		}

	}
}
