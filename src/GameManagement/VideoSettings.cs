using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Echoes.GameManagement
{
	/// <summary>
	/// Applies the stored video settings at start and asks for confirmation of fullscreen and
	/// resolution changes, reverting them if the countdown runs out.
	/// </summary>
	public class VideoSettings : MonoBehaviour 
	{
		private const string _Fullscreen = "Fullscreen";
		private const string _FrameLock = "FrameRateLock";
		private const string _VSync = "VSync";
		private const string _Resolution = "Resolution";
		private const string _FirstTimeScan = "FirstTimeScan";
		private const string _BindCursorToWindow = "BindCursorToWindow";
		private const string _Graphics = "Graphics";

		private const int _WaitForResetTime = 15;

		public static event Action OnSetResolution;

		[SerializeField]
		private CheckBox m_Fullscreen = null;
		[SerializeField]
		private CheckBox m_FrameLock = null;
		[SerializeField]
		private CheckBox m_LockCursor = null;
		[SerializeField]
		private CheckBox m_VSync = null;
		[SerializeField]
		private GameObject m_ConfirmGraphicsChangeBox = null;
		[SerializeField]
		private GameObject m_ResolutionsMenu = null;
		[SerializeField]
		private TransparencyButton m_AcceptChanges = null;
		[SerializeField]
		private TransparencyButton m_RevertChanges = null;
		[SerializeField]
		private Text m_CurrentResolutionText = null;
		[SerializeField]
		private Text m_GraphicsTimeRemainingText = null;
		[SerializeField]
		private TransparencyButton m_ResolutionDropDownButton = null;
		[SerializeField]
		private DropdownMenu m_ResolutionController = null;
		[SerializeField]
		private IntVector2[] m_SupportedResolutions = new IntVector2[0];
		[SerializeField]
		private ImagelessButton[] m_ResolutionOptions = new ImagelessButton[0];

		private int m_CurrentResolution = -1;
		private bool m_IsFullscreen = false;
		private Coroutine m_ConfirmCountdown = null;

		private CursorLockMode m_LockState;

		private static VideoSettings _Instance = null;
		public static VideoSettings instance
		{
			get { return _Instance ?? (_Instance = FindObjectOfType<VideoSettings>()); }
		}

		/// <summary>
		/// Grabs values from individual video settings and applies them to the GUI and game states.
		/// Also connects delegates to their appropriate functions
		/// </summary>
		private void Start() 
		{
			m_LockCursor.SetValue(GlobalVariableManager.settings.GetBoolean(_BindCursorToWindow, false));
			// The stored flag is read twice, once for the checkbox and once for the real lock
			// state. Both use the same default.
			Cursor.lockState = GlobalVariableManager.settings.GetBoolean(_BindCursorToWindow, false) ? CursorLockMode.Confined : CursorLockMode.None;
			// Kept so the lock can be restored after a resolution change or a focus change.
			m_LockState = Cursor.lockState;
			m_LockCursor.OnToggle += ToggleLockCursor;

			m_IsFullscreen = Screen.fullScreen;
			m_Fullscreen.SetValue(m_IsFullscreen);

			int vsync = GlobalVariableManager.settings.GetInt( _VSync, 1 );
			QualitySettings.vSyncCount = vsync;
			m_VSync.SetValue(vsync > 0);

			bool lockFrameRate = GlobalVariableManager.settings.GetBoolean( _FrameLock, true );
			// 60 when locked; -1 leaves the rate to the platform's default.
			Application.targetFrameRate = lockFrameRate ? 60 : -1;
			m_FrameLock.SetValue(lockFrameRate);

			// An exact match wins. Otherwise the largest entry that fits in both axes is picked,
			// by the smallest width+height gap. For a 1920x1080 screen, 1600x900 (gap 500) beats
			// 1280x720 (gap 1000). If none fits, index 0 is used.
			int lowestDifference = int.MaxValue;
			int bestIndex = 0;
			for(int i = 0; i < m_SupportedResolutions.Length; ++i)
			{
				if(m_SupportedResolutions[i].x == Screen.width && m_SupportedResolutions[i].y == Screen.height)
				{
					bestIndex = i;
					break;
				}

				if(m_SupportedResolutions[i].x > Screen.width || m_SupportedResolutions[i].y > Screen.height)
					continue;

				int difference = (Screen.width + Screen.height) - (m_SupportedResolutions[i].x + m_SupportedResolutions[i].y);
				if(difference < lowestDifference)
				{
					lowestDifference = difference;
					bestIndex = i;
				}
			}

			m_CurrentResolution = bestIndex;
			// Whatever resolution was chosen at start is saved at once, and it becomes the point a
			// resolution revert returns to.
			GlobalVariableManager.settings.SetInt(_Resolution, m_CurrentResolution);
			GlobalVariableManager.settings.SetBoolean(_FirstTimeScan, true);
			// Throws if m_SupportedResolutions is empty, and the label line below needs
			// m_ResolutionOptions to be at least as long.
			Screen.SetResolution(m_SupportedResolutions[m_CurrentResolution].x, m_SupportedResolutions[m_CurrentResolution].y, m_IsFullscreen);
			if(OnSetResolution != null)
			{
				OnSetResolution();
			}
			m_CurrentResolutionText.text = m_ResolutionOptions[m_CurrentResolution].text.text;

			m_Fullscreen.OnToggle += ToggleFullscreen;
			m_VSync.OnToggle += ToggleVSync;
			m_FrameLock.OnToggle += ToggleFrameLock;
			m_ResolutionDropDownButton.OnClick += ToggleResolutionsActive;
			for(int i = 0; i < m_ResolutionOptions.Length; ++i)
			{
				// Each option reports its own index, so option order must match
				// m_SupportedResolutions.
				m_ResolutionOptions[i].SetClickInt(i);
				m_ResolutionOptions[i].OnClickInt += SetResolutionIndex;
			}
		}

		/// <summary>
		/// Turns fullscreen eitherr on or off, and displays confirmation menu (in case the monitor can't display otherwise)
		/// If no changes are made, this reverts it back to the original state at the end of the countdown.
		/// </summary>
		/// <param name="isFullscreen">True to make fullscreen, false to remove fullscreen</param>
		private void ToggleFullscreen(bool isFullscreen)
		{
			// The change takes effect at once. The countdown started below undoes it unless Accept
			// is clicked.
			Screen.fullScreen = isFullscreen;
			m_IsFullscreen = isFullscreen;
			// A second toggle before the answer undoes the change the open confirmation waits on,
			// so that confirmation just ends.
			if(m_ConfirmCountdown != null)
			{
				EndConfirmation();
			}
			else
			{
				// These handlers are added once per confirmation. EndConfirmation clears them by
				// setting OnClick to null.
				m_AcceptChanges.OnClick += AcceptFullscreenChange;
				m_RevertChanges.OnClick += RevertFullscreenChange;

				m_ConfirmGraphicsChangeBox.SetActive(true);
				m_ConfirmCountdown = StartCoroutine( ConfirmCountdown(RevertFullscreenChange) );
			}

			if(OnSetResolution != null)
			{
				OnSetResolution();
			}
		}

		/// <summary>
		/// Toggles game vertical syncing.
		/// </summary>
		/// <param name="isSynced">True to sync, false to disable vsync.</param>
		private void ToggleVSync(bool isSynced)
		{
			GlobalVariableManager.settings.SetInt(_VSync, isSynced ? 1 : 0);
			QualitySettings.vSyncCount = isSynced ? 1 : 0;
		}

		/// <summary>
		/// Locks the frame rate to frameRate.
		/// </summary>
		/// <param name="isLocked">True to lock the frame rate, false to disble it</param>
		private void ToggleFrameLock(bool isLocked)
		{
			GlobalVariableManager.settings.SetBoolean(_FrameLock, isLocked);
			Application.targetFrameRate = isLocked ? 60 : -1;
		}

		/// <summary>
		/// Sets the physical graphics settings. Not currently used.
		/// </summary>
		/// <param name="checkBox">Current value of the enum</param>
		private void SetGraphicsSettings(int checkBox)
		{
			// The checkbox value 0 maps to 3, and any other value maps to 1.
			GlobalVariableManager.settings.SetInt(_Graphics, checkBox == 0 ? 3 : 1);
		}

		/// <summary>
		/// Sets the index of the resolution in the array.
		/// </summary>
		/// <param name="index">Index of the resolution.</param>
		private void SetResolutionIndex(int index)
		{
			m_CurrentResolution = index;
			// The current fullscreen state is passed along so that a resolution change leaves
			// fullscreen as it is.
			Screen.fullScreen = m_IsFullscreen;
			Screen.SetResolution(m_SupportedResolutions[index].x, m_SupportedResolutions[index].y, m_IsFullscreen);
			if(OnSetResolution != null)
			{
				OnSetResolution();
			}
			UpdateCursorLockWithResolution();
			m_CurrentResolutionText.text = m_ResolutionOptions[index].text.text;
			// A confirmation still open ends first, so its countdown cannot revert this change later;
			// a revert still goes back to the last accepted resolution.
			EndConfirmation();
			m_AcceptChanges.OnClick += AcceptResolutionChanges;
			m_RevertChanges.OnClick += RevertResolutionChanges;
			m_ConfirmGraphicsChangeBox.SetActive(true);
			m_ConfirmCountdown = StartCoroutine( ConfirmCountdown(RevertResolutionChanges) );
			m_ResolutionsMenu.SetActive(false);
		}

		/// <summary>
		/// Toggles the dropdown resolution options
		/// </summary>
		private void ToggleResolutionsActive()
		{
			if(!m_ResolutionsMenu.activeSelf)
			{
				m_ResolutionsMenu.SetActive(true);
				// Scrolls the list so that entry 0 maps to 1.0 and later entries fall toward 0.
				// With 4 resolutions, index 2 gives 0.5.
				m_ResolutionController.SetPosition(1.0f - ((float)m_CurrentResolution / (float)m_SupportedResolutions.Length));
			}
			else
			{
				m_ResolutionsMenu.SetActive(false);
			}
		}

		/// <summary>
		/// Counts down until either the confirm or revert delegates are triggered by the players input.
		/// If the values are not confirmed before the end of the countdown, the values are put back to their original state.
		/// </summary>
		/// <returns>The IEnumertor for the coroutine.</returns>
		/// <param name="revertAction">Revert action delegate.</param>
		private IEnumerator ConfirmCountdown(Action revertAction)
		{
			int waitTime = _WaitForResetTime;
			// Counts 15 down to 0, so the revert fires after about 16 seconds. Unscaled time keeps
			// this working when the game is paused.
			while(waitTime >= 0)
			{
				m_GraphicsTimeRemainingText.text = waitTime.ToString();
				waitTime--;
				float time = 1.0f;
				while(time > 0.0f)
				{
					time -= Time.unscaledDeltaTime;
					yield return null;
				}
			}
			revertAction();
		}

		/// <summary>
		/// Hides the confirm window, and saves the values in the player preferences.
		/// </summary>
		private void AcceptFullscreenChange()
		{
			GlobalVariableManager.settings.SetBoolean(_Fullscreen, m_IsFullscreen);
			EndConfirmation();
			SaveGameManager.instance.WriteSettings();
		}

		/// <summary>
		/// Reverts the fullscreen change back to its previous state.
		/// </summary>
		private void RevertFullscreenChange()
		{
			// The revert just flips the flag. A confirmation only ever starts from one fullscreen
			// toggle, since a second toggle ends it.
			m_IsFullscreen = !m_IsFullscreen;
			Screen.fullScreen = m_IsFullscreen;
			m_Fullscreen.SetValue(m_IsFullscreen);
			if(OnSetResolution != null)
			{
				OnSetResolution();
			}
			UpdateCursorLockWithResolution();
			EndConfirmation();
		}

		/// <summary>
		/// Hides the confirm window and accepts the resolution changes, saving them to player preferences.
		/// </summary>
		private void AcceptResolutionChanges()
		{
			GlobalVariableManager.settings.SetInt(_Resolution, m_CurrentResolution);
			EndConfirmation();
			SaveGameManager.instance.WriteSettings();
		}

		/// <summary>
		/// Reverts the resolution changes back to their previous state.
		/// </summary>
		private void RevertResolutionChanges()
		{
			// Returns to the last accepted index, which is the value saved at start or by Accept.
			m_CurrentResolution = GlobalVariableManager.settings.GetInt(_Resolution, m_CurrentResolution);
			Screen.fullScreen = m_IsFullscreen;
			Screen.SetResolution(m_SupportedResolutions[m_CurrentResolution].x, m_SupportedResolutions[m_CurrentResolution].y, m_IsFullscreen);
			if(OnSetResolution != null)
			{
				OnSetResolution();
			}
			UpdateCursorLockWithResolution();
			m_CurrentResolutionText.text = m_ResolutionOptions[m_CurrentResolution].text.text;
			EndConfirmation();
		}

		/// <summary>
		/// Ends the confirmation window. Empties the delegates and stops the countdown.
		/// </summary>
		private void EndConfirmation()
		{
			if(m_ConfirmCountdown != null)
			{
				StopCoroutine(m_ConfirmCountdown);
				m_ConfirmCountdown = null;
			}
			m_ConfirmGraphicsChangeBox.SetActive(false);
			// Clears every subscriber, including anyone else listening on these buttons.
			m_AcceptChanges.OnClick = null;
			m_RevertChanges.OnClick = null;
		}

		/// <summary>
		/// Toggles whether the cursor should be bound to the game window.
		/// </summary>
		/// <param name="value">True for binding to window, false for cursor to freely move</param>
		private void ToggleLockCursor(bool value)
		{
			GlobalVariableManager.settings.SetBoolean(_BindCursorToWindow, value);
			Cursor.lockState = value ? CursorLockMode.Confined : CursorLockMode.None;
			m_LockState = Cursor.lockState;
			SaveGameManager.instance.WriteSettings();
		}

		/// <summary>
		/// Updates lock state after resolution change.
		/// </summary>
		private void UpdateCursorLockWithResolution()
		{
			StartCoroutine(LateLockUpdate());
		}

		/// <summary>
		/// Updates the cursor lock state after a frame to prevent screen flicker.
		/// </summary>
		/// <returns>IEnumerator for update lock state coroutine</returns>
		private IEnumerator LateLockUpdate()
		{
			// The lock is dropped for one frame and then restored with the stored mode after the
			// new resolution applies.
			Cursor.lockState = CursorLockMode.None;
			yield return null;
			Cursor.lockState = m_LockState;
		}

		/// <summary>
		/// Updates the cursor lock state on focus.
		/// </summary>
		/// <param name="focus">True on focus, false when unfocused</param>
		private void OnApplicationFocus(bool focus)
		{
			// Reapplied on both focus gain and focus loss, so the lock setting survives switching
			// windows.
			Cursor.lockState = m_LockState;
		}
	}
}
