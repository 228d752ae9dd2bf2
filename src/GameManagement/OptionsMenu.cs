/*
 * Holds the options panel as a lazily found singleton, with tabs chosen by buttons at matching
 * indices. ToggleMenu flips the root object. Opening resets to tab 0 and raises OnOpenMenu.
 * Closing raises OnCloseMenu and writes the settings through SaveGameManager. Start closes the
 * panel if the scene left it active, which also writes the settings.
 */
using System;
using UnityEngine;

namespace Echoes.GameManagement
{
	public class OptionsMenu : MonoBehaviour {
		[SerializeField] private TransparencyButton[] m_Buttons = new TransparencyButton[]{};
		[SerializeField] private TransparencyButton m_OkayButton = null;
		[SerializeField] private GameObject[] m_Tabs = new GameObject[] {};
		[SerializeField] private GameObject m_MenuRoot = null;

		[SerializeField] private Transform m_InactiveTabsParent = null,
											m_ActiveTabsParent = null;

		public static event Action OnOpenMenu = null;
		public static event Action OnCloseMenu = null;

		private static OptionsMenu _Instance = null;
		public static OptionsMenu instance {
			get { return _Instance ?? (_Instance = FindObjectOfType<OptionsMenu>()); }
		}

		private void Awake () {
			m_OkayButton.OnClick += ToggleMenu;

			// When the counts differ, the tab buttons are left unwired. The okay button is wired
			// first, so the panel can still be closed.
			if (m_Buttons.Length != m_Tabs.Length) {
				Debug.LogError("Poorly Configured Options Menu");
				return;
			}

			for (int i = 0; i < m_Buttons.Length; ++i) {
				m_Buttons[i].SetClickInt(i);
				m_Buttons[i].OnClickInt += SetActiveTab;
			}
		}

		void Start () {
			if (m_MenuRoot.activeSelf) { ToggleMenu(); }
		}

		private void SetActiveTab(int index) {
			for (int i = 0; i < m_Tabs.Length; ++i) {
				m_Tabs[i].SetActive(i == index);
				m_Buttons[i].enabled = (i != index);

				if (m_InactiveTabsParent && m_ActiveTabsParent) {
					m_Buttons[i].transform.SetParent((m_Buttons[i].enabled) ? m_InactiveTabsParent : m_ActiveTabsParent, true);
				}
			}
		}

		public void ForceHideMenu() {
			if(m_MenuRoot.activeSelf) { ToggleMenu(); }
		}

		public void ToggleMenu() {
			// activeSelf is read after the flip, so the branch below follows the new state.
			m_MenuRoot.SetActive(!m_MenuRoot.activeSelf);

			if (m_MenuRoot.activeSelf == false) {
				if (OnCloseMenu != null) { OnCloseMenu(); }
				SaveGameManager.instance.WriteSettings();
			}
			else {
				SetActiveTab(0);
				if (OnOpenMenu != null) { OnOpenMenu(); }
			}
		}

		private void OnDestroy() {
			// Clearing the cache makes the next access search again instead of returning this
			// destroyed object.
			if (_Instance == this) { _Instance = null; }
		}

	}
}
