/*
 * Shows the loading screen or loading icon and the autosave indicator, each fading in and out over
 * 0.15 seconds of scaled time, so fades advance only while Time.timeScale is above zero.
 * ShowLoadingScreen and ShowLoadingIcon set the wanted state and start LoadingScreenFade if it is
 * not already running. That coroutine fades in, waits until HideLoadingScreen sets the state to
 * None, then fades the graphics and loading audio out together. ShowAutosave either starts
 * AutosaveFade or restarts its six-second hold.
 */
using System.Collections;
using Echoes.AudioTools;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes.GameManagement
{
	public class SaveLoadIcons : MonoBehaviour {
		/// <summary>
		/// None means hide. The other two choose whether only the icon graphics or the full-screen
		/// graphics are faded.
		/// </summary>
		private enum LoadingState {None, IconOnly, IconAndScreen}

		private const float _FadeInTime = 0.15f, _AutosaveTime = 6f;

		[SerializeField] private GameObject m_LoadingScreenParent = null,
											m_AutosaveParent = null;

		[SerializeField] private Graphic[] m_LoadingScreenGraphics = new Graphic[] { },
											m_LoadingIconGraphics = new Graphic[] { },
											m_AutosaveGraphics = new Graphic[] { };

		[SerializeField] private AudioSource2D m_LoadingAudio = null;

		private LoadingState m_LoadingState = LoadingState.None;
		private Coroutine m_LoadingCoroutine = null,
						m_SaveCoroutine = null;

		private float m_CurrentAutosaveTime = 0f;

		private static SaveLoadIcons _Instance = null;
		public static SaveLoadIcons instance {
			get { return _Instance ?? (_Instance = FindObjectOfType<SaveLoadIcons>()); }
		}

		private void Awake() {
			// A duplicate removes only this component, not its GameObject, and returns before
			// hiding anything.
			if(!_Instance) { _Instance = this; }
			else if (_Instance != this) {Destroy(this); return; }

			m_LoadingScreenParent.SetActive(false);
			m_AutosaveParent.SetActive(false);
		}

		public void PlayLoadingAudio() {
			// Skipped when the audio is already playing, so a repeated call does not restart the
			// sound or its fade.
			if (!m_LoadingAudio.isPlaying) {
				m_LoadingAudio.volume = 0f;
				m_LoadingAudio.Play();
				StartCoroutine(FadeLoadingAudio());
			}
		}

		private IEnumerator FadeLoadingAudio() {
			float time = 0f;

			while (time < _FadeInTime) {
				time += Time.deltaTime;

				// Lerp clamps its factor, so the volume ends at exactly 1 when time overshoots.
				// With deltaTime 0.1, the steps give about 0.67 and then 1.
				m_LoadingAudio.volume = Mathf.Lerp(0f, 1f, time / _FadeInTime);

				yield return null;
			}
		}

		public void ShowLoadingScreen() {
			m_LoadingState = LoadingState.IconAndScreen;
			// While the coroutine is running, this only changes the state. The graphics set it
			// chose at the start stays the same, but any state other than None keeps it shown.
			if (m_LoadingCoroutine == null) { m_LoadingCoroutine = StartCoroutine(LoadingScreenFade()); }
		}

		public void ShowLoadingIcon() {
			m_LoadingState = LoadingState.IconOnly;
			if (m_LoadingCoroutine == null) { m_LoadingCoroutine = StartCoroutine(LoadingScreenFade()); }
		}

		public void HideLoadingScreen() {
			// The running coroutine sees None on its next frame and starts fading out.
			m_LoadingState = LoadingState.None;
		}

		public void ShowAutosave() {
			// Resetting the counter during the hold gives a full six seconds more.
			if (m_SaveCoroutine == null) { m_SaveCoroutine = StartCoroutine(AutosaveFade()); }
			else { m_CurrentAutosaveTime = 0f; }
		}

		private IEnumerator LoadingScreenFade() {
			m_LoadingScreenParent.SetActive(true);
			PlayLoadingAudio();
			// Chosen once when the coroutine starts: icon graphics for IconOnly, full-screen
			// graphics otherwise.
			Graphic[] graphics = (m_LoadingState == LoadingState.IconOnly) ? m_LoadingIconGraphics : m_LoadingScreenGraphics;

			// Every full-screen graphic starts transparent in both modes, so in icon mode they
			// stay hidden while only the icon graphics fade in below.
			for (int i = 0; i < m_LoadingScreenGraphics.Length; ++i) {
				Color c = m_LoadingScreenGraphics[i].color;
				c.a = 0f;
				m_LoadingScreenGraphics[i].color = c;
			}

			float currentTime = 0f;
			while (currentTime < _FadeInTime) {
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(0f, 1f, currentTime / _FadeInTime);

				for (int i = 0; i < graphics.Length; ++i) {
					Color c = graphics[i].color;
					c.a = alpha;
					graphics[i].color = c;
				}
				yield return null;
			}

			// Holds at full opacity until HideLoadingScreen is called.
			while (m_LoadingState != LoadingState.None) { yield return null; }

			currentTime = 0f;
			while (currentTime < _FadeInTime) {
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(1f, 0f, currentTime / _FadeInTime);

				for (int i = 0; i < graphics.Length; ++i) {
					Color c = graphics[i].color;
					c.a = alpha;
					graphics[i].color = c;
				}

				// The loading audio fades out with the same alpha as the graphics and is then
				// stopped.
				m_LoadingAudio.volume = alpha;

				yield return null;
			}

			m_LoadingAudio.Stop();

			m_LoadingScreenParent.SetActive(false);

			// Cleared last so the next Show call starts a fresh coroutine; a Show that came during
			// the fade-out starts it now.
			m_LoadingCoroutine = null;
			if (m_LoadingState != LoadingState.None) { m_LoadingCoroutine = StartCoroutine(LoadingScreenFade()); }
		}

		private IEnumerator AutosaveFade() {

			m_AutosaveParent.SetActive(true);

			float currentTime = 0f;
			while (currentTime < _FadeInTime) {
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(0f, 1f, currentTime / _FadeInTime);

				for (int i = 0; i < m_AutosaveGraphics.Length; ++i) {
					Color c = m_AutosaveGraphics[i].color;
					c.a = alpha;
					m_AutosaveGraphics[i].color = c;
				}

				yield return null;
			}

			// Set to zero after the fade-in, so a ShowAutosave during the fade-in is overwritten
			// here and the hold still lasts six seconds.
			m_CurrentAutosaveTime = 0f;

			while (m_CurrentAutosaveTime < _AutosaveTime) {
				m_CurrentAutosaveTime += Time.deltaTime;
				yield return null;
			}

			currentTime = 0f;
			while (currentTime < _FadeInTime) {
				currentTime += Time.deltaTime;
				float alpha = Mathf.Lerp(1f, 0f, currentTime / _FadeInTime);

				for (int i = 0; i < m_AutosaveGraphics.Length; ++i) {
					Color c = m_AutosaveGraphics[i].color;
					c.a = alpha;
					m_AutosaveGraphics[i].color = c;
				}
				yield return null;
			}

			m_AutosaveParent.SetActive(false);

			// Cleared before the check below, so that ShowAutosave starts a new coroutine instead
			// of only resetting the counter.
			m_SaveCoroutine = null;
			// A save reported during the fade-out reset the counter, so the indicator shows again.
			if (m_CurrentAutosaveTime < _AutosaveTime) { ShowAutosave(); }
		}
	}
}
