using System.Collections.Generic;

namespace Echoes.Units.Abilities
{
	/// <summary>
	/// A targeted special attack. The unit holds it as its current special attack from the click
	/// until the attack ends.
	/// </summary>
	public interface ISpecialAttack
	{
		void StartSpecialAttack(List<UnitManager> targets);

		void EndSpecialAttack();

		/// <summary>
		/// The tiles the attack can target from the given position.
		/// </summary>
		List<IntVector2> GetValidAttacks(IntVector2 v);

		/// <summary>
		/// The units hit along with the main target.
		/// </summary>
		List<UnitManager> GetSecondaryTargets(UnitManager mainTarget);

		/// <summary>
		/// The damage the attack would deal to the target from the given position.
		/// </summary>
		int PredictDamage(UnitManager target, IntVector2 position);
	}
}
