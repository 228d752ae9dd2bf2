using System;
using System.Collections.Generic;
using System.Reflection;
using Echoes.AI;
using Echoes.Stealth;
using Echoes.Units;
using Echoes.Units.Abilities;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>The enemy turn: squads move and attack by score, hold position, use AI abilities.</summary>
	public class AITests : IDisposable
	{
		/// <summary>A 6 by 3 ground grid with the combat managers and no units.</summary>
		public AITests()
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			Host.Build(() =>
			{
				GameObject combat = new GameObject("Combat");
				combat.AddComponent<CombatManager>();
				combat.AddComponent<StealthManager>();
				combat.AddComponent<CombatEventManager>();
				combat.AddComponent<StrategyLayerAI>();
				AddUnitUI(combat);
				Grid.TileTypes[,] tiles = new Grid.TileTypes[6, 3];
				for (int i = 0; i < 18; i++)
					tiles[i % 6, i / 6] = Grid.TileTypes.Ground;
				combat.AddComponent<Grid>().Setup(tiles);
			});
		}

		/// <summary>The scene's UnitUI, with its confirm button and popup templates set.</summary>
		internal static void AddUnitUI(GameObject go)
		{
			UnitUI ui = go.AddComponent<UnitUI>();
			GameObject button = new GameObject("Confirm Move");
			button.AddComponent<Image>();
			Host.SetField(ui, "m_ConfirmMove", button.AddComponent<WorldSpaceButton>());
			GameObject popup = new GameObject("Popup");
			popup.SetActive(false);
			popup.AddComponent<FloatUp>();
			Text text = popup.AddComponent<Text>();
			foreach (string field in new[] { "m_HealthPopup", "m_CritPopup", "m_GuardPopup", "m_WillpowerPopup" })
				Host.SetField(ui, field, text);
		}

		/// <summary>Destroys the scene, so its singletons let go before the next test.</summary>
		public void Dispose()
		{
			foreach (GameObject go in Host.objects)
				UnityEngine.Object.Destroy(go);
			Host.Step();
		}

		/// <summary>A unit of the class (which gives its faction) on the tile: attack 3, guard 2, HP 10, willpower 5 of 5.</summary>
		static UnitManager Unit(UnitStats.Class type, int x, int y, bool ai)
		{
			UnitManager unit = null;
			Host.Build(() =>
			{
				GameObject go = new GameObject(type.ToString());
				go.AddComponent<Animator>();
				go.AddComponent<SpriteRenderer>();
				unit = go.AddComponent<UnitManager>();
				UnitStats stats = go.AddComponent<UnitStats>();
				Host.SetField(stats, "m_Class", type);
				Host.SetField(stats, "m_DifficultyBasedAttack", new[] { 3 });
				Host.SetField(stats, "m_DifficultyBasedGuard", new[] { 2 });
				Host.SetField(stats, "m_DifficultyBasedHP", new[] { 10 });
				Host.SetField(stats, "m_DifficultyBasedWillpower", new[] { 5 });
				object timings = Activator.CreateInstance(typeof(UnitCombat).GetNestedType("CombatTimings", BindingFlags.NonPublic));
				Host.SetField(timings, "m_TimingArray", new int[8]);
				Host.SetField(go.AddComponent<UnitCombat>(), "m_FrameDelays", timings);
				go.AddComponent<UnitTurn>();
				go.AddComponent<UnitMovement>();
				go.AddComponent<IdleAnimations>();
				Host.SetField(go.AddComponent<UnitAudio>(), "m_ReactClips", new UnitAudio.UnitSpecificSoundEffect[0]);
				if (ai) go.AddComponent<UnitLayerAI>();
				if (type == UnitStats.Class.Knight) go.AddComponent<Charge>();
			});
			unit.AddToCombat(new IntVector2(x, y), IntVector2.Facing.upRight);
			return unit;
		}

		/// <summary>Makes one squad of the units with a copy of the objective and runs the AI faction's turn to its end.</summary>
		static void RunTurn(Objective objective, params UnitManager[] units)
		{
			SquadLayerAI squad = new GameObject("Squad").AddComponent<SquadLayerAI>();
			squad.SetObjective(objective.Clone(squad.gameObject));
			foreach (UnitManager unit in units)
			{
				squad.Add(unit.ai);
				unit.turn.StartUnitTurn();
			}
			StrategyLayerAI.instance.AddSquad(squad);
			bool ended = false;
			StrategyLayerAI.instance.OnFactionEndTurn += () => ended = true;
			StrategyLayerAI.instance.SetActiveUnits(new List<UnitManager>(units));
			for (int i = 0; i < 1200 && !ended; i++)
				Host.Step();
			Assert.True(ended, "the AI turn never ended");
		}

		[Fact]
		public void HoldPositionSquadStaysAndAttacksOnlyInReach()
		{
			UnitManager far = Unit(UnitStats.Class.Footsoldier, 0, 0, true);
			UnitManager near = Unit(UnitStats.Class.Footsoldier, 5, 1, true);
			UnitManager player = Unit(UnitStats.Class.LightMerc, 5, 2, false);
			RunTurn(new GameObject("Objective").AddComponent<ObjectiveHoldPosition>(), far, near);
			Assert.True(far.movement.position == new IntVector2(0, 0) && near.movement.position == new IntVector2(5, 1));
			Assert.True(far.turn.hasAction);
			Assert.Equal(9, player.stats.currentResilience);
		}

		[Fact]
		public void AIKnightChargeEndsItsSpecialAttack()
		{
			UnitManager knight = Unit(UnitStats.Class.Knight, 0, 1, true);
			UnitManager enemy = Unit(UnitStats.Class.Footsoldier, 1, 1, false);
			int stuns = 0;
			StunnedUnits.instance.OnStunUnit += u => stuns++;
			RunTurn(new GameObject("Objective").AddComponent<Objective>(), knight);
			// The charge pushed the enemy back a tile, took its place and stunned it.
			Assert.True(enemy.movement.position == new IntVector2(2, 1) && knight.movement.position == new IntVector2(1, 1));
			Assert.Equal(9, enemy.stats.currentResilience);
			Assert.Equal(1, stuns);
			// Its stun handler went with EndSpecialAttack: a plain attack after it stuns nobody.
			knight.turn.StartUnitTurn();
			knight.combat.StartFight(new List<UnitManager> { enemy });
			Host.Run(2);
			Assert.True(enemy.stats.currentResilience < 9);
			Assert.Equal(1, stuns);
		}

		[Fact]
		public void AIBruteStrengthCountsTheWillpowerItsPlanAlreadySpent()
		{
			UnitManager barbarian = Unit(UnitStats.Class.Barbarian, 0, 1, true);
			BruteStrength brute = barbarian.gameObject.AddComponent<BruteStrength>();
			barbarian.stats.SetStats(barbarian.stats.currentHP, barbarian.stats.currentGuard, 1);
			AIMoveData plan = new AIMoveData(barbarian.movement.position);
			Assert.Single(brute.GetAIAttacksFromParent(plan));
			plan.willpowerCost = 1;
			Assert.Empty(brute.GetAIAttacksFromParent(plan));
		}
	}
}
