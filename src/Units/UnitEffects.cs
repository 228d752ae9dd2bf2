using System.Collections;
using UnityEngine;

namespace Echoes.Units
{
	/// <summary>
	/// Tints the unit sprite: greyed while the unit has nothing left to do, and a coloured flash
	/// when an ability powers the unit up. The tint starts from the scene's sprite colour and
	/// leaves the sprite's alpha alone.
	/// </summary>
	public class UnitEffects : MonoBehaviour
	{
		const float _PowerUpTime = 0.5f;
		const float _Desaturation = 0.5f;

		UnitManager m_Unit;
		UnitManager unit { get { return m_Unit ?? (m_Unit = GetComponent<UnitManager>()); } }

		bool m_Saturated = true;
		Coroutine m_PowerUp;

		Color baseColor
		{
			get { return m_Saturated ? SceneSettings.spriteColor : Color.Lerp(SceneSettings.spriteColor, Color.grey, _Desaturation); }
		}

		public void UpdateSaturation(bool saturated)
		{
			m_Saturated = saturated;
			// A running flash fades back to the new colour by itself.
			if (m_PowerUp == null)
			{
				SetColor(baseColor);
			}
		}

		public void PowerUpAnimation(Color color)
		{
			if (m_PowerUp != null)
			{
				StopCoroutine(m_PowerUp);
			}
			m_PowerUp = StartCoroutine(PowerUp(color));
		}

		IEnumerator PowerUp(Color color)
		{
			float time = 0;
			while (time < _PowerUpTime)
			{
				SetColor(Color.Lerp(color, baseColor, time / _PowerUpTime));
				time += Time.deltaTime;
				yield return null;
			}
			SetColor(baseColor);
			m_PowerUp = null;
		}

		void SetColor(Color color)
		{
			color.a = unit.sprite.color.a;
			unit.sprite.color = color;
		}
	}
}
