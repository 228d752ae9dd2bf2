using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Echoes.AudioTools;
using Echoes.Example;
using Echoes.GameManagement;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>
	/// The program as a player starts it: a fresh data folder, the example's build scenes, build
	/// index 0, then typed commands (";" between them).
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected const string Boot = "wait 20", NewGame = "click NewGameButton; wait 0.5; click BeginButton; wait 2";
		protected readonly string m_Data = Path.Combine(Path.GetTempPath(), "echoes-" + Guid.NewGuid().ToString("N"));
		/// <summary>The Steam stand-in's folder, or null with Steam off.</summary>
		protected readonly string m_Steam;

		protected GameTest(bool steam = false)
		{
			Directory.CreateDirectory(m_Data);
			m_Steam = steam ? Directory.CreateDirectory(m_Data + "-steam").FullName : null;
			Environment.SetEnvironmentVariable("ECHOES_DATA_PATH", m_Data);
			Environment.SetEnvironmentVariable("ECHOES_STEAM_DIR", m_Steam);
			Host.Reset();
			ForgetEarlierRuns();
			Scenes.Register();
			Host.Start();
		}

		/// <summary>
		/// A launch of its own, as a new process would have: the game's statics let go of the
		/// objects destroyed by earlier runs (singletons and event handlers), and the logo plays.
		/// Run after each test too, so that other tests do not meet this one's leftovers.
		/// </summary>
		internal static void ForgetEarlierRuns()
		{
			foreach(FieldInfo f in typeof(Inputs).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters)
				.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)).Where(f => !f.IsLiteral && !f.IsInitOnly))
			{
				object value = f.GetValue(null);
				if(value is UnityEngine.Object o && !o)
					f.SetValue(null, null);
				else if(value is Delegate d)
					f.SetValue(null, Delegate.Combine(d.GetInvocationList().Where(h => !(h.Target is UnityEngine.Object x) || x).ToArray()));
			}
			typeof(StartupSequence).GetField("_StartupHasRun", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		public void Dispose()
		{
			Host.Reset();
			ForgetEarlierRuns();
			Environment.SetEnvironmentVariable("ECHOES_STEAM_DIR", null);
			Directory.Delete(m_Data, true);
			if(m_Steam != null)
				Directory.Delete(m_Steam, true);
		}

		/// <summary>Runs the commands and returns what they printed.</summary>
		protected static string Play(string commands)
		{
			StringWriter output = new StringWriter();
			Driver.Run(new StringReader(commands.Replace(";", "\n")), output);
			return output.ToString();
		}

		protected static string Screen { get { return Host.DumpScreen(); } }

		/// <summary>Whether the event (static on a type, or of an object) still calls the target.</summary>
		protected static bool Calls(object owner, string evt, object target)
		{
			Delegate d = (Delegate)(owner as Type ?? owner.GetType()).GetField(evt, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner is Type ? null : owner);
			return d != null && d.GetInvocationList().Any(h => h.Target == target);
		}

		/// <summary>A save file (UTF-32 XML) of the data folder.</summary>
		protected XElement Save(string file)
		{
			return XElement.Parse(File.ReadAllText(Path.Combine(m_Data, "SaveGames", file), Encoding.UTF32));
		}
	}

	/// <summary>Jobs 1-8, 11 and 13: the boot and the menus.</summary>
	public class MenuJobTests : GameTest
	{
		[Fact]
		public void BootShowsTheLogoThenTheMainMenuWithTheVersionOverTheFirstLevel()
		{
			Assert.Contains("BootLogo", Play("wait 2; screen"));
			Play(Boot);
			Assert.Contains("VersionText: \"Version 1.0.05\"", Screen);
			Assert.Contains("NewGameButton", Screen);
			Assert.DoesNotContain("BootLogo", Screen);
			// None of the level's HUD shows under the menu; its first objective comes with the game.
			Assert.DoesNotContain("Objectives", Screen);
			// Under the menu the level's avatar does not walk, and her help and menu do not open.
			Play("key D 1; key F1; click MenuButton; wait 0.5");
			Assert.Contains("Tahira: sprite:Tahira @(0,0)", Screen);
			Assert.DoesNotContain("HelpOverlay", Screen);
			Assert.DoesNotContain("StoryPauseMenu", Screen);
			Play(NewGame);
			Assert.Contains("HelpButton: image:HelpButton #FFFFFFFF", Screen);
			Assert.Contains("ObjectivesText: \" - Look at the standing stone.\\n\" #FFFFFFFF", Screen);
			Assert.Empty(Host.errors);
		}

		[Fact]
		public void NewGameSavesTheChosenDifficultyAndOptionsAndAsksBeforeOverwriting()
		{
			Play(Boot + "; click NewGameButton; wait 0.5; click Difficulty2; click FadeBodiesBox; click BeginButton; wait 2");
			XElement profile = Save("Profile1.sav");
			Assert.Equal(new[] { "True", "2", "2", "1" }, new[] { "Initialised", "Difficulty", "LowestDifficulty", "Scene" }.Select(e => profile.Element(e).Value));
			Assert.Equal("True", Save("Settings.sav").Descendants("FadeBodies").Single().Value);
			Assert.DoesNotContain("NewGameButton", Screen);

			Play("key Escape; click StoryQuitButton; " + Boot + "; click NewGameButton; wait 0.5");
			Assert.Contains("OverwriteDialog", Screen);
			Play("click ConfirmOverwriteButton; wait 0.5; click Difficulty3; click BeginButton; wait 2");
			Assert.Equal("3", Save("Profile1.sav").Element("Difficulty").Value);
		}

		[Fact]
		public void ProfilesListSelectAndDeleteSlots()
		{
			Play(Boot + "; click LoadGameButton");
			Assert.Contains("Location: \"The Wilds\" #000000FF", Screen);
			// Only the used slot shows a thumbnail.
			Assert.Single(Regex.Matches(Screen, "ThumbnailImage: "));
			Play("click ProfileSlot3");
			Assert.Contains("NewProfileNotice", Screen);
			Assert.Equal("True", Save("Profile3.sav").Element("LastLoaded").Value);
			Assert.Equal("False", Save("Profile1.sav").Element("LastLoaded").Value);
			Play("click NewProfileOkButton; click DeleteProfileButton; click ConfirmDeleteButton");
			Assert.False(File.Exists(Path.Combine(m_Data, "SaveGames", "Profile3.sav")));
			Assert.Equal(1, SaveGameManager.instance.profileIndex);
			Assert.Single(Regex.Matches(Screen, "ThumbnailImage: "));
		}

		[Fact]
		public void AudioOptionsApplyAndAreKeptWhenTheWindowCloses()
		{
			Play(Boot + "; click OptionsButton; click MuteBox; click MusicBox; click VolumeSlider 50 0");
			Assert.True(ExtendedAudioSource.mute);
			Assert.False(ExtendedAudioSource.IsAudible(ExtendedAudioSource.MixerType.Music));
			Assert.Equal(0.75f, ExtendedAudioSource.masterVolume);
			Play("click OptionsOkButton");
			XElement settings = Save("Settings.sav");
			Assert.Equal(new[] { "True", "False", "0.75" }, new[] { "Mute", "Music", "Volume" }.Select(k => settings.Descendants(k).Single().Value));
			Play("click MuteBox");
			Assert.True(ExtendedAudioSource.mute);
		}

		[Fact]
		public void VideoChangesAskForConfirmationRevertAfterFifteenSecondsAndAreKeptForTheNextStart()
		{
			Play(Boot + "; click OptionsButton; click VideoTab; click FullscreenBox; wait 1");
			Assert.False(UnityEngine.Screen.fullScreen);
			Assert.Contains("RevertCountdown: \"14\"", Screen);
			Play("wait 16");
			Assert.True(UnityEngine.Screen.fullScreen);
			Assert.DoesNotContain("ConfirmVideoDialog", Screen);
			// Toggled twice before the answer, the change is undone and no countdown reverts it later.
			CheckBox fullscreen = Host.objects.Single(o => o.name == "FullscreenBox").GetComponent<CheckBox>();
			fullscreen.Toggle();
			fullscreen.Toggle();
			Play("wait 17");
			Assert.True(UnityEngine.Screen.fullScreen);
			Assert.DoesNotContain("ConfirmVideoDialog", Screen);

			Play("click ResolutionButton; click Resolution1280x720; click AcceptVideoButton");
			Assert.Equal(1280, UnityEngine.Screen.width);
			Assert.Equal("0", Save("Settings.sav").Descendants("Resolution").Single().Value);
			Assert.Contains("ResolutionText: \"1280 x 720\"", Screen);

			// The next start keeps the screen, and so the choice.
			Host.Reset();
			ForgetEarlierRuns();
			Scenes.Register();
			Host.Start();
			Play(Boot + "; click OptionsButton; click VideoTab");
			Assert.Equal(1280, UnityEngine.Screen.width);
			Assert.Equal("0", Save("Settings.sav").Descendants("Resolution").Single().Value);
			Assert.Contains("ResolutionText: \"1280 x 720\"", Screen);
		}

		[Fact]
		public void GameplayOptionsAreKeptAndDifficultyChangesAtOnceOnTheMenuAndAfterAWarningInGame()
		{
			Play(Boot + "; click OptionsButton; click GameplayTab; click EdgeScrollBox; click DifficultyOption2");
			Assert.Equal("False", Save("Settings.sav").Descendants("EdgeScroll").Single().Value);
			Assert.Equal(2, SaveGameManager.difficulty);
			Play("click OptionsOkButton; " + NewGame + "; key Escape; click StoryOptionsButton; click GameplayTab; click DifficultyOption3");
			Assert.Contains("DifficultyWarningText", Screen);
			Assert.Equal(1, SaveGameManager.difficulty);
			// Opened twice, the menu still confirms once.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<TransparencyButton>().Single(b => b.name == "ConfirmDifficultyChange").OnClick.GetInvocationList(), h => h.Method.Name == "ConfirmChangeDifficulty");
			Play("click ConfirmDifficultyChange");
			Assert.Equal(3, SaveGameManager.difficulty);
			Assert.DoesNotContain("DifficultyWarningText", Screen);
		}

		[Fact]
		public void KeyRebindClearsTheConflictRefusesEscapeAndResets()
		{
			Play(Boot + "; click OptionsButton; click KeysTab; click AdventureKeysTab; click KeyInteract");
			Assert.Contains("\"Press any key to bind it to this action.\"", Screen);
			Play("key W");
			Assert.Equal(KeyCode.W, Inputs.instance.GetKeyCode(Inputs.Key.Interact));
			Assert.Equal(KeyCode.None, Inputs.instance.GetKeyCode(Inputs.Key.Up));
			Assert.Equal(KeyCode.W, Inputs.instance.GetKeyCode(Inputs.Key.ActionPanelUp));
			Assert.Contains(Save("Settings.sav").Descendants("Binding"), b => b.Attribute("InputType").Value == "6" && b.Attribute("KeyCode").Value == "119");
			Play("click KeyInteract; key Escape");
			Assert.Equal(KeyCode.W, Inputs.instance.GetKeyCode(Inputs.Key.Interact));
			Play("click ResetBindingsButton; click ConfirmResetButton");
			Assert.Equal(KeyCode.E, Inputs.instance.GetKeyCode(Inputs.Key.Interact));
			Assert.Equal(KeyCode.W, Inputs.instance.GetKeyCode(Inputs.Key.Up));
		}

		[Fact]
		public void PauseMenuPausesResumesAndQuitsToTheMainMenuWhichQuitsTheGame()
		{
			Play(Boot + "; " + NewGame + "; key Escape");
			Assert.Contains("StoryResumeButton", Screen);
			Assert.Equal(0f, Time.timeScale);
			Play("click StoryResumeButton");
			Assert.Equal(1f, Time.timeScale);
			Play("key Escape; click StoryQuitButton; " + Boot);
			Assert.Contains("ResumeButton", Screen);
			Play("click QuitButton; click ConfirmQuitButton");
			Assert.True(Host.quit);
		}

		[Fact]
		public void ADestroyedMainMenuLetsGoOfTheProfileAndLevelEvents()
		{
			Play(Boot);
			StartupMenu menu = StartupMenu.instance;
			Assert.True(Calls(typeof(SaveGameManager), "OnLoadProfile", menu));
			UnityEngine.Object.Destroy(menu.gameObject);
			Play("wait 0.1");
			Assert.False(Calls(typeof(SaveGameManager), "OnLoadProfile", menu) || Calls(typeof(LevelLoader), "OnLoadLevel", menu));
		}

		[Fact]
		public void CreditsRollAndAreSkippedBackToTheMenuMusic()
		{
			Play(Boot + "; click CreditsButton; wait 6");
			Assert.Contains("\"Thanks for playing\"", Screen);
			MusicSource menuMusic = UnityEngine.Object.FindObjectsOfType<MusicSource>().Single(m => m.name == "WildsMusic");
			Assert.Equal(0f, menuMusic.volume);
			// A click skips them and does not reach the New Game button under them.
			Play("click NewGameButton; wait 3");
			Assert.DoesNotContain("CreditsScreen", Screen);
			Assert.DoesNotContain("BeginButton", Screen);
			Assert.Equal(1f, menuMusic.volume);
			// A second roll plays its music again at full volume.
			Play("click CreditsButton; wait 6");
			Assert.Equal(1f, UnityEngine.Object.FindObjectsOfType<MusicSource>().Single(m => m.name == "CreditsMusic1").volume);
		}

		[Fact]
		public void KeysAskedForBeforeTheInputWakesComeFromTheScenesBindings()
		{
			Host.Reset();
			ForgetEarlierRuns();
			// As when another object of a loading scene wakes before the scene's Inputs and asks for a key.
			Host.Build(() =>
			{
				Host.SetField(new GameObject("Game").AddComponent<Inputs>(), "m_DefaultBindings", new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "KeyBindings.xml"))));
				Assert.False(Inputs.anyKeyDown);
			});
			Assert.Equal(KeyCode.E, Inputs.instance.GetKeyCode(Inputs.Key.Interact));
		}
	}
}
