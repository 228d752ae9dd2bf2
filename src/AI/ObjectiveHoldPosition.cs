namespace Echoes.AI
{
	/// <summary>
	/// Objective whose units hold their tile: UnitLayerAI gives them no movement, so they only
	/// attack what is in reach.
	/// </summary>
	public class ObjectiveHoldPosition : Objective
	{
	}
}
