using System.Collections;
using System.Collections.Generic;
using Echoes.AI;
using UnityEngine;

namespace Echoes.Units.Abilities
{
	/// <summary>
	/// Ability for Knight to push enemies away and deal damage on impact. 
	/// </summary>
    public class Charge : MonoBehaviour, IAIAction, ISpecialAbility, ISpecialAction, ISpecialAttack
    {
        // ---- CONST ---- //
		private const string _HelpKey = "Knight Special";

        // ---- PRIVATE ---- //
		private UnitManager m_Unit;								// Reference to unit manager
		[SerializeField]
		private Sprite[] m_ButtonSprites;						// Sprites to show on button
		/// <summary>
		/// This holds one target, or two where the second stands directly behind the first.
		/// </summary>
		private List<UnitManager> m_Enemies = new List<UnitManager>();  // List of current enemies attacked
		[SerializeField]
		private int m_WillpowerCost = 1;						// Cost to carry out charge
		[SerializeField]                                        // Set in prefab inspector, array of 4 items
		private int[] m_AnimationTiming = new int[4];           // Timing data for attack frames on animation
        
        // ---- SPECIFIC ANIMATOR TIMING DATA ---- //
		private int backHitTime
		{
			get
			{
				return m_AnimationTiming[0];
			}
		}

		private int frontHitTime
		{
			get
			{
				return m_AnimationTiming[1];
			}
		}

		private int backEndTime
		{
			get
			{
				return m_AnimationTiming[2];
			}
		}

		private int frontEndTime
		{
			get
			{
				return m_AnimationTiming[3];
			}
		}

		// ---- PROPERTIES ---- //
        public int willpowerCost
        {
            get
            {
                return m_WillpowerCost;
            }
        }

        public Sprite[] buttonSprites
        {
            get
            {
                return m_ButtonSprites;
            }
        }

		public string hoverText
		{
			get
			{
				return HelpBoxController.instance.GetNameFromKey(helpTextKey);
			}
		}

		public string helpTextKey
		{
			get
			{
				return _HelpKey;
			}
		}

        public UnitManager unit
        {
            get
            {
                return m_Unit;
            }
            set
            {
				m_Unit = value;
				// Assigning a unit registers this as its first special ability slot.
				m_Unit.specialAbility1 = this;
			}
        }

		public bool canSpecialAction
		{
			get
			{
				if (m_Unit.stats.willpower < m_WillpowerCost || !m_Unit.turn.hasAction)
				{
					return false;
				}

                // Need to be next to an enemy untis if wanna use ability
                foreach (UnitManager enemy in Grid.instance.AdjacentUnits(m_Unit.movement.position))
				{
					if (enemy.faction != m_Unit.faction)
					{
						return true;
					}
				}

				return false;
			}
		}

		private void Awake()
		{
			unit = GetComponent<UnitManager>();
		}

		private void OnDestroy()
		{
			// The stun handler is removed here too, in case the unit is destroyed between the hit
			// and EndSpecialAttack.
			UnitCombat.OnCombatHit -= StunUnit;
		}

		public void StartSpecialAttack(List<UnitManager> targets)
		{
			StartCoroutine(SetupAttack(targets));
		}

		private IEnumerator SetupAttack(List<UnitManager> targets)
		{
			// Initial setup
			m_Enemies.Clear();
			m_Enemies.AddRange(targets);

			// Observer alert for attacking
			if (UnitCombat.OnUseSpecial != null)
			{
				UnitCombat.OnUseSpecial(unit, typeof(Charge));
			}

			if (m_Unit.combat.OnTryTargetUnits != null)
			{
				m_Unit.combat.OnTryTargetUnits(m_Enemies, unit.movement.position);
			}

			// Rotate Knight towrads targets
			m_Unit.movement.FaceDirection(m_Enemies[0].movement.position - m_Unit.movement.position);
			yield return StartCoroutine(m_Unit.combat.SetupFight(m_Enemies));		// Setup victim
			m_Unit.stats.ChangeWillpower(-willpowerCost);							// Take willpower payment
			m_Unit.unitAudio.QueueSpecialAttackAudio(m_Unit.movement.facingUp);		// Queue audio

			// Animation
			unit.animator.SetTrigger(UnitManager._AnimTriggers[(int)UnitManager.AnimType.Special]);
			m_Unit.animationEventManager.AddEvent(MakeSpecialAttack, (m_Unit.movement.facingUp) ? backHitTime : frontHitTime);	// To call in animation
			m_Unit.animationEventManager.AddEvent(m_Unit.combat.EndAttack, (m_Unit.movement.facingUp) ? backEndTime : frontEndTime);// To call in animation

		}

		private void MakeSpecialAttack()
		{
			// Set behaviuor of stunning
			UnitCombat.OnCombatHit += StunUnit;

			// Use up his move
			m_Unit.turn.UseAction();

			// _Logic for two enemies in list
			if (m_Enemies.Count == 2)
			{
				// Attack first enemy
				m_Unit.combat.MakeAttack(m_Enemies[0], m_Unit.stats.DetermineAttack(m_Enemies[0]), true);

				// Check to move Knight
				if (m_Enemies[0] && m_Enemies[1])		// In case sone way killed
				{
					// Move characters in slight delay
					// If first enemy is alive then push from top of them, if not them move to their spot
					if (!m_Enemies[0].stats.dead)
					{
						m_Enemies[0].movement.HalfSlide(m_Enemies[1].movement.position);
					}
					else
					{
						m_Unit.movement.Slide(m_Enemies[0].movement.position);
					}

					// Hit second enemy
					m_Unit.combat.MakeAttackAfterDelay(m_Enemies[1], m_Unit.stats.DetermineAttack(m_Enemies[1]), 0.15f);
				}

				if (m_Unit.combat.OnSpecialHit != null)
				{
					m_Unit.combat.OnSpecialHit();
				}

				return;
			}
			// Single enemy use
			else
			{
				// Calculate where enemy would land if pushed
				IntVector2 slidePosition = 2 * m_Enemies[0].movement.position - m_Unit.movement.position;
                IntVector2 targetTile = m_Enemies[0].movement.position;

				// Deal as though they slid off a cliff if they're heading towards one
				if (Grid.instance.IsCliffTile(slidePosition) || Grid.instance.IsLedgeTile(slidePosition))
				{
					// Do proper KO off clifff
					if (Grid.instance.IsCliffTile(slidePosition))
					{
						m_Enemies[0].movement.KnockOffCliff(slidePosition, unit);
					}
					else
					{
						m_Enemies[0].movement.KnockOffLedge(slidePosition, unit);
					}
					
					// Move to where they where
					m_Unit.movement.Slide(targetTile);

					m_Unit.stats.KillEnemy();

					if (m_Unit.combat.OnSpecialHit != null)
					{
						m_Unit.combat.OnSpecialHit();
					}

					return;
				}

				// If not going off cliff and theres a unit or no tile
				if (!Grid.instance.IsInGrid(slidePosition) || Grid.instance.GetUnit(slidePosition))
				{
					m_Unit.combat.MakeAttack(m_Enemies[0], m_Unit.stats.DetermineAttack(m_Enemies[0], m_Unit.movement.position), true);
					if (m_Enemies[0].stats.dead)
					{
						m_Unit.movement.Slide(targetTile);
					}

					if (m_Unit.combat.OnSpecialHit != null)
					{
						m_Unit.combat.OnSpecialHit();
					}

					return;
				}

				// Would safely push onto a tile OK
				// perform square punch
				// Possibly gest stunned
				m_Unit.combat.MakeAttack(m_Enemies[0], m_Unit.stats.DetermineAttack(m_Enemies[0]), true);
				// A surviving enemy slides on, and the knight takes its old tile whether or not it
				// survived.
				if (!m_Enemies[0].stats.dead)
				{
					// Move to spot inthe middle if not dead
					m_Enemies[0].movement.Slide(slidePosition);
				}

				// Move to position in middle
				m_Unit.movement.Slide(targetTile);

				if (m_Unit.combat.OnSpecialHit != null)
				{
					m_Unit.combat.OnSpecialHit();
				}
			}

		}

		// Stunning behaviour for charge ability
		private void StunUnit(UnitManager attacker, UnitManager defender)
		{
			// Dead defenders are skipped. Only hits made by this knight count, because the event
			// is static.
			if (attacker == m_Unit && !defender.stats.dead)
			{
				StunnedUnits.instance.StunUnit(defender);
			}
		}

		
		public void EndSpecialAttack()
		{
			// Done with secondary attack, remove enemies from list
			m_Enemies.Clear();
			// This must run after every charge, or later ordinary hits would keep stunning.
			UnitCombat.OnCombatHit -= StunUnit;
		}

		#region SPECIAL ABILITY REQUIREMENTS

		/// <summary>
		/// _Logic for ability off tap.
		/// </summary>

		public void ClickAction()
		{
			// Set as current attack
			m_Unit.currentSpecialAttack = this;
			m_Unit.playerInteraction.GoToSelectAttack();
		}

		/// <summary>
		/// Logic of ability after hover.
		/// </summary>
		/// <param name="hover">If set to <c>true</c> hover.</param>
		public void HoverAction(bool hover)
		{
			if (hover)
			{
				GridUI.instance.ShowAttacks(m_Unit);
			}
			else
			{
				GridUI.instance.HideMoves(m_Unit);
			}
		}

		/// <summary>
		/// Returns the valid attacks around given position.
		/// </summary>
		/// <returns>The valid attacks.</returns>
		/// <param name="v">Position to search adjacent locations.</param>
		public List<IntVector2> GetValidAttacks(IntVector2 v)
		{
			return Grid.instance.Adjacents(v);
		}

		/// <summary>
		/// Gets the secondary targets.
		/// </summary>
		/// <returns>The secondary targets.</returns>
		/// <param name="mainTarget">Main target.</param>
		public List<UnitManager> GetSecondaryTargets(UnitManager mainTarget)
		{
			// Makes list and return if found
			List<UnitManager> targets = new List<UnitManager>();
			// The secondary target is the tile behind the main target, and it must share the main
			// target's faction.
			UnitManager secTarget = Grid.instance.GetUnit(2 * mainTarget.movement.position - m_Unit.movement.position);
			if (secTarget != null && secTarget.faction == mainTarget.faction)
			{
				targets.Add(secTarget);
			}

			return targets;
		}

		/// <summary>
		/// Predicts the damamge of the attack to show player.
		/// </summary>
		/// <returns>The damamge.</returns>
		/// <param name="target">Target.</param>
		/// <param name="predictionPosition">Position.</param>
		public int PredictDamage(UnitManager target, IntVector2 predictionPosition)
		{
			// If direct on target push
			if (target.movement.position.Distance(predictionPosition) == 1)
			{
				// Pred + 2*(target - pred) is the tile past the target, the same landing tile
				// MakeSpecialAttack computes.
				IntVector2 slidePosition = predictionPosition + 2 * (target.movement.position - predictionPosition);
				// Check if pushing off cliff to early out for resilience damage
				if (Grid.instance.IsCliffTile(slidePosition) || Grid.instance.IsLedgeTile(slidePosition))
				{
					// A push off a cliff is shown as the target's remaining resilience, meaning a
					// knockout.
					return target.stats.currentResilience;
				}
				else if (!Grid.instance.IsInGrid(slidePosition) || (Grid.instance.GetUnit(slidePosition) && Grid.instance.GetUnit(slidePosition).faction == m_Unit.faction))
				{
					return m_Unit.stats.DetermineAttack(target, predictionPosition);
				}
			}

			// Else show default attack damage
			return m_Unit.stats.DetermineAttack(target, predictionPosition);
		}

		/// <summary>
		/// Gets the attacks from parent in AI decision tree.
		/// </summary>
		/// <returns>The attacks array.</returns>
		/// <param name="parent">Parent item to find them around.</param>
		public List<AIMoveData> GetAIAttacksFromParent(AIMoveData parent)
		{
			List<AIMoveData> nextLayerAttacks = new List<AIMoveData>();

			// Early out if he doesn't have enough willpower to make the attack
			if (m_Unit.stats.willpower < (m_WillpowerCost + parent.willpowerCost))
			{
				return nextLayerAttacks;
			}

			// Find every position adjace to parent w targets and store them as unique nodes to next layer
			foreach (UnitManager target in Grid.instance.AdjacentUnits(parent))
			{
				// Charge for enemies
				if (target.faction != m_Unit.faction)
				{
					AIMoveData attack = new AIMoveData(parent);
					attack.specAttackTargets = new List<UnitManager>() { target };

					// Subtract willpower cost and add score
					attack.attackScoreMajor -= AIMoveData.GetWillpowerCost(this, m_Unit);
					attack.attackScoreMajor += AIMoveData.GetAttackValue(m_Unit.ai, target, parent, this);     // Add attack value of target

					// Check and append for stunning damage
					UnitManager stunTarget = Grid.instance.GetUnit((IntVector2)parent + 2 * (target.movement.position - (IntVector2)parent));
					if (stunTarget != null && stunTarget.faction != m_Unit.faction)
					{
						attack.attackScoreMajor += AIMoveData.GetAttackValue(m_Unit.ai, stunTarget, parent, this);
						attack.specAttackTargets.Add(stunTarget);
					}

					// Add children decisions and further decision
					attack.endFacing = (IntVector2.Facing)(target.movement.position - (IntVector2)parent);
					attack.endAbility = this;
					attack.willpowerCost += m_WillpowerCost;
					nextLayerAttacks.Add(attack);
				}
			}

			return nextLayerAttacks;
		}

		/// <summary>
		/// Sets an action from AI decision tree.
		/// </summary>
		/// <param name="action">Action.</param>
		public void AIUseSpecialAction(AIMoveData action)
		{
			// Get normal damage for this attack
			List<UnitManager> allTargets;

			// Get enemies in facing direction
			allTargets = new List<UnitManager>() { Grid.instance.GetUnit(m_Unit.movement.position + (IntVector2)action.endFacing) };
			// This list always holds one entry, so the guard only works through the faction check
			// on the unit in front.
			if (allTargets.Count == 0 || allTargets[0].faction == m_Unit.faction)
			{
				// No target
				return;
			}
			// Search for secondary target
			allTargets.AddRange(GetSecondaryTargets(allTargets[0]));

			// Otherwise carry out their attack
			StartSpecialAttack(allTargets);
		}

		#endregion
    }

}
