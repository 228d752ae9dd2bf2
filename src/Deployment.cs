using System;
using System.Collections.Generic;
using Echoes.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
	/// <summary>
	/// The phase before a fight: the player picks up a player unit standing on a deployment tile and
	/// puts it on another deployment tile, swapping places with a unit there. The start button ends
	/// it and makes the battle's first turn.
	/// </summary>
	public class Deployment : MonoBehaviour
	{
		static Deployment _Instance = null;
		public static Deployment instance
		{
			get { return _Instance ?? (_Instance = FindObjectOfType<Deployment>()); }
		}

		static bool _InDeployment = false;
		/// <summary>
		/// True from StartDeployment until the start button or a combat reset.
		/// </summary>
		public static bool inDeployment { get { return _InDeployment; } }

		/// <summary>
		/// Raised with the picked-up unit, or with null when the pick is dropped.
		/// </summary>
		public event Action<UnitManager> OnSelectUnit;

		/// <summary>
		/// [SerializeField] The scene's Deployment tiles.
		/// </summary>
		[SerializeField] GridData m_Tiles;
		/// <summary>
		/// [SerializeField] Shown during deployment; its click starts the battle.
		/// </summary>
		[SerializeField] TransparencyButton m_StartButton;
		[SerializeField] Color m_TileColor = Color.blue;
		[SerializeField] Color m_SelectColor = Color.white;

		UnitManager m_Selected;
		List<Image> m_TileEdge = new List<Image>();
		List<Image> m_SelectEdge = new List<Image>();

		void Awake()
		{
			m_StartButton.OnClick += EndDeployment;
			m_StartButton.gameObject.SetActive(false);
			enabled = false;
		}

		void OnDestroy()
		{
			_Instance = null;
			_InDeployment = false;
		}

		public void StartDeployment()
		{
			_InDeployment = true;
			enabled = true;
			m_StartButton.gameObject.SetActive(true);
			m_TileEdge = BorderBuilder.instance.BuildBorder(m_Tiles.tiles, m_TileColor, GridUI.instance.externalTilesParent, true, false);
			BorderBuilder.instance.Fade(m_TileEdge, true, false, true);
		}

		/// <summary>
		/// Ends deployment without starting the battle, as a combat reset does.
		/// </summary>
		public void Reset()
		{
			SelectUnit(null);
			_InDeployment = false;
			enabled = false;
			m_StartButton.gameObject.SetActive(false);
			BorderBuilder.instance.Fade(m_TileEdge, false, true, false);
		}

		/// <summary>
		/// Nothing else makes the first turn of a fresh battle.
		/// </summary>
		void EndDeployment()
		{
			Reset();
			CombatManager.instance.AdvanceCombat();
		}

		void Update()
		{
			// Board clicks are ignored under screen panels, as in the observed unit panel.
			if (TransparencyButton.highestBlockedLayer >= TransparencyButton.Layer.ScreenUILayer || Inputs.tile == null)
			{
				return;
			}

			if (Inputs.KeyUp(Inputs.Key.RightClick))
			{
				SelectUnit(null);
			}
			else if (Inputs.KeyUp(Inputs.Key.LeftClick))
			{
				// A deployment tile that is empty or holds a player unit takes the picked-up unit;
				// otherwise the click picks up the unit on it, if any.
				UnitManager clicked = Inputs.unit;
				bool deployable = m_Tiles.tiles.Contains(Inputs.tile) && (!clicked || clicked.control == UnitManager.UnitController.Player);
				if (m_Selected && deployable && clicked != m_Selected)
				{
					Place(m_Selected, Inputs.tile);
					SelectUnit(null);
				}
				else
				{
					SelectUnit(deployable ? clicked : null);
				}
			}
		}

		/// <summary>
		/// A unit already on the tile leaves the grid first, so the two can take each other's tile.
		/// </summary>
		void Place(UnitManager unit, IntVector2 tile)
		{
			UnitManager other = Grid.instance.GetUnit(tile);
			IntVector2 from = unit.movement.position;
			if (other)
			{
				Grid.instance.RemoveUnit(other);
			}

			unit.movement.Jump(tile);
			if (other)
			{
				other.movement.Jump(from);
			}
		}

		void SelectUnit(UnitManager unit)
		{
			m_Selected = unit;
			BorderBuilder.instance.Fade(m_SelectEdge, false, true, false);
			m_SelectEdge = unit ? BorderBuilder.instance.BuildBorder(unit.movement.position, m_SelectColor, GridUI.instance.externalTilesParent, false, false) : new List<Image>();
			BorderBuilder.instance.Fade(m_SelectEdge, true, false, true);

			if (OnSelectUnit != null)
			{
				OnSelectUnit(unit);
			}
		}
	}
}
