using System.Collections.Generic;

namespace Echoes.AI
{
	/// <summary>
	/// An ability the AI can weigh and use (BattleCry, BruteStrength, Charge).
	/// </summary>
	public interface IAIAction
	{
		/// <summary>
		/// The options of using the ability from the parent's tile, each built on the parent.
		/// </summary>
		List<AIMoveData> GetAIAttacksFromParent(AIMoveData parent);

		/// <summary>
		/// Uses the ability as the chosen option says.
		/// </summary>
		void AIUseSpecialAction(AIMoveData move);
	}
}
