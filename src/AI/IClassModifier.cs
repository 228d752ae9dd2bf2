namespace Echoes.AI
{
	/// <summary>
	/// Optional component on an AI unit that changes the scores of its options for its class.
	/// </summary>
	public interface IClassModifier
	{
		void ApplyMovementModifiers(AIMoveData move);

		void ApplyAttackModifiers(AIMoveData move);
	}
}
