using UnityEngine;
using Echoes.Units.Abilities;

namespace Echoes
{
	/// <summary>
	/// A grid tile whose action the unit standing on it can use from the action menu.
	/// </summary>
	public interface ISpecialTile : ISpecialAction
	{
		/// <summary>
		/// The grid position of the tile.
		/// </summary>
		IntVector2 position { get; }

		/// <summary>
		/// Whether the tile's action is shown at all.
		/// </summary>
		bool canBeSeen { get; }

		/// <summary>
		/// The sprite the grid overlay draws on the tile.
		/// </summary>
		Sprite gridSprite { get; }
	}
}
