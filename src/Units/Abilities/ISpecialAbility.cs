namespace Echoes.Units.Abilities
{
	/// <summary>
	/// Any ability, passive or special tile that the unit panels and the action menu can name.
	/// </summary>
	public interface ISpecialAbility
	{
		/// <summary>
		/// The name shown when the ability is hovered.
		/// </summary>
		string hoverText { get; }

		/// <summary>
		/// The key of the ability's entry in the help texts.
		/// </summary>
		string helpTextKey { get; }
	}
}
