/*
 * Plays the end credits. It fades in the title and backing images while lowering the soundscape
 * mixer, holds, starts three music sources in sequence and scrolls the credits upward. It then
 * fades to black, resets the objects and fades back. Input is blocked throughout unless the run is
 * skippable; a skippable run can be cut short from Update, which stops the running coroutines and
 * starts a fast fade. m_FadeCoroutine marks a fade in progress so that a second skip does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using Echoes.AudioTools;

namespace Echoes.Triggers {
	public class CreditsSequence : BaseTrigger {
		[SerializeField] private MusicSource m_Music1;
		[SerializeField] private MusicSource m_Music2;
		[SerializeField] private MusicSource m_Music3;
		[SerializeField] private GameObject m_CreditsObject;
		[SerializeField] private Transform m_RollingCredits;
		[SerializeField] private Image m_TitleImage;
		[SerializeField] private Image m_BackingImage;
		[SerializeField] private Image m_FadeOut;

		[SerializeField] private float m_TitleFadeTime = 5f;
		[SerializeField] private float m_TitleHoldTime = 12f;
		/// <summary>
		/// Music 2 starts m_Music1Duration seconds after the scroll begins, and music 3 starts
		/// after both durations added together.
		/// </summary>
		[SerializeField] private float m_Music1Duration = 1f;
		[SerializeField] private float m_Music2Duration = 1f;
		[SerializeField] private float m_MoveDistance;
		[SerializeField] private float m_FadeOutTime = 1f;
		[SerializeField] private float m_FastFadeTime = 0.5f;
		[SerializeField] private bool m_Skippable = false;

		private Vector2 m_StartPosition = Vector2.zero;
		private bool m_Setup = false;

		private Coroutine m_FadeCoroutine;

		public override void Activate(){
			m_CreditsObject.SetActive(true);
			m_FadeOut.gameObject.SetActive(true);
			// The scroll's start position is captured from the credits' localPosition and is used
			// again to restore it after the fade.
			if(!m_Setup){ m_StartPosition = m_RollingCredits.localPosition; }
			StartCoroutine(RunCredits());
		}

		private IEnumerator RunCredits(){
			if(!m_Skippable){ Inputs.BlockInteraction(this); }

			var currentTime = 0f;
			while(currentTime < m_TitleFadeTime){
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(0f, 1f, currentTime / m_TitleFadeTime);

				var color = m_TitleImage.color;
				color.a = alpha;
				m_TitleImage.color = color;
				color = m_BackingImage.color;
				color.a = alpha;
				m_BackingImage.color = color;

				// Soundscape volume falls as the title fades in, for example to 0.5 at half of
				// m_TitleFadeTime.
				ExtendedAudioSource.SetMixerVolume(ExtendedAudioSource.MixerType.Soundscape, 1f - alpha);

				yield return null;
			}

			yield return new WaitForSeconds(m_TitleHoldTime);

			m_Music1.FadeInOverTime(0f);
			StartCoroutine(PlayMusicAfterDelay(m_Music1Duration, m_Music2));
			StartCoroutine(PlayMusicAfterDelay(m_Music1Duration + m_Music2Duration, m_Music3));
			var origin = m_StartPosition;
			var target = m_StartPosition;
			target.y += m_MoveDistance;
			// Scroll speed is fixed at 100 units per second, so a distance of 2000 takes 20
			// seconds.
			var moveTime = m_MoveDistance / 100f;
			currentTime = 0f;
			while(currentTime < moveTime){
				currentTime += Time.deltaTime;
				m_RollingCredits.localPosition = Vector2.Lerp(origin, target, currentTime / moveTime);
				yield return null;
			}

			// Stored so Update can tell a fade is already running and ignore further skips.
			m_FadeCoroutine = StartCoroutine(FadeOut(m_FadeOutTime));
		}

		private IEnumerator FadeOut(float time){
			m_Music1.FadeOutOverTime(time);
			m_Music2.FadeOutOverTime(time);
			m_Music3.FadeOutOverTime(time);
			
			var currentTime = 0f;
			while(currentTime < time){
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(0f, 1f, currentTime / time);

				Color c = m_FadeOut.color;
				c.a = alpha;
				m_FadeOut.color = c;

				yield return null;
			}

			// The reset happens behind the fully opaque overlay, before the overlay fades back
			// out.
			m_RollingCredits.localPosition = m_StartPosition;
			m_CreditsObject.SetActive(false);
			m_TitleImage.color = new Color(1f, 1f, 1f, 0f);
			m_BackingImage.color = Color.clear;

			currentTime = 0f;
			while(currentTime < time){
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(1f, 0f, currentTime / time);

				Color c = m_FadeOut.color;
				c.a = alpha;
				m_FadeOut.color = c;

				// Soundscape volume returns to full as the overlay clears.
				ExtendedAudioSource.SetMixerVolume(ExtendedAudioSource.MixerType.Soundscape, 1f - alpha);

				yield return null;
			}

			// Input is unblocked only when it was blocked, matching the check in RunCredits.
			if(!m_Skippable){ Inputs.UnblockInteraction(this); }
			Finish();
			m_FadeOut.gameObject.SetActive(false);
			m_FadeCoroutine = null;
		}

		private IEnumerator PlayMusicAfterDelay(float delay, MusicSource music){
			yield return new WaitForSeconds(delay);
			music.FadeInOverTime(0f);
		}

		private void Update() {
			if(m_CreditsObject.activeInHierarchy && m_Skippable && 
			  (Inputs.KeyDown(Inputs.Key.Escape, Inputs.Key.LeftClick, Inputs.Key.RightClick)) &&
			  m_FadeCoroutine == null){
				// Stopping all coroutines ends the title fade, the scroll and any pending music
				// starts; music already playing is then faded out by FadeOut.
				StopAllCoroutines();
				m_FadeCoroutine = StartCoroutine(FadeOut(m_FastFadeTime));
			}
		}
	}
}
