using System.Collections.Generic;
using Echoes.Units;
using Echoes.Units.Abilities;

namespace Echoes.AI
{
	/// <summary>
	/// One option of an AI unit: the tile it ends on, with the path there (so UnitMovement.Move can
	/// walk it), what it attacks or uses from there, and its scores. A list of them sorts best first:
	/// by score, then attackScoreMinor, then objectiveScore, then the shorter path.
	/// </summary>
	public class AIMoveData : PathInfo, System.IComparable<AIMoveData>
	{
		public int attackScoreMajor;				// Damage dealt, less the price of the willpower spent
		public int attackScoreMinor;				// Resilience the target keeps, as a negative
		public int defenceScoreMajor;				// Damage taken on the way, as a negative
		public int objectiveScore;					// Set by the squad's objective, as a negative distance
		public UnitManager attackTarget;			// Target of a basic attack
		public List<UnitManager> specAttackTargets;	// Targets of the end ability
		public IAIAction endAbility;				// Ability used at the end tile
		public IntVector2.Facing endFacing;			// Facing the end ability is used in
		public int willpowerCost;					// Willpower spent by this option and those it builds on

		/// <summary>
		/// What the option gains now. A lethal path is -int.MaxValue/4, so the sum cannot overflow.
		/// </summary>
		public int score { get { return attackScoreMajor + defenceScoreMajor; } }

		/// <summary>
		/// Same tile and parent chain as the path.
		/// </summary>
		public AIMoveData(PathInfo path) : base(path, path.parent)
		{
		}

		public AIMoveData(IntVector2 position) : base(position)
		{
		}

		/// <summary>
		/// Builds on the parent: same tile and parent chain, its scores and willpower cost.
		/// </summary>
		public AIMoveData(AIMoveData parent) : base(parent, parent.parent)
		{
			attackScoreMajor = parent.attackScoreMajor;
			attackScoreMinor = parent.attackScoreMinor;
			defenceScoreMajor = parent.defenceScoreMajor;
			objectiveScore = parent.objectiveScore;
			willpowerCost = parent.willpowerCost;
		}

		/// <summary>
		/// The damage the unit would deal to the target from the position, with the attack or, if
		/// null, a basic attack. A kill counts the target's resilience plus the attack it can no
		/// longer make.
		/// </summary>
		public static int GetAttackValue(UnitLayerAI ai, UnitManager target, IntVector2 position, ISpecialAttack attack)
		{
			int damage = attack != null ? attack.PredictDamage(target, position) : ai.unit.stats.DetermineAttack(target, position);
			return damage >= target.stats.currentResilience ? target.stats.currentResilience + target.stats.attack : damage;
		}

		/// <summary>
		/// The price of spending the action's willpower: its cost for every point already missing.
		/// </summary>
		public static int GetWillpowerCost(ISpecialAction action, UnitManager unit)
		{
			return action.willpowerCost * (unit.stats.maxWillpower - unit.stats.willpower);
		}

		/// <summary>
		/// Negative when this option is better. A null other is ordered after this one.
		/// </summary>
		public int CompareTo(AIMoveData other)
		{
			if ((IntVector2)other == (IntVector2)null)
			{
				return -1;
			}
			if (score != other.score)
			{
				return other.score.CompareTo(score);
			}
			if (attackScoreMinor != other.attackScoreMinor)
			{
				return other.attackScoreMinor.CompareTo(attackScoreMinor);
			}
			if (objectiveScore != other.objectiveScore)
			{
				return other.objectiveScore.CompareTo(objectiveScore);
			}
			return base.CompareTo(other);
		}
	}
}
