/*
 * Exercises stealth on a 3x3 ground combat grid. Setup builds the managers and one light mercenary
 * on (1,1). EnterAndEndStealthTurn takes a stealth tile action, then ends the unit's turn by
 * invoking a private static event. The tests check that the hidden unit leaves the grid and is
 * revealed with the tile's facing, and that it is saved inside the stealth state. The last test
 * checks that a control zone changes faction as units jump in and out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Echoes.Stealth;
using Echoes.Triggers;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>Stealth tiles hiding a unit, its save, and a control zone changing hands.</summary>
	public class StealthTests
	{
		/// <summary>
		/// (1,1) is the middle of the 3x3 grid, where the merc stands and the stealth tile is
		/// placed.
		/// </summary>
		static readonly IntVector2 _Tile = new IntVector2(1, 1);
		const Grid.TileTypes G = Grid.TileTypes.Ground;

		/// <summary>
		/// Counts its activations and finishes at once, so the zone's take sequence can complete.
		/// </summary>
		public class Mark : BaseTrigger { public int count; public override void Activate() { count++; Finish(); } }

		/// <summary>A combat on a 3x3 ground grid, a light mercenary (player side) on (1,1).</summary>
		static UnitManager Setup()
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			UnitManager merc = null;
			Host.Build(() =>
			{
				Host.SetField(new GameObject("Inputs").AddComponent<Inputs>(), "m_DefaultBindings", new TextAsset("<Bindings/>"));
				new GameObject("Camera").AddComponent<Camera>();
				new GameObject("Combat").AddComponent<CombatManager>();
				new GameObject("Stealth").AddComponent<StealthManager>();
				new GameObject("Grid").AddComponent<Grid>();
				Host.SetField(new GameObject("Menu").AddComponent<PlayerActions>(), "m_Buttons", new TransparencyButton[0]);
				merc = Unit(UnitStats.Class.LightMerc, UnitManager.UnitType.light_mercenary);
				merc.gameObject.AddComponent<PlayerInteraction>();
			});
			Grid.instance.Setup(new Grid.TileTypes[3, 3] { { G, G, G }, { G, G, G }, { G, G, G } });
			Host.Step();
			// The merc enters combat one step after the grid is set up; any error logged by then
			// fails the test.
			merc.AddToCombat(_Tile, IntVector2.Facing.upLeft);
			Assert.Empty(Host.errors);
			return merc;
		}

		static UnitManager Unit(UnitStats.Class c, UnitManager.UnitType type)
		{
			GameObject go = new GameObject(c.ToString());
			foreach (System.Type t in new[] { typeof(SpriteRenderer), typeof(Animator), typeof(UnitStats), typeof(UnitTurn),
				typeof(UnitCombat), typeof(UnitMovement), typeof(UnitAudio), typeof(IdleAnimations) })
				go.AddComponent(t);
			Host.SetField(go.GetComponent<UnitStats>(), "m_Class", c);
			// Every difficulty entry is 5, so the stats do not depend on which difficulty is in
			// force.
			foreach (string f in new[] { "m_DifficultyBasedHP", "m_DifficultyBasedGuard", "m_DifficultyBasedAttack", "m_DifficultyBasedWillpower" })
				Host.SetField(go.GetComponent<UnitStats>(), f, new[] { 5, 5, 5, 5 });
			UnitManager unit = go.GetComponent<UnitManager>();
			Host.SetField(unit, "m_UnitType", type);
			return unit;
		}

		/// <summary>The merc takes "Enter Stealth" on a group's tile facing upRight, then its stealth
		/// turn ends: PlayerInteraction.DisableUnit raises OnUnitInactive ("End Stealth Turn").</summary>
		static void EnterAndEndStealthTurn(UnitManager merc)
		{
			// The tile's upRight facing is the facing the unit has when it is revealed.
			StealthGridTile tile = Host.Add<StealthGridTile>(new GameObject("Tile"), t =>
				Host.SetField(t, "m_Position", new DirectionalTile(_Tile.x, _Tile.y, IntVector2.Facing.upRight)));
			StealthGroup group = Host.Add<StealthGroup>(new GameObject("Group"), g =>
				Host.SetField(g, "m_ActiveTiles", new List<StealthGridTile> { tile }));
			CombatManager.instance.ChangeActiveUnit(merc);

			// The action starts stealth but does not yet hide the merc, and it uses up the tile's
			// special action.
			group.ClickAction();
			Assert.True(StealthManager.instance.inStealth && !StealthManager.instance.Contains(merc));
			Assert.False(tile.canSpecialAction);

			// OnUnitInactive is a private static field, so its delegate is read by reflection and
			// invoked with the merc.
			var inactive = (System.Action<UnitManager>)typeof(PlayerInteraction)
				.GetField("OnUnitInactive", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			inactive(merc);
		}

		[Fact]
		public void UnitHidesOnItsTileAfterItsStealthTurnAndComesBackWhenSeen()
		{
			UnitManager merc = Setup();
			EnterAndEndStealthTurn(merc);

			// Once the turn ends, stealth mode closes and the merc is hidden: off the grid, its
			// tile empty and its object inactive.
			Assert.True(!StealthManager.instance.inStealth && StealthManager.instance.Contains(merc));
			Assert.False(Grid.instance.IsInGrid(merc));
			Assert.Null(Grid.instance.GetUnit(_Tile));
			Assert.False(merc.gameObject.activeSelf);

			// Revealing the tile puts the merc back on it, active and facing upRight as the tile
			// set.
			StealthManager.instance.Reveal(_Tile);
			Assert.False(StealthManager.instance.Contains(merc));
			Assert.Same(merc, Grid.instance.GetUnit(_Tile));
			Assert.True(merc.gameObject.activeSelf);
			Assert.True(merc.movement.facing == IntVector2.upRight);
		}

		[Fact]
		public void HiddenUnitIsSavedInsideTheStealthStateAndHiddenAgainOnResume()
		{
			UnitManager merc = Setup();
			EnterAndEndStealthTurn(merc);

			XElement save = CombatManager.instance.Save();
			// Single fails unless exactly one unit element exists. That element is not a direct
			// child of the save, so it lies inside the stealth state.
			XElement u = save.Descendants(CombatManager._Unit).Single();
			Assert.NotSame(save, u.Parent);
			Assert.Equal(merc.index.ToString(), u.Attribute(CombatManager._Index).Value);
			// The attributes record the index, the tile's x of 1 and the facing as its integer
			// value.
			Assert.Equal("1", u.Attribute(CombatManager._X).Value);
			Assert.Equal(((int)IntVector2.Facing.upRight).ToString(), u.Attribute(CombatManager._Facing).Value);

			// CombatManager.Load puts the unit back on its tile before the stealth state resumes.
			StealthManager.instance.Reveal(_Tile);
			// Reveal puts the merc back on the grid the way a load would, and the resume hides it
			// again, leaving (1,1) empty.
			StealthManager.instance.ResumeFromSave(save);
			Assert.True(StealthManager.instance.Contains(merc));
			Assert.Null(Grid.instance.GetUnit(_Tile));
		}

		[Fact]
		public void ZoneGoesToTheOnlyFactionStandingInItAndRunsTheTakeSequence()
		{
			UnitManager merc = Setup();
			UnitManager archer = null;
			Host.Build(() => archer = Unit(UnitStats.Class.Archer, UnitManager.UnitType.archer));
			archer.AddToCombat(new IntVector2(2, 2), IntVector2.Facing.downLeft);
			GameObject go = new GameObject("Zone");
			// The area covers (2,1) and (2,2) but not (0,2), which the jumps below rely on.
			ControlZone zone = Host.Add<ControlZone>(go, z => Host.SetField(z, "m_Area", new IntRect(2, 0, 1, 3)));
			Host.SetField(zone, "m_Faction", CombatManager.Faction.Enemy);
			Mark playerTakes = Host.Add<Mark>(go, null);
			TakeZoneOfControl take = Host.Add<TakeZoneOfControl>(go, t => Host.SetField(t, "m_ControlZone", zone));
			// The zone starts as Enemy; the take trigger watches for the Player faction and runs
			// Mark when that faction takes over.
			Host.SetField(take, "m_TriggerFaction", CombatManager.Faction.Player);
			Host.SetField(take, "m_PlayerTakesSequence", playerTakes);
			zone.AddToCombat();
			// The trigger is activated directly, before any unit moves.
			take.Activate();

			merc.movement.Jump(new IntVector2(2, 1));
			// With the merc and the archer both in the area, the zone stays Enemy.
			Assert.Equal(CombatManager.Faction.Enemy, zone.faction);

			archer.movement.Jump(new IntVector2(0, 2));
			// Once the archer jumps out, only the player side remains, so the zone turns Player,
			// Mark runs once and the trigger completes.
			Assert.Equal(CombatManager.Faction.Player, zone.faction);
			Assert.Equal(1, playerTakes.count);
			Assert.True(take.complete);
		}
	}
}
