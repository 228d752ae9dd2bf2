using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Echoes.GameManagement;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>Jobs 3, 10, 12, 14 and 15: through the levels of the example.</summary>
	public class LevelJobTests : GameTest
	{
		/// <summary>Walk to the standing stone, look at it and talk the flashback through.</summary>
		const string Stone = "key D 0.5; key E; wait 2.5; key E; wait 1; key E; wait 1; key Alpha2; wait 1; key E; wait 1; key E; wait 3";
		/// <summary>Leave east: the map interlude, then the battle waits for its start.</summary>
		const string Leave = "key D 1.2; wait 3";
		static string NewGameAt(int difficulty)
		{
			return Boot + "; click NewGameButton; wait 0.5; click Difficulty" + difficulty + "; click BeginButton; wait 2";
		}

		[Fact]
		public void ResumeLoadsTheSavedLevelAtItsCheckpoint()
		{
			Play(NewGameAt(1) + "; " + Stone + "; key Escape; click StoryQuitButton; " + Boot);
			Assert.True(SaveGameManager.instance.saveExists);
			Play("click ResumeButton; wait 3");
			Assert.Contains("Tahira: sprite:Tahira @(2.31,0)", Screen);
			// The stone was looked at: the resume skips it to the path's objective.
			Assert.Contains("ObjectivesText: \" - Follow the path east.\\n\"", Screen);
			Assert.DoesNotContain("NewGameButton", Screen);
			Assert.NotNull(Save("Profile1.sav").Element("SuspendedState"));
			// Input works after the load: Escape opens the story pause menu.
			Play("key Escape");
			Assert.Contains("StoryQuitButton", Screen);
		}

		[Fact]
		public void LevelEndsLoadTheMapTheBattleAndAfterTheLastTheBootScene()
		{
			Play(NewGameAt(0) + "; " + Stone + "; " + Leave);
			Assert.Contains("Map: sprite:Map", Screen);
			// A second advancer removes itself and leaves the running one in charge.
			new GameObject("SecondAdvancer").AddComponent<MapLevelAdvancer>();
			Play("wait 0.1");
			Assert.True(MapLevelAdvancer.inProgress);
			Play("wait 10");
			Assert.Contains("StartBattleButton", Screen);
			Assert.Equal("3", Save("Profile1.sav").Element("Scene").Value);
			// On Wayfarer the combat pause menu can skip each fight, ending its tutorial or its
			// deployment: the second fight deploys the kept party again, and the end credits follow it.
			Play("click StartBattleButton; wait 3; key Escape; click SkipCombatButton; wait 3");
			Assert.Contains("Warchief: sprite:Warchief", Screen);
			Assert.DoesNotContain("Tutorial", Screen);
			Assert.Equal(4, Save("Profile1.sav").Element("StoredUnitStats").Elements("Unit").Count());
			Play("key Escape; click SkipCombatButton; wait 6");
			Assert.Contains("\"Thanks for playing\"", Screen);
			Assert.DoesNotContain("StartBattleButton", Screen);
			Play("wait 10; " + Boot);
			Assert.Contains("VersionText", Screen);
			// The kept party goes with the level's end (from the profile, which the next save writes).
			Assert.Empty(SaveGameManager.instance.GetDataFromProfile("StoredUnitStats").Elements());
			Assert.Contains("Tahira: sprite:Tahira @(0,0)", Screen);
			// The next map's preload keeps the unit bundles cached in the first battle, handed out at once.
			Play("click NewGameButton; wait 0.5; click ConfirmOverwriteButton; wait 0.5; click Difficulty0; click BeginButton; wait 2; " + Stone + "; " + Leave);
			Animator probe = new GameObject("Probe").AddComponent<Animator>();
			AssetBundleLoader.instance.RequestAnimator(probe, "tahira", true);
			Assert.NotNull(probe.runtimeAnimatorController);
		}

		[Fact]
		public void DefeatScreenOffersADifficultyChangeThatRestartsTheFight()
		{
			// On Princess, Tahira walks up to the raiders and they cut her down.
			Play(NewGameAt(3) + "; " + Stone + "; " + Leave + "; wait 10; click StartBattleButton; wait 0.5; click TutorialSkip; wait 3; key Return; wait 3; "
				+ "click ActionTop; wait 0.5; clickat 0 0; wait 0.5; click ConfirmMove; wait 3; key Return; wait 8; key Return; wait 8; key Return; wait 8");
			Assert.Contains("DefeatText: \"Tahira has fallen. The valley burns.\"", Screen);
			Assert.Contains("RetryButton", Screen);
			Play("click ChangeDifficultyButton; click NewDifficulty1; click ConfirmNewDifficulty; wait 3");
			Assert.Equal(1, SaveGameManager.difficulty);
			Assert.DoesNotContain("DefeatWindow", Screen);
			Assert.Contains("StartBattleButton", Screen);
			Assert.Contains("Tahira: sprite:Tahira @(-2.88,-1.44)", Screen);
		}

		[Fact]
		public void SkippingALostFightStartsTheNextWithTheFieldClearedAndTheOverlay()
		{
			Play(NewGameAt(0) + "; " + Stone + "; " + Leave + "; wait 10; click StartBattleButton; wait 0.5; click TutorialSkip; wait 3; key Return; wait 3; "
				+ "click ActionTop; wait 0.5; clickat 0 0; wait 0.5; click ConfirmMove; wait 3; key Return; wait 8; key Return; wait 8; key Return; wait 8; key Return; wait 8; key Return; wait 8");
			Assert.Contains("DefeatSkipButton", Screen);
			// Tahira rejoins the party, deployed after the rest, and the fallen are gone.
			Play("click DefeatSkipButton; wait 6");
			Assert.Contains("Warchief: sprite:Warchief", Screen);
			Assert.Contains("PlayerUnits\n    Tahira: sprite:Tahira @(-0.96,-2.4)", Screen);
			Assert.Contains("BattleHelpButton", Screen);
			Assert.Empty(Host.errors);
		}
	}

	/// <summary>Jobs 14 and 15 with the Steam stand-in's folder set.</summary>
	public class SteamJobTests : GameTest
	{
		public SteamJobTests() : base(true) { }

		XElement Cloud(string file)
		{
			return XElement.Parse(Encoding.UTF32.GetString(File.ReadAllBytes(Path.Combine(m_Steam, file))));
		}

		[Fact]
		public void FinishingTheStoryUnlocksItsAchievementOnSteamAndKeepsProgressInTheProfile()
		{
			Play(Boot + "; click NewGameButton; wait 0.5; click Difficulty0; click BeginButton; wait 2; key D 0.5; key E; wait 2.5; key E; wait 1; key E; wait 1; key Alpha2; wait 1; "
				+ "key E; wait 1; key E; wait 3; key D 1.2; wait 13; click StartBattleButton; wait 3; key Escape; click SkipCombatButton; wait 3; key Escape; click SkipCombatButton; wait 16");
			Assert.Contains("WIN_GAME_WAYFARER", File.ReadAllLines(Path.Combine(m_Steam, "achievements.txt")));
			Assert.StartsWith("1", Cloud("profile1.sav").Descendants("NoneLeftBehind").Single().Value);
		}

		[Fact]
		public void ProfilesAreWrittenReadAndDeletedInTheCloudFolder()
		{
			Play(Boot + "; click NewGameButton; wait 0.5; click Difficulty2; click BeginButton; wait 2");
			Assert.Equal("2", Cloud("profile1.sav").Element("Difficulty").Value);
			Assert.False(File.Exists(Path.Combine(m_Data, "SaveGames", "Profile1.sav")));
			Play("key Escape; click StoryQuitButton; " + Boot + "; click LoadGameButton; click ProfileSlot2");
			Assert.True(File.Exists(Path.Combine(m_Steam, "profile2.sav")));
			Play("click NewProfileOkButton; click DeleteProfileButton; click ConfirmDeleteButton; click ProfileSlot1");
			Assert.False(File.Exists(Path.Combine(m_Steam, "profile2.sav")));
			Assert.Equal(2, SaveGameManager.difficulty);
		}
	}
}
