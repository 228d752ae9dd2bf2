namespace Echoes.Units
{
	/// <summary>
	/// One candidate AI turn plus its scores, compared with IsBetterThan to pick a best option.
	/// </summary>
	[System.Serializable]
	public class AITurn
	{
		public PathInfo move;
		public IntVector2 attack;
		public IntVector2 attackFacing;
		public int kills;
		public int damageDealt;
		public int totalDistanceToEnemies;
		public bool targetHasTaunt = false;
		public bool isSpecialAttack;
		// This is the enemies health divided by damage dealt, to be used with abilities that do not cap an enemy's HP at 0
		public int enemyRemainingSurvivability = System.Int32.MaxValue;
	
		public void Reset()
		{	// Restart
			move = null;
			attack = null;
			attackFacing = null;
			kills = 0;
			damageDealt = 0;
			totalDistanceToEnemies = 0;
			enemyRemainingSurvivability = System.Int32.MaxValue;
			targetHasTaunt = false;
			isSpecialAttack = false;
		}
		/// <summary>
		/// Criteria are checked in priority order and the first one that differs decides; fully
		/// equal turns return false, so the earlier candidate is kept.
		/// </summary>
		public bool IsBetterThan( AITurn otherTurn )
		{
			// The new turn is better if it has a higher kill count
			if (kills != otherTurn.kills)
				return kills > otherTurn.kills;
			// Attacking a taunt unit is better (used for soldiers)
			if (targetHasTaunt != otherTurn.targetHasTaunt)
				return targetHasTaunt;
			// The new turn is better if it has a higher damage count
			if(damageDealt != otherTurn.damageDealt)
				return damageDealt > otherTurn.damageDealt;

			// Lower remaining survivability is preferred, meaning the target is closer to dying.
			if (enemyRemainingSurvivability != otherTurn.enemyRemainingSurvivability)
				return enemyRemainingSurvivability < otherTurn.enemyRemainingSurvivability;

			// The new turn is better if there is a greater total distance to all enemies at the end of the turn
			if(totalDistanceToEnemies != otherTurn.totalDistanceToEnemies)
				return totalDistanceToEnemies > otherTurn.totalDistanceToEnemies;
			
			// The new turn is better if it attacks, but doesn't specialise
			if(isSpecialAttack != otherTurn.isSpecialAttack)
				return !isSpecialAttack;
			
			// No improvement
			return false;
		}
		
		/// <summary>
		/// A shallow copy: move, attack and attackFacing keep the same object references.
		/// </summary>
		public AITurn copy { get { return new AITurn() { move = move, attack = attack, attackFacing = attackFacing, kills = kills, targetHasTaunt = targetHasTaunt, damageDealt = damageDealt, enemyRemainingSurvivability = enemyRemainingSurvivability, totalDistanceToEnemies = totalDistanceToEnemies, isSpecialAttack = isSpecialAttack }; } }
	}
}
