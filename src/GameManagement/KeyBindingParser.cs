using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Echoes.GameManagement {
	/// <summary>
	/// Bindings are stored as an XML list of Binding elements whose integer attributes give the
	/// Inputs.Key index and the KeyCode value.
	/// </summary>
	public static class KeyBindingParser {

		#region Constants

		#region Xml
		private const string _KeyBindings = "KeyBindings";
		private const string _General = "General";
		private const string _Adventure = "Adventure";
		private const string _Combat = "Combat";
		private const string _Binding = "Binding";
		private const string _KeyCode = "KeyCode";
		private const string _InputType = "InputType";
		#endregion

		/// <summary>
		/// Keycodes to ignore: Escape, the right Command key and the Windows keys.
		/// </summary>
		private static readonly int[] _ForbiddenKeyCodes = {
			(int)KeyCode.Escape,
			(int)KeyCode.RightCommand,
			(int)KeyCode.LeftWindows,
			(int)KeyCode.RightWindows
		};
		#endregion

		/// <summary>
		/// Parses an XML file specifying the inputs that should be default when the game starts, then
		/// parses the settings file for custom versions of those keys.
		/// </summary>
		/// <param name="defaultsText">Content specifying default KeyCodes and the Inputs they correspond to.</param>
		/// <param name="customInputs">The up-to-date version of inputs, using custom bindings.</param>
		/// <param name="defaultInputs">The game's default inputs.</param>
		public static void Parse (string defaultsText, out KeyCode[] customInputs, out KeyCode[] defaultInputs) {
			// Actions missing from the defaults file stay KeyCode.None, which is the default value
			// of an enum.
			customInputs = new KeyCode[Inputs._KeysLength];
			defaultInputs = new KeyCode[Inputs._KeysLength];

			XElement xml = XElement.Parse (defaultsText);

			// Each element is removed after it is read, so a Binding nested under several groups
			// is counted only once.
			foreach (XElement element in xml.Descendants ().Where (el => el.Name == _Binding &&
				el.Parent.Name == _General).ToList ()) {
				int inputType, code;
				if (element.Attribute (_InputType) != null && element.Attribute (_KeyCode) != null &&
					int.TryParse (element.Attribute (_InputType).Value, out inputType) &&
					int.TryParse (element.Attribute (_KeyCode).Value, out code) &&
					System.Enum.IsDefined (typeof(Inputs.Key), inputType) &&
					System.Enum.IsDefined (typeof(KeyCode), code))
					defaultInputs [inputType] = (KeyCode)code;
				// Removed even when its attributes are invalid, so a bad entry is skipped and does
				// not fail the parse.
				element.Remove ();
			}

			foreach (XElement element in xml.Descendants ().Where (el => el.Name == _Binding &&
				el.Parent.Name == _Adventure).ToList ()) {
				int inputType, code;
				if (element.Attribute(_InputType) != null && element.Attribute (_KeyCode) != null &&
					int.TryParse (element.Attribute (_InputType).Value, out inputType) &&
					int.TryParse (element.Attribute (_KeyCode).Value, out code) &&
					System.Enum.IsDefined (typeof(Inputs.Key), inputType) &&
					System.Enum.IsDefined (typeof(KeyCode), code))
					defaultInputs[inputType] = (KeyCode)code;
				element.Remove ();
			}

			foreach (XElement element in xml.Descendants().Where (el => el.Name == _Binding &&
				el.Parent.Name == _Combat).ToList ()) {
				int inputType, code;
				if (element.Attribute(_InputType) != null && element.Attribute (_KeyCode) != null &&
					int.TryParse (element.Attribute (_InputType).Value, out inputType) &&
					int.TryParse (element.Attribute (_KeyCode).Value, out code) &&
					System.Enum.IsDefined (typeof(Inputs.Key), inputType) &&
					System.Enum.IsDefined (typeof(KeyCode), code))
					defaultInputs[inputType] = (KeyCode)code;
				element.Remove ();
			}

			// Custom bindings start as copies of the defaults, so saved settings need only list
			// the actions they change.
			for(int i = 0; i < defaultInputs.Length; i++)
				customInputs[i] = defaultInputs[i];

			// Without a SaveGameManager only the defaults apply; Inputs can reach this during
			// Awake.
			XElement bindings = SaveGameManager.instance ? SaveGameManager.instance.GetDataFromSettings (_KeyBindings) : null;
			if (bindings != null) {
				
				// Only direct children of the KeyBindings element count; a later entry for the
				// same action wins.
				foreach (XElement element in bindings.Descendants().Where (el => el.Name == _Binding &&
				el.Parent.Name == _KeyBindings)) {
					int inputType, code;
					if (element.Attribute(_InputType) != null && element.Attribute (_KeyCode) != null &&
						int.TryParse (element.Attribute (_InputType).Value, out inputType) &&
						int.TryParse (element.Attribute (_KeyCode).Value, out code) &&
						System.Enum.IsDefined (typeof(Inputs.Key), inputType) &&
						System.Enum.IsDefined (typeof(KeyCode), code))
						customInputs[inputType] = (KeyCode)code;
				}
			}
		}

		/// <summary>
		/// Write all current binding customization to an Xml in SaveGameManager.
		/// </summary>
		/// <param name="customInputs">The game's up-to-date inputs to be bound by the player.</param>
		/// <param name="defaultInputs">The game's default inputs.</param>
		public static void WriteCustomBindings (KeyCode[] customInputs, KeyCode[] defaultInputs) {
			if (!SaveGameManager.instance)
				return;

			XElement bindingsXml = new XElement (_KeyBindings);
			for (int i = 0; i < customInputs.Length; i++) {
				XElement binding = new XElement (_Binding);
				binding.SetAttributeValue (_InputType, i.ToString ());
				binding.SetAttributeValue (_KeyCode, ((int)customInputs [i]).ToString ());
				bindingsXml.Add (binding);
			}
			SaveGameManager.instance.AddStateToSettings (bindingsXml);
		}

		/// <summary>
		/// Searches for user input from the key.
		/// </summary>
		/// <param name="code">KeyCode found.</param>
		/// <returns>Returns false if no input was found.</returns>
		public static bool HasNewBinding (ref KeyCode code) {
			// Scans codes below 320, which covers keyboard and mouse keys but not joystick
			// buttons; undefined numbers in that range are skipped.
			for (int i = 0; i < 320; i++) {
				// Triggers on release, so the key that finishes the press does not also fire its
				// new action in the same frame.
				if (System.Enum.IsDefined (typeof(KeyCode), i) && !_ForbiddenKeyCodes.Contains (i) && Input.GetKeyUp ((KeyCode)i)) {
					code = (KeyCode)i;
					return true;
				}
			}
			return false;
		}
	}
}
