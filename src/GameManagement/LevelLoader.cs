using System;
using System.Collections;
using Echoes.Triggers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Echoes.GameManagement {
	public class LevelLoader : MonoBehaviour {

		#region Singleton

		/// <summary>
		/// Shared level loader instance.
		/// </summary>
		private static LevelLoader _Instance = null;

		/// <summary>
		/// Shared level loader instance.
		/// </summary>
		public static LevelLoader instance { get { return _Instance; } }
		#endregion

		#region Events
		/// <summary>
		/// Callback for when the level successfully completes loading.
		/// </summary>
		public static event Action<int> OnLoadLevel = delegate { };

		/// <summary>
		/// Callback for when a level's load first begins, active even when blocked.
		/// </summary>
		public static event Action<int> OnStartLoadLevel = delegate { };
		#endregion

		#region Members
		/// <summary>
		/// Index of the next level to be loaded.
		/// </summary>
		private int m_LoadedLevel;

		/// <summary>
		/// Currently active loading process.
		/// </summary>
		private Coroutine m_LevelLoading;

		/// <summary>
		/// Whether activation of the loaded level is held back.
		/// </summary>
		private bool m_BlockAdvance;

		/// <summary>
		/// Whether the level load is currently in progress.
		/// </summary>
		private bool m_LoadingInProgress;

		/// <summary>
		/// Decide whether to start preloading or not.
		/// </summary>
		private bool m_PreloadBundles;
		#endregion

		#region Properties
		/// <summary>
		/// Returns whether the level is currently in the process of loading or not.
		/// </summary>
		public bool loading {
			get { return m_LoadingInProgress; }
		}
		#endregion

		#region Mono
		private void Awake () {
			if (!_Instance)
				_Instance = this;
			else if (_Instance != this) {
				Destroy (gameObject);
				return;
			}
			DontDestroyOnLoad (gameObject);
			// After a trigger sequence ends, PreloadNextLevel runs before AdvanceToLoadedLevel, so
			// the advance takes over a load that has just started.
			BeginLevelLoad.AllowLevelLoad += PreloadNextLevel;
			SceneTriggerManager.OnEndTriggers += PreloadNextLevel;
			SceneTriggerManager.OnEndTriggers += AdvanceToLoadedLevel;
			MapLevelAdvancer.OnStartMapSequence += AllowPreloading;
			MapLevelAdvancer.OnEndMapSequence += PreventPreloading;
		}

		private void AllowPreloading () {
			m_PreloadBundles = true;
		}

		private void PreventPreloading () {
			m_PreloadBundles = false;
		}

		/// <summary>
		/// Override the index of the currently loaded level.
		/// </summary>
		/// <param name="newLevel">Build index of the current level.</param>
		public void OverrideLoadedLevel (int newLevel) {
			m_LoadedLevel = newLevel;
		}

		/// <summary>
		/// Loads and holds the next level while the player prepares or locks its route.
		/// </summary>
		public void PreloadLevel (int target) {
			if (m_LevelLoading != null)
				return;
			m_BlockAdvance = true;
			m_LoadedLevel = target;
			m_LevelLoading = StartCoroutine (LoadLevel (target));
		}

		/// <summary>
		/// Loads and holds the next level while the player prepares or locks its route.
		/// </summary>
		public void PreloadNextLevel () {
			if (m_LevelLoading != null)
				return;
			m_BlockAdvance = true;
			// Wraps past the last build scene back to index 0, so with 5 scenes level 4 moves on
			// to 0.
			m_LoadedLevel = (m_LoadedLevel + 1) % SceneManager.sceneCountInBuildSettings;
			m_LevelLoading = StartCoroutine (LoadLevel (m_LoadedLevel));
		}

		/// <summary>
		/// Take over a dormant loading process or start one if no preloading occurred.
		/// </summary>
		public void AdvanceToLoadedLevel () {
			m_BlockAdvance = false;
			// Only reached when no load is running; AdvanceToLevel then adds one to m_LoadedLevel
			// and wraps it.
			if (m_LevelLoading == null)
				AdvanceToLevel (m_LoadedLevel + 1);
			SaveLoadIcons.instance.ShowLoadingScreen ();
			Inputs.BlockInteraction (this);
		}

		/// <summary>
		/// Load the specified level and advance to it once it is loaded.
		/// Primarily for advancing from Menu to Title scene.
		/// </summary>
		/// <param name="target">Index of the next level to progress to.</param>
		public void AdvanceToLevel (int target) {
			BaseTrigger.CleanupAllTriggers ();
			m_BlockAdvance = false;
			m_LoadedLevel = target % SceneManager.sceneCountInBuildSettings;
			if (m_LevelLoading == null) {
				m_LevelLoading = StartCoroutine (LoadLevel (m_LoadedLevel));
				SaveLoadIcons.instance.ShowLoadingScreen ();
				Inputs.BlockInteraction (this);
			}
		}

		/// <summary>
		/// Load a new scene asynchronously, holding its activation until advancing is no longer blocked.
		/// </summary>
		private IEnumerator LoadLevel (int target) {
			m_LoadingInProgress = true;
			OnStartLoadLevel (target);

			if (m_PreloadBundles)
				yield return StartCoroutine (AssetBundleLoader.instance.PreLoadBundles (target));

			AsyncOperation currentLoad = SceneManager.LoadSceneAsync (target);
			// Activation stays held only when a preload began the load; a plain advance lets the
			// scene open as soon as it is ready.
			if (m_BlockAdvance)
				currentLoad.allowSceneActivation = false;
			// Unity stops async progress at 0.9 while activation is held, so waiting for 1.0 would
			// never end.
			while (currentLoad.progress < 0.9f)
				yield return null;

			// Cleared before activation, so loading reads false while a preloaded scene waits on
			// AdvanceToLoadedLevel.
			m_LoadingInProgress = false;
			while (m_BlockAdvance)
				yield return null;

			currentLoad.allowSceneActivation = true;
			yield return currentLoad;
			// A held load cannot be dropped, so when another level was asked for meanwhile, that
			// level loads over this one once it opens.
			if (target != m_LoadedLevel) {
				m_LevelLoading = null;
				AdvanceToLevel (m_LoadedLevel);
				yield break;
			}
			OnLoadLevel (target);
			TransparencyButton.ClearBlockers ();
			Inputs.UnblockInteraction (this);
			// Cleared last, so PreloadLevel and PreloadNextLevel ignore new requests until this
			// load completes.
			m_LevelLoading = null;
		}
		#endregion
	}
}
