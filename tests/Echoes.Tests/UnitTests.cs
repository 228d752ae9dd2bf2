/*
 * Tests UnitManager on a small combat scene. Setup builds the managers, a UI for hit popups and
 * one archer whose difficulty stat arrays are set by field, then lays a 3x3 ground grid. Each test
 * takes that archer through entering combat, freezing, the pool, slides, cliff falls or death. It
 * then checks stats, grid place, speed, sorting layer, shadow alpha or event handlers. Setup calls
 * Host.Reset and GameTest.ForgetEarlierRuns before building anything.
 */
using System;
using System.Reflection;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>UnitManager: entering combat, freezing by owner, the unit pools, and how a unit
	/// slides, falls and dies.</summary>
	public class UnitTests
	{
		/// <summary>
		/// A ground tile in the 3x3 grid that the archer is placed on.
		/// </summary>
		static readonly IntVector2 _Tile = new IntVector2(1, 2);

		/// <summary>
		/// A combat scene with a 3x3 ground grid and one archer. Without a save manager the
		/// difficulty is 3, so the archer's difficulty stats are the last entries: HP 13, attack 4.
		/// </summary>
		static UnitManager Setup()
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			UnitManager unit = null;
			Host.Build(() =>
			{
				new GameObject("Combat").AddComponent<CombatManager>();
				new GameObject("Stealth").AddComponent<Stealth.StealthManager>();
				new GameObject("Combat Events").AddComponent<CombatEventManager>();
				new GameObject("Grid").AddComponent<Grid>();
				new GameObject("Pools").AddComponent<UnitPoolManager>();
				// The popups of a hit.
				AITests.AddUnitUI(new GameObject("UI"));

				GameObject go = new GameObject("Archer");
				go.AddComponent<SpriteRenderer>();
				go.AddComponent<Animator>();
				UnitStats stats = go.AddComponent<UnitStats>();
				Host.SetField(stats, "m_Class", UnitStats.Class.Archer);
				Host.SetField(stats, "m_DifficultyBasedHP", new[] { 10, 11, 12, 13 });
				Host.SetField(stats, "m_DifficultyBasedGuard", new[] { 4, 5, 6, 7 });
				Host.SetField(stats, "m_DifficultyBasedAttack", new[] { 2, 3, 3, 4 });
				Host.SetField(stats, "m_DifficultyBasedWillpower", new[] { 3, 3, 2, 2 });
				go.AddComponent<UnitTurn>();
				// CombatTimings is a non-public nested type, so it is created through Activator
				// and given an array of eight zero delays.
				object timings = Activator.CreateInstance(typeof(UnitCombat).GetNestedType("CombatTimings", BindingFlags.NonPublic));
				Host.SetField(timings, "m_TimingArray", new int[8]);
				Host.SetField(go.AddComponent<UnitCombat>(), "m_FrameDelays", timings);
				go.AddComponent<UnitMovement>();
				Host.SetField(go.AddComponent<UnitAudio>(), "m_ReactClips", new UnitAudio.UnitSpecificSoundEffect[0]);
				go.AddComponent<IdleAnimations>();
				unit = go.GetComponent<UnitManager>();
				Host.SetField(unit, "m_UnitType", UnitManager.UnitType.archer);
			});
			Grid.TileTypes[,] tiles = new Grid.TileTypes[3, 3];
			for (int x = 0; x < 3; x++)
				for (int y = 0; y < 3; y++)
					tiles[x, y] = Grid.TileTypes.Ground;
			Grid.instance.Setup(tiles);
			Assert.Empty(Host.errors);
			return unit;
		}

		[Fact]
		public void UnitAddedToCombatTakesItsDifficultyStatsAndGridPlace()
		{
			UnitManager unit = Setup();
			// Difficulty 3 picks the last HP entry, 13, even before combat. Index -1 shows the
			// unit has no combat slot yet.
			Assert.Equal(13, unit.stats.currentHP);
			Assert.Equal(-1, unit.index);

			// A rank set before entering combat, as a load does, is kept.
			unit.stats.SetRank(UnitStats.Rank.Elite, false);
			unit.AddToCombat(_Tile, IntVector2.Facing.upLeft);

			Assert.Equal(13, unit.stats.currentHP);
			// Attack is the difficulty value 4 plus 2 from the Elite rank set before combat; HP
			// stays at 13.
			Assert.Equal(4 + 2, unit.stats.baseAttack);
			Assert.NotEqual(-1, unit.index);
			// The new index finds the unit in CombatManager, and its grid cell, position and
			// facing all match the tile and facing passed in.
			Assert.Same(unit, CombatManager.instance.GetUnitByIndex(unit.index));
			Assert.Same(unit, Grid.instance.GetUnit(_Tile));
			Assert.True(unit.movement.position == _Tile);
			Assert.True(unit.movement.facing == IntVector2.upLeft);
		}

		[Fact]
		public void UnitStaysFrozenUntilEveryOwnerThawsIt()
		{
			UnitManager unit = Setup();
			object story = new object();
			object denier = new object();

			// Freeze and ForceFreeze each register an owner, and both speed and animator speed
			// drop to 0.
			unit.Freeze(story);
			unit.ForceFreeze(denier);
			Assert.Equal(0f, unit.currentSpeed);
			Assert.Equal(0f, unit.animator.speed);

			// With one owner left the unit stays stopped; speed returns to 1 only after the last
			// thaw.
			unit.Thaw(story);
			Assert.Equal(0f, unit.currentSpeed);

			unit.Thaw(denier);
			Assert.Equal(1f, unit.currentSpeed);
			Assert.Equal(1f, unit.animator.speed);
		}

		[Fact]
		public void PooledUnitLeavesCombatAndReturnsWithItsDifficultyStats()
		{
			UnitManager unit = Setup();
			unit.AddToCombat(_Tile, IntVector2.Facing.upLeft);
			// The stats are moved away from the difficulty values so that the reset on return can
			// be seen.
			unit.stats.SetStats(30, 30, 5, true);

			// RePool deactivates the unit, clears its index and frees its tile.
			unit.RePool();
			Assert.False(unit.activated);
			Assert.Equal(-1, unit.index);
			Assert.Null(Grid.instance.GetUnit(_Tile));

			// The pool gives back that same archer, active and at HP 13 again. A second request
			// gets null because the pool held only one.
			Assert.Same(unit, UnitPoolManager.instance.GetUnitOfType(UnitManager.UnitType.archer));
			Assert.True(unit.activated);
			Assert.Equal(13, unit.stats.currentHP);
			Assert.Null(UnitPoolManager.instance.GetUnitOfType(UnitManager.UnitType.archer));
		}

		/// <summary>A sprite under the unit, as the unit prefabs carry their shadow and counter icon.</summary>
		static SpriteRenderer Child<T>(UnitManager unit) where T : Component
		{
			// The renderer is added before T, and the renderer is what is returned; callers fetch
			// T with GetComponent.
			GameObject go = new GameObject(typeof(T).Name);
			go.transform.SetParent(unit.transform);
			SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
			go.AddComponent<T>();
			return sprite;
		}

		[Fact]
		public void JumpDuringASlideStopsTheSlide()
		{
			UnitManager unit = Setup();
			unit.AddToCombat(_Tile, IntVector2.Facing.upLeft);
			// The slide toward (1,1) runs for one step before the jump to (0,0). After a second
			// the unit must rest within 0.01 of (0,0), so the slide no longer moves it.
			unit.movement.Slide(new IntVector2(1, 1));
			Host.Step();
			unit.movement.Jump(new IntVector2(0, 0));
			Host.Run(1);
			Assert.True(Vector2.Distance(Grid.instance.ToWorld(0, 0), unit.transform.position) < 0.01f, "unit at " + unit.transform.position);
		}

		[Fact]
		public void UnitKnockedOffTheFarEdgeFallsBehindTheCliffUntilItIsPooled()
		{
			UnitManager unit = Setup();
			Grid.TileTypes[,] tiles = new Grid.TileTypes[3, 3];
			// i % 3 is x and i / 3 is y, so i = 8 makes (2,2), the far corner, the only cliff.
			for (int i = 0; i < 9; i++)
				tiles[i % 3, i / 3] = i == 8 ? Grid.TileTypes.Cliff : Grid.TileTypes.Ground;
			Grid.instance.Setup(tiles);
			unit.AddToCombat(_Tile, IntVector2.Facing.upLeft);
			// Knocked onto the cliff at (2,2), the unit draws on the Falling Units layer within
			// half a second. Two seconds later it is out of combat, with its layer back to
			// Default.
			unit.movement.KnockOffCliff(new IntVector2(2, 2), null);
			Host.Run(0.5f);
			Assert.Equal("Falling Units", unit.sprite.sortingLayerName);
			Host.Run(2);
			Assert.False(unit.activated);
			Assert.Equal("Default", unit.sprite.sortingLayerName);
		}

		[Fact]
		public void ShadowFadesOnEachDeathOfItsPooledUnit()
		{
			UnitManager unit = Setup();
			// A copy of the archer is the attacker.
			UnitManager archer = UnityEngine.Object.Instantiate(unit);
			// The shadow is added once, so both passes test the same child on a unit that goes
			// back to the pool and out again.
			SpriteRenderer shadow = Child<ShadowFade>(unit);
			Host.SetField(shadow.gameObject.AddComponent<TransparencySetter>(), "m_Sprite", unit.sprite);
			for (int death = 1; death <= 2; death++)
			{
				unit.AddToCombat(_Tile, IntVector2.Facing.upLeft);
				Host.Step();
				Assert.Equal(1f, shadow.color.a);
				// 100 damage is far above 13 HP, so each attack kills; two steps later the
				// shadow's alpha must be below 1.
				archer.combat.MakeAttack(unit, 100);
				Host.Step(2);
				Assert.True(shadow.color.a < 1f, "death " + death);
				Host.Run(1);
				// Taking the dead unit from the pool reactivates it for the next pass, where its
				// shadow must start opaque again.
				Assert.Same(unit, UnitPoolManager.instance.GetUnitOfType(UnitManager.UnitType.archer));
			}
		}

		[Fact]
		public void CounterIconLetsGoOfTheCombatEventsWhenDestroyed()
		{
			UnitManager unit = Setup();
			EnemyCounterIcon icon = Child<EnemyCounterIcon>(unit).GetComponent<EnemyCounterIcon>();
			// Destroy takes effect on the following step, so the icon is gone before the check.
			UnityEngine.Object.Destroy(icon.gameObject);
			Host.Step();
			// No event of the combat, the combat manager or the stuns still calls it.
			foreach (object owner in new object[] { typeof(UnitCombat), CombatManager.instance, StunnedUnits.instance })
				foreach (FieldInfo f in (owner as Type ?? owner.GetType()).GetFields(BindingFlags.Public | BindingFlags.NonPublic | (owner is Type ? BindingFlags.Static : BindingFlags.Instance)))
					if (f.GetValue(owner is Type ? null : owner) is Delegate d)
						Assert.DoesNotContain(d.GetInvocationList(), h => h.Target == (object)icon);
		}
	}
}
