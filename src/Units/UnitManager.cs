using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Echoes.AI;
using Echoes.AnimationManagers;
using Echoes.GameManagement;
using Echoes.Units.Abilities;

namespace Echoes.Units
{
	/// <summary>
	/// The root component of every unit. It links the unit's parts, holds its identity, control,
	/// abilities and combat index, takes it in and out of the pools and of combat, and freezes it
	/// for as long as any owner holds it.
	/// </summary>
	[RequireComponent(typeof(AnimationEventManager))]
	[RequireComponent(typeof(UnitEffects))]
	public class UnitManager : MonoBehaviour
	{
		/// <summary>
		/// The unit types. Values are saved as ints, and the names key the unit pools and the
		/// animator bundles. Any stands for a spawner's base class.
		/// </summary>
		public enum UnitType
		{
			any,
			tahira,
			tahira_brown_staff,
			baruti,
			light_mercenary,
			archer,
			barbarian,
			barbarian_chief,
			knight,
			heavy_mercenary
		}

		/// <summary>
		/// Who drives the unit. Neutral AI units are on the player's side but not under the
		/// player's control.
		/// </summary>
		public enum UnitController
		{
			Player,
			EnemyAI,
			NeutralAI
		}

		/// <summary>
		/// The animations a trigger can play. Each value indexes _AnimTriggers, so the two keep the
		/// same order.
		/// </summary>
		public enum AnimType
		{
			Idle,
			Attack,
			Fire,
			Special,
			AltSpecial,
			Hit,
			Dead
		}

		public static readonly string[] _AnimTriggers = { "Idle", UnitCombat._Attack, "Fire", UnitCombat._Special, UnitCombat._AltSpec, UnitCombat._Hit, UnitCombat._Dead };

		const float _FastForwardSpeed = 2f;
		const string _FallMaskPosition = "_FallMaskPosition";

		public static event Action<UnitManager> OnAddUnitToCombat;
		public static event Action<UnitManager> OnResetUnit;

		/// <summary>
		/// Clears the static events when a combat scene is torn down.
		/// </summary>
		public static void ResetCombat()
		{
			OnAddUnitToCombat = null;
			OnResetUnit = null;
		}

		/// <summary>
		/// Waits the given seconds of the unit's animation time: scaled by its current speed, so a
		/// frozen unit waits until thawed, and held while its animator is disabled.
		/// </summary>
		public static IEnumerator HoldForAnimationTime(UnitManager unit, float time)
		{
			float currentTime = 0;
			while (currentTime < time)
			{
				if (unit.animator.enabled) currentTime += Time.deltaTime * unit.currentSpeed;
				yield return null;
			}
		}

		[SerializeField]
		UnitType m_UnitType;
		[SerializeField]
		UnitController m_Control;
		[SerializeField]
		string m_DisplayName;
		[SerializeField]
		string m_HelpTextName;
		[SerializeField]
		Sprite m_LargePortrait;
		[SerializeField]
		Vector2 m_OptionsOffset;

		int m_Index = -1;
		bool m_Walking;
		float m_CurrentSpeed = 1;
		bool m_Frozen;
		bool m_FreezeFlag;
		List<object> m_Freezers = new List<object>();
		UnitType m_AnimatorType;
		ISpecialAction m_SpecialAbility1;
		ISpecialAction m_SpecialAbility2;
		ISpecialAttack m_CurrentSpecialAttack;
		List<ISpecialAbility> m_Passives = new List<ISpecialAbility>();

		#region Cached Components

		UnitStats m_Stats;
		UnitTurn m_Turn;
		UnitCombat m_Combat;
		UnitMovement m_Movement;
		PlayerInteraction m_PlayerInteraction;
		UnitLayerAI m_AI;
		UnitAudio m_UnitAudio;
		IdleAnimations m_IdleAnimation;
		Animator m_Animator;
		SpriteRenderer m_Sprite;
		Sparks m_Sparks;
		UnitEffects m_UnitEffects;
		AnimationEventManager m_AnimationEventManager;

		public UnitStats stats { get { return m_Stats ?? (m_Stats = GetComponent<UnitStats>()); } }
		public UnitTurn turn { get { return m_Turn ?? (m_Turn = GetComponent<UnitTurn>()); } }
		public UnitCombat combat { get { return m_Combat ?? (m_Combat = GetComponent<UnitCombat>()); } }
		public UnitMovement movement { get { return m_Movement ?? (m_Movement = GetComponent<UnitMovement>()); } }
		/// <summary>
		/// Null on units the player does not control.
		/// </summary>
		public PlayerInteraction playerInteraction { get { return m_PlayerInteraction ?? (m_PlayerInteraction = GetComponent<PlayerInteraction>()); } }
		/// <summary>
		/// Null on units the AI does not control.
		/// </summary>
		public UnitLayerAI ai { get { return m_AI ?? (m_AI = GetComponent<UnitLayerAI>()); } }
		public UnitAudio unitAudio { get { return m_UnitAudio ?? (m_UnitAudio = GetComponent<UnitAudio>()); } }
		public IdleAnimations idleAnimation { get { return m_IdleAnimation ?? (m_IdleAnimation = GetComponent<IdleAnimations>()); } }
		public Animator animator { get { return m_Animator ?? (m_Animator = GetComponent<Animator>()); } }
		public SpriteRenderer sprite { get { return m_Sprite ?? (m_Sprite = GetComponent<SpriteRenderer>()); } }
		public Sparks sparks { get { return m_Sparks ?? (m_Sparks = GetComponent<Sparks>()); } }
		public UnitEffects unitEffects { get { return m_UnitEffects ?? (m_UnitEffects = GetComponent<UnitEffects>()); } }
		public AnimationEventManager animationEventManager { get { return m_AnimationEventManager ?? (m_AnimationEventManager = GetComponent<AnimationEventManager>()); } }

		#endregion

		#region Properties

		public UnitType unitType { get { return m_UnitType; } }
		public UnitController control { get { return m_Control; } }
		public CombatManager.Faction faction { get { return UnitStats.GetFactionByClass(stats.characterClass); } }

		/// <summary>
		/// The unit's id in combat and in the save; -1 while the unit is not in combat.
		/// </summary>
		public int index { get { return m_Index; } set { m_Index = value; } }

		/// <summary>
		/// True when the unit has finished acting: no fight, move or fall is running.
		/// </summary>
		public bool idle { get { return combat.idle && !movement.moving && !movement.falling; } }
		public bool walking { get { return m_Walking; } }

		/// <summary>
		/// The multiplier for the unit's movement, animation and timing: 0 while frozen, doubled
		/// by fast-forward unless the unit walks, otherwise 1.
		/// </summary>
		public float currentSpeed { get { return m_CurrentSpeed; } }

		/// <summary>
		/// Set when a freeze waits for the unit to reach its next tile.
		/// </summary>
		public bool freezeFlag { get { return m_FreezeFlag; } }

		/// <summary>
		/// Whether the unit is out of its pool.
		/// </summary>
		public bool activated { get { return gameObject.activeSelf; } }

		public ISpecialAction specialAbility1 { get { return m_SpecialAbility1; } set { m_SpecialAbility1 = value; } }
		public ISpecialAction specialAbility2 { get { return m_SpecialAbility2; } set { m_SpecialAbility2 = value; } }
		public ISpecialAttack currentSpecialAttack { get { return m_CurrentSpecialAttack; } set { m_CurrentSpecialAttack = value; } }

		/// <summary>
		/// The filled ability slots, first slot first.
		/// </summary>
		public List<ISpecialAbility> abilities
		{
			get
			{
				List<ISpecialAbility> filled = new List<ISpecialAbility>();
				if (m_SpecialAbility1 != null) filled.Add(m_SpecialAbility1);
				if (m_SpecialAbility2 != null) filled.Add(m_SpecialAbility2);
				return filled;
			}
		}

		public List<ISpecialAbility> passives { get { return m_Passives; } }

		/// <summary>
		/// Whether either ability slot can be used right now.
		/// </summary>
		public bool canSpecialAction
		{
			get
			{
				return (m_SpecialAbility1 != null && m_SpecialAbility1.canSpecialAction) || (m_SpecialAbility2 != null && m_SpecialAbility2.canSpecialAction);
			}
		}

		public Sprite largePortrait { get { return m_LargePortrait; } }
		public string displayName { get { return m_DisplayName; } }
		public string helpTextName { get { return m_HelpTextName; } }

		/// <summary>
		/// Where the action menu sits relative to the unit.
		/// </summary>
		public Vector2 optionsOffset { get { return m_OptionsOffset; } }

		#endregion

		void Awake()
		{
			m_AnimatorType = m_UnitType;
			// Difficulty stats are applied when the unit is set up and again whenever it leaves a
			// pool, never on entering combat, so stats set before AddToCombat (loaded, carried
			// over or buffed) are kept.
			stats.AddToCombat();
			AssetBundleLoader.OnStartLoadingBundles += RequestAnimator;
			// A unit that wakes after the load (a pooled one spawned later) asks at once.
			if (AssetBundleLoader.instance.loaded) RequestAnimator();
		}

		void OnDestroy()
		{
			AssetBundleLoader.OnStartLoadingBundles -= RequestAnimator;
		}

		void Update()
		{
			UpdateSpeed();
			// A freeze that waited on a move starts once the move has ended.
			if (m_FreezeFlag && !movement.moving) TryFreeze();
		}

		void RequestAnimator()
		{
			AssetBundleLoader.instance.RequestAnimator(animator, m_UnitType.ToString(), true);
		}

		void UpdateSpeed()
		{
			float speed = m_Frozen ? 0 : (FastForward.fastForward && !m_Walking ? _FastForwardSpeed : 1);
			if (speed == m_CurrentSpeed) return;
			m_CurrentSpeed = speed;
			animator.speed = speed;
			// While frozen the audio is paused rather than muted.
			if (!m_Frozen) unitAudio.SetMute(speed);
		}

		public void AddPassive(ISpecialAbility passive)
		{
			m_Passives.Add(passive);
		}

		public void SwitchControl(UnitController control)
		{
			m_Control = control;
		}

		public void ToggleWalk(bool walk)
		{
			m_Walking = walk;
			UpdateSpeed();
		}

		/// <summary>
		/// Swaps to the new type's animator bundle. Only a unit showing the old type's animator
		/// changes; any stands for every animator.
		/// </summary>
		public void ChangeAnimators(UnitType newAnimator, UnitType oldAnimator)
		{
			if (oldAnimator != UnitType.any && oldAnimator != m_AnimatorType) return;
			m_AnimatorType = newAnimator;
			AssetBundleLoader.instance.GetAnimator(animator, newAnimator.ToString());
		}

		#region Combat

		/// <summary>
		/// Registers the unit with combat, places it on the grid tile and faces it.
		/// </summary>
		public void AddToCombat(IntVector2 position, IntVector2.Facing facing)
		{
			CombatManager.instance.AddUnitToCombat(this);
			movement.Jump(position);
			movement.FaceDirection(facing);
			if (OnAddUnitToCombat != null) OnAddUnitToCombat(this);
		}

		/// <summary>
		/// Aborts whatever the unit is doing: its move, its pending animation events, its idle
		/// animation and its fight.
		/// </summary>
		public void ForceToIdleState()
		{
			if (movement.moving) movement.Stop();
			animationEventManager.ClearEvents();
			idleAnimation.EndIdleAnimation();
			if (!combat.idle) combat.ForceIdle();
		}

		#endregion

		#region Freezing

		/// <summary>
		/// Freezes the unit for the given owner. A moving unit is frozen at its next tile.
		/// </summary>
		public void Freeze(object freezer)
		{
			if (!m_Freezers.Contains(freezer)) m_Freezers.Add(freezer);
			if (movement.moving) m_FreezeFlag = true;
			else TryFreeze();
		}

		/// <summary>
		/// Freezes the unit for the given owner at once, even mid-move.
		/// </summary>
		public void ForceFreeze(object freezer)
		{
			if (!m_Freezers.Contains(freezer)) m_Freezers.Add(freezer);
			TryFreeze();
		}

		/// <summary>
		/// Freezes the unit if any owner still holds it.
		/// </summary>
		public void TryFreeze()
		{
			m_FreezeFlag = false;
			if (m_Frozen || m_Freezers.Count == 0) return;
			m_Frozen = true;
			UpdateSpeed();
			unitAudio.PauseAllAudio();
		}

		/// <summary>
		/// Releases the owner's hold; the unit thaws once no owner holds it.
		/// </summary>
		public void Thaw(object freezer)
		{
			m_Freezers.Remove(freezer);
			if (m_Freezers.Count == 0) Unfreeze();
		}

		void Unfreeze()
		{
			m_FreezeFlag = false;
			if (!m_Frozen) return;
			m_Frozen = false;
			UpdateSpeed();
			unitAudio.ResumeAllAudio();
		}

		#endregion

		#region Pooling

		/// <summary>
		/// Takes the unit out of its pool with fresh difficulty stats.
		/// </summary>
		public void Activate()
		{
			gameObject.SetActive(true);
			stats.AddToCombat();
		}

		public void Deactivate()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Returns the unit to its state before combat.
		/// </summary>
		public void Reset()
		{
			movement.ResetMovement();
			combat.Reset();
			turn.ResetUnitTurn();
			stats.ResetUnit();
			animationEventManager.ClearEvents();
			idleAnimation.EndIdleAnimation();
			unitAudio.StopAllAudio();
			m_Index = -1;
			m_CurrentSpecialAttack = null;
			m_Freezers.Clear();
			Unfreeze();

			// Undo a fall: the sprite faded out and, off a ledge, was masked (z 0 turns the mask
			// off).
			Color c = sprite.color;
			c.a = 1;
			sprite.color = c;
			sprite.material.SetVector(_FallMaskPosition, new Vector4());

			if (OnResetUnit != null) OnResetUnit(this);
		}

		/// <summary>
		/// Takes the unit off the grid and returns it to its pool. The unit stays in the combat's
		/// unit list.
		/// </summary>
		public void RePool()
		{
			CombatManager.instance.RemoveUnitFromCombat(this);
			UnitPoolManager.instance.AddUnit(this);
			// The pools reset the units they take; a unit kept out of them is reset here.
			if (activated) Reset();
		}

		#endregion
	}
}
