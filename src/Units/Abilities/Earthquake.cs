using System.Collections;
using System.Collections.Generic;
using Echoes.CameraTools;
using UnityEngine;

namespace Echoes.Units.Abilities
{
	public class Earthquake : MonoBehaviour, ISpecialAbility, ISpecialAction, ISpecialAttack
	{
		private const string s_HelpKey = "HeavyMerc Special";

		// --- Initialized in inspector --- //
		[SerializeField]
		private int m_WillpowerCost;
		[SerializeField]
		private Sprite[] m_ButtonSprites;     // 0 bronze, 1 silver, 2 gold, 3 high

		// --- Controlled by other scripts --- // 
		private UnitManager m_Unit;     // Reference to the unit this script is fixed to
		private List<UnitManager> m_Enemies = new List<UnitManager>();      // List of enemies set on starting special attack

		// --- For screen effects --- //
		[SerializeField]
		private ScreenShakeData[] m_ScreenShake = new ScreenShakeData[0];   

		// --- Animator Timing (always use the serialized variables for this) --- // 
		[SerializeField]                // Set in prefab inspector, array of 4 items
		private int[] m_AnimationTiming = new int[4];           // Timing data for attack frames on animation															

		// --- Properties --- //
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
                return s_HelpKey;
            }
        }

		public int willpowerCost
		{
			get
			{
				return m_WillpowerCost;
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

		// --- Animator Timing ---  //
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

		public UnitManager unit
		{
			get
			{
				return m_Unit;
			}
			set
			{
				m_Unit = value;
				// This registers Earthquake as the first special ability slot.
				m_Unit.specialAbility1 = this;
			}
		}

		private void Awake()
		{
			unit = GetComponent<UnitManager>();
		}

		// --- Setup for attack --- //
		public void StartSpecialAttack(List<UnitManager> targets)
		{
			StartCoroutine(SetupAttack(targets));
		}

		// Will stand there in dramatic fashion until MakeSpecialAttack called by animation event
		private IEnumerator SetupAttack(List<UnitManager> targets)
		{
			// Observers are told before the fight setup, unlike the other abilities, which set up
			// targets first.
			if (UnitCombat.OnUseSpecial != null)
			{
				UnitCombat.OnUseSpecial(unit, typeof(Earthquake));
			}

            m_Enemies.Clear();
            m_Enemies.AddRange(targets);

			yield return StartCoroutine(m_Unit.combat.SetupFight(m_Enemies));   // Set for attack

			// --- Queue specific audio --- //
			m_Unit.unitAudio.QueueSpecialAttackAudio(m_Unit.movement.facingUp);

			// Pay up
			m_Unit.stats.ChangeWillpower(-willpowerCost);

			// --- Animator call --- // 
			m_Unit.animator.SetTrigger("Special");

			// --- HitIndicator and special hit frame calls --- //
			// If facing up (away from your eyes), show indicate earlier in animation than facing front.
			m_Unit.animationEventManager.AddEvent(MakeSpecialAttack, (m_Unit.movement.facingUp) ? backHitTime : frontHitTime);			// To call in animation
			m_Unit.animationEventManager.AddEvent(m_Unit.combat.EndAttack, (m_Unit.movement.facingUp) ? backEndTime : frontEndTime);	// To call in animation

			// --- Notify co op mode that a special is about to be used --- //
			if (m_Unit.combat.OnStartSpecial != null)
			{
				// OnStartSpecial fires after both animation events are queued.
				m_Unit.combat.OnStartSpecial();
			}
		}

		#region  Special Ability INTERFACE REQUIREMENTS

		public void ClickAction()
		{
			m_Unit.currentSpecialAttack = this;

			// Set enemies for co op, and make combat
			m_Unit.playerInteraction.SetEnemy(GetSecondaryTargets(null)[0]);
			m_Unit.playerInteraction.MakeAttack(GetSecondaryTargets(null));
		}

         public void EndSpecialAttack()
        {
            m_Enemies.Clear();
        }

		public List<IntVector2> GetValidAttacks(IntVector2 v)
		{
			return Grid.instance.Adjacents(v);
		}

		public void HoverAction(bool hover)
		{
			if (hover)
			{
				// Gets enemies, focuses them, and shows indicators over each
				m_Enemies = GetSecondaryTargets(null);

				if (m_Unit.combat.OnTryTargetUnits != null)
				{
					m_Unit.combat.OnTryTargetUnits(m_Enemies, unit.movement.position);
				}

				m_Unit.currentSpecialAttack = this;
				GridUI.instance.FocusUnits(m_Enemies, m_Unit.movement.position);
				for (int i = 0; i < m_Enemies.Count; i++)
				{
					UnitUI.instance.ShowDamageIcon(PredictDamage(m_Enemies[i]), m_Enemies[i].transform.position);
				}
			}
			else
			{
				// Sets back to not specialing, unfocus enemies and remove indicators
				m_Unit.currentSpecialAttack = null;
				GridUI.instance.UnfocusUnit();
				UnitUI.instance.Hide();
			}
		}

		// Makes the attack at start frame
		private void MakeSpecialAttack()
		{
			// -- Use up his whole turn -- //
			m_Unit.turn.UseAction();

			// Does combat with each enemy
			for (int i = 0; i < m_Enemies.Count; i++)
			{
				m_Unit.combat.MakeAttack(m_Enemies[i], m_Unit.stats.DetermineAttack(m_Enemies[i]), true);       // Make combat damage
			}

			// Super screenshake
			for (int i = 0; i < m_ScreenShake.Length; i++)
			{
				ScreenShake.instance.AddShake(m_ScreenShake[i]);
			}

			if (m_Unit.combat.OnSpecialHit != null)
			{
				m_Unit.combat.OnSpecialHit();
			}
		}

		public List<UnitManager> GetEnemies(IntVector2 v)
		{
			List<UnitManager> enemies = new List<UnitManager>();
			List<IntVector2> adjacents = Grid.instance.Adjacents(m_Unit.movement.position);
			for (int i = 0; i < adjacents.Count; i++)
			{
				UnitManager enemy = Grid.instance.GetUnit(adjacents[i]);
				// Enmity here is judged by a different transform parent, not by faction as in
				// GetSecondaryTargets. The argument v is not used.
				if (enemy != null && enemy.transform.parent != transform.parent)
				{
					enemies.Add(enemy);
				}
			}
			return enemies;
		}

		// Gets the adjacent enemy units around the unit
		public List<UnitManager> GetSecondaryTargets(UnitManager mainTarget)
		{
			// Initiate list
			List<UnitManager> targets = new List<UnitManager>();

			// For each adjacent unit check for an enemy and add it
			foreach (UnitManager enemy in Grid.instance.AdjacentUnits(m_Unit.movement.position))
			{
				// A null mainTarget excludes nothing, so all adjacent enemies are returned.
				if (enemy != mainTarget && enemy.faction != m_Unit.faction)
				{
					targets.Add(enemy);
				}
			}

			if (PlayerInteraction.OnSetTargets != null)
			{
				PlayerInteraction.OnSetTargets(targets);
			}

			return targets;
		}

		/// <summary>
		/// The position is ignored. Damage is the plain attack, matching MakeSpecialAttack.
		/// </summary>
		public int PredictDamage(UnitManager target, IntVector2 predictionPosition = null)
		{
			return m_Unit.stats.DetermineAttack(target);
		}

		#endregion

	}
}
