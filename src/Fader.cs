/*
 * Drives a full-screen overlay `Image` plus two scene-title texts. These fade the screen to and
 * from the base color and show a title card. The field `m_CurrentFade` serializes the timed fades:
 * each coroutine waits until it is `None`, then claims it. Timed fades call
 * `Inputs.BlockInteraction(this)` when they start. Only the paths that clear the overlay, plus
 * `ForceReset` and `OnDestroy`, call the matching unblock. `OnFadeOutEnd` fires when the overlay
 * has become transparent, and `OnFadeInEnd` fires when it has become opaque.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Echoes
{
	public class Fader : MonoBehaviour 
	{
		public event System.Action OnFadeOutEnd, OnFadeInEnd;

		public const float _BaseFadeTime = 2;
		/// <summary>
		/// White with zero alpha, used as a lerp endpoint so the texts change only in alpha.
		/// </summary>
		static Color _Clear = new Color(1,1,1,0);
		
		enum FadeState
		{
			None, TextFadeIn, BlackFadeOut, BlackFadeIn
		}

		Color m_BaseColor = Color.black;
		FadeState m_CurrentFade = FadeState.None;
		
		[SerializeField]
		Image m_Overlay;
		[SerializeField]
		Text m_SceneNameText;
		[SerializeField]
		Text m_SceneLocationText;
		[SerializeField]
		Text m_TextFix;
		
		static Fader _Instance = null;
		public static Fader instance
		{
			get
			{
				// Finds a `Fader` in the scene on first use and caches it until `OnDestroy` clears
				// the cache.
				return _Instance ?? (_Instance = FindObjectOfType<Fader>());
			}
		}
		public bool idle
		{
			get
			{
				return m_CurrentFade == FadeState.None;
			}
		}
		
		void Awake()
		{
			// The overlay starts opaque in the base color, black by default, so the scene begins
			// covered.
			m_Overlay.color = m_BaseColor;
		}
		
		void OnDestroy()
		{
			// Releases the interaction block here, because stopping the coroutines would otherwise
			// leave it in place.
			Inputs.UnblockInteraction(this);
			StopAllCoroutines();
			_Instance = null;
		}

		/// <summary>
		/// Read only when a fade begins, so it affects later fades, not the one already running.
		/// </summary>
		public void SetColor(Color c)
		{
			m_BaseColor = c;
		}

		public void ForceReset()
		{
			StopAllCoroutines();
			Inputs.UnblockInteraction(this);
			SetColor(Color.black);
			m_Overlay.color = Color.clear;
			m_TextFix.color = m_Overlay.color;
			m_SceneLocationText.color = _Clear;
			m_SceneNameText.color = _Clear;
			m_CurrentFade = FadeState.None;
		}
		
		//Decreases overlay alpha until it becomes fully transparent
		public void FadeSceneIn(float time = _BaseFadeTime) 
		{
			// With zero time, the end state is applied in this frame instead of queueing behind a
			// running fade, and the state is set to `None` directly.
			if(time == 0)
			{
				Color c = m_Overlay.color;
				c.a = 0;
				m_Overlay.color = c;
				m_TextFix.color = m_Overlay.color;
				m_Overlay.enabled = false;
				m_SceneNameText.enabled = false;
				m_SceneLocationText.enabled = false;
				m_CurrentFade = FadeState.None;
				Inputs.UnblockInteraction(this);
				if(OnFadeOutEnd != null)
				{
					OnFadeOutEnd();
				}
				return;
			}

			StartCoroutine(FadeIn(time)); 
		}
		/// <summary>
		/// `Color.Lerp(end, start, currentTime / time)` runs alpha from 1 down to 0. With time 2,
		/// after 0.5 s the ratio is 0.75 and alpha is 0.75. `Color.Lerp` clamps the ratio, so the
		/// final frame, where the ratio goes negative, lands on exactly 0.
		/// </summary>
		IEnumerator FadeIn(float time = _BaseFadeTime)
		{
			while(m_CurrentFade != FadeState.None)
			{
				yield return null;
			}
			Inputs.BlockInteraction(this);
			m_CurrentFade = FadeState.BlackFadeOut;
			
			Color startColor = m_BaseColor;
			Color endColor = m_BaseColor;
			startColor.a = 1;
			endColor.a = 0;
			m_Overlay.enabled = true;
			
			float currentTime = time;
			while(currentTime > 0)
			{
				currentTime -= Time.deltaTime;
				m_Overlay.color = Color.Lerp(endColor, startColor, currentTime / time);
				m_TextFix.color = m_Overlay.color;
				yield return null;
			}
			
			// After the fade the overlay and both texts are disabled, and the interaction block is
			// released.
			m_Overlay.enabled = false;
			m_SceneNameText.enabled = false;
			m_SceneLocationText.enabled = false;
			m_CurrentFade = FadeState.None;
			Inputs.UnblockInteraction(this);
			if(OnFadeOutEnd != null)
			{
				OnFadeOutEnd();
			}
		}
		
		//Increases overlay alpha to black
		public void FadeSceneOut(float time = _BaseFadeTime) 
		{
			// The instant path does not touch the interaction block.
			if(time == 0)
			{
				Color c = m_Overlay.color;
				c.a = 1;
				m_Overlay.color = c;
				m_TextFix.color = m_Overlay.color;
				m_Overlay.enabled = true;
				m_SceneNameText.enabled = false;
				m_SceneLocationText.enabled = false;
				m_CurrentFade = FadeState.None;
				if(OnFadeInEnd != null)
				{
					OnFadeInEnd();
				}
				return;
			}

			StartCoroutine(FadeOut(time)); 
		}
		/// <summary>
		/// Mirrors `FadeIn` with alpha running from 0 up to 1. The overlay stays enabled, and the
		/// interaction block taken here is left in place at the end.
		/// </summary>
		IEnumerator FadeOut(float time = _BaseFadeTime)
		{
			while(m_CurrentFade != FadeState.None)
			{
				yield return null;
			}
			Inputs.BlockInteraction(this);
			m_Overlay.enabled = true;
			m_CurrentFade = FadeState.BlackFadeIn;
			
			Color startColor = m_BaseColor;
			Color endColor = m_BaseColor;
			startColor.a = 0;
			endColor.a = 1;
			
			float currentTime = time;
			while(currentTime > 0)
			{
				currentTime -= Time.deltaTime;
				m_Overlay.color = Color.Lerp(endColor, startColor, currentTime / time);
				m_TextFix.color = m_Overlay.color;
				yield return null;
			}
			
			m_SceneNameText.enabled = false;
			m_SceneLocationText.enabled = false;
			m_CurrentFade = FadeState.None;
			if(OnFadeInEnd != null)
			{
				OnFadeInEnd();
			}
		}
		
		/// <summary>
		/// Null arguments keep whatever title and location text was set before.
		/// </summary>
		public void FadeInWithText(float textFadeTime = _BaseFadeTime, string title = null, string location = null) 
		{
			if(title != null)
			{
				m_SceneNameText.text = title;
			}
			if(location != null)
			{
				m_SceneLocationText.text = location;
			}
			StartCoroutine(TextFadeIn(textFadeTime)); 
		}
		/// <summary>
		/// Covers the screen in the base color, then fades both texts in parallel. With a
		/// `textFadeTime` of 1, the texts fade in over 0–1 s, hold until 2 s (`_BaseFadeTime` × 1),
		/// and fade out over 2–3 s. The overlay is left opaque and the interaction block in place.
		/// </summary>
		IEnumerator TextFadeIn(float textFadeTime)
		{
			while(m_CurrentFade != FadeState.None)
			{
				yield return null;
			}
			Inputs.BlockInteraction(this);
			m_CurrentFade = FadeState.TextFadeIn;
			m_Overlay.enabled = true;
			m_Overlay.color = m_BaseColor;
			m_TextFix.color = m_Overlay.color;
			m_SceneNameText.enabled = true;
			m_SceneNameText.color = _Clear;
			m_SceneLocationText.enabled = true;
			m_SceneLocationText.color = _Clear;
			StartCoroutine(FadeInText(m_SceneNameText, textFadeTime));
			StartCoroutine(FadeInText(m_SceneLocationText, textFadeTime));
			yield return new WaitForSeconds(_BaseFadeTime * textFadeTime);
			StartCoroutine(FadeOutText(m_SceneNameText, textFadeTime));
			StartCoroutine(FadeOutText(m_SceneLocationText, textFadeTime));
			yield return new WaitForSeconds(textFadeTime);
			m_SceneNameText.enabled = false;
			m_SceneLocationText.enabled = false;
			m_CurrentFade = FadeState.None;
		}
		
		public void FadeSceneOutThenIn(float holdTime = 0, float fadeTime = _BaseFadeTime)
		{
			StartCoroutine(FadeOutThenIn(holdTime, fadeTime));
		}
		
		/// <summary>
		/// `StartCoroutine` runs `FadeOut` up to its first yield. Because the state is already
		/// `None`, `FadeOut` claims `BlackFadeIn` before returning, so the second wait loop really
		/// waits for that fade to finish.
		/// </summary>
		IEnumerator FadeOutThenIn(float holdTime = 0, float fadeTime = _BaseFadeTime)
		{
			while(m_CurrentFade != FadeState.None)
			{
				yield return null;
			}
			StartCoroutine(FadeOut(fadeTime));
			while(m_CurrentFade != FadeState.None)
			{
				yield return null;
			}

			if(holdTime > 0)
			{
				yield return new WaitForSeconds(holdTime);
			}
			StartCoroutine(FadeIn(fadeTime));
		}
		
		IEnumerator FadeInText(Graphic text, float fadeTime)
		{
			text.enabled = true;
			float time = fadeTime;
			while(time > 0)
			{
				time -= Time.deltaTime;
				// The arguments are reversed against the ratio, which runs from 1 to 0, so alpha
				// rises from 0 to 1. `FadeOutText` does the opposite and then disables the text.
				text.color = Color.Lerp(Color.white, _Clear, time / fadeTime);
				yield return null;
			}
		}
		
		IEnumerator FadeOutText(Graphic text, float fadeTime)
		{
			float time = fadeTime;
			while(time > 0)
			{
				time -= Time.deltaTime;
				text.color = Color.Lerp(_Clear, Color.white, time / fadeTime);
				yield return null;
			}
			text.enabled = false;
		}
	}
}
