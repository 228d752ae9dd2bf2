using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Echoes.AudioTools;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>
	/// Jobs 19, 20, 22, 24, the battle part of 25 and 26, and the stats carried between fights of
	/// job 14, in the example's battle (build index 3) on the default difficulty. Tile (x, y) lies
	/// at world 0.96 (x - y - 1), 0.48 (x + y - 5); the party deploys on x 0 (heavy mercenary,
	/// knight, Tahira, light mercenary from y 0 up), the raiders drop on x 5 and 6, the archer,
	/// holding its ground, on (6, 4). The turn order is LightMerc, Tahira, Archer, Knight,
	/// HeavyMerc, Barbarian.
	/// </summary>
	public class BattleJobTests : GameTest
	{
		/// <summary>New game, the standing stone, the path east, the map: the battle waits for its start.</summary>
		const string ToBattle = Boot + "; " + NewGame + "; key D 0.5; key E; wait 2.5; key E; wait 1; key E; wait 1; key Alpha2; wait 1; key E; wait 1; key E; wait 3; key D 1.2; wait 13";
		const string Start = ToBattle + "; click StartBattleButton; wait 0.5; click TutorialSkip; wait 3";
		/// <summary>Every player tier ends its turn and the raiders take theirs.</summary>
		const string Round = "key Return; wait 3; key Return; wait 3; key Return; wait 3; key Return; wait 10";

		static int Count(string name)
		{
			return Regex.Matches(Screen, "^ *" + Regex.Escape(name) + "[:\n]", RegexOptions.Multiline).Count;
		}

		static UnitManager U(string name)
		{
			return Host.objects.Select(o => o.GetComponent<UnitManager>()).First(u => u != null && u.name == name && u.gameObject.activeInHierarchy);
		}

		static void At(float x, float y, Transform t)
		{
			Assert.True(Mathf.Abs(t.position.x - x) < 0.1f && Mathf.Abs(t.position.y - y) < 0.1f, "camera at " + t.position);
		}

		/// <summary>The observed panel's HP and guard of the clicked unit.</summary>
		static string Observe(string unit)
		{
			Play("click " + unit + "; wait 0.5");
			Assert.Contains("ObservedName: \"" + unit + "\"", Screen);
			return Regex.Match(Screen, "ObservedStatsCurrentHP: \"(\\d+)\"").Groups[1].Value + "/" + Regex.Match(Screen, "ObservedStatsCurrentGuard: \"(\\d+)\"").Groups[1].Value;
		}

		[Fact]
		public void DeploymentThenSpeedTiersCountdownEndTurnByKeyAndButtonSelectionAndCycling()
		{
			// In a fight the movement keys do not walk Tahira off her tile.
			Play(ToBattle + "; key D 0.5");
			Assert.Contains("Tahira: sprite:Tahira @(-2.88,-1.44)", Screen);
			Play("click Tahira; clickat -4.8 -0.48");
			Assert.Contains("Tahira: sprite:Tahira @(-4.8,-0.48)", Screen);
			Play("click StartBattleButton; wait 3");
			Assert.DoesNotContain("StartBattleButton", Screen);
			// The tutorial holds the first player turn: a line at a time, with an arrow on the
			// shrine (3,2); Okay shows the next, the last hides both and the turn begins.
			Assert.Contains("TutorialText: \"The raiders hold the shrine", Screen);
			Assert.Contains("TutorialArrow: sprite:TutorialArrow @(0,", Screen);
			Assert.Contains("ActivePortrait: image:ActivePortrait", Screen);
			Play("click TutorialOkay; wait 0.5");
			Assert.Contains("TutorialText: \"Your units act by speed", Screen);
			Play("click TutorialOkay; wait 3");
			Assert.DoesNotContain("TutorialBox", Screen);
			Assert.DoesNotContain("TutorialArrow", Screen);
			string[] queue = { "LightMerc", "Tahira", "Archer", "Knight", "HeavyMerc", "Barbarian", "Empty" };
			for(int i = 0; i < queue.Length; i++)
				Assert.Contains("QueuePortrait" + (i + 1) + ": image:" + queue[i] + "Queue", Screen);
			Assert.Equal(1, Count("QueueMarker1") + Count("QueueMarker2"));
			Assert.Contains("ActivePortrait: image:LightMercenaryPortrait", Screen);

			// Once no unit of the tier can act, the turn ends by itself after 3, 2, 1.
			// The action's name goes with the menu, an empty special slot shows none.
			Play("click LightMercenary; click ActionRight; wait 0.5");
			Assert.DoesNotContain("ActionName", Screen);
			Play("click ActionBottom; click ActionBottom; wait 1.5");
			Assert.Contains("TurnTimer: \"2\"", Screen);
			Assert.DoesNotContain("ActionName", Screen);
			Play("wait 4");
			Assert.Contains("TurnTimer: \"0\"", Screen);
			Assert.Contains("PhaseBanner: image:TahiraTurn", Screen);
			Assert.Equal(1, Count("QueueMarker1") + Count("QueueMarker2"));
			Play("key Return; wait 3");
			Assert.Contains("ActivePortrait: image:KnightPortrait", Screen);
			// Tahira kept her action, so she can still be picked; cycling goes back to the knight.
			Play("click Tahira");
			Assert.Contains("ActivePortrait: image:TahiraPortrait", Screen);
			Play("key C");
			Assert.Contains("ActivePortrait: image:KnightPortrait", Screen);
			Play("click EndTurnButton; wait 1");
			Assert.Contains("ActivePortrait: image:HeavyMercenaryPortrait", Screen);
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void MoveWithPathAndDenialPreviewThenAttackGuardHealthFlankingCountersAndDeath()
		{
			// The chief's shout broke the light mercenary's guard; leaving (1,3) next to a
			// barbarian costs a hit of 3, shown on the path, taken from health.
			Play(Start + "; " + Round + "; clickat -1.92 -0.96; wait 0.5");
			Assert.Contains("image:DenialPathSprite", Screen);
			Assert.Contains("PredictedDamage(Clone): \"3\"", Screen);
			Assert.Contains("ConfirmMove", Screen);
			Play("click ConfirmMove; wait 3");
			Assert.Contains("LightMercenary: sprite:LightMercenary @(-1.92,-0.96)", Screen);
			Assert.Contains("ActiveUnitStatsCurrentHP: \"9\"", Screen);

			// Move on and attack: without guard it strikes for 2, which the barbarian's guard takes.
			Play("click ActionTop; click Barbarian2; wait 0.5");
			Assert.Contains("PredictedDamage: \"2\"", Screen);
			Play("click ConfirmAttack(Clone); wait 3");
			Assert.Equal("13/0", Observe("Barbarian2"));
			// The strike sounded: its effect and its shout.
			string[] clips = U("LightMercenary").GetComponents<AudioSource>().Where(a => a.clip).Select(a => a.clip.name).ToArray();
			Assert.Contains(clips, c => c.StartsWith("LightMercenaryAttack"));
			Assert.Contains("LightMercenaryVocalsNormalAttack", clips);

			// The raiders close in: the chief hits for 4 with a barbarian beside the target, the
			// light mercenary falls, and the knight, who kept his action, counters.
			Play(Round);
			Assert.Contains("DeadUnits\n    LightMercenary: sprite:LightMercenary", Screen);
			Assert.DoesNotContain("PlayerUnits\n    LightMercenary", Screen);
			Assert.Equal("9/0", Observe("Knight"));
			Assert.Equal("13/0", Observe("Barbarian1"));
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void QuitBattleResumesFromTheLastTurnSaveAndPlayGoesOn()
		{
			// The new round saves: the light mercenary's move, the raiders' advance and the chief's shout.
			Play(Start + "; click LightMercenary; click ActionTop; clickat -1.92 -0.96; wait 0.5; click ConfirmMove; wait 3; " + Round);
			string[] stats = { Observe("Tahira"), Observe("LightMercenary"), Observe("Barbarian2") };
			Assert.True(Units.Abilities.MagicMortar.instance);
			Play("key Escape; click CombatQuitButton; " + Boot + "; click ResumeButton; wait 5");
			// Tahira's Magic Mortar is the resumed battle's, not the one quit with the first.
			Assert.True(Units.Abilities.MagicMortar.instance);
			Assert.Contains("LightMercenary: sprite:LightMercenary @(-1.92,-0.96)", Screen);
			Assert.Contains("Chief: sprite:Chief @(0,0)", Screen);
			Assert.Contains("Barbarian2: sprite:Barbarian2 @(-1.92,0)", Screen);
			Assert.Contains("ActivePortrait: image:LightMercenaryPortrait", Screen);
			Assert.Equal(stats, new[] { Observe("Tahira"), Observe("LightMercenary"), Observe("Barbarian2") });
			Assert.Equal("12/0", stats[0]);
			// The raiders go on from there: the second barbarian charges the light mercenary, cuts him
			// down and drives him into Tahira behind him, which hurts her too; it costs a willpower.
			Play(Round);
			Assert.Contains("DeadUnits\n    LightMercenary", Screen);
			Assert.Contains("Barbarian2: sprite:Barbarian2 @(-0.96,-0.48)", Screen);
			Assert.Equal("9/0", Observe("Tahira"));
			Observe("Barbarian2");
			Assert.Contains("ObservedStatsWill: \"1\"", Screen);
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void RaidersCloseInUseTheirAbilitiesAndAttack()
		{
			Play(Start);
			Assert.Contains("BattleObjectivesText: \" - Defeat the raiders.\\n\"", Screen);
			MusicSource drums = Object.FindObjectsOfType<MusicSource>().Single(m => m.name == "WarDrums");
			Assert.Equal(0f, drums.volume);
			Play(Round);
			// A raider climbs the ladder put up at the setup on (5,0) as the raiders end their turn.
			Assert.Contains("Barbarian3: sprite:Barbarian3 @(3.84,0)", Screen);
			// They head for the party; the chief's shout breaks three guards, a barbarian grows
			// stronger. The archer holds its ground; with the raiders' first blow the drums join.
			Assert.Contains("Chief: sprite:Chief @(0,0)", Screen);
			Assert.Contains("Barbarian2: sprite:Barbarian2 @(-1.92,0)", Screen);
			Assert.Contains("Archer: sprite:Archer @(0.96,2.4)", Screen);
			Assert.Equal("12/0", Observe("Tahira"));
			Assert.Equal("12/2", Observe("HeavyMercenary"));
			Assert.Equal("13/2", Observe("Barbarian2"));
			Assert.Contains("ObservedStatsWill: \"2\"", Screen);
			Assert.Equal(1f, drums.volume);

			// The archer makes for the shrine; the second barbarian charges down the west column and
			// drives the light mercenary into Tahira.
			Play(Round);
			Assert.Contains("Chief: sprite:Chief @(-1.92,-0.96)", Screen);
			Assert.Contains("Archer: sprite:Archer @(-1.92,0.96)", Screen);
			Assert.Contains("Barbarian2: sprite:Barbarian2 @(-4.8,-0.48)", Screen);
			Assert.Equal("5/0", Observe("Tahira"));

			// The climber, come down to (4,2) by the shrine, falls to Tahira's Magic Mortar once left with 1
			// health: the battle stops for her words and goes on when they end.
			Play("wait 3; key Return; wait 3");
			UnitStats climber = Object.FindObjectsOfType<UnitStats>().First(u => u.name == "Barbarian3");
			climber.SetStats(1, 0, climber.willpower);
			Play("click Tahira; wait 0.3; click ActionRight; wait 0.3; click ActionLeft; wait 0.5; clickat 0.96 0.48; wait 0.3; clickat 0.96 0.48; wait 5");
			Assert.Contains("Line: \"One of them is down. Hold together, they can be beaten!\"", Screen);
			Assert.True(climber.dead && CombatManager.instance.frozen);
			Play("key E; wait 2");
			Assert.DoesNotContain("DialogueScroll", Screen);
			Assert.False(CombatManager.instance.frozen);
			Assert.Contains("DeadUnits\n    Barbarian3", Screen);

			// The knight fells the worn-down chief, his fifth kill, which makes him a veteran, and wins
			// the first fight. The second starts from the party as the first left it, kept in the
			// profile, against a new chief.
			UnitStats chief = U("Chief").stats;
			chief.SetStats(1, 0, chief.willpower);
			U("Knight").stats.kills = 4;
			Play("key Return; wait 3; click ActionLeft; click Chief; wait 0.5; click ConfirmAttack(Clone); wait 6");
			Assert.Contains("StartBattleButton", Screen);
			Assert.Contains("Warchief: sprite:Warchief @(2.88,1.44)", Screen);
			Assert.Contains("ActivePortrait: image:ActivePortrait", Screen);
			Assert.Equal(new[] { "5/2 Recruit", "14/4 Experienced", "1/3 Recruit", "12/3 Recruit" }, new[] { "Tahira", "Knight", "LightMercenary", "HeavyMercenary" }
				.Select(u => U(u).stats.currentHP + "/" + U(u).stats.willpower + " " + U(u).stats.rank));
			Assert.Equal(new[] { "5/2 1", "14/4 2", "1/3 1", "12/3 1" }, Save("Profile1.sav").Element("StoredUnitStats").Elements("Unit")
				.Select(u => u.Attribute("HP").Value + "/" + u.Attribute("Willpower").Value + " " + u.Attribute("Rank").Value));
			Assert.NotNull(Save("Profile1.sav").Element("TrackedRanks"));
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void EnemyRangeGridEdgeShieldsObservedUnitTooltipHelpOverlay()
		{
			Play(Start + "; key R; wait 0.5");
			Assert.Equal(29, Count("EnemyRangeTile(Clone)"));
			Play("key R; wait 0.5; key G; wait 0.5");
			Assert.Equal(0, Count("EnemyRangeTile(Clone)"));
			Assert.Equal(26, Regex.Matches(Screen, "Tile: image:Border\\d #FFEB04FF").Count);
			Assert.Equal(1, Count("UnitShield(Clone)"));
			Play("key LeftControl");
			Assert.Equal(8, Count("UnitShield(Clone)"));

			Play("click Chief; wait 0.5; click Passive11; wait 0.5");
			Assert.Contains("ObservedUnit: animator Visible=True", Screen);
			Assert.Contains("ObservedPortrait: image:ChiefPortrait", Screen);
			Assert.Contains("HelpTitle: \"Thundering Shout\"", Screen);
			Play("click Passive12; wait 0.5");
			Assert.Contains("HelpTitle: \"Cannibalism\"", Screen);
			// A button for each of the knight's four skills; the archer's two fill its panel.
			Play("click Knight; wait 0.5; click Passive34; wait 0.5");
			Assert.Contains("HelpTitle: \"Superior Training\"", Screen);
			Play("click Archer; wait 0.5");
			Assert.Equal(new[] { "Passive11: image:PassiveIcon", "Passive12: image:PassiveIcon" }, Regex.Matches(Screen, "Passive\\d+: image:\\w+").Select(m => m.Value));
			// A unit of more skills than the largest panel holds fills that panel. With the shields
			// down again, the hovered knight shows his beside the active unit's.
			U("Knight").AddPassive(U("Knight").passives[0]);
			Play("key LeftControl; click Knight; wait 0.5");
			Assert.Contains("Passive34: image:PassiveIcon", Screen);
			Assert.Equal(2, Count("UnitShield(Clone)"));
			// The help overlay stops the game's time while it is up, and a click on a button only
			// closes it.
			Play("key F1");
			Assert.Contains("BattleHelpText", Screen);
			Assert.Equal(0f, Time.timeScale);
			Play("click EndTurnButton; wait 1");
			Assert.DoesNotContain("BattleHelpText", Screen);
			Assert.Contains("PhaseBanner: image:LightMercTurn", Screen);
			Assert.Equal(1f, Time.timeScale);
			// The knight, hovered when the overlay stopped the time, shows his shield no longer.
			Assert.Equal(1, Count("UnitShield(Clone)"));
			// A click on empty ground hides the observed unit's panel.
			Play("clickat 0 0");
			Assert.Contains("ObservedUnit: animator Visible=False", Screen);
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void CameraPansToTheActiveUnitScrollsByKeyAndEdgeAndZooms()
		{
			Play(Start);
			Transform camera = Camera.main.transform;
			At(-3.84f, -0.96f, camera);
			Play("key UpArrow 0.2; key RightArrow 0.2");
			At(0.31f, 1.37f, camera);
			// The active unit's portrait pans back to it; the interface stays on the screen.
			Play("click ActiveUnitButton; wait 2");
			At(-3.84f, -0.96f, camera);
			Play("key PageDown 1");
			Assert.Equal(8.1f, Camera.main.orthographicSize, 3);
			Play("key PageUp 1");
			Assert.Equal(5.4f, Camera.main.orthographicSize, 3);
			// The mouse on the right edge scrolls right.
			Play("clickat " + (camera.position.x + 9.6f) + " " + camera.position.y + "; wait 0.5");
			Assert.True(camera.position.x > 5f, "camera at " + camera.position);
			// Leaving the battle, the camera goes and the kept settings and static events let go of it.
			CameraTools.CombatCamera combatCamera = CameraTools.CombatCamera.instance;
			Play("key Escape; click CombatQuitButton; wait 3");
			Assert.False(Calls(GameManagement.GlobalVariableManager.settings, "OnSetBool", combatCamera) || Calls(typeof(UnitCombat), "OnStartDenial", combatCamera));
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void TriggersMoveUnitsByTheirOffsetsOnEveryRunWatchTheUnitOnTheirTileAndLetGoOfAnAttacksHit()
		{
			Play(Start);
			UnitManager knight = U("Knight"), heavy = U("HeavyMercenary"), light = U("LightMercenary"), tahira = U("Tahira"), raider = U("Barbarian1");
			// The knight steps one tile on from (0,1); the heavy mercenary does so twice from (0,0).
			Host.Add<Triggers.MoveUnitCombat>(new GameObject("Step"), t => { Host.SetField(t, "m_Unit", knight); Host.SetField(t, "m_Move", new IntVector2(1, 0)); }).Activate();
			Triggers.MoveUnitsToGridPosition advance = Host.Add<Triggers.MoveUnitsToGridPosition>(new GameObject("Advance"), t =>
				{ Host.SetField(t, "m_Units", new System.Collections.Generic.List<UnitManager> { heavy }); Host.SetField(t, "m_GridDelta", new IntVector2(1, 0)); });
			advance.Activate();
			Play("wait 2");
			advance.Activate();
			// The light mercenary jumps a grid move twice: one tile's screen offset each time.
			Vector3 from = light.transform.position;
			Triggers.MoveUnitGroup hop = Host.Add<Triggers.MoveUnitGroup>(new GameObject("Hop"), t => { Host.SetField(t, "m_Units", new System.Collections.Generic.List<UnitManager> { light });
				Host.SetField(t, "m_Jump", true); Host.SetField(t, "m_TreatAsGridCoords", true); Host.SetField(t, "m_SubsequentMoves", new System.Collections.Generic.List<Vector2> { new Vector2(1, 0) }); });
			hop.Activate();
			hop.Activate();
			// Tahira's scripted blow runs its hit sequence once; her next attack does not run it again.
			AdventureTests.CountTrigger hit = new GameObject("Hit").AddComponent<AdventureTests.CountTrigger>();
			Host.Add<Triggers.MakeUnitAttack>(new GameObject("Blow"), t => { Host.SetField(t, "m_Unit", tahira); Host.SetField(t, "m_OnHitSequence", hit); }).Activate();
			Play("wait 2");
			tahira.combat.StartFight(null);
			Play("wait 2");
			Assert.Equal(new IntVector2(1, 1), knight.movement.position);
			Assert.Equal(new IntVector2(2, 0), heavy.movement.position);
			Assert.True(Vector2.Distance((Vector2)from + 2 * Grid.ToOrthographic(new Vector2(1, 0)), light.transform.position) < 0.01f);
			Assert.Equal(1, hit.count);

			// A watched unit that is gone gives way to the unit on the trigger's tile.
			GameObject gone = Host.Prefab("Gone");
			UnitManager destroyed = gone.AddComponent<UnitManager>();
			Object.Destroy(gone);
			Play("wait 0.1");
			bool met = false;
			Triggers.OnKillUnit watch = Host.Add<Triggers.OnKillUnit>(new GameObject("Watch"), t => { Host.SetField(t, "m_Unit", destroyed); Host.SetField(t, "m_UnitPosition", raider.movement.position); });
			watch.OnCompleteCondition += () => met = true;
			watch.Activate();
			knight.combat.MakeAttack(raider, 100);
			Assert.True(met);
			Assert.Empty(Host.errors);
		}
	}
}
