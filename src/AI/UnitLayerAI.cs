using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echoes.Units;

namespace Echoes.AI
{
	/// <summary>
	/// Scores and runs one unit's moves and attacks. m_CurrentMoves is kept sorted so that index 0
	/// is the chosen action.
	/// </summary>
	public class UnitLayerAI : MonoBehaviour, System.IComparable<UnitLayerAI>
	{
		public Objective objective
		{
			get { return m_Objective; }
			set { m_Objective = value; }
		}

		public bool bestMoveHasAttack
		{
			get 
			{
				// Only meaningful just after GetMoves or GetAttacks, since it reads the top entry
				// of the last sort.
				return m_CurrentMoves.Count > 0 && (m_CurrentMoves[0].attackTarget != null || m_CurrentMoves[0].specAttackTargets != null);
			}
		}

		public bool bestMoveHasAbility
		{
			get 
			{
				return m_CurrentMoves.Count > 0 && m_CurrentMoves[0].endAbility != null;
			}
		}

		public bool active { get { return m_Active; } }
		public UnitManager unit { get { return m_Unit; } }

		public SquadLayerAI squad
		{
			get { return m_Squad; }
			set { m_Squad = value; }
		}

		public int storedDistance
		{
			get { return m_StoredDistance; }
			set { m_StoredDistance = value; }
		}
		
		public static event System.Action<UnitManager, List<object>> OnBecomeActive;
		
		Objective m_Objective;

		UnitManager m_Unit;

		IClassModifier m_ClassModifier;
		
		bool m_Active;

		SquadLayerAI m_Squad;

		int m_StoredDistance = int.MaxValue;

		List<AIMoveData> m_CurrentMoves = new List<AIMoveData>();
		public AIMoveData bestMove
		{
			get { return m_CurrentMoves.Count > 0 ? m_CurrentMoves[0] : null; }
		}

		void Awake()
		{
			m_Unit = GetComponent<UnitManager>();
			m_ClassModifier = GetComponent<IClassModifier>();
		}

		void OnDisable()
		{
			// Stops any move or attack that is in progress and clears active, so a squad waiting
			// on this unit does not hang.
			StopAllCoroutines();
			m_Active = false;
		}

		/// <summary>
		/// Gets the moves available This turn, ranked by pathfinding and the unit's behaviour.
		/// </summary>
		public void GetMoves()
		{
			m_CurrentMoves.Clear();
			PathInfo[,] paths = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
			// Build map of paths
			Grid.instance.FindPaths(m_Unit, m_Objective is ObjectiveHoldPosition ? 0 : m_Unit.turn.movement, new PathInfo(m_Unit.movement.position), paths);

			// Check all in range positions
			for (int col = 0; col < paths.GetLength(0); col++)
			{
				for (int row = 0; row < paths.GetLength(1); row++)
				{
					if (paths[col, row] == (PathInfo)null)
					{
						continue;
					}
					
					// Store moves as relative to path to end
					AIMoveData newMove = new AIMoveData(paths[col, row]);
					
					// How dangerous is this position
					PathInfo pathNode = paths[col, row];
					
					int damage = 0;
					// Walks the path back to its start and adds the zone-of-control attacks taken
					// along the way.
					for ( ; pathNode != (PathInfo)null; pathNode = pathNode.parent)
					{
						// Check ZoC
						if (pathNode.parent != (PathInfo)null && Grid.instance.CheckDenial(m_Unit, pathNode.parent))
						{
							List<UnitManager> deniers = Grid.instance.GetDeniers(m_Unit, pathNode.parent);
							for (int j = 0; j < deniers.Count; j++)
							{
								damage += deniers[j].stats.DetermineAttack(m_Unit, deniers[j].movement.position, 0, 1f);
							}
						}
					}
					// Will die
					if (damage >= m_Unit.stats.currentResilience || (m_Unit.stats.currentGuard == 0 &&  (2 * damage) >= m_Unit.stats.currentResilience))
					{
						// Dividing by four keeps sums of later scores from overflowing int.
						damage = int.MaxValue / 4;
					}
					newMove.defenceScoreMajor -= damage;
					
					// Used for attacks
					m_CurrentMoves.Add(newMove);
					
					// Check attacks
					GetAttacks(newMove);
				}
			}
			
			// Apply objective calculations
			for (int i = 0; i < m_CurrentMoves.Count; i++)
			{
				m_Objective.ApplyObjectiveModifiers(this, m_CurrentMoves[i]);
			}

			// Apply movement calculations
			if (m_ClassModifier != null)
			{
				for (int i = 0; i < m_CurrentMoves.Count; i++)
				{
					m_ClassModifier.ApplyMovementModifiers(m_CurrentMoves[i]);
				}
			}

			// Sort by score
			m_CurrentMoves.Sort();
		}

		public void GetAttacks()
		{
			// Don't want double entries
			m_CurrentMoves.Clear();
			GetAttacks(new AIMoveData(m_Unit.movement.position));
			
			for (int i = 0; i < m_CurrentMoves.Count; i++)
			{
				m_Objective.ApplyObjectiveModifiers(this, m_CurrentMoves[i]);
			}

			// Apply attack calculations
			if (m_ClassModifier != null)
			{
				for (int i = 0; i < m_CurrentMoves.Count; i++)
				{
					m_ClassModifier.ApplyAttackModifiers(m_CurrentMoves[i]);
				}
			}

			// Sort by score
			m_CurrentMoves.Sort();
		}

		/// <summary>
		/// Gets available attacks and tallies their score.
		/// </summary>
		/// <param name="position">Position.</param>
		void GetAttacks(AIMoveData position)
		{
			if (!m_Unit.turn.hasAction)
			{
				return;
			}
			
			PathInfo[,] targets = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
			Grid.instance.FindRange(position, m_Unit.stats.attackRange, targets, true);
			
			for (int col = 0; col < targets.GetLength(0); col++)
			{
				for (int row = 0; row < targets.GetLength(1); row++)
				{
					if (targets[col, row] == (PathInfo)null)
					{
						continue;
					}

					UnitManager target = Grid.instance.GetUnit(targets[col, row]);
					if (!target || target.faction == m_Unit.faction)
					{
						continue;
					}
					
					AIMoveData newAction = new AIMoveData(position);
				
					// How much damage will we do
					int damageDone = AIMoveData.GetAttackValue(this, target, position, null);
					newAction.attackScoreMajor = damageDone;
					// Leftover resilience counts against the attack. For example, 4 damage into 10
					// resilience gives a penalty of 6, and a killing blow gives 0.
					newAction.attackScoreMinor -= Mathf.Max(target.stats.currentResilience - damageDone, 0);
					newAction.attackTarget = target;
					
					m_CurrentMoves.Add(newAction);
				}
			}

			// Unit specific actions
			if (m_Unit.specialAbility1 != null && m_Unit.specialAbility1 is IAIAction)
			{
				m_CurrentMoves.AddRange((m_Unit.specialAbility1 as IAIAction).GetAIAttacksFromParent(position));
			}
			if (m_Unit.specialAbility2 != null && m_Unit.specialAbility2 is IAIAction)
			{
				m_CurrentMoves.AddRange((m_Unit.specialAbility2 as IAIAction).GetAIAttacksFromParent(position));
			}
		}
		
		// Move to moving
		public bool StartMovementPhase()
		{
			if (m_CurrentMoves.Count > 0)
			{
				CombatManager.instance.ChangeActiveUnit(m_Unit);
				StartCoroutine(MakeMove());
				return true;
			}
			return false;
		}

		IEnumerator MakeMove()
		{
			// Get out best move
			if (m_CurrentMoves.Count == 0)
			{
				Debug.LogError("Tried to have unit take its turn while it has no moves stored.");
				yield break;
			}
			m_Active = true;

			AIMoveData currentMove = m_CurrentMoves[0];
			// Move to best place
			if (currentMove != m_Unit.movement.position)
			{
				// Clear calls for by pass
				List<object> blockers = new List<object>();
				// Unit should take into account other calls for by pass
				if (OnBecomeActive != null)
				{
					OnBecomeActive(m_Unit, blockers);
				}
				// Wait on these calls
				while (blockers.Count > 0)
				{
					yield return null;
				}
				m_Unit.movement.Move(currentMove);
				// Unit may have counter or interuption so wait while it continues to act
				while (!m_Unit.idle && !m_Unit.combat.dead)
				{
					// Combat paused
					if (StrategyLayerAI.instance.paused)
					{	
						// After a pause, moves are recalculated and the best new move is run in a
						// nested coroutine.
						yield return StartCoroutine(ResumeSuspendedMove());
					}
					yield return null;
				}
			}
			m_Active = false;
		}

		IEnumerator ResumeSuspendedMove()
		{
			// Wait until resumed
			while (StrategyLayerAI.instance.paused)
			{
				yield return null;
			}
			
			// Recalculate
			GetMoves();
			
			// Resume
			if (m_CurrentMoves.Count > 0)
			{
				yield return StartCoroutine(MakeMove());
			}
		}
		
		// Move to attacking
		public bool StartAttackPhase()
		{
			if (m_CurrentMoves.Count > 0 && m_Unit.turn.hasAction)
			{
                CombatManager.instance.ChangeActiveUnit(m_Unit);
                StartCoroutine(MakeAttack());
                return true;
            }
            return false;
        }
		
		IEnumerator MakeAttack()
		{
			m_Active = true;

			// Basic attack are prioritized so if there is one use it
			AIMoveData currentAttack = m_CurrentMoves[0];
			if (currentAttack.endAbility != null)
			{
				// Clear calls for by pass
				List<object> blockers = new List<object>();
				// Unit should take into account other calls for by pass
				if (OnBecomeActive != null)
				{
					OnBecomeActive(m_Unit, blockers);
				}

				// Wait on these calls
				while (blockers.Count > 0)
				{
					yield return null;
				}

				List<UnitManager> targets = new List<UnitManager>();
				if (currentAttack.specAttackTargets != null)
				{
					targets.AddRange(currentAttack.specAttackTargets);
				}

				m_Unit.currentSpecialAttack = currentAttack.endAbility as Units.Abilities.ISpecialAttack;
				currentAttack.endAbility.AIUseSpecialAction(currentAttack);

				// This short delay gives the action time to take the unit out of idle before the
				// wait loop checks it.
				yield return new WaitForSeconds(0.5f);
				// Unit may have counter or interuption so wait while it continues to act
				while ((!m_Unit.idle && !m_Unit.combat.dead) || CombatEventManager.counterInProgress)
				{
					// Combat paused, recalculate once resumed
					if (StrategyLayerAI.instance.paused)
					{	
						yield return StartCoroutine(ResumeSuspendedAttack());
					}
					yield return null;
				}
				// Targets become idle after unit, so wait
				for (int i = 0; i < targets.Count; i++)
				{
					while (!targets[i].idle && !targets[i].combat.dead)
					{
						// Combat paused
						if (StrategyLayerAI.instance.paused)
						{	
							yield return StartCoroutine(ResumeSuspendedAttack());
						}
						yield return null;
					}
				}
			}
			else if (currentAttack.attackTarget != null)
			{
				// Clear calls for by pass
				List<object> blockers = new List<object>();
				// Unit should take into account other calls for by pass
				if (OnBecomeActive != null)
				{
					OnBecomeActive(m_Unit, blockers);
				}
				// Wait on these calls
				while (blockers.Count > 0)
				{
					yield return null;
				}
				
				List<UnitManager> enemies = new List<UnitManager>{currentAttack.attackTarget};
				if (m_Unit.combat.OnTryTargetUnits != null)
				{
					m_Unit.combat.OnTryTargetUnits(enemies, m_Unit.movement.position);
				}
				m_Unit.combat.StartFight(enemies);
				
				yield return new WaitForSeconds(0.5f);
				// Unit may have counter or interuption so wait while it continues to act
				while ((!m_Unit.idle && !m_Unit.combat.dead) || CombatEventManager.counterInProgress)
				{
					// Combat suspended
					if (StrategyLayerAI.instance.paused)
					{	
						// Kill fight and suspend
						if (m_Unit.turn.hasAction)
						{
							m_Unit.ForceToIdleState();
						}
						yield return StartCoroutine(ResumeSuspendedAttack());
					}
					yield return null;
				}
				// Targets become idle after unit, so wait
				for (int i = 0; i < enemies.Count; i++)
				{
					while ((!enemies[i].idle && !enemies[i].combat.dead) || CombatEventManager.counterInProgress)
					{
						// Combat paused
						if (StrategyLayerAI.instance.paused)
						{	
							// Kill fight and temporarily suspend
							if (m_Unit.turn.hasAction)
							{
								m_Unit.ForceToIdleState();
							}
							yield return StartCoroutine(ResumeSuspendedAttack());
						}
						yield return null;
					}
				}
			}
			m_Active = false;
		}

		IEnumerator ResumeSuspendedAttack()
		{
			// Wait until resumed
			while (StrategyLayerAI.instance.paused)
			{
				yield return null;
			}

			// Unit already acted somehow
			if (!m_Unit.turn.hasAction)
			{
				yield break;
			}
			
			// Recalculate attacks
			GetAttacks();
			
			// Resume
			if (m_CurrentMoves.Count > 0)
			{
				yield return StartCoroutine(MakeAttack());
			}
		}

		/// <summary>
		/// Sorts by stored distance, lowest first. A null other is ordered after this unit.
		/// </summary>
		public int CompareTo(UnitLayerAI other)
		{
			if (other == null)
			{
				return -1;
			}

			// Used for determining closest path in squad
			return m_StoredDistance - other.m_StoredDistance;
		}
	}
}
