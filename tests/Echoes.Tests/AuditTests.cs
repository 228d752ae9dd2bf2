/*
 * Plays whole sessions through the GameTest scripts, then checks saves, the screen dump and live
 * objects for rules that hold after those sessions. Each test boots the game, issues clicks, keys
 * and waits as text commands, and reads Profile1.sav through Save or the drawn scene through
 * Screen.
 */
using System.Linq;
using Echoes.CameraTools;
using Echoes.GameManagement;
using Echoes.Triggers;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>Rules mended by the audit of the reference fault lists.</summary>
	public class AuditTests : GameTest
	{
		[Fact]
		public void CancellingTheNewGameDialogKeepsTheSavesDifficulties()
		{
			// Starting a game on difficulty 0 and quitting sets the lowest difficulty to 0; the
			// options then set difficulty 2.
			Play(Boot + "; click NewGameButton; wait 0.5; click Difficulty0; click BeginButton; wait 2; key Escape; click StoryQuitButton; " + Boot
				+ "; click OptionsButton; click GameplayTab; click DifficultyOption2; click OptionsOkButton");
			// Choosing difficulty 0 in the new game dialog and cancelling must leave both saved
			// values, 2 and 0, as they were.
			Play("click NewGameButton; wait 0.5; click ConfirmOverwriteButton; wait 0.5; click Difficulty0; click CancelDifficultyButton; wait 1; click ResumeButton; wait 3");
			Assert.Equal(new[] { "2", "0" }, new[] { "Difficulty", "LowestDifficulty" }.Select(e => Save("Profile1.sav").Element(e).Value));
		}

		[Fact]
		public void QuitToTheMainMenuAfterTheNextLevelBeganLoadingReturnsToTheMenu()
		{
			Play(Boot + "; " + NewGame);
			// BeginLevelLoad is activated directly, so quitting one second later happens while the
			// next level is still loading; the save must still hold scene 1.
			new GameObject("BeginLevelLoad").AddComponent<BeginLevelLoad>().Activate();
			Play("wait 1; key Escape; click StoryQuitButton; " + Boot);
			Assert.Contains("NewGameButton", Screen);
			Assert.Equal("1", Save("Profile1.sav").Element("Scene").Value);
		}

		[Fact]
		public void InBattleEveryUnitHasItsAnimatorEachTriggerItsOwnIndexAResumeKeepsUnitsApartTheCameraPansAfterAShakeCritsKeepTheirPercentAndADynamicPanStaysDynamic()
		{
			Play(Boot + "; " + NewGame + "; key D 0.5; key E; wait 2.5; key E; wait 1; key E; wait 1; key Alpha2; wait 1; key E; wait 1; key E; wait 3; key D 1.2; wait 13; click StartBattleButton; wait 0.5; click TutorialSkip; wait 3");
			// The raiders woke from their pools after the bundles had loaded.
			Assert.All(Object.FindObjectsOfType<UnitManager>(), u => Assert.NotNull(u.animator.runtimeAnimatorController));
			// Each trigger files its own save data under its index.
			BaseTrigger[] triggers = Object.FindObjectsOfType<BaseTrigger>();
			// A distinct count equal to the trigger count means no two triggers share an index.
			Assert.Equal(triggers.Length, triggers.Select(t => t.triggerIndex).Distinct().Count());
			// The knight falls; after the next round's save a resume puts the heavy mercenary back on his tile.
			Object.FindObjectsOfType<UnitManager>().First(u => u.name == "Knight").combat.Kill();
			// Four ends of turn bring the next round's save; quitting and resuming then reloads
			// it, and the heavy mercenary must stand at his own spot.
			Play("wait 2; key Return; wait 3; key Return; wait 3; key Return; wait 3; key Return; wait 10; key Escape; click CombatQuitButton; " + Boot + "; click ResumeButton; wait 5");
			Assert.Contains("HeavyMercenary: sprite:HeavyMercenary @(-0.96,-2.4)", Screen);
			Transform camera = Camera.main.transform;
			// A faint half-second shake must not hold the camera: 0.3 s of the right arrow must
			// still move it more than 1 unit.
			ScreenShake.instance.AddShake(new ScreenShakeData { type = ScreenShake.ShakeType.Horizontal, intensity = 0.01f, duration = 0.5f });
			float x = camera.position.x;
			Play("wait 1; key RightArrow 0.3; wait 0.5");
			Assert.True(camera.position.x > x + 1f);

			UnitManager tahira = Object.FindObjectsOfType<UnitManager>().First(u => u.name == "Tahira");
			UnitManager enemy = Object.FindObjectsOfType<UnitManager>().First(u => u.faction != tahira.faction);
			// With a crit percent of 0 and guard reset to 0 before each of the 1000 hits, any
			// health damage above the 1 dealt counts as a crit.
			Host.SetField(tahira.stats, "m_CritPercent", 0);
			int crits = 0;
			UnitStats.OnDamageDealt += (a, d, r) => crits += r.healthDamage > 1 ? 1 : 0;
			for (int i = 0; i < 1000; i++)
			{
				Host.SetField(enemy.stats, "m_CurrentGuard", 0);
				Host.SetField(enemy.stats, "m_CurrentHP", 100);
				tahira.stats.DealDamage(enemy, 1);
			}
			Assert.Equal(0, crits);

			// A pan time of 0 asks for a dynamic pan each time: a long pan, then a short one.
			Camera.main.gameObject.AddComponent<StoryCamera>();
			PanToActiveUnit pan = new GameObject("Pan").AddComponent<PanToActiveUnit>();
			float[] took = new float[2];
			for (int i = 0; i < 2; i++)
			{
				// A 1 s scroll leaves the camera far from the active unit, a 0.05 s one near it,
				// so a dynamic pan takes over 2 s and then under 1 s.
				Play(i == 0 ? "key RightArrow 1" : "key RightArrow 0.05");
				float start = Time.time;
				// Copying i gives each OnFinish handler its own slot in took.
				int run = i;
				pan.OnFinish += () => took[run] = Time.time - start;
				pan.Activate();
				Play("wait 3");
			}
			Assert.True(took[0] > 2f && took[1] < 1f);
		}
	}
}
