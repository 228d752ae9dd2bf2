/*
 * Fades every listed sprite and UI graphic from a start color to a finish color over m_FadeTime,
 * with the progress raised to m_Exponent to shape the curve. Start can snap them all to the start
 * color beforehand. Activate runs the fade coroutine, then either finishes at once or lets the
 * coroutine call Finish when the fade completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Echoes.Triggers;
using UnityEngine.UI;

namespace Echoes.Triggers
{
	public class FadeImages : BaseTrigger
	{
		private enum FadeType { Linear, Exponential };
		
		[SerializeField] private float m_FadeTime;
		
		[SerializeField] private Color m_StartColor = Color.white;
		[SerializeField] private Color m_FinishColor = Color.white;
		[SerializeField] private float m_Exponent = 1.0f;

		[SerializeField] private bool m_SetColorOnStart = true;
		[SerializeField] private bool m_HoldForDuration = true;

		[SerializeField, HideInInspector] private List<Graphic> m_GraphicsList = new List<Graphic>();
		[SerializeField, HideInInspector] private List<SpriteRenderer> m_SpritesList = new List<SpriteRenderer>();

		private void Start()
		{
			if(m_SetColorOnStart)
			{
				for(int i = 0; i < m_SpritesList.Count; ++i)
					m_SpritesList[i].color = m_StartColor;
				
				for(int i = 0; i < m_GraphicsList.Count; ++i)
					m_GraphicsList[i].color = m_StartColor;
			}
		}

		public override void Activate()
		{
			// With nothing to fade, the trigger finishes at once so a held sequence is not left
			// waiting.
			if(m_SpritesList.Count + m_GraphicsList.Count == 0)
			{
				Finish();
				return;
			}
               
			StartCoroutine(FadeAll());

			if(!m_HoldForDuration) Finish();
		}

		private IEnumerator FadeAll()
		{
			float time = 0f;

			// Time advances before each sample, so the last frame can push time/m_FadeTime past 1;
			// Color.Lerp clamps t, so colors settle on m_FinishColor. Example: with exponent 2,
			// halfway through gives t = 0.25.
			while(time <= m_FadeTime)
			{
				time += Time.deltaTime;

				for(int i = 0; i < m_SpritesList.Count; ++i)
           			m_SpritesList[i].color = Color.Lerp(m_StartColor, m_FinishColor, Mathf.Pow(time / m_FadeTime, m_Exponent));
				
				for(int i = 0; i < m_GraphicsList.Count; ++i)
           			m_GraphicsList[i].color = Color.Lerp(m_StartColor, m_FinishColor, Mathf.Pow(time / m_FadeTime, m_Exponent));


				yield return null;
			}

			if(m_HoldForDuration)
				Finish();
		}

		private IEnumerator Fade(Graphic graphic)
		{
			float time = 0f;

			while(time <= m_FadeTime)
			{
				time += Time.deltaTime;

           		graphic.color = Color.Lerp(m_StartColor, m_FinishColor, Mathf.Pow(time / m_FadeTime, m_Exponent));

				yield return null;
			}
		}
	}
}
