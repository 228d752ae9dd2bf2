using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Echoes.GameManagement;
using Echoes.Units;

namespace Echoes {
	/// <summary>
	/// Different ways the player inputs data to control the game.
	/// </summary>
	public class Inputs : MonoBehaviour {
		#region Constants

		#region Default Inputs

		/// <summary>
		/// Internal name for the texture used as the default cursor.
		/// </summary>
		private const string _CursorBase = "Cursor_Base";

		/// <summary>
		/// Internal name for a new texture to add as a cursor when something outside an EventSystem button is clicked. 
		/// </summary>
		private const string _CursorDown = "Cursor_Down";

		/// <summary>
		/// Total number of custiomizable keys. Customizable keys are all between LeftClick and CameraRight.
		/// </summary>
		public const int _KeysLength = (int)Key.CameraRight + 1;

		/// <summary>
		/// Index of the first General-specific key.
		/// </summary>
		public const int _GeneralIndex = (int)Key.Objective;

		/// <summary>
		/// Index of the first Adventure-specific key
		/// </summary>
		public const int _AdventureIndex = (int)Key.Interact;

		/// <summary>
		/// Index of the first Combat-specific key,
		/// </summary>
		public const int _CombatIndex = (int)Key.ActionPanelUp;

		/// <summary>
		/// How long until the cursor should disappear from the screen during the WorldMode
		/// </summary>
		private const float _CursorHideDuration = 2;
		#endregion

		#endregion

		#region Nested Declarations
		/// <summary>
		/// Types of different interaction keys
		/// </summary>
		public enum Key : int {
			/// <summary>
			/// No key.
			/// </summary>
			None,
			/// <summary>
			/// Primary button on the mouse
			/// </summary>
			LeftClick,
			/// <summary>
			/// Secondary button on the mouse
			/// </summary>
			RightClick,
			/// <summary>
			/// Cancel current action or active menu.
			/// </summary>
			Escape,
			/// <summary>
			/// Open menu with goal description of current level or combat.
			/// </summary>
			Objective,
			/// <summary>
			/// Open menu with instructions on how to play the game.
			/// </summary>
			Help,
			/// <summary>
			/// Interact with world objects.
			/// </summary>
			Interact,
			/// <summary>
			/// Alternative key to interact with world objects.
			/// </summary>
			InteractAlt,
			/// <summary>
			/// Move up
			/// </summary>
			Up,
			/// <summary>
			/// Move down
			/// </summary>
			Down,
			/// <summary>
			/// Move left
			/// </summary>
			Left,
			/// <summary>
			/// Move right
			/// </summary>
			Right,
			/// <summary>
			/// Alternative button to move up
			/// </summary>
			UpAlt,
			/// <summary>
			/// Alternative button to move down
			/// </summary>
			DownAlt,
			/// <summary>
			/// Alternative button to move left
			/// </summary>
			LeftAlt,
			/// <summary>
			/// Alternative button to move right
			/// </summary>
			RightAlt,
			/// <summary>
			/// Activate the first menu option. In the action panel, this opens the action.
			/// </summary>
			Option1,
			/// <summary>
			/// Activate the second menu option. In the action panel, this cancels the action.
			/// </summary>
			Option2,
			/// <summary>
			/// Activate the third menu option.
			/// </summary>
			Option3,
			/// <summary>
			/// Alternate button for Option1.
			/// </summary>
			Option1Alt,
			/// <summary>
			/// Alternate button for Option2.
			/// </summary>
			Option2Alt,
			/// <summary>
			/// Alternate button for Option3.
			/// </summary>
			Option3Alt,
			/// <summary>
			/// Toggle between walking and running. Set different unit move types accroding to existing settings.
			/// </summary>
			ToggleRun,
			/// <summary>
			/// Alternative button to toggle between walking and running.
			/// </summary>
			ToggleRunAlt,
			/// <summary>
			/// Move the action panel's options up
			/// </summary>
			ActionPanelUp,
			/// <summary>
			/// Move the action panel's options down
			/// </summary>
			ActionPanelDown,
			/// <summary>
			/// Move the action panel's options left
			/// </summary>
			ActionPanelLeft,
			/// <summary>
			/// Move the action panel's options right
			/// </summary>
			ActionPanelRight,
			/// <summary>
			/// Show terrain information while targeting tiles.
			/// </summary>
			Environment,
			/// <summary>
			/// Confirm an action within combat.
			/// </summary>
			ConfirmAction,
			/// <summary>
			/// Initiate an ambush from a side with active squaddies, during combat.
			/// </summary>
			Ambush,
			/// <summary>
			/// Cycles through active squaddies one at a time, during combat.
			/// </summary>
			CycleActive,
			/// <summary>
			/// Advances the turn order, immediately activating the next unit in line.
			/// </summary>
			AdvanceTurn,
			/// <summary>
			/// Show the grid line edges, if combat has them disabled.
			/// </summary>
			ShowGridEdge,
			/// <summary>
			/// Show the units' shields immediately, if combat has showing disabled on impact.
			/// </summary>
			ShowShields,
			/// <summary>
			/// Show the the enemy's potential range.
			/// </summary>
			EnemyRange,
			/// <summary>
			/// Double the speed at which scripted combatants move when not an animated walk.
			/// </summary>
			FastForward,
			/// <summary>
			/// Move the camera's zoom in.
			/// </summary>
			ZoomIn,
			/// <summary>
			/// Move the camera's zoom out.
			/// </summary>
			ZoomOut,
			/// <summary>
			/// Move the camera's up manually.
			/// </summary>
			CameraUp,
			/// <summary>
			/// Move the camera's down manually.
			/// </summary>
			CameraDown,
			/// <summary>
			/// Move the camera's left manually.
			/// </summary>
			CameraLeft,
			/// <summary>
			/// Move the camera's right manually.
			/// </summary>
			CameraRight,
		} 
		#endregion

		#region Members

		/// <summary>
		/// Texture to show in place of the base mouse cursor.
		/// </summary>
		private Texture2D m_CursorBase;

		/// <summary>
		/// Texture to show in place of the mouse cursor while a mouse button is held.
		/// </summary>
		private Texture2D m_CursorDown;
		#endregion

		#region Static Variables
		/// <summary>
		/// Relative position of cursor to texture origin. Same value used by CursorMode.Here, since the cursor origin
		/// doesn't start at the first pixel. Adjusting this number can align the cursor better with the target, but
		/// also makes the cursor appear less, well, natural.
		/// </summary>
		private static readonly Vector2 _Hotspot = new Vector2 (3f, 2f);

		/// <summary>
		/// Consistent cursor origin for better mouse input.
		/// </summary>
		private static readonly CursorMode _CursorMode = CursorMode.Auto;
		#endregion

		#region Events
		/// <summary>
		/// Raised only when the unit under the cursor changes, with null when the cursor leaves all
		/// units or hovering is suspended.
		/// </summary>
		public static event Action<UnitManager> OnGridUnitHover = delegate { };
		/// <summary>
		/// Raised for each key whose binding TryRebindKey clears because another action took the
		/// same key code.
		/// </summary>
		public event Action<Key> OnRebindKey = delegate { };
		/// <summary>
		/// Raised from Update for every bound action whose key was released this frame, even while
		/// input is blocked.
		/// </summary>
		public static event Action<Key> OnInteractionKey = delegate { };
		public static event Action OnResetBindings = delegate { };
		#endregion

		#region Variables
		/// <summary>
		/// Saved keys used for interaction inputs.
		/// </summary>
		private KeyCode[] m_InputKeys = new KeyCode [_KeysLength];

		/// <summary>
		/// Keys that are considered default.
		/// </summary>
		private KeyCode[] m_DefaultKeys = new KeyCode[_KeysLength];

		/// <summary>
		/// Saved keys that are only in effect during a single frame
		/// </summary>
		private bool[,] m_KeyPresses = new bool[3, _KeysLength];

		/// <summary>
		/// Settings-specific keybindings text file.
		/// </summary>
		[SerializeField]
		private TextAsset m_DefaultBindings;

		/// <summary>
		/// False once the mouse has stayed within one pixel for _CursorHideDuration seconds; Update
		/// shows the cursor only while this is true and input is permitted.
		/// </summary>
		private bool m_CursorVisibleThroughMovement = true;

		/// <summary>
		/// Seconds left before a still cursor hides; reset to _CursorHideDuration whenever the
		/// mouse moves more than one pixel.
		/// </summary>
		private float m_CursorHideTime = _CursorHideDuration;

		private Vector3 m_LastKnownCursorPosition = Vector2.zero;
		#endregion

		#region Properties
		/// <summary>
		/// Returns true specifically during the same frame any key is pressed.
		/// </summary>
		public static bool anyKeyDown {
			// Ignores blockers, unlike KeyDown, so it reports presses even while gameplay input is
			// blocked.
			get { return instance.m_AnyKeyDown; }
		}

		/// <summary>
		/// Holds whether any key on the keyboard has been released for this frame.
		/// </summary>
		public static bool anyKeyUp {
			get { return instance.m_AnyKeyUp; }
		}

		/// <summary>
		/// Get whether the mouse button was lifted since the last frame.
		/// </summary>
		public static bool KeyUp (Key type) { return _InputPermitted && instance.m_KeyPresses [2, (int)type]; }

		/// <summary>
		/// Get whether the mouse button was lifted since the last frame.
		/// </summary>
		public static bool KeyUp (Key main, Key alt) { return _InputPermitted && (instance.m_KeyPresses [2, (int)main] || instance.m_KeyPresses [2, (int)alt]); }

		/// <summary>
		/// Get whether the mouse button was lifted since the last frame.
		/// </summary>
		public static bool KeyUp (Key main, Key alt1, Key alt2)
		{
			// Row 2 of m_KeyPresses holds releases, row 1 holds keys still held and row 0 holds
			// presses; all overloads return false while any blocker is active.
			return _InputPermitted && (instance.m_KeyPresses [2, (int)main] ||
				instance.m_KeyPresses [2, (int)alt1] || instance.m_KeyPresses [2, (int)alt2]);
		}

		/// <summary>
		/// Get whether the mouse button is currently held.
		/// </summary>
		public static bool KeyHeld(Key type) { return _InputPermitted && instance.m_KeyPresses[1, (int)type]; }

		/// <summary>
		/// Get whether the mouse button is currently held.
		/// </summary>
		public static bool KeyHeld(Key main, Key alt) { return _InputPermitted && (instance.m_KeyPresses[1, (int)main] || instance.m_KeyPresses[1, (int)alt]); }

		/// <summary>
		/// Get whether the mouse button is currently held.
		/// </summary>
		public static bool KeyHeld(Key main, Key alt1, Key alt2) { return _InputPermitted && (instance.m_KeyPresses[1, (int)main] || instance.m_KeyPresses[1, (int)alt1] || instance.m_KeyPresses[1, (int)alt2]); }

		/// <summary>
		/// Get whether the mouse button was pressed down this frame.
		/// </summary>
		public static bool KeyDown(Key type) { return _InputPermitted && instance.m_KeyPresses[0, (int)type]; }

		/// <summary>
		/// Get whether the mouse button was pressed down this frame.
		/// </summary>
		public static bool KeyDown(Key main, Key alt) { return _InputPermitted && (instance.m_KeyPresses[0, (int)main] || instance.m_KeyPresses[0, (int)alt]); }

		/// <summary>
		/// Get whether the mouse button was pressed down this frame.
		/// </summary>
		public static bool KeyDown(Key main, Key alt1, Key alt2) { return _InputPermitted && (instance.m_KeyPresses[0, (int)main] || instance.m_KeyPresses[0, (int)alt1] || instance.m_KeyPresses[0, (int)alt2]); }

		/// <summary>
		/// Turn off all key presses. For use when something consumes input observation on the frame.
		/// </summary>
		public static void EatKeys() {
			// The held row is left alone, so KeyHeld still reports keys that remain down after the
			// press and release rows are cleared.
			for(int i = 0; i < instance.m_KeyPresses.GetLength(1); i++) {
				instance.m_KeyPresses[0, i] = false;
				instance.m_KeyPresses[2, i] = false;
			}
			instance.m_AnyKeyDown = false;
			instance.m_AnyKeyUp = false;
		}

		/// <summary>
		/// Returns the tile the mouse is position above
		/// </summary>
		public static IntVector2 tile { get { return instance.m_Tile; } }
		/// <summary>
		/// Null while input is blocked, there is no combat, combat is suspended or time is paused.
		/// </summary>
		private IntVector2 m_Tile;

		/// <summary>
		///  Returns the unit under the mouse cursor.
		/// </summary>
		public static UnitManager unit { get { return instance.m_Unit; } }
		private UnitManager m_Unit;
		private bool m_AnyMouseButtonDown;
		private bool m_AnyKeyDown = false;
		private bool m_AnyKeyUp = false;
		#endregion

		/// <summary>
		/// Gets the current key code that would execute an action
		/// </summary>
		public KeyCode GetKeyCode(Key key) {
			// Returns KeyCode.None for an action that is unbound, including one emptied by
			// UnbindKey or a rebind conflict.
			return m_InputKeys[(int)key];
		}

		/// <summary>
		/// Remove the key bind for the specified action.
		/// </summary>
		/// <param name="key">Key to unbind.</param>
		public void UnbindKey(Key key) {
			// The stored default is kept, so ResetKeyBindings can still restore it.
			m_InputKeys[(int)key] = KeyCode.None;
		}

		#region Public Methods
		/// <summary>
		/// Revert all bindings to their defaults.
		/// </summary>
		public void ResetKeyBindings() {
			// Copies values rather than sharing the array, so later rebinds never change the
			// defaults.
			for(int i = 0; i < m_InputKeys.Length; i++) {
				m_InputKeys[i] = m_DefaultKeys[i];
			}
			OnResetBindings();
		}

		/// <summary>
		/// Reuest the assignment of a new key.
		/// </summary>
		public bool TryRebindKey(Key key, KeyCode newKey) {
			// Keys below _GeneralIndex (None, LeftClick, RightClick, Escape) can never be rebound,
			// and a new key may not reuse one of their codes.
			int index = (int)key;
			if(index < _GeneralIndex || newKey == KeyCode.None)
				return false;
			for(int i = 0; i < _GeneralIndex; i++) {
				if(m_InputKeys[i] == newKey)
					return false;
			}
			// General keys conflict with every group, so a matching binding in any of the General,
			// Adventure or Combat ranges is cleared.
			if(index < _AdventureIndex) {
				for(int i = _GeneralIndex; i < _KeysLength; i++) {
					if(m_InputKeys[i] == newKey) {
						m_InputKeys[i] = KeyCode.None;
						OnRebindKey((Key)i);
					}
				}
				m_InputKeys[index] = newKey;
				return true;
			}
			// Adventure keys conflict only with General and Adventure keys; a Combat key may share
			// the same code.
			if(index < _CombatIndex) {
				for(int i = _GeneralIndex; i < _CombatIndex; i++) {
					if(m_InputKeys[i] == newKey) {
						m_InputKeys[i] = KeyCode.None;
						OnRebindKey((Key)i);
					}
				}
				m_InputKeys[index] = newKey;
				return true;
			}
			// Combat-specific keys
			for(int i = _GeneralIndex; i < _AdventureIndex; i++) {
				if(m_InputKeys[i] == newKey) {
					m_InputKeys[i] = KeyCode.None;
					OnRebindKey((Key)i);
				}
			}
			// Combat keys conflict with General and Combat keys but may share a code with
			// Adventure keys, because the two modes are never active together.
			for(int i = _CombatIndex; i < _KeysLength; i++) {
				if(m_InputKeys[i] == newKey) {
					m_InputKeys[i] = KeyCode.None;
					OnRebindKey((Key)i);
				}
			}
			m_InputKeys[index] = newKey;
			return true;
		}

		/// <summary>
		/// Writes every binding, not only the changed ones; the default array goes unused here.
		/// </summary>
		public void WriteBindings() {
			KeyBindingParser.WriteCustomBindings(m_InputKeys, m_DefaultKeys);
		}
		#endregion

		#region Mono
		private void Awake () {
			if (!_Instance)
				_Instance = this;
			else if (_Instance != this) {
				// Destroys only this component, not its GameObject, so other components on a
				// duplicate object survive.
				Destroy (this);
				return;
			}

			DontDestroyOnLoad (gameObject);
			// Replaces both arrays with new ones, so bindings come from the defaults file merged
			// with the saved settings.
			KeyBindingParser.Parse (m_DefaultBindings.text, out m_InputKeys, out m_DefaultKeys);
			if (!m_CursorBase) {
				m_CursorBase = Resources.Load (_CursorBase) as Texture2D;
			}
			if (!m_CursorDown) {
				m_CursorDown = Resources.Load (_CursorDown) as Texture2D;
			}
			// A missing texture gives a null cursor, which Unity shows as the system cursor.
			Cursor.SetCursor (m_CursorBase, _Hotspot, _CursorMode);
		}

		private void Update() {
			bool cursorDown = false;
			for(int i = 0; i < 3; i++) {
				if(Input.GetMouseButton(i)) {
					cursorDown = true;
					break;
				}
			}
			// Sets the cursor only when the button state changes, not every frame.
			if(m_AnyMouseButtonDown != cursorDown) {
				m_AnyMouseButtonDown = cursorDown;
				Cursor.SetCursor(cursorDown ? m_CursorDown : m_CursorBase, _Hotspot, _CursorMode);
			}
			// Called every frame so that blockers destroyed without unblocking still lift the
			// block.
			ValidateBlockers();

			// Movement of one pixel or less counts as still, so small jitter does not keep the
			// cursor shown.
			if (Vector3.Distance (m_LastKnownCursorPosition, Input.mousePosition) > 1) {
				m_CursorVisibleThroughMovement = true;
				m_LastKnownCursorPosition = Input.mousePosition;
				m_CursorHideTime = _CursorHideDuration;
			} else if (m_CursorHideTime > 0) {
				m_CursorHideTime -= Time.deltaTime;
			} else {
				m_CursorVisibleThroughMovement = false;
			}

			Cursor.visible = m_CursorVisibleThroughMovement && _InputPermitted;

			// Both flags are rebuilt from scratch each frame; EatKeys can clear them again later
			// in the same frame.
			m_AnyKeyDown = false;
			m_AnyKeyUp = false;
			for(int i = 0; i < _KeysLength; i++) {
				bool down = Input.GetKeyDown(m_InputKeys[i]);
				if(down)
					m_AnyKeyDown = true;
				m_KeyPresses[0, i] = down;
				m_KeyPresses[1, i] = Input.GetKey(m_InputKeys[i]);
				bool up = Input.GetKeyUp(m_InputKeys[i]);
				m_KeyPresses[2, i] = up;
				// m_AnyKeyUp is set only inside this check; the event starts with an empty
				// delegate, so the null test always passes.
				if (up && OnInteractionKey != null) {
					m_AnyKeyUp = true;
					OnInteractionKey((Key)i);
				}
			}

			// Every check must run before Grid and Camera.main are used, because those lookups are
			// only valid while combat runs unsuspended.
			if(!_InputPermitted || CombatManager.instance == null || CombatManager.instance.suspended || Time.timeScale == 0) {
				m_Tile = null;
				if (m_Unit != null) {
					m_Unit = null;
					OnGridUnitHover (m_Unit);
				}
			} else {
				m_Tile = Grid.instance.ToGrid (Camera.main.ScreenToWorldPoint (Input.mousePosition));
				UnitManager unit = Grid.instance.GetUnit (m_Tile);
				// Compares before raising the event, so listeners fire once per change and not
				// once per frame.
				if (unit != m_Unit) {
					m_Unit = unit;
					OnGridUnitHover (m_Unit);
				}
			}
		}
		#endregion

		#region Blocking
		/// <summary>
		/// The list holds no duplicates, so a single UnblockInteraction call releases a blocker
		/// however many times it blocked.
		/// </summary>
		private static readonly List<MonoBehaviour> _Blockers = new List<MonoBehaviour>();

		private static bool _InputPermitted = true;

		/// <summary>
		/// Allow a script to pause gameplay inputs like camera controls and selecting tiles.
		/// </summary>
		/// <param name="blocker">Manager doing the blocking.</param>
		public static void BlockInteraction (MonoBehaviour blocker) {
			// The Contains check prevents duplicates, so repeated blocking by the same script
			// never needs more than one unblock.
			if (!_Blockers.Contains (blocker)) {
				_Blockers.Add (blocker);
			}
			ValidateBlockers ();
		}

		/// <summary>
		/// Return control of inputs to the player.
		/// </summary>
		/// <param name="blocker">Manager that was previously preventing the player from entering inputs.</param>
		public static void UnblockInteraction (MonoBehaviour blocker) {
			_Blockers.Remove (blocker);
			ValidateBlockers ();
		}

		/// <summary>
		/// Remove destroyed blockers and update whether input is permitted.
		/// </summary>
		private static void ValidateBlockers () {
			// The index advances only when nothing is removed, so no item is skipped after
			// RemoveAt.
			for (int i = 0; i < _Blockers.Count; ) {
				// Unity's null test is also true for destroyed objects, which removes blockers
				// that were destroyed while still blocking.
				if (!_Blockers[i]) {
					_Blockers.RemoveAt (i);
				} else {
					i++;
				}
			}
			_InputPermitted = _Blockers.Count == 0;
		}
		#endregion Blocking

		#region Singleton
		/// <summary>
		/// Shared instance of this controller.
		/// </summary>
		private static Inputs _Instance = null;
		/// <summary>
		/// Shared instance of this controller.
		/// </summary>
		public static Inputs instance {
			get {
				// Takes the scene's Inputs, even one whose Awake has not run yet, so its bindings
				// load; only when there is none is a fresh Inputs object made from code.
				return _Instance ?? (_Instance = FindObjectOfType<Inputs>() ?? new GameObject("Inputs").AddComponent<Inputs>());
			}
		}
		#endregion
	}
}
