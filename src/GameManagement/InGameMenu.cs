/*
 * Pauses the game behind one of two overlay menus when Escape is released: a combat menu while a
 * combat is running, otherwise a story menu. Awake wires the buttons to a few shared handlers, so
 * the normal and easy copies of each combat button do the same thing. Opening a menu sets the
 * listener volume to 0.4, sets Time.timeScale to 0 and pauses every ExtendedAudioSource.
 * CloseAllMenus undoes all of these, and the skip handler calls it after its action; the restart
 * and quit handlers also call it, but only when a LevelLoader exists.
 */
using Echoes.AudioTools;
using UnityEngine;

namespace Echoes.GameManagement
{
	public class InGameMenu : MonoBehaviour {
		[SerializeField] private TransparencyButton m_OptionsMenuCombat = null;
		[SerializeField] private TransparencyButton m_RestartFromCheckpoint = null,
													 m_RestartCombat = null;
		[SerializeField] private TransparencyButton m_QuitCombat = null,
													 m_ResumeCombat = null;

		[SerializeField] private TransparencyButton m_OptionsMenuCombatEasy = null;
		[SerializeField] private TransparencyButton m_RestartFromCheckpointEasy = null,
													 m_RestartCombatEasy = null;
		[SerializeField] private TransparencyButton m_QuitCombatEasy = null,
													m_SkipCombat = null,
													 m_ResumeCombatEasy = null;

		[SerializeField] private TransparencyButton m_OptionsMenuStory = null;
		[SerializeField] private TransparencyButton m_QuitStory = null,
													m_ResumeStory = null;

		[SerializeField] private GameObject m_CombatMenuObject = null;
		[SerializeField] private GameObject m_CombatMenuEasy = null,
											m_CombatMenuNormal = null;
		[SerializeField] private GameObject m_StoryMenuObject = null;

		/// <summary>
		/// Cached after the first lookup; while no InGameMenu is found it stays null and each
		/// access searches again.
		/// </summary>
		private static InGameMenu _Instance = null;
		public static InGameMenu instance {
			get { return _Instance ?? (_Instance = FindObjectOfType<InGameMenu>()); }
		}

		/// <summary>
		/// Only the two root objects are checked, so the easy and normal combat panels count as
		/// open only through m_CombatMenuObject.
		/// </summary>
		public bool menuActive {
			get { return m_CombatMenuObject.activeInHierarchy || m_StoryMenuObject.activeInHierarchy; }
		}

		private void Awake() {
			m_OptionsMenuCombat.OnClick += OpenOptionsMenu;
			m_OptionsMenuCombatEasy.OnClick += OpenOptionsMenu;
			m_OptionsMenuStory.OnClick += OpenOptionsMenu;

			m_RestartFromCheckpoint.OnClick += RestartFromCheckpoint;
			m_RestartFromCheckpointEasy.OnClick += RestartFromCheckpoint;

			m_RestartCombat.OnClick += RestartCombat;
			m_RestartCombatEasy.OnClick += RestartCombat;

			m_QuitCombat.OnClick += QuitToMainMenu;
			m_QuitCombatEasy.OnClick += QuitToMainMenu;
			m_QuitStory.OnClick += QuitToMainMenu;

			m_ResumeCombat.OnClick += CloseAllMenus;
			m_ResumeCombatEasy.OnClick += CloseAllMenus;
			m_ResumeStory.OnClick += CloseAllMenus;

			m_SkipCombat.OnClick += SkipCombat;

			// Starts hidden, so menuActive is false on the first Update and the first Escape opens
			// a menu.
			m_CombatMenuObject.SetActive(false);
			m_StoryMenuObject.SetActive(false);
		}

		/// <summary>
		/// Restores the time scale and audio if the menu is destroyed while the game is paused.
		/// </summary>
		private void OnDestroy() {
			CloseAllMenus();
		}

		/// <summary>
		/// Unity calls this after a scene loads, so a level started from a paused menu does not
		/// stay frozen or quiet.
		/// </summary>
		private void OnLevelWasLoaded(int level) {
			CloseAllMenus();
		}

		public void OpenCombatMenu() {
			m_CombatMenuObject.SetActive(true);
			// The two panels use exact opposite conditions, so exactly one is shown: difficulty 0
			// with canSkip true gives the easy panel with its skip button, and any other
			// difficulty gives the normal panel.
			m_CombatMenuEasy.SetActive(SaveGameManager.difficulty == 0 && SceneTriggerManager.canSkip);
			m_CombatMenuNormal.SetActive(!(SaveGameManager.difficulty == 0 && SceneTriggerManager.canSkip));

			// When the current checkpoint equals the combat's own index, the checkpoint restart
			// button is disabled, leaving RestartCombat as the restart choice.
			m_RestartFromCheckpoint.enabled = SaveGameManager.instance.currentCheckpoint != SceneSettings.combatIndex;
			m_RestartFromCheckpointEasy.enabled = SaveGameManager.instance.currentCheckpoint != SceneSettings.combatIndex;

			AudioListener.volume = 0.4f;
			Time.timeScale = 0f;

			ExtendedAudioSource.PauseAll();
		}

		public void OpenStoryMenu() {
			m_StoryMenuObject.SetActive(true);
			AudioListener.volume = 0.4f;
			Time.timeScale = 0f;

			ExtendedAudioSource.PauseAll();
		}

		public void CloseAllMenus() {
			m_CombatMenuObject.SetActive(false);
			m_StoryMenuObject.SetActive(false);
			// Clears any listener-wide pause and puts the volume back from the 0.4 set by the open
			// methods.
			AudioListener.pause = false;
			AudioListener.volume = 1f;
			ExtendedAudioSource.ResumeAll();
			Time.timeScale = 1f;
		}

		private void OpenOptionsMenu() {
			if (OptionsMenu.instance) {
				OptionsMenu.instance.ToggleMenu();
			}
		}

		private void RestartFromCheckpoint() {
			if (LevelLoader.instance) {
				// The suspend state is cleared before the reload, so the level restarts from the
				// checkpoint. If no LevelLoader exists, nothing happens and the menu stays open.
				SaveGameManager.instance.ClearSuspendState();
				LevelLoader.instance.AdvanceToLevel(SaveGameManager.instance.currentLevel);
				CloseAllMenus();
			}
		}

		private void RestartCombat() {
			if (LevelLoader.instance) {
				SaveGameManager.instance.ClearSuspendState();
				// Makes the combat index the checkpoint before reloading, so the same level reload
				// starts at this combat instead of the earlier checkpoint.
				SaveGameManager.instance.UpdateCheckpoint(SceneSettings.combatIndex);
				LevelLoader.instance.AdvanceToLevel(SaveGameManager.instance.currentLevel);
				CloseAllMenus();
			}
		}

		private void SkipCombat() {
			// Unlike the other actions it does not need a LevelLoader; it leaves the current
			// trigger and unpauses.
			SceneTriggerManager.ExitCurrentTrigger();
			CloseAllMenus();
		}

		private void QuitToMainMenu() {
			if (LevelLoader.instance) {
				// Loads level index 0 and unpauses.
				LevelLoader.instance.AdvanceToLevel(0);
				CloseAllMenus();
			}
		}

		/// <summary>
		/// The order matters. A blocking confirm dialog or the startup menu makes Escape do
		/// nothing. A missing trigger manager or a running fade force-closes the menu. Only then
		/// does Escape toggle it.
		/// </summary>
		private void Update() {
			// Opening/closing the menu.
			if (TransparencyButton.highestBlockedLayer >= TransparencyButton.Layer.InGameConfirmLayer || StartupMenu.instance.menuActive) { return; }

			if (SceneTriggerManager.instance == null || (Fader.instance && Fader.instance.idle == false)) {
				if (menuActive) { CloseAllMenus(); }
				return;
			}

			if (Inputs.KeyUp(Inputs.Key.Escape)) {
				if (menuActive) { CloseAllMenus(); }
				else {
					// For example, Escape during a fight opens the combat menu, and a second
					// Escape closes it through CloseAllMenus.
					if (SceneTriggerManager.instance && SceneTriggerManager.instance.inCombat) {
						OpenCombatMenu();
					}
					else { OpenStoryMenu(); }
				}
			}
		}
	}
}
