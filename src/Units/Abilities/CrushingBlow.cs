using System.Collections.Generic;
using Echoes.AI;
using UnityEngine;

namespace Echoes.Units.Abilities
{
    /// <summary>
    /// Crushing blow ability for Knight
    /// </summary>
    public class CrushingBlow : MonoBehaviour, ISpecialAbility, ISpecialAction, ISpecialAttack
    {
        // ---- CONST ---- //
        private const string _HelpKey = "Knight Special 2";

        // ---- PRIVATE ---- //
        [SerializeField]
		private Sprite[] m_ButtonSprites;					// Sprites if shown on button
		/// <summary>
		/// The owning unit is set in Awake through the unit setter.
		/// </summary>
		private UnitManager m_Unit;                         // Unit ability is attached to
		private int m_WillpowerCost = 1;					// Cost to use ability
		/// <summary>
		/// The bonus applies to one attack only. StartSpecialAttack adds it and EndSpecialAttack
		/// removes it, so the two calls must stay paired.
		/// </summary>
		private int m_AttackBonus = 4;						// How much bonus to buff him with
        [SerializeField]
        private Color m_AbilityColor = Color.red;			// Color of power up effect

		// ---- PROPERTIES ---- //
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
				if (m_Unit.stats.willpower < m_WillpowerCost || !m_Unit.turn.hasAction)
				{
					return false;
				}

				foreach(UnitManager enemy in Grid.instance.AdjacentUnits(m_Unit.movement.position))
				{
					if (enemy.faction != m_Unit.faction)
					{
						return true;
					}
				}
				return false;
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

		public int willpowerCost
		{
			get
			{
				return m_WillpowerCost;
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
				// This fills the second ability slot, unlike the other abilities here.
				m_Unit.specialAbility2 = this;
			}
        }

		private void Awake()
		{
			unit = GetComponent<UnitManager>();
		}

		private void OnDestroy()
		{
			// The stun handler is removed here too, in case the unit is destroyed before
			// EndSpecialAttack runs.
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
		/// End the special attack.
		/// </summary>
		public void EndSpecialAttack()
		{
			// Remove buff
			m_Unit.stats.BuffAttack(-m_AttackBonus);
			UnitCombat.OnCombatHit -= StunUnit;
		}

		/// <summary>
		/// Gets the secondary targets.
		/// </summary>
		/// <returns>The secondary targets.</returns>
		/// <param name="mainTarget">Main target.</param>
		public List<UnitManager> GetSecondaryTargets(UnitManager mainTarget)
		{
			return new List<UnitManager>();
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
				GridUI.instance.HideMoves(null);
			}
		}

		/// <summary>
		/// Begins the special attack.
		/// </summary>
		/// <param name="targets">Targets.</param>
		public void StartSpecialAttack(List<UnitManager> targets)
		{
			// Set attack stats on self for next attack and play cost
			m_Unit.stats.BuffAttack(m_AttackBonus);
			m_Unit.stats.ChangeWillpower(-m_WillpowerCost);

			// Highlight unit and enemy
            m_Unit.unitEffects.PowerUpAnimation(m_AbilityColor);

			// Alert observers that there are tiles to lock
			if (m_Unit.combat.OnTryTargetUnits != null)
			{
				m_Unit.combat.OnTryTargetUnits(targets, unit.movement.position);
			}
			
			// Usual attack stuff
			// Behind the scenes call ability (like a listener)
            m_Unit.combat.StartFight(targets);
            // The handler subscribes after the fight starts and stays subscribed until
            // EndSpecialAttack.
            UnitCombat.OnCombatHit += StunUnit;
        }

        /// <summary>
        /// Stuns the unit when unit targeted and attack from ability succeeds.
        /// </summary>
        /// <param name="attacker">Attacker.</param>
        /// <param name="defender">Defender.</param>
        private void StunUnit(UnitManager attacker, UnitManager defender)
        {
			// OnUseSpecial fires only for this knight's hits while subscribed.
			if (attacker == m_Unit && UnitCombat.OnUseSpecial != null)
			{
				UnitCombat.OnUseSpecial(unit, typeof(CrushingBlow));
			}

			// If special attack active stun unit
			if (attacker == m_Unit && !defender.stats.dead)
            {
                StunnedUnits.instance.StunUnit(defender);
            }
        }

		/// <summary>
		/// Predicts the damamge of the attack to show player.
		/// </summary>
		/// <returns>The damamge.</returns>
		/// <param name="target">Target.</param>
		/// <param name="predictionPosition">Position.</param>
		public int PredictDamage(UnitManager target, IntVector2 predictionPosition)
		{
			// The bonus is passed in explicitly because the buff is not yet applied when the
			// preview is shown.
			return m_Unit.stats.DetermineAttack(target, predictionPosition, m_AttackBonus);
		}

        #endregion
    }
}
