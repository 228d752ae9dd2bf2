/*
 * Shows key-binding settings as tabs, each chosen by the button at the same index, plus a
 * confirmation screen for resetting the bindings. Awake tags every tab button with its index and
 * subscribes to OptionsMenu.OnOpenMenu, so the first tab is shown each time the options menu
 * opens. OnDestroy removes that subscription. The rebinding property only stores a flag.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Echoes.GameManagement
{
	public class KeyBindingsMenu : MonoBehaviour {
		[SerializeField] private TransparencyButton[] m_Buttons = new TransparencyButton[]{};
		[SerializeField] private TransparencyButton m_ResetButton = null;
		[SerializeField] private TransparencyButton m_ConfirmReset = null,
													m_CancelReset = null;
		[SerializeField] private GameObject[] m_Tabs = new GameObject[] {};
		[SerializeField] private GameObject m_ResetWarningScreen = null;

		[SerializeField] private Text m_DescriptionText = null;

		[SerializeField] private Transform m_InactiveTabsParent = null,
											m_ActiveTabsParent = null;

		private bool m_RebindInProgress = false;
		public bool rebinding {
			get { return m_RebindInProgress; }
			set { m_RebindInProgress = value; }
		}

		private void Awake () {
			m_ConfirmReset.OnClick += ConfirmReset;
			m_CancelReset.OnClick += CancelReset;
			m_ResetButton.OnClick += EnableResetWarning;
			HideDescriptionText();
			for (int i = 0; i < m_Buttons.Length; ++i) {
				// Each button reports its own index, so clicking button 2 calls SetActiveTab(2).
				m_Buttons[i].SetClickInt(i);
				m_Buttons[i].OnClickInt += SetActiveTab;
			}

			OptionsMenu.OnOpenMenu += SetTab;
		}

		private void OnDestroy() {
			OptionsMenu.OnOpenMenu -= SetTab;
		}

		void SetTab() { SetActiveTab(0); }

		public void HideDescriptionText() { m_DescriptionText.gameObject.SetActive(false); }
		public void SetDescriptionText(string text) { m_DescriptionText.text = text; m_DescriptionText.gameObject.SetActive(true); }

		void EnableResetWarning() { m_ResetWarningScreen.SetActive(true);}
		void CancelReset() { m_ResetWarningScreen.SetActive(false);}
		/// <summary>
		/// The bindings are reset before the warning closes; cancelling only closes it.
		/// </summary>
		void ConfirmReset() { Inputs.instance.ResetKeyBindings(); m_ResetWarningScreen.SetActive(false); }

		/// <summary>
		/// Loops over m_Tabs and indexes m_Buttons with the same i, so there must be at least as
		/// many buttons as tabs. With index 1, tab 1 is shown and its button is disabled and moved
		/// under the active parent, while the others are enabled under the inactive parent. Passing
		/// true to SetParent keeps each button where it is on screen, and reparenting is skipped
		/// when either parent is unassigned.
		/// </summary>
		private void SetActiveTab(int index) {
			for (int i = 0; i < m_Tabs.Length; ++i) {
				m_Tabs[i].SetActive(i == index);
				m_Buttons[i].enabled = (i != index);

				if (m_InactiveTabsParent && m_ActiveTabsParent) {
					m_Buttons[i].transform.SetParent((m_Buttons[i].enabled) ? m_InactiveTabsParent : m_ActiveTabsParent, true);
				}
			}
		}
	}
}
