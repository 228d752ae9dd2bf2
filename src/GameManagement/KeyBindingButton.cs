/*
 * Rebinds one input action from a menu button: a click clears the label, flags the menu as
 * rebinding and starts a coroutine that polls each frame until a key is accepted or the player
 * cancels. The label stays in step through Inputs events, so it refreshes when another button
 * takes this key or all bindings are reset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Echoes.GameManagement {
	public class KeyBindingButton : MonoBehaviour {

		#region Constants
		private const string _RebindMessage = "Press any key to bind it to this action.";
		#endregion

		#region Members
		[SerializeField]
		private Text m_BindingText;

		private TransparencyButton m_Button;

		[SerializeField]
		private Inputs.Key m_Key;

		[SerializeField]
		private string m_DescriptionText = string.Empty;

		[SerializeField]
		private KeyBindingsMenu m_Menu;
		#endregion

		#region Mono
		private void Awake () {
			m_Button = GetComponent<TransparencyButton> ();
			m_Button.OnClick += StartRebind;
			m_Button.OnHoverChange += Hover;
			Inputs.OnResetBindings += ResetText;
			Inputs.instance.OnRebindKey += UpdateOnRebind;
		}

		private void OnEnable () {
			m_BindingText.text = Inputs.instance.GetKeyCode (m_Key).ToString ();
		}

		/// <summary>
		/// Unsubscribing keeps the static and singleton events from calling into a destroyed
		/// button.
		/// </summary>
		private void OnDestroy () {
			Inputs.OnResetBindings -= ResetText;
			Inputs.instance.OnRebindKey -= UpdateOnRebind;
		}
		#endregion

		#region Rebinding
		private void StartRebind () {
			m_BindingText.text = string.Empty;
			m_Menu.rebinding = true;
			StartCoroutine (RebindKey ());
		}

		private void UpdateOnRebind (Inputs.Key reboundKey) {
			if (m_Key == reboundKey)
				ResetText ();
		}

		private void ResetText () {
			m_BindingText.text = Inputs.instance.GetKeyCode (m_Key).ToString ();
		}

		private IEnumerator RebindKey () {
			TransparencyButton.AddBlocker (this, TransparencyButton.Layer.OptionsMenuLayer);
			m_Button.enabled = false;
			// The action is unbound while waiting, and revertCode lets a cancel put the old key
			// back.
			KeyCode revertCode = Inputs.instance.GetKeyCode (m_Key);
			KeyCode code = KeyCode.None;
			Inputs.instance.UnbindKey (m_Key);
			if (m_Menu)
				m_Menu.SetDescriptionText (_RebindMessage);
			while (code == KeyCode.None) {
				// Left click, right click and Escape are read through their current bindings and
				// cancel instead of binding.
				if (Inputs.KeyUp (Inputs.Key.LeftClick) || Inputs.KeyUp (Inputs.Key.RightClick) ||
					Inputs.KeyUp (Inputs.Key.Escape)) {
					Inputs.instance.TryRebindKey (m_Key, revertCode);
					m_BindingText.text = revertCode.ToString ();
					break;
				}
				if (KeyBindingParser.HasNewBinding (ref code)) {
					if (Inputs.instance.TryRebindKey (m_Key, code)) {
						m_BindingText.text = code.ToString ();
						SaveGameManager.instance.WriteSettings ();
						break;
					}
					// TryRebindKey refuses None and any key already held by the first three
					// actions, so clearing code keeps the loop waiting for another key.
					code = KeyCode.None;
				}
				yield return null;
			}
			m_Button.enabled = true;
			m_Menu.rebinding = false;
			m_Menu.SetDescriptionText (string.Empty);
			TransparencyButton.RemoveBlocker (this);
		}
		#endregion

		#region Hover
		private void Hover (bool hovering) {
			// Hover text is skipped during a rebind so the rebind prompt stays visible.
			if (m_Menu && !m_Menu.rebinding)
			m_Menu.SetDescriptionText (hovering ? m_DescriptionText : string.Empty);
		}
		#endregion
	}
}
