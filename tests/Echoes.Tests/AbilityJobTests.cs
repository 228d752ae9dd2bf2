using System.Globalization;
using System.Linq;
using Echoes.AudioTools;
using Echoes.Stealth;
using Echoes.Triggers;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>
	/// Jobs 21 and 23 in the example's battle on Pilgrim, with tutorials skipped (players 12 HP, raiders 8; attack 3,
	/// guard 2, willpower 3 of 5, movement 3). Round 1 starts with the light mercenary (0,3),
	/// then Tahira (0,2), the archer, the knight (0,1), the heavy mercenary (0,0) and the raiders,
	/// who drop in at the chief (6,2), barbarians (5,1) and (5,3) and the archer (6,4).
	/// </summary>
	public class AbilityJobTests : GameTest
	{
		const string ToBattle = Boot + "; click NewGameButton; wait 0.5; click Difficulty1; click SkipTutorialsBox; click BeginButton; wait 2; key D 0.5; key E; wait 2.5; key E; wait 1; key E; wait 1; "
			+ "key Alpha2; wait 1; key E; wait 1; key E; wait 3; key D 1.2; wait 13; click StartBattleButton; wait 3";
		/// <summary>Ends the turns of the light mercenary, Tahira, the knight and the heavy
		/// mercenary; the raiders then take theirs, up to the next round's first player turn.</summary>
		const string SkipRound = "key Return; wait 3; key Return; wait 8; key Return; wait 3; key Return; wait 12";
		/// <summary>From the action menu: the special menu, then its right (first) or left (second) ability.</summary>
		const string Special1 = "click ActionRight; wait 0.3; click ActionRight; wait 0.5", Special2 = "click ActionRight; wait 0.3; click ActionLeft; wait 0.5";

		static UnitManager U(string name)
		{
			return Host.objects.Select(o => o.GetComponent<UnitManager>()).First(u => u != null && u.name == name);
		}

		/// <summary>Clicks the tile as the player does, at its place on the screen.</summary>
		static string Tile(int x, int y)
		{
			Vector2 w = Grid.instance.ToWorld(x, y);
			return string.Format(CultureInfo.InvariantCulture, "clickat {0} {1}; wait 0.3", w.x, w.y);
		}

		/// <summary>Moves the active unit to the tile; the action menu comes back when it arrives.</summary>
		static string MoveTo(int x, int y)
		{
			return Tile(x, y) + "; click ConfirmMove; wait 3";
		}

		static void AssertAt(string unit, int x, int y)
		{
			Assert.True(U(unit).movement.position == new IntVector2(x, y) && Grid.instance.GetUnit(x, y) == U(unit), unit + " is at " + U(unit).movement.position);
		}

		[Fact]
		public void SpecialMenuAbilitiesAndTheRaidersAbilitiesDoWhatTheySay()
		{
			// Sprint trades the light mercenary's action for 2 movement.
			Play(ToBattle + "; click LightMercenary; wait 0.3; " + Special2);
			Assert.Equal(5, U("LightMercenary").turn.movement);
			Assert.False(U("LightMercenary").turn.hasAction);

			// Tahira's Light Beam runs along her row to the chief six tiles away: attack 3, of
			// which his guard takes 2; it costs her a willpower.
			Play("key Return; wait 3; click Tahira; wait 0.3; " + Special1 + "; click Chief; wait 0.5");
			Assert.Contains("PredictedDamage: \"3\"", Screen);
			Play("click ConfirmAttack(Clone); wait 4");
			Assert.Equal(new[] { 0, 7 }, new[] { U("Chief").stats.currentGuard, U("Chief").stats.currentHP });
			Assert.Equal(2, U("Tahira").stats.willpower);

			// The raiders' turn: the chief's Thundering Shout broke the guard of the units in its
			// cone and nothing more; both barbarians spent willpower on Brute Strength (+5 health).
			Play("key Return; wait 8; key Return; wait 3; key Return; wait 12");
			Assert.Equal(new[] { 0, 12 }, new[] { U("Tahira").stats.currentGuard, U("Tahira").stats.currentHP });
			Assert.All(new[] { "Barbarian1", "Barbarian2" }, b => Assert.Equal(new[] { 13, 13, 2 }, new[] { U(b).stats.maxHP, U(b).stats.currentHP, U(b).stats.willpower }));
			AssertAt("Chief", 3, 2);
			AssertAt("Barbarian1", 2, 1);
			AssertAt("Barbarian2", 2, 3);
			// The raiders closing in brought the drums into the music.
			MusicSource drums = Object.FindObjectsOfType<MusicSource>().Single(m => m.name == "WarDrums");
			Assert.Equal(1f, drums.volume);

			// Round 2: Tahira's Magic Mortar on (2,2) hits the three raiders around it with attack
			// 2 (her guard is broken) for her last 2 willpower. (A hit on broken guard may crit.)
			Play("key Return; wait 3; click Tahira; wait 0.3; " + Special2 + "; " + Tile(2, 2) + "; " + Tile(2, 2) + "; wait 8");
			Assert.Equal(new[] { 0, 0, 0 }, new[] { "Barbarian1", "Barbarian2", "Chief" }.Select(u => U(u).stats.currentGuard));
			Assert.True(U("Chief").stats.currentHP < 7);
			Assert.Equal(0, U("Tahira").stats.willpower);

			// The knight's Charge pushes the chief off the shrine and takes his place: the shrine
			// passes to the player, which completes the battle's condition of holding it.
			int chief = U("Chief").stats.currentHP;
			Play("key Return; wait 8; " + MoveTo(2, 2) + "; " + Special1 + "; click Chief; wait 0.5; click ConfirmAttack(Clone); wait 4");
			AssertAt("Knight", 3, 2);
			AssertAt("Chief", 4, 2);
			Assert.True(U("Chief").stats.currentHP < chief);
			Assert.Equal(CombatManager.Faction.Player, Object.FindObjectOfType<ControlZone>().faction);
			Assert.True(Object.FindObjectOfType<TakeZoneOfControl>().complete);
			Assert.Equal(0f, drums.volume);
			Assert.Equal(2, U("Knight").stats.willpower);

			// Heavy Metal: +2 attack for the round and knockback; then Earthquake hits the
			// adjacent barbarian with attack 5 and pushes it a tile.
			Play("key Return; wait 3; " + MoveTo(1, 1) + "; " + Special2);
			Assert.Equal(5, U("HeavyMercenary").stats.attack);
			Play(Special1 + "; wait 3");
			AssertAt("Barbarian1", 3, 1);
			Assert.True(U("Barbarian1").stats.currentHP <= 8);
			Assert.False(U("HeavyMercenary").turn.hasAction);
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void StealthTransitLadderAndSupplyCacheOfTheBattle()
		{
			Play(ToBattle);
			// Skip tutorials, ticked in the new game's dialog, ends the battle's tutorial at once:
			// the light mercenary's turn is up. The ladder stands from the battle's setup.
			Assert.DoesNotContain("TutorialBox", Screen);
			Assert.Contains("ActivePortrait: image:LightMercenaryPortrait", Screen);
			Assert.Contains("image:LadderTile", Screen);
			// On the ambush, a hideout (0,5) out of the raiders' sight, the light mercenary enters
			// stealth; ending the stealth turn hides it there, off the grid. (StealthTests checks
			// the same hiding and revealing, and the save of a hidden unit, in a scene of its own.)
			Play(MoveTo(0, 5) + "; click ActionContext; wait 0.5");
			Assert.True(StealthManager.instance.inStealth);
			Assert.Contains("ActionBottom: image:EndStealthIcon", Screen);
			Play("click ActionBottom; wait 6");
			Assert.True(StealthManager.instance.Contains(U("LightMercenary")) && !Grid.instance.IsInGrid(U("LightMercenary")));
			Assert.DoesNotContain("LightMercenary: sprite", Screen);

			// Tahira takes the north passage to the south one and goes on with 2 movement; one
			// step east she throws the ladder down (+1 willpower) and comes back the same way.
			Assert.Same(U("Tahira"), CombatManager.instance.activeUnit);
			Play(MoveTo(1, 4) + "; click ActionContext; wait 4");
			AssertAt("Tahira", 4, 0);
			Assert.Equal(2, U("Tahira").turn.movement);
			Play(MoveTo(5, 0) + "; click ActionContext; wait 0.5");
			Assert.Equal(4, U("Tahira").stats.willpower);
			Assert.False(LadderManager.instance.laddersActive);
			Assert.DoesNotContain("image:LadderTile", Screen);
			Play("click ActionTop; wait 0.3; " + MoveTo(4, 0) + "; click ActionContext; wait 4");
			AssertAt("Tahira", 1, 4);

			// A knight with broken guard restores it from the supply cache next to it, keeping
			// his action; the cache has two charges left.
			UnitStats knight = U("Knight").stats;
			knight.SetStats(knight.currentHP, 0, knight.willpower);
			Play("key Return; wait 8; " + MoveTo(1, 0) + "; click ActionContext; wait 0.5");
			Assert.Equal(2, knight.currentGuard);
			Assert.True(U("Knight").turn.hasAction);
			Assert.Equal(2, Object.FindObjectOfType<GuardRestorePoint>().charges);

			// The raiders advance into the ambush's sight and reveal the light mercenary on it,
			// facing the way the ambush faces; with the ladder down no reinforcement climbs.
			Play("key Return; wait 3; key Return; wait 12");
			Assert.DoesNotContain("Barbarian3: sprite", Screen);
			Assert.False(StealthManager.instance.Contains(U("LightMercenary")));
			AssertAt("LightMercenary", 0, 5);
			Assert.True(U("LightMercenary").movement.facing == IntVector2.downRight);
			Assert.Empty(Host.errors);
		}
	}
}
