using UnityEngine;
using UnityEngine.UI;
using Echoes.AudioTools;
using Echoes.Triggers;
using System.Text;

namespace Echoes.GameManagement
{
	/// <summary>
	/// Main menu controller: wires the menu buttons, the overwrite, difficulty and quit dialogs,
	/// the credits sequence and the version label.
	/// </summary>
	public class StartupMenu : MonoBehaviour 
	{
		private const string _VersionPrefix = "Version ";
		private const string _VersionInfix = ".";
		private const float _FadeTime = 0.5f;
		private const float _FadeToWildsTime = 1.5f;

		[SerializeField]
		private TransparencyButton m_Resume = null;
		[SerializeField]
		private TransparencyButton m_NewGame = null;
		[SerializeField]
		private TransparencyButton m_LoadGame = null;
		[SerializeField]
		private TransparencyButton m_Options = null;
		[SerializeField]
		private TransparencyButton m_Credits = null;
		[SerializeField]
		private TransparencyButton m_QuitGame = null;
		[SerializeField]
		private TransparencyButton m_ConfirmDifficulty = null;
		[SerializeField]
		private TransparencyButton m_CancelDifficulty = null;
		[SerializeField]
		private TransparencyButton m_ConfirmQuit = null;
		[SerializeField]
		private TransparencyButton m_CancelQuit = null;
		[SerializeField]
		private TransparencyButton m_ConfirmOverwrite = null;
		[SerializeField]
		private TransparencyButton m_CancelOverwrite = null;
		[SerializeField]
		private OptionsMenu m_OptionsMenu = null;
		[SerializeField]
		private ProfileManager m_Profiles = null;
		[SerializeField]
		private DifficultySelect m_DifficultySelect = null;
		[SerializeField]
		private GameObject m_ConfirmQuitObject = null;
		[SerializeField]
		private GameObject m_ConfirmOverwriteObject = null;
		[SerializeField]
		private Text m_VersionText = null;
		[SerializeField]
		private CreditsSequence m_CreditsSequence = null;

		[SerializeField]
		private FadeImageGroup m_MenuFade = null;
		private MusicSource m_SuspendedSource = null;
		private bool m_MenuActive = true;

		private static StartupMenu _Instance = null;
		public static StartupMenu instance
		{
			// Lazily found in the scene on first access; OnDestroy clears it so a later lookup
			// finds a fresh menu.
			get { return _Instance ?? (_Instance = FindObjectOfType<StartupMenu>()); }
		}

		public bool menuActive {get{ return m_MenuActive; }}

		/// <summary>
		/// Applies settings to UI elements and connects delegates
		/// </summary>
		private void Start() 
		{
			// Resume is only usable when a save exists; it is refreshed again when a profile loads
			// or level 0 loads.
			m_Resume.enabled = SaveGameManager.instance.saveExists;
			m_NewGame.OnClick += ()=> NewGameCheck();
			m_LoadGame.OnClick += m_Profiles.ShowProfiles;
			m_QuitGame.OnClick += ()=> ConfirmQuit();
			m_CancelQuit.OnClick += ()=> CancelQuit();
			m_ConfirmQuit.OnClick += ()=> Application.Quit();
			m_Options.OnClick += ()=> OpenOptions();
			m_Resume.OnClick += ()=> ResumeGame();
			m_ConfirmDifficulty.OnClick += ()=> NewGame();
			m_CancelDifficulty.OnClick += m_DifficultySelect.FastHideConfirmDifficulty;
			// Both handlers run on one click: the difficulty dialog opens and the overwrite dialog
			// closes.
			m_ConfirmOverwrite.OnClick += m_DifficultySelect.ShowConfirmDifficulty;
			m_ConfirmOverwrite.OnClick += HideConfirmDialog;
			m_CancelOverwrite.OnClick += HideConfirmDialog;
			m_Credits.OnClick += ()=> ActivateCredits();
			LevelLoader.OnLoadLevel += CheckLoadedLevel;

			// Get the current version number and put it on the version text
			int[] versionNumber = SaveGameManager.instance.versionNumber;
			// Subscribed from Start; OnDestroy unsubscribes it with CheckLoadedLevel.
			SaveGameManager.OnLoadProfile += SetResumeState;

			StringBuilder builder = new StringBuilder(_VersionPrefix);
			for(int i = 0; i < versionNumber.Length; ++i)
			{
				// Ensure at least two decimal places (should probably not occur)
				if(i == versionNumber.Length - 1 && versionNumber[i] < 10)
				{
					builder.Append("0");
				}
				builder.Append(versionNumber[i]);

				// The separator goes between components, never after the last one.
				if(i < versionNumber.Length - 1)
				{
					builder.Append(_VersionInfix);
				}
			}
			m_VersionText.text = builder.ToString();
		}

		/// <summary>
		/// Enables or disables the "resume game" button, and then enables the
		/// menu to be visible again.
		/// </summary>
		/// <param name="loadedLevel">Index of the loaded level</param>
		private void CheckLoadedLevel(int loadedLevel)
		{
			// Only level 0 brings the menu back; every other level load leaves it hidden.
			if(loadedLevel == 0)
			{
				m_Resume.enabled = SaveGameManager.instance.saveExists;
				FadeIn();
			}
		}

		/// <summary>
		/// Checks if save exists and adjusts resume button state
		/// </summary>
		private void SetResumeState()
		{
			m_Resume.enabled = SaveGameManager.instance.saveExists;
		}

		/// <summary>
		/// Fades in menu's gui elements
		/// </summary>
		public void FadeIn()
		{
			m_MenuActive = true;
			m_MenuFade.Fade(_FadeTime, true);
		}

		/// <summary>
		/// Checks if save file exists, and shows dialog for new save and cancel
		/// </summary>
		private void NewGameCheck()
		{
			if(SaveGameManager.instance.saveExists)
			{
				m_ConfirmOverwriteObject.SetActive(true);
			}
			else
			{
				m_DifficultySelect.ShowConfirmDifficulty();
			}
		}

		/// <summary>
		/// Hides the save confirmation dialog object
		/// </summary>
		private void HideConfirmDialog()
		{
			m_ConfirmOverwriteObject.SetActive(false);
		}

		/// <summary>
		/// Initializes a new game, with the selected difficulty
		/// </summary>
		private void NewGame()
		{
			// The active profile is only replaced when a save is already there, which is the case
			// where the overwrite dialog was confirmed.
			if(SaveGameManager.instance.saveExists)
			{
				// The fresh profile starts at difficulty 0, so the difficulty chosen in the dialog
				// (stored in the old profile) is applied to it again.
				int chosenDifficulty = SaveGameManager.difficulty;
				SaveGameManager.instance.ReplaceActiveProfile();
				SaveGameManager.instance.SetDifficulty(chosenDifficulty, true);
			}
			m_MenuActive = false;
			m_DifficultySelect.HideConfirmDifficulty();
			m_ConfirmOverwriteObject.SetActive(false);

			// The loader is pointed at level 1 before the suspend state is cleared and the save's
			// level is set to 1, so both agree on the first level.
			LevelLoader.instance.OverrideLoadedLevel(1);
			SaveGameManager.instance.ClearSuspendState();
			SaveGameManager.instance.UpdateLevel(1); // move to first level
			m_MenuFade.Fade(_FadeToWildsTime, false);
		}

		/// <summary>
		/// Resumes game by advancing loader to current level stored in save file and hides menu
		/// </summary>
		private void ResumeGame()
		{
			// Triggers left from a game over must be cleared before the saved level loads.
			SceneTriggerManager.instance.Unload(); // this clears triggers left over from game over
			m_MenuActive = false;
			LevelLoader.instance.AdvanceToLevel(SaveGameManager.instance.currentLevel);
			m_MenuFade.Fade(_FadeTime, false);
		}

		/// <summary>
		/// Shows or hides options menu
		/// </summary>
		private void OpenOptions()
		{
			m_OptionsMenu.ToggleMenu();
		}

		/// <summary>
		/// Shows the confirmation quit dialog
		/// </summary>
		private void ConfirmQuit()
		{
			m_ConfirmQuitObject.SetActive(true);
		}

		/// <summary>
		/// Hides the confirmation quit dialog
		/// </summary>
		private void CancelQuit()
		{
			m_ConfirmQuitObject.SetActive(false);
		}

		/// <summary>
		/// Suspend the currently playing music source to play credits music instead
		/// </summary>
		private void ActivateCredits()
		{
			// Only the first playing source found is suspended; any others keep playing under the
			// credits music.
			foreach(MusicSource source in FindObjectsOfType<MusicSource>())
			{
				if(source.isPlaying)
				{
					m_SuspendedSource = source;
					break;
				}
			}
			if(m_SuspendedSource)
			{
				m_SuspendedSource.FadeOutOverTime(1.0f);
			}
			// This adds ExitCredits again each time credits open and never removes it.
			m_CreditsSequence.OnFinish += ExitCredits;
			m_CreditsSequence.Activate();
		}

		/// <summary>
		/// Resume the previously playing music source
		/// </summary>
		private void ExitCredits()
		{
			// With no suspended source, leaving credits resumes no music.
			if(m_SuspendedSource)
			{
				m_SuspendedSource.FadeInOverTime(1.0f);
				m_SuspendedSource = null;
			}
		}

		/// <summary>
		/// Cleans up instance and the static event handlers if menu is destroyed.
		/// </summary>
		private void OnDestroy()
		{
			if(_Instance == this)
			{
				_Instance = null;
			}
			LevelLoader.OnLoadLevel -= CheckLoadedLevel;
			SaveGameManager.OnLoadProfile -= SetResumeState;
		}
	}
}
