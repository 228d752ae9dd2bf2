/*
 * Runs the profile-select screen, which has one slot per profile button and display entry. Buttons
 * are tagged with 1-based profile indices (button 0 selects profile 1), while the m_Profiles array
 * is 0-based, so the code converts with i + 1 and profileIndex - 1. Choosing a slot makes that
 * profile active and rebuilds the whole screen. If the slot had no profile data, the new-profile
 * notice is also shown. ShowProfile reads each profile's XML to decide whether its slot is hidden,
 * blank or filled with scene, difficulty, date and thumbnail.
 */
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes.GameManagement
{
	public class ProfileManager : MonoBehaviour {
		[SerializeField] private TransparencyButton m_ConfirmButton = null,
													m_DeleteProfileButton = null,
													m_ConfirmDeleteButton = null,
													m_CancelDeleteButton = null,
													m_NewProfileOkayButton = null;

		[SerializeField] private GameObject m_MenuObject = null,
											m_NewProfileDialog = null,
											m_DeleteProfileDialog = null;

		/// <summary>
		/// The serialized arrays set the real slot count. Awake, ShowProfiles and ShowProfile index
		/// m_Profiles with profile-button positions, so both arrays need matching lengths.
		/// </summary>
		[SerializeField] private TransparencyButton[] m_ProfileButtons = new TransparencyButton[5];
		[SerializeField] private Profile[] m_Profiles = new Profile[5];

		[SerializeField] private string[] m_SceneNameLookup = null;
		[SerializeField] private string[] m_DifficultyNameLookup = null;
		[SerializeField] private Sprite[] m_ThumbnailLookup = null;

		void Awake () {
			m_MenuObject.SetActive(false);
			m_NewProfileDialog.SetActive(false);

			m_ConfirmButton.OnClick += Hide;
			m_NewProfileOkayButton.OnClick += HideNewProfileConfirm;

			m_DeleteProfileButton.OnClick += ShowDeleteDialog;
			m_ConfirmDeleteButton.OnClick += ConfirmDeleteProfile;
			m_CancelDeleteButton.OnClick += CancelDeleteProfile;

			for (int i = 0; i < m_ProfileButtons.Length; ++i) {
				m_ProfileButtons[i].SetClickInt(i + 1);
				m_ProfileButtons[i].OnClickInt += SetProfileActive;
			}
		}

		public void ShowProfiles() {
			m_MenuObject.SetActive(true);

			for (int i = 0; i < m_ProfileButtons.Length; ++i) {
				// Only the active profile's button is disabled. With profileIndex 3, button 2 is
				// disabled. With profileIndex 0, no button matches and all stay enabled.
				m_ProfileButtons[i].enabled = (i != SaveGameManager.instance.profileIndex - 1);
			}

			for (int i = 0; i < m_Profiles.Length; ++i) {
				ShowProfile(i);
				// The active slot gets black text and the others white.
				m_Profiles[i].SetInverted(i == SaveGameManager.instance.profileIndex - 1);
			}
		}

		private void ShowDeleteDialog() {
			m_DeleteProfileDialog.SetActive(true);
		}

		private void ConfirmDeleteProfile() {
			// The screen is rebuilt after the delete so the slot shows its new state, and then the
			// dialog closes.
			SaveGameManager.instance.DeleteActiveProfile();
			ShowProfiles();
			m_DeleteProfileDialog.SetActive(false);
		}

		private void CancelDeleteProfile() {
			m_DeleteProfileDialog.SetActive(false);
		}

		private void Hide() { m_MenuObject.SetActive(false); }

		private void HideNewProfileConfirm() {
			m_NewProfileDialog.SetActive(false);
		}

		private void SetProfileActive(int index) {
			// The notice is only an extra step; SetActiveProfile runs whether or not the profile
			// existed.
			if (SaveGameManager.instance.GetProfile(index) == null) {
				m_NewProfileDialog.SetActive(true);
			}

			SaveGameManager.instance.SetActiveProfile(index);
			ShowProfiles();
		}

		/// <summary>
		/// Takes a 0-based slot and reads profile i + 1. A missing element hides the slot. A
		/// missing or false "Initialised" value shows lookup entry 0 with empty difficulty and
		/// date. Otherwise the saved fields fill the slot.
		/// </summary>
		private void ShowProfile(int i) {
			XElement profile = SaveGameManager.instance.GetProfile(i + 1);
			if (profile == null) {
				m_Profiles[i].SetProfileHidden();
			}
			else {
				if (!XMLUtility.GetBoolFromXML(profile, "Initialised", false)) {
					m_Profiles[i].SetProfileInactive(m_ThumbnailLookup[0], m_SceneNameLookup[0]);
				}
				else {
					int scene = XMLUtility.GetIntFromXML(profile, "Scene", 1);
					// Integer division pairs scene numbers into lookup entries: scenes 1 and 2
					// give 0, 3 and 4 give 1, and 5 gives 2. Scene 0 gives -1, which the clamp
					// turns into 0. The same index picks the thumbnail, so m_ThumbnailLookup needs
					// at least as many entries as m_SceneNameLookup.
					scene = Mathf.Clamp((scene + 1) / 2 - 1, 0, m_SceneNameLookup.Length - 1);
					// Used directly as an index into m_DifficultyNameLookup.
					int difficulty = XMLUtility.GetIntFromXML(profile, "Difficulty", 0);

					int day = XMLUtility.GetIntFromXML(profile, "Day", 1);
					int month = XMLUtility.GetIntFromXML(profile, "Month", 1);
					int year = XMLUtility.GetIntFromXML(profile, "Year", 1900);
					// Built as day/month/year with no zero padding, using the defaults when a
					// field is missing.
					StringBuilder dateString = new StringBuilder();
					dateString.Append(day);
					dateString.Append('/');
					dateString.Append(month);
					dateString.Append('/');
					dateString.Append(year);
					string date = dateString.ToString();

					m_Profiles[i].SetProfileActive(m_SceneNameLookup[scene], m_DifficultyNameLookup[difficulty], date, m_ThumbnailLookup[scene]);
				}
			}
		}

		/// <summary>
		/// Serializable so each slot's widgets can be assigned in the inspector. The hidden state
		/// turns off the four container objects. The inactive and active states turn them back on
		/// and differ only in the text and thumbnail they fill in.
		/// </summary>
		[System.Serializable]
		class Profile {
			[SerializeField] private GameObject m_LastSavedTitle = null,
												m_DifficultyTitle = null,
												m_ThumbnailObject = null,
												m_InfoParent = null;

			[SerializeField] private Text m_LastSavedDate = null,
											m_CurrentScene = null,
											m_Difficulty = null;
			[SerializeField] private Image m_LevelThumbnail = null;
			[SerializeField] private Text[] m_AllOtherText = new Text[] { };

			public void SetProfileHidden() {
				m_LastSavedTitle.SetActive(false);
				m_DifficultyTitle.SetActive(false);
				m_ThumbnailObject.SetActive(false);
				m_InfoParent.SetActive(false);
			}

			public void SetProfileInactive(Sprite defaultThumbnail, string location) {
				m_LastSavedTitle.SetActive(true);
				m_DifficultyTitle.SetActive(true);
				m_ThumbnailObject.SetActive(true);
				m_LevelThumbnail.sprite = defaultThumbnail;
				m_InfoParent.SetActive(true);

				m_CurrentScene.text = location;
				m_Difficulty.text = string.Empty;
				m_LastSavedDate.text = string.Empty;
			}

			public void SetProfileActive(string location, string difficulty, string saveDate, Sprite thumbnail) {
				m_LastSavedTitle.SetActive(true);
				m_DifficultyTitle.SetActive(true);
				m_ThumbnailObject.SetActive(true);
				m_LevelThumbnail.sprite = thumbnail;
				m_InfoParent.SetActive(true);

				m_CurrentScene.text = location;
				m_Difficulty.text = difficulty;
				m_LastSavedDate.text = saveDate;
			}

			public void SetInverted(bool inverted) {
				// Only the text colour changes; images keep their colours.
				Color textColor = (inverted) ? Color.black : Color.white;
				m_LastSavedDate.color = textColor;
				m_CurrentScene.color = textColor;
				m_Difficulty.color = textColor;
				for (int i = 0; i < m_AllOtherText.Length; ++i) {
					m_AllOtherText[i].color = textColor;
				}
			}
		}
	}
}
