using UnityEngine;

namespace Echoes.Units.Abilities
{
	/// <summary>
	/// An ability the player can click in the action menu.
	/// </summary>
	public interface ISpecialAction : ISpecialAbility
	{
		/// <summary>
		/// The button images for the action menu.
		/// </summary>
		Sprite[] buttonSprites { get; }

		/// <summary>
		/// Whether the action can be used right now.
		/// </summary>
		bool canSpecialAction { get; }

		/// <summary>
		/// The willpower the action spends.
		/// </summary>
		int willpowerCost { get; }

		void ClickAction();

		void HoverAction(bool hover);
	}
}
