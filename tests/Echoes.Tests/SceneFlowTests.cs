/*
 * Drives level flow on the Host. Boot builds a persistent root scene, a level 1 with two
 * StepCheckpoint instances and an empty level 2. Each test then plays through LevelLoader,
 * SceneTriggerManager and SaveGameManager and reads the UTF-32 files written under a temporary
 * folder. StepCheckpoint records every way it was started in a static list that Boot clears, so
 * assertions can see the order of activation, restart and resume. Handlers for the static events
 * are added inside try blocks and removed in finally, because the events outlive a test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Echoes.AudioTools;
using Echoes.GameManagement;
using Echoes.Triggers;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>A checkpoint that logs how it was started and ends when the test says.</summary>
	public class StepCheckpoint : Checkpoint
	{
		/// <summary>
		/// Static, so it survives the objects being rebuilt between loads; Boot clears it.
		/// </summary>
		public static List<string> log = new List<string>();
		public override void Activate() { log.Add("activate " + index); ValidateSetup(); }
		public override void ResumeWithoutSave() { log.Add("restart " + index); ValidateSetup(); }
		/// <summary>
		/// Reads the Step child that SerializeState writes, so the entry shows which saved state
		/// was resumed.
		/// </summary>
		public override void ResumeFromSave(XElement state) { log.Add("load " + index + " " + state.Element("Step").Value); ValidateSetup(); }
		/// <summary>
		/// Gives a state only while this is the active checkpoint, and null otherwise.
		/// </summary>
		public override XElement SerializeState() { return m_IsActiveCheckpoint ? new XElement(_SuspendedState, new XElement("Step", "saved")) : null; }
		public void Save() { UpdateSaveState(); }
	}

	/// <summary>Level flow through SceneTriggerManager and LevelLoader; settings and profile files.</summary>
	public class SceneFlowTests
	{
		static readonly string _Folder = Path.Combine(Path.GetTempPath(), "echoes-sceneflow");
		/// <summary>
		/// The Interact and AdvanceTurn asserts below rely on InputType 6 starting at KeyCode 101
		/// and InputType 32 at 13.
		/// </summary>
		const string _Bindings = "<Bindings><General><Binding InputType=\"1\" KeyCode=\"323\"/><Binding InputType=\"3\" KeyCode=\"27\"/></General>"
			+ "<Adventure><Binding InputType=\"6\" KeyCode=\"101\"/></Adventure><Combat><Binding InputType=\"32\" KeyCode=\"13\"/></Combat></Bindings>";

		/// <summary>Boot scene with the persistent root; level 1 with two checkpoints; level 2.</summary>
		static void Boot(bool keepSaves = false)
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			// Saved reads from _Folder/SaveGames, so the data path points here. keepSaves leaves
			// the files in place so that a second Boot loads what the first run wrote.
			Environment.SetEnvironmentVariable("ECHOES_DATA_PATH", _Folder);
			if (!keepSaves && Directory.Exists(_Folder)) Directory.Delete(_Folder, true);
			StepCheckpoint.log.Clear();
			// Scene 0 holds the managers that the later scenes and the tests reach through their
			// instance fields.
			Host.AddScene(() =>
			{
				GameObject root = new GameObject("Root");
				Host.SetField(root.AddComponent<SaveGameManager>(), "m_VersionData", new TextAsset("<Version><Major>1</Major><Minor>0</Minor><Revision>5</Revision></Version>"));
				root.AddComponent<LevelLoader>();
				Host.SetField(root.AddComponent<Inputs>(), "m_DefaultBindings", new TextAsset(_Bindings));
				SaveLoadIcons icons = root.AddComponent<SaveLoadIcons>();
				Host.SetField(icons, "m_LoadingScreenParent", new GameObject("Loading"));
				Host.SetField(icons, "m_AutosaveParent", new GameObject("Autosave"));
				Host.SetField(icons, "m_LoadingAudio", root.AddComponent<AudioSource2D>());
			});
			Host.AddScene(() =>
			{
				new GameObject("Triggers").AddComponent<SceneTriggerManager>();
				// m_Index gives the checkpoints the indexes 1 and 2, which Checkpoint(int) and the
				// log use.
				for (int i = 1; i <= 2; i++)
					Host.SetField(new GameObject("Checkpoint " + i).AddComponent<StepCheckpoint>(), "m_Index", i);
			});
			Host.AddScene(() => new GameObject("Level 2"));
			Host.Start();
			Host.Step(2);
		}

		/// <summary>
		/// First throws if no checkpoint has that index, as happens when level 1 is not loaded.
		/// </summary>
		static StepCheckpoint Checkpoint(int index) { return UnityEngine.Object.FindObjectsOfType<StepCheckpoint>().First(c => c.index == index); }
		/// <summary>
		/// Save files are UTF-32 text, so they are decoded from raw bytes rather than read with the
		/// default encoding.
		/// </summary>
		static XElement Saved(string file) { return XElement.Parse(Encoding.UTF32.GetString(File.ReadAllBytes(Path.Combine(_Folder, "SaveGames", file)))); }

		[Fact]
		public void CheckpointsRunInOrderAndTheNextLevelLoadsAfterTheLast()
		{
			Boot();
			List<int> hits = new List<int>();
			int ends = 0;
			Action<int> onHit = i => hits.Add(i);
			Action onEnd = () => ends++;
			SceneTriggerManager.OnHitCheckpoint += onHit;
			SceneTriggerManager.OnEndTriggers += onEnd;
			try
			{
				LevelLoader.instance.AdvanceToLevel(1);
				Host.Run(0.5f);
				// Only checkpoint 1 activates on entering the level, and it becomes the current
				// checkpoint.
				Assert.Equal(new[] { "activate 1" }, StepCheckpoint.log);
				Assert.Equal(1, SaveGameManager.instance.currentCheckpoint);

				Checkpoint(1).Save();
				Assert.Equal("saved", Saved("Profile1.sav").Element("SuspendedState").Value);
				Checkpoint(1).Exit();
				// Exiting checkpoint 1 has the manager report checkpoints 1 and 2 in that order,
				// and Profile1 no longer holds a suspended state.
				Assert.Equal(new[] { 1, 2 }, hits);
				Assert.Null(Saved("Profile1.sav").Element("SuspendedState"));
				Assert.True(SceneTriggerManager.instance.inCombat == false && SceneTriggerManager.canSkip == false);

				// Reloading the level (Resume) picks checkpoint 2 up from its suspended state.
				Checkpoint(2).Save();
				LevelLoader.instance.AdvanceToLevel(1);
				Host.Run(0.5f);
				// The log is not cleared here, so only the last two expected entries come from
				// this load: checkpoint 2 activates, then resumes from the saved Step.
				Assert.Equal(new[] { "activate 1", "activate 2", "load 2 saved" }, StepCheckpoint.log);

				Checkpoint(2).Exit();
				Host.Run(0.5f);
				// Ending the last checkpoint fires OnEndTriggers once, moves the profile to level
				// 2 and opens its scene, and level 1's SceneTriggerManager is gone.
				Assert.Equal(1, ends);
				Assert.Equal(2, SaveGameManager.instance.currentLevel);
				Assert.Contains(Host.objects, o => o.name == "Level 2");
				Assert.Null(SceneTriggerManager.instance);
			}
			finally { SceneTriggerManager.OnHitCheckpoint -= onHit; SceneTriggerManager.OnEndTriggers -= onEnd; }
		}

		[Fact]
		public void APreloadedLevelIsAnnouncedOnceItHasOpened()
		{
			Boot();
			bool opened = false;
			// Looks for Level 2's object at the moment OnLoadLevel fires, so opened is true only
			// if the event comes after the scene is up.
			Action<int> onLoad = i => opened = Host.objects.Any(o => o.name == "Level 2");
			LevelLoader.OnLoadLevel += onLoad;
			try
			{
				LevelLoader.instance.PreloadLevel(2);
				Host.Run(0.5f);
				LevelLoader.instance.AdvanceToLoadedLevel();
				Host.Run(0.5f);
				Assert.True(opened);
			}
			finally { LevelLoader.OnLoadLevel -= onLoad; }
		}

		[Fact]
		public void SettingsAndProfileRoundTripAsUtf32WithKeyBindings()
		{
			Boot();
			// The holder of the settings and decisions outlives its first frame, and one destroyed
			// is made anew.
			Assert.True(GlobalVariableManager.settings && GlobalVariableManager.decisions);
			// After the object holding them is destroyed and one frame passes, both fields point
			// at live objects again.
			UnityEngine.Object.Destroy(GlobalVariableManager.settings.gameObject);
			Host.Step();
			Assert.True(GlobalVariableManager.settings && GlobalVariableManager.decisions);
			// InputType 1 with KeyCode 323 reads back as Mouse0, and InputType 6 with KeyCode 101
			// reads back as E.
			Assert.Equal(KeyCode.Mouse0, Inputs.instance.GetKeyCode(Inputs.Key.LeftClick));
			Assert.Equal(KeyCode.E, Inputs.instance.GetKeyCode(Inputs.Key.Interact));
			// Rebinding Interact to F shows up in Settings.sav as InputType 6 with KeyCode 102.
			Assert.True(Inputs.instance.TryRebindKey(Inputs.Key.Interact, KeyCode.F));
			GlobalVariableManager.settings.SetBoolean("Mute", true);
			SaveGameManager.instance.WriteSettings();
			// Difficulty and level are checked after the reboot, so they must reach the profile
			// file.
			SaveGameManager.instance.SetDifficulty(2, true);
			SaveGameManager.instance.UpdateLevel(3);

			XElement settings = Saved("Settings.sav");
			Assert.Equal("True", settings.Descendants("Mute").Single().Value);
			Assert.Contains(settings.Descendants("Binding"), b => b.Attribute("InputType").Value == "6" && b.Attribute("KeyCode").Value == "102");

			// Rebuilds every scene over the kept files. The rebinding and the profile values must
			// come back from disk, while AdvanceTurn keeps its Combat-group default of 13, Return.
			Boot(keepSaves: true);
			Assert.Equal(KeyCode.F, Inputs.instance.GetKeyCode(Inputs.Key.Interact));
			Assert.Equal(KeyCode.Return, Inputs.instance.GetKeyCode(Inputs.Key.AdvanceTurn));
			Assert.Equal(2, SaveGameManager.difficulty);
			Assert.Equal(3, SaveGameManager.instance.currentLevel);
			Assert.True(SaveGameManager.instance.saveExists);
		}

		[Fact]
		public void UnreadableSettingsAndProfileAreDroppedAndTheOtherSlotsStillLoad()
		{
			Boot();
			// Profile 2 is made active, then the settings file and profile 1 are overwritten with
			// unclosed tags that cannot be parsed.
			SaveGameManager.instance.SetActiveProfile(2);
			File.WriteAllText(Path.Combine(_Folder, "SaveGames", "Settings.sav"), "<Settings");
			File.WriteAllText(Path.Combine(_Folder, "SaveGames", "Profile1.sav"), "<Profile");

			Boot(keepSaves: true);
			// After the reboot the bad Settings.sav is deleted and profile 1 reads as null, while
			// profile 2 is still the active one.
			Assert.Equal(2, SaveGameManager.instance.profileIndex);
			Assert.Null(SaveGameManager.instance.GetProfile(1));
			Assert.False(File.Exists(Path.Combine(_Folder, "SaveGames", "Settings.sav")));
		}

		[Fact]
		public void NewGameOverASaveKeepsTheChosenDifficulty()
		{
			Boot();
			SaveGameManager.instance.UpdateLevel(3);
			GameObject dialogs = new GameObject("Dialogs");
			// The parent starts inactive while the menu components are added and given their
			// references.
			dialogs.SetActive(false);
			FadeImageGroup fade = Host.Add<FadeImageGroup>(new GameObject("Fade"), null);
			DifficultySelect select = Host.Add<DifficultySelect>(dialogs, d => Host.SetField(d, "m_Fade", fade));
			StartupMenu menu = Host.Add<StartupMenu>(dialogs, m =>
			{
				Host.SetField(m, "m_DifficultySelect", select);
				Host.SetField(m, "m_ConfirmOverwriteObject", new GameObject("Overwrite"));
				Host.SetField(m, "m_MenuFade", fade);
			});

			// A difficulty button stores the choice at once; Confirm starts the new game.
			SaveGameManager.instance.SetDifficulty(2, true);
			// NewGame is not public, so it is called through reflection.
			typeof(StartupMenu).GetMethod("NewGame", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, null);

			// Over a save at level 3, the new game goes back to level 1 but keeps difficulty 2 as
			// both the current and the lowest, and writes it to Profile1.
			Assert.Equal(2, SaveGameManager.difficulty);
			Assert.Equal(2, SaveGameManager.lowestDifficulty);
			Assert.Equal(1, SaveGameManager.instance.currentLevel);
			Assert.Equal("2", Saved("Profile1.sav").Element("Difficulty").Value);
		}
	}
}
