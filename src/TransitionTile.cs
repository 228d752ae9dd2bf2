/*
 * Links this tile to an exit tile and, when clicked, carries the active unit between them.
 * Transition hides the player actions, walks the unit off past the entry facing while fading it
 * out, then jumps it beyond the exit tile. It pans the camera and waits, walks the unit onto the
 * exit tile while fading it in, then tops its movement up to 2 and returns it to move selection.
 */
using System.Collections;

using UnityEngine;

using Echoes.CameraTools;
using Echoes.Units;
using Echoes.Units.Abilities;

namespace Echoes {
	public class TransitionTile : MonoBehaviour, ISpecialTile, ISpecialAbility, ISpecialAction {
		#region Constants

		private const string s_HoverText = "Transit";
		private const string s_HelpKey = "Transit Tile";
		/// <summary>
		/// Comes to about 0.583 seconds for each fade, out and in.
		/// </summary>
		private const float _BaseFadeTime = 0.35f / 0.6f;

		#endregion Constants

		#region Editor

		[SerializeField]
		private Sprite[] m_ButtonSprites = new Sprite[3];
		[SerializeField]
		private Sprite m_GridSprite = null;
		[SerializeField]
		private Sprite m_GridSpriteLit = null;
		[SerializeField]
		private IntVector2 m_Position = IntVector2.zero;
		[SerializeField]
		private IntVector2.Facing m_Facing = IntVector2.Facing.zero;
		[SerializeField]
		private TransitionTile m_TileOut = null;
		[SerializeField]
		private GameObject m_EntryMask = null;
		[SerializeField]
		private GameObject m_ExitMask = null;

		#endregion Editor

		#region Properties

		public Sprite[] buttonSprites { get { return m_ButtonSprites; } }
		public IntVector2 position { get { return m_Position; } }
		public string helpTextKey { get { return s_HelpKey; } }
		public string hoverText { get { return s_HoverText; } }
		public Sprite gridSprite { get { return m_GridSprite; } }
		public Sprite gridSpriteLit { get { return m_GridSpriteLit; } }
		public int willpowerCost { get { return 0; } }
		public bool canBeSeen { get { return true; } }

		#endregion Properties

		private UnitManager m_Unit;

		/// <summary>
		/// Registers the tile with the grid UI for drawing and with PlayerActions as a special
		/// action.
		/// </summary>
		public void AddTile() {
			GridUI.instance.AddSpecialTile(this);
			PlayerActions.instance.AddSpecialAction(this);
		}

		public void ClickAction() {
			StartCoroutine(Transition());
		}

		public void HoverAction(bool hover) {
		}

		#region ISpecialAction

		/// <summary>
		/// Usable only when the active unit stands on this tile and no unit occupies the exit tile.
		/// </summary>
		public bool canSpecialAction {
			get {
				return CombatManager.instance.activeUnit.movement.position == m_Position
					&& Grid.instance.GetUnit(m_TileOut.m_Position) == null;
			}
		}

		#endregion ISpecialAction

		private IEnumerator Transition() {
			m_Unit = CombatManager.instance.activeUnit;

			PlayerActions.instance.Hide();
			m_EntryMask.SetActive(true);
			m_ExitMask.SetActive(true);

			// Starts the unit walking toward the tile one step beyond the entry along its facing
			// while the fade runs.
			m_Unit.movement.Move(Grid.instance.ToWorld(m_Position + m_Facing));

			float fadeTime = 0f;
			while (fadeTime < _BaseFadeTime)
			{
				fadeTime += Time.deltaTime;

				Color c = m_Unit.sprite.color;
				// Alpha falls from 1 to 0 as fadeTime rises; Lerp clamps, so a last frame that
				// overshoots still ends at 0.
				c.a = Mathf.Lerp(1f, 0f, fadeTime / _BaseFadeTime);
				m_Unit.sprite.color = c;

				yield return null;
			}

			// Jumps onto the exit tile, then to the world point one step beyond it along the exit
			// facing, so the later Move walks the unit back in.
			m_Unit.movement.Jump(m_TileOut.m_Position);
			m_Unit.movement.Jump(Grid.instance.ToWorld(m_TileOut.m_Position + m_TileOut.m_Facing));

			//Switch view 
			CombatCamera.instance.MoveCamera(Grid.instance.ToWorld(m_TileOut.position));
			// Waits for the camera pan to finish before the unit reappears.
			while (CombatCamera.instance.autoMoving) {
				yield return null;
			}

			m_Unit.movement.Move(Grid.instance.ToWorld(m_TileOut.m_Position));

			fadeTime = 0f;
			while (fadeTime < _BaseFadeTime) {
				fadeTime += Time.deltaTime;

				Color c = m_Unit.sprite.color;
				c.a = Mathf.Lerp(0f, 1f, fadeTime / _BaseFadeTime);
				m_Unit.sprite.color = c;

				yield return null;
			}

			m_EntryMask.SetActive(false);
			m_ExitMask.SetActive(false);

			//refresh Movement
			if (m_Unit.turn.movement < 2) {
				m_Unit.turn.SetMovement(2);
			}
			m_Unit.playerInteraction.GoToSelectMove();

			m_Unit = null;
		}
	}
}
