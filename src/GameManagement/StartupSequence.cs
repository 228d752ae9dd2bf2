/*
 * Plays the boot screen from a single persistent object that blocks input from Awake until the
 * overlay has partly faded. BootSequence starts LoadWilds, which preloads asset bundles and loads
 * scene 1 in the background but holds back activation while m_RunningStartup is true. On the first
 * run in a session it fades the logo and text in and out, then the autosave notice; later runs
 * skip these. Once LoadWilds clears m_LoadCoroutine, the overlay fades from black, input is
 * unblocked and the object destroys itself.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace Echoes.GameManagement
{
	public class StartupSequence : MonoBehaviour
	{
		[SerializeField]
		private Graphic m_BootLogo;
		[SerializeField]
		private Graphic m_BootText;
		[SerializeField]
		private Graphic m_Overlay;
		[SerializeField]
		private Graphic m_AutosaveText;
		[SerializeField]
		private Graphic m_AutosaveIcon;
		
		/// <summary>
		/// Holds back scene activation in LoadWilds until the logo and the autosave notice have
		/// faded in.
		/// </summary>
		private bool m_RunningStartup = false;

		private bool m_InProgress;
		/// <summary>
		/// Set to null by LoadWilds once the scene is active; BootSequence polls it.
		/// </summary>
		private Coroutine m_LoadCoroutine;

		[SerializeField]
		private float m_LogoDuration = 3, m_AutoSaveTextDuration = 8, m_FadeDuration = 1, m_FadeInDuration = 3;

		private static StartupSequence _Instance = null;
		/// <summary>
		/// Static, so the logo sequence plays once per session even if another StartupSequence
		/// appears later.
		/// </summary>
		private static bool _StartupHasRun = false;
		/// <summary>
		/// White with zero alpha, so the fades change only transparency.
		/// </summary>
		private static Color _Clear = new Color(1, 1, 1, 0);

		public static bool inProgress
		{
			get
			{
				// True from the start of BootSequence until input is unblocked.
				return _Instance && _Instance.m_InProgress;
			}
		}

		private void Awake()
		{
			if(_Instance == null)
			{
				_Instance = this;
			}
			else if(_Instance != this)
			{
				Destroy(gameObject);
				return;
			}

			Inputs.BlockInteraction(this);

			// Kept across the scene load so the overlay and coroutines outlive the switch to scene
			// 1.
			DontDestroyOnLoad(gameObject);

			// Starts fully black so nothing behind it shows before the fade.
			m_Overlay.color = Color.black;
		}

		private void OnDestroy()
		{
			if(_Instance == this) _Instance = null;
		}

		private void Start()
		{
			StartCoroutine(BootSequence());
		}

		private IEnumerator BootSequence()
		{
			m_InProgress = true;
			m_RunningStartup = true;

			yield return new WaitForSeconds(0.1f);

			m_LoadCoroutine = StartCoroutine(LoadWilds());

			float currentTime = 0;

			if(!_StartupHasRun)
			{
				GetComponent<AudioSource>().Play();

				while(currentTime < m_FadeDuration)
				{
					currentTime += Time.deltaTime;

					m_BootLogo.color = Color.Lerp(_Clear, Color.white, currentTime / m_FadeDuration);
					m_BootText.color = Color.Lerp(_Clear, Color.white, currentTime / m_FadeDuration);
					
					yield return null;
				}

				yield return new WaitForSeconds(m_LogoDuration);
				
				currentTime = 0;
				
				while(currentTime < m_FadeDuration)
				{
					currentTime += Time.deltaTime;
					
					m_BootLogo.color = Color.Lerp(Color.white, _Clear,  currentTime / m_FadeDuration);
					m_BootText.color = Color.Lerp(Color.white, _Clear,  currentTime / m_FadeDuration);

					yield return null;
				}

				yield return new WaitForSeconds(1);

				SaveLoadIcons.instance.PlayLoadingAudio();
				
				currentTime = 0;
				
				while(currentTime < m_FadeDuration)
				{
					currentTime += Time.deltaTime;
					
					m_AutosaveIcon.color = Color.Lerp(_Clear, Color.white, currentTime / m_FadeDuration);
					m_AutosaveText.color = Color.Lerp(_Clear, Color.white,  currentTime / m_FadeDuration);
					
					yield return null;
				}
				
				// Clearing this lets LoadWilds activate scene 1 while the autosave notice is still
				// on screen.
				m_RunningStartup = false;
				
				yield return new WaitForSeconds(m_AutoSaveTextDuration);
				
				currentTime = 0;
				
				while(currentTime < m_FadeDuration)
				{
					currentTime += Time.deltaTime;
					
					m_AutosaveIcon.color = Color.Lerp(Color.white, _Clear, currentTime / m_FadeDuration);
					m_AutosaveText.color = Color.Lerp(Color.white, _Clear, currentTime / m_FadeDuration);
					
					yield return null;
				}
			}
			else m_RunningStartup = false;

			_StartupHasRun = true;

			// The loading icon appears only if the scene is still loading after the intro.
			if(m_LoadCoroutine != null) SaveLoadIcons.instance.ShowLoadingIcon();
			
			while(m_LoadCoroutine != null)
			{
				yield return null;
			}

			if(StartupMenu.instance) StartupMenu.instance.FadeIn();

			currentTime = 0;
			// Input is unblocked after m_FadeDuration seconds while the lerp runs over
			// m_FadeInDuration; with defaults 1 and 3 the overlay is a third faded at that point,
			// and the next loop finishes the rest.
			while(currentTime < m_FadeDuration)
			{
				currentTime += Time.deltaTime;
				
				m_Overlay.color = Color.Lerp(Color.black, Color.clear, currentTime / m_FadeInDuration);
				
				yield return null;
			}
			Inputs.UnblockInteraction(this);
			m_InProgress = false;

			while(currentTime < m_FadeInDuration)
			{
				currentTime += Time.deltaTime;
				
				m_Overlay.color = Color.Lerp(Color.black, Color.clear, currentTime / m_FadeInDuration);
				
				yield return null;
			}

			Destroy(gameObject);
		}

		private IEnumerator LoadWilds()
		{
			yield return StartCoroutine(AssetBundleLoader.instance.PreLoadBundles(1));

			AsyncOperation levelLoad = SceneManager.LoadSceneAsync(1);
			levelLoad.allowSceneActivation = false;
			
			// Unity stops async progress at 0.9 while activation is disallowed, so this waits for
			// that point and for the startup flag to clear.
			while(levelLoad.progress < 0.9f || m_RunningStartup)
			{
				yield return null;
			}
			levelLoad.allowSceneActivation = true;
			
			while(!levelLoad.isDone)
			{
				yield return null;
			}

			m_LoadCoroutine = null;
			SaveLoadIcons.instance.HideLoadingScreen();
		}
	}
}
