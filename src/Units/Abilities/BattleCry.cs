using System;
using System.Collections;
using System.Collections.Generic;
using Echoes.AI;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Gnihs' Battle cry ability.
/// </summary>
namespace Echoes.Units.Abilities
{
	/// <summary>
	/// Gnihs special ability BattleCry. Deals reduced attack 
	/// to guard in area.
	/// </summary>
	public class BattleCry : MonoBehaviour, IAIAction, ISpecialAbility, ISpecialAction, ISpecialAttack
	{
        // ---- CONST ---- //
		private const string _HelpKey = "Thundering Shout";
		/// <summary>
		/// Flash and hold together give the 0.5 s wait before the fade in AttackIndicatorSequence.
		/// </summary>
		private const float _AttackFlashTime = 0.25f;		// How long attack tile flashes in beginning
		private const float _AttackHoldTime = 0.25f;		// How long attack tile is shown after appear
		private const float _AttackFadeTime = 1.5f;			// How long attack tile takes to fade out

        // ---- PRIVATE ---- //
		private UnitManager m_Unit;								// Reference to unit manager
		[SerializeField]
		private Sprite[] m_ButtonSprites;						// Sprites showing on button for show
		private List<UnitManager> m_Enemies = new List<UnitManager>();	// List of enemies for current attack.
		
		/// <summary>
		/// Guard damage is capped by the target's current guard: guard 2 takes 2 and guard 5 takes
		/// 3.
		/// </summary>
		private int m_Damage = 3;								// Reduction of damage that can be dealt instead of normal amount based on attackk strength.
		private int m_WillpowerCost = 1;						// Cost of willpower for casting.
		
		[SerializeField]
		private Color m_TileColor = Color.red;					// Color of tiles showing attack
		private List<Image> m_RangeTiles = new List<Image>();	// Currently showing tiles	
		
		/// <summary>
		/// Index order is back hit, front hit, back end, front end. The arrays need four entries or
		/// the timing getters throw.
		/// </summary>
		[SerializeField]										// Set in prefab inspector, array of 4 items
		private int[] m_AnimationTiming = new int[4];			// Timing data for attack frames on animation

		// -- SPECIFIC ANIMATOR TIMING DATA ---- //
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

		// ---- PUBLIC PROP ---- //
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

		public bool canSpecialAction
		{
			get
			{
				// Unlike the other abilities, this needs no adjacent enemy, because the cone
				// reaches up to three tiles away.
				return (m_Unit.stats.willpower >= m_WillpowerCost) && m_Unit.turn.hasAction;
			}
		}
		
		public string hoverText
		{
			get
			{
				return _HelpKey;
			}
		}

		public string helpTextKey
		{
			get
			{
				return _HelpKey;
			}
		}

        // Return unit assigned to
		public UnitManager unit
        {
			get
			{
				return m_Unit;
			}
			set
			{
				m_Unit = value;
				// Assigning a unit also registers this as its first special ability, so Awake
				// wires it in without any inspector setup.
				m_Unit.specialAbility1 = this;
			}
		}

		private void Awake()
		{
			unit = GetComponent<UnitManager>();
		}

		public void StartSpecialAttack(List<UnitManager> targets)
		{
			StartCoroutine(SetupAttack(targets));
		}

		private IEnumerator SetupAttack(List<UnitManager> targets)
		{
			// Initial Setup
			m_Enemies.Clear();
			// The list is copied so that the caller's list can change without affecting the hits
			// applied later.
			m_Enemies.AddRange(targets);

			// Alert observers of start attack
			if (UnitCombat.OnUseSpecial != null)
			{
				UnitCombat.OnUseSpecial(unit, typeof(BattleCry));
			}

			if (m_Unit.combat.OnTryTargetUnits != null)
			{
				m_Unit.combat.OnTryTargetUnits(m_Enemies, unit.movement.position);
			}

			// Face Gnihs towards first enemy
			m_Unit.movement.FaceDirection(m_Enemies[0].movement.position - m_Unit.movement.position);
			yield return StartCoroutine(m_Unit.combat.SetupFight(m_Enemies));   // Setup victims
			// Willpower is paid only after SetupFight finishes, so nothing is spent before the
			// victims are set up.
			m_Unit.stats.ChangeWillpower(-willpowerCost);                       // Take willpower
			m_Unit.unitAudio.QueueSpecialAttackAudio(m_Unit.movement.facingUp); // Queue audio

			m_Unit.animator.SetTrigger("Special");																// Start animation
			// When facing up, the back animation timings are used; otherwise the front ones are.
			// The hit and the end events must come from the same pair.
			m_Unit.animationEventManager.AddEvent(MakeSpecialAttack, (m_Unit.movement.facingUp) ? backHitTime : frontHitTime);		// To call in animation
			m_Unit.animationEventManager.AddEvent(m_Unit.combat.EndAttack, (m_Unit.movement.facingUp) ? backEndTime : frontEndTime);	// To call in animation
		}

		private void MakeSpecialAttack()
		{
			// Use up the rest of his move
			m_Unit.turn.UseAction();

			// Apply attake to every target
			for (int i = 0; i < m_Enemies.Count; i++)
			{
				// The final argument is passed as true on every hit, and the damage is the
				// guard-capped amount that PredictDamage also reports.
				m_Unit.combat.MakeAttack(m_Enemies[i], Math.Min(m_Damage, m_Enemies[i].stats.currentGuard), true);
			}

			if (m_Unit.combat.OnSpecialHit != null)
			{
				m_Unit.combat.OnSpecialHit();
			}

			StartCoroutine(AttackIndicatorSequence());
		}

		public int PredictDamage(UnitManager target, IntVector2 position)
		{
			// This matches the amount MakeSpecialAttack deals, so the preview and the real hit
			// agree.
			return Math.Min(m_Damage, target.stats.currentGuard);
		}

		public void EndSpecialAttack()
		{
			// Done with secondary attack, remove enemies from list
			m_Enemies.Clear();
		}

		#region SPECIAL ABILITY REQUIREMENTS

		/// <summary>
		///_Logic for ability off tap.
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
				GridUI.instance.ShowSpecialAttacks(m_Unit, this);
			}
			else
			{
				GridUI.instance.HideMoves(null);
			}
		}

		/// <summary>
		/// Returns the valid attacks around given position.
		/// </summary>
		/// <returns>The valid attacks.</returns>
		/// <param name="v">Position to search adjacent locations.</param>
		public List<IntVector2> GetValidAttacks(IntVector2 v)
		{
			List<IntVector2> valids = new List<IntVector2>();
			// Gets vlid attacks for everty diagnol direction and returns
			for (int i = 0; i < IntVector2.diagonals.Length; i++)
            {
				// The cone is built from the unit's own position, not from v, and is added once
				// for every diagonal direction.
				valids.AddRange(GetDirectionalAttacks(m_Unit.movement.position, IntVector2.diagonals[i]));
			}
			return valids;
		}

		/// <summary>
		/// Gets the secondary targets.
		/// </summary>
		/// <returns>The secondary targets.</returns>
		/// <param name="mainTarget">Main target.</param>
		public List<UnitManager> GetSecondaryTargets(UnitManager mainTarget)
		{
			List<UnitManager> targets = FindTargets(mainTarget.movement.position - m_Unit.movement.position);
			// FindTargets covers the whole cone, main target included. It is removed here so
			// callers can add it back as the primary target without a duplicate.
			if (!targets.Remove(mainTarget))
			{
				Debug.LogError("Main target not in list of all targets.");
			}
			return targets;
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
			foreach (IntVector2 pos in Grid.instance.AdjacentsInBounds(parent))
			{
				AIMoveData attack = new AIMoveData(parent);
				// The facing passed in is the offset from the parent to an adjacent tile, for
				// example (0,1), so the cone is measured from the parent's position.
				attack.specAttackTargets = FindTargets(pos - (IntVector2)parent, parent);
				if (attack.specAttackTargets.Count == 0)
				{
					// Early out if no targets 
					continue;
				}
				attack.endAbility = this;
				// The casting unit must end up facing this way, because AIUseSpecialAction
				// rebuilds the targets from endFacing.
				attack.endFacing = (IntVector2.Facing)(pos - (IntVector2)parent);
				attack.willpowerCost += m_WillpowerCost;

				// Change attack score on how much willpower 
				attack.attackScoreMajor -= m_WillpowerCost * (m_Unit.stats.maxWillpower - m_Unit.stats.willpower);
								
				// Hit every target un scored attack after partying willpower spent
				foreach (UnitManager target in attack.specAttackTargets)
				{
					attack.attackScoreMajor += AIMoveData.GetAttackValue(m_Unit.ai, target, parent, this);
				}

				// Only next layer if doing damage
				if (attack.attackScoreMajor > 0)
				{
					nextLayerAttacks.Add(attack);
				}
			}

			return nextLayerAttacks;
		}

		/// <summary>
		/// Gets the directional attacks around position facing.
		/// </summary>
		/// <returns>The directional attacks.</returns>
		/// <param name="position">Position.</param>
		/// <param name="facing">Facing.</param>
		private List<IntVector2> GetDirectionalAttacks(IntVector2 position, IntVector2 facing)
		{
			// Default position to where unit moving from
			if (position == null)
			{
				position = m_Unit.movement.position;
			}

			// Cleanse facing to accurate magnitude
			if (facing.magnitude != 1)
			{
				// Facing is reduced to a unit step so that the cone keeps its size whatever offset
				// is passed.
				facing = facing.normalized;
			}

			List<IntVector2> attacks = new List<IntVector2>();
			// Row 1 is a single tile. Rows 2 and 3 span the centre plus one tile to either side,
			// making 7 tiles at most.
			for (int i = 1; i <= 3; i++)
            {
				// Get center for cross slice
				IntVector2 attackCenter = position + (facing * i);
				// Get slice and add to ist
				if (Grid.instance.IsInGrid(attackCenter))
                {
					attacks.Add(attackCenter);
				}
				// Add left and right of slices
				for (int j = 1; j <= Math.Min(i - 1, 1); j++)
				{
					IntVector2 perp = attackCenter + (facing.transpose * j);
					if (Grid.instance.IsInGrid(perp))
                    {
						attacks.Add(perp);
					}
					perp = attackCenter - (facing.transpose * j);
					if (Grid.instance.IsInGrid(perp))
                    {
						attacks.Add(perp);
					}
				}
			}
			return attacks;
		}

		/// <summary>
		/// Finds enemies in a 3 long by 3 wide area in facing direction from position.
		/// </summary>
		/// <returns>The targets.</returns>
		/// <param name="facing">Facing direction.</param>
		/// <param name="position">Position to search around.</param>
		private List<UnitManager> FindTargets(IntVector2 facing, IntVector2 position = null)
		{
			// List of targets found
			List<UnitManager> targetsFound = new List<UnitManager>();

			// Go over 
			List<IntVector2> attacks = GetDirectionalAttacks(position, facing);
			for (int i = 0; i < attacks.Count; i++)
			{
				UnitManager target = Grid.instance.GetUnit(attacks[i]);
				// Contains makes sure each unit is hit once.
				if (target && target.faction != m_Unit.faction && !targetsFound.Contains(target))
				{
					targetsFound.Add(target);
				}
			}

			return targetsFound;
		}

		/// <summary>
		/// Sets an action from AI decision tree.
		/// </summary>
		/// <param name="move">Action.</param>
		public void AIUseSpecialAction(AIMoveData move)
		{
			// The action is ignored unless the AI chose this ability.
			if (!move.endAbility.Equals(this))
			{
				return;
			}

			// Otherwise carry out their attack
			StartSpecialAttack(FindTargets((IntVector2)move.endFacing));
		}


		private IEnumerator AttackIndicatorSequence()
		{
			// If attack indicator already existing, remove it
			if (m_RangeTiles.Count > 0)
			{
				BorderBuilder.instance.Recycle(m_RangeTiles);
			}

			// Show attack tiles
			m_RangeTiles = BorderBuilder.instance.BuildBorder(GetDirectionalAttacks(m_Unit.movement.position, m_Unit.movement.facing), m_TileColor, GridUI.instance.externalTilesParent, true);

			// Flash then stay
			BorderBuilder.instance.Fade(m_RangeTiles, true, false, true, _AttackFlashTime);
			yield return new WaitForSeconds(_AttackFlashTime * 2);
			BorderBuilder.instance.Fade(m_RangeTiles, false, true, false, _AttackFadeTime);
			yield return new WaitForSeconds(_AttackFadeTime);

			// A fresh list is made after the fade, so the next call has nothing to recycle.
			m_RangeTiles = new List<Image>();
			yield break;
		}

		#endregion
	}
}
