// Build index 0: the boot scene with the persistent root and the menus.
using System.Linq;
using Echoes.AudioTools;
using Echoes.GameManagement;
using Echoes.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Layer = Echoes.TransparencyButton.Layer;

namespace Echoes.Example
{
	public static partial class Scenes
	{
		/// <summary>
		/// Difficulty names, indexed 0 to 3. The main menu buttons, the options radio, the defeat
		/// dialog and the profile slots' m_DifficultyNameLookup all read this same array, so one
		/// index names the same difficulty everywhere. Reordering it changes what every one of them
		/// shows.
		/// </summary>
		static readonly string[] _Difficulties = { "Wayfarer", "Voyager", "Leader", "Princess" };
		/// <summary>
		/// Parallel to _Difficulties: entry i describes difficulty i, and both arrays have four
		/// entries. A text added without its name, or the reverse, leaves a button or radio entry
		/// with no matching label.
		/// </summary>
		static readonly string[] _DifficultyTexts = { "Story first: enemies are weak.", "A fair fight.", "Enemies are strong.", "Enemies are merciless." };

		/// <summary>
		/// The root keeps the save manager before the input (whose bindings read the settings) and
		/// the menus after both; LevelLoader keeps it through loads. The options window comes
		/// before its controller so that the video settings apply at start before it closes.
		/// </summary>
		public static void Boot()
		{
			// Reset to 0 for this scene; the Wilds builder sets its own value before it builds
			// anything.
			s_Slot = 0;
			MainCamera();
			GameObject game = Obj("Game");
			// Each Add call takes its field names and values in pairs after the target object;
			// here the save manager gets the version data read from Version.xml.
			Add<SaveGameManager>(game, "m_VersionData", Data("Version.xml"));
			Add<Inputs>(game, "m_DefaultBindings", Data("KeyBindings.xml"));
			game.AddComponent<LevelLoader>();
			game.AddComponent<AchievementManager>();
			game.AddComponent<SteamManager>();
			// The battle's unit animators load during the map interlude before it.
			Add<BundlePreloadRequests>(game, "m_Preloads", new[] { (BundlePreloadRequests.PreloadData)Nested<BundlePreloadRequests>("PreloadData", "m_Name", "Battle", "m_SceneIndex", 3,
				"m_UnitPreloadRequests", new[] { "tahira", "knight", "light_mercenary", "heavy_mercenary", "barbarian", "barbarian_chief", "archer" }) });
			// The menu canvas is a child of Game, so every menu built below sits under the root
			// that the summary describes as kept through loads.
			Transform ui = Canvas("Menus", game.transform);
			// OptionsMenu(ui) runs first because it is the argument, so the options window and its
			// controller are created under the canvas before the main menu. The main menu then
			// receives that controller to open.
			MainMenu(ui, OptionsMenu(ui));
			PauseMenu(ui);
			DefeatScreen(ui);
			Icons(ui);
			// Startup builds its own root object instead of placing it under Game.
			Startup();
		}

		static void Startup()
		{
			GameObject go = Obj("StartupSequence");
			Source(go, 2f);
			Transform ui = Canvas("StartupCanvas", go.transform);
			Graphic[] g = { Pic("BootLogo", ui, 400, 200), Label("BootText", ui, "A game by the Echoes team"), Pic("Overlay", ui, 1920, 1080),
				Label("AutosaveText", ui, "This game saves automatically at checkpoints. Do not quit while this icon shows."), Pic("AutosaveIcon", ui, 64, 64) };
			// Every graphic except the overlay starts as fully transparent white (alpha 0); the
			// overlay keeps its colour.
			foreach(Graphic x in g.Where(x => x.name != "Overlay"))
				x.color = new Color(1f, 1f, 1f, 0f);
			Add<StartupSequence>(go, "m_BootLogo", g[0], "m_BootText", g[1], "m_Overlay", g[2], "m_AutosaveText", g[3], "m_AutosaveIcon", g[4]);
		}

		static void MainMenu(Transform ui, OptionsMenu options)
		{
			GameObject root = Obj("MainMenu", ui);
			GameObject panel = Obj("MenuPanel", root.transform);
			Layer l = Layer.ScreenUILayer;
			ScreenSpaceButton resume = Button("ResumeButton", panel.transform, "Resume", l), newGame = Button("NewGameButton", panel.transform, "New Game", l),
				load = Button("LoadGameButton", panel.transform, "Load Game", l), optionsButton = Button("OptionsButton", panel.transform, "Options", l),
				credits = Button("CreditsButton", panel.transform, "Credits", l), quit = Button("QuitButton", panel.transform, "Quit", l);
			// The label starts empty here and is passed to StartupMenu as m_VersionText.
			Text version = Label("VersionText", panel.transform, "");
			// This call comes after the buttons and the label so that they already exist under the
			// panel when Graphics reads it. The dialogs below hang from root, not from the panel.
			FadeImageGroup fade = Add<FadeImageGroup>(panel, "m_FadeObjects", Graphics(panel.transform), "m_ManageObjectActiveState", true, "m_BlockInteractionForDuration", true);

			Transform quitDialog = Obj("QuitDialog", root.transform, false).transform;
			Label("QuitQuestion", quitDialog, "Quit the game?");
			Transform overwrite = Obj("OverwriteDialog", root.transform, false).transform;
			Label("OverwriteQuestion", overwrite, "Starting a new game replaces the saved game. Continue?");

			GameObject dialog = Obj("DifficultyDialog", root.transform);
			// The (d, i) overload names the buttons Difficulty0 to Difficulty3, so button i is
			// difficulty i. For example, "Leader" becomes Difficulty2.
			ScreenSpaceButton[] levels = _Difficulties.Select((d, i) => Button("Difficulty" + i, dialog.transform, d, l)).ToArray();
			// The difficulty texts are built with the extra false flag, unlike the buttons. Entry
			// i pairs with button i through m_DifficultyButtons and m_TextObjects.
			GameObject[] texts = _DifficultyTexts.Select((d, i) => Label("DifficultyText" + i, dialog.transform, d, false).gameObject).ToArray();
			DifficultySelect select = Add<DifficultySelect>(dialog, "m_DifficultyButtons", levels, "m_TextObjects", texts,
				"m_SkipTutes", Box("SkipTutorialsBox", dialog.transform, "Skip tutorials", l), "m_FastDialogue", Box("FastDialogueBox", dialog.transform, "Fast dialogue", l),
				"m_EnvironmentHelp", Box("EnvironmentTipsBox", dialog.transform, "Environment tips", l), "m_AutoEndTurns", Box("AutoEndTurnBox", dialog.transform, "Auto end turn", l),
				"m_FadeDead", Box("FadeBodiesBox", dialog.transform, "Fade bodies", l), "m_ActionHelp", Box("ActionTipsBox", dialog.transform, "Action tips", l));
			ScreenSpaceButton begin = Button("BeginButton", dialog.transform, "Begin", l), cancel = Button("CancelDifficultyButton", dialog.transform, "Cancel", l);
			Set(select, "m_Fade", Add<FadeImageGroup>(dialog, "m_FadeObjects", Graphics(dialog.transform), "m_ManageObjectActiveState", true));

			// The arguments are evaluated left to right, so the confirm buttons, then Profiles and
			// then Credits are created under root at this point, after both dialogs.
			Add<StartupMenu>(root, "m_Resume", resume, "m_NewGame", newGame, "m_LoadGame", load, "m_Options", optionsButton, "m_Credits", credits, "m_QuitGame", quit,
				"m_ConfirmDifficulty", begin, "m_CancelDifficulty", cancel,
				"m_ConfirmQuit", Button("ConfirmQuitButton", quitDialog, "Quit", l), "m_CancelQuit", Button("CancelQuitButton", quitDialog, "Stay", l),
				"m_ConfirmOverwrite", Button("ConfirmOverwriteButton", overwrite, "Continue", l), "m_CancelOverwrite", Button("CancelOverwriteButton", overwrite, "Back", l),
				"m_OptionsMenu", options, "m_Profiles", Profiles(root.transform), "m_DifficultySelect", select, "m_ConfirmQuitObject", quitDialog.gameObject, "m_ConfirmOverwriteObject", overwrite.gameObject,
				"m_VersionText", version, "m_CreditsSequence", Credits(root.transform), "m_MenuFade", fade);
		}

		/// <summary>
		/// Builds five save-slot buttons, each with its own title, info and thumbnail children, and
		/// a ProfileManager that owns them along with the delete and new-profile dialogs.
		/// </summary>
		static ProfileManager Profiles(Transform parent)
		{
			GameObject go = Obj("Profiles", parent);
			Transform window = Obj("ProfilesWindow", go.transform).transform;
			Layer l = Layer.ScreenUILayer;
			// Both arrays hold five entries: slot button i and profile entry i describe the same
			// slot.
			ScreenSpaceButton[] slots = new ScreenSpaceButton[5];
			// Nested returns each entry untyped, so the entries are collected as objects and
			// turned into the field's array by ArrayOf under the same "Profile" type name.
			object[] profiles = new object[5];
			for(int i = 0; i < 5; i++)
			{
				// Names count from 1: for i = 0 the button is ProfileSlot1 with the caption
				// "Profile 1".
				slots[i] = Button("ProfileSlot" + (i + 1), window, "Profile " + (i + 1), l);
				Transform s = slots[i].transform;
				Text saved = Label("SavedTitle", s, "Last saved"), difficulty = Label("DifficultyTitle", s, "Difficulty");
				GameObject info = Obj("Info", s), thumbnail = UI("Thumbnail", s);
				// The two title labels are also listed in m_AllOtherText, next to their own
				// fields.
				profiles[i] = Nested<ProfileManager>("Profile", "m_LastSavedTitle", saved.gameObject, "m_DifficultyTitle", difficulty.gameObject,
					"m_ThumbnailObject", thumbnail, "m_InfoParent", info, "m_LastSavedDate", Label("Date", info.transform, ""),
					"m_CurrentScene", Label("Location", info.transform, ""), "m_Difficulty", Label("Difficulty", info.transform, ""),
					"m_LevelThumbnail", Pic("ThumbnailImage", thumbnail.transform, 64, 36), "m_AllOtherText", new[] { saved, difficulty });
			}
			// Only the delete dialog is built with the false flag; the new-profile notice is not.
			Transform delete = Obj("DeleteProfileDialog", window, false).transform, fresh = Obj("NewProfileDialog", window).transform;
			Label("DeleteQuestion", delete, "Delete this profile?");
			Label("NewProfileNotice", fresh, "A new profile was made in this slot.");
			// m_SceneNameLookup and m_ThumbnailLookup are parallel, with two entries each: index 0
			// is the Wilds, index 1 the camp. m_DifficultyNameLookup reuses _Difficulties, so a
			// slot names difficulties exactly as the menus do.
			return Add<ProfileManager>(go, "m_MenuObject", window.gameObject, "m_NewProfileDialog", fresh.gameObject, "m_DeleteProfileDialog", delete.gameObject,
				"m_ConfirmButton", Button("ProfilesOkButton", window, "OK", l), "m_DeleteProfileButton", Button("DeleteProfileButton", window, "Delete", l),
				"m_ConfirmDeleteButton", Button("ConfirmDeleteButton", delete, "Delete", l), "m_CancelDeleteButton", Button("CancelDeleteButton", delete, "Keep", l),
				"m_NewProfileOkayButton", Button("NewProfileOkButton", fresh, "OK", l), "m_ProfileButtons", slots, "m_Profiles", ArrayOf<ProfileManager>("Profile", profiles),
				"m_SceneNameLookup", new[] { "The Wilds", "Raider Camp" }, "m_DifficultyNameLookup", _Difficulties,
				"m_ThumbnailLookup", new[] { Sprite.Blank("WildsThumbnail", 64, 36), Sprite.Blank("CampThumbnail", 64, 36) });
		}

		/// <summary>The credits roll, its lines made from the credits file as the editor's
		/// GenerateCreditsObjects tool makes them; while it shows it blocks the menu's buttons.</summary>
		static CreditsSequence Credits(Transform parent)
		{
			GameObject go = Obj("Credits", parent);
			GameObject screen = Panel("CreditsScreen", go.transform, Layer.ScreenUILayer).gameObject;
			Image backing = Pic("CreditsBacking", screen.transform, 1920, 1080), title = Pic("CreditsTitle", screen.transform, 600, 200);
			// Color.clear makes the backing black with alpha 0. The title below is white with
			// alpha 0.
			backing.color = Color.clear;
			title.color = new Color(1f, 1f, 1f, 0f);
			Transform roll = Obj("RollingCredits", screen.transform).transform;
			// One empty CreditLine label serves as the base object for the generated lines, read
			// from Credits.txt with an m_YOffset of -40.
			GenerateCreditsObjects generator = Add<GenerateCreditsObjects>(roll.gameObject, "m_BaseObjects", new[] { Label("CreditLine", roll, "") },
				"m_YOffset", -40f, "m_Text", Data("Credits.txt"), "m_Fire", true);
			// OnValidate is a non-public instance method, so it is found and called through
			// reflection once all of its fields are set. If GetMethod found nothing, Invoke on the
			// null result would throw and the boot would stop here.
			typeof(GenerateCreditsObjects).GetMethod("OnValidate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(generator, null);
			// The fade image is built with the false flag and starts as black at alpha 0.
			Image black = Pic("CreditsFade", go.transform, 1920, 1080, false);
			black.color = new Color(0f, 0f, 0f, 0f);
			// The first two music durations repeat the 2 seconds passed to their Music calls. The
			// third track gets 30.
			return Add<CreditsSequence>(go, "m_Music1", Music("CreditsMusic1", go.transform, 2f, false), "m_Music2", Music("CreditsMusic2", go.transform, 2f, false),
				"m_Music3", Music("CreditsMusic3", go.transform, 30f), "m_CreditsObject", screen, "m_RollingCredits", roll, "m_TitleImage", title,
				"m_BackingImage", backing, "m_FadeOut", black, "m_TitleFadeTime", 2f, "m_TitleHoldTime", 3f, "m_Music1Duration", 2f, "m_Music2Duration", 2f,
				"m_MoveDistance", 500f, "m_Skippable", true);
		}

		static OptionsMenu OptionsMenu(Transform ui)
		{
			// The window sits on the in-game confirm layer. Its tabs and panel controls use the
			// options menu layer, and the buttons of its confirm dialogs use the options confirm
			// layer.
			Transform window = Panel("OptionsWindow", ui, Layer.InGameConfirmLayer, true);
			Layer l = Layer.OptionsMenuLayer, c = Layer.OptionsConfirmLayer;
			string[] names = { "Audio", "Video", "Gameplay", "Keys" };
			ScreenSpaceButton[] tabs = names.Select(n => Button(n + "Tab", window, n, l)).ToArray();
			ScreenSpaceButton ok = Button("OptionsOkButton", window, "OK", l);

			GameObject audio = Obj("AudioPanel", window);
			Add<AudioSettings>(audio, "m_Mute", Box("MuteBox", audio.transform, "Mute", l), "m_Music", Box("MusicBox", audio.transform, "Music", l),
				"m_SFX", Box("SoundEffectsBox", audio.transform, "Sound effects", l), "m_UIAudio", Box("UISoundsBox", audio.transform, "UI sounds", l),
				"m_VolumeSlider", Slider("VolumeSlider", audio.transform));

			GameObject video = Obj("VideoPanel", window);
			Transform confirm = Panel("ConfirmVideoDialog", video.transform, l);
			Label("ConfirmVideoQuestion", confirm, "Keep these settings?");
			GameObject list = Obj("ResolutionsMenu", video.transform);
			Transform entries = UI("ResolutionList", list.transform).transform;
			int[,] sizes = { { 1280, 720 }, { 1366, 768 }, { 1600, 900 }, { 1920, 1080 }, { 2560, 1440 } };
			// For example, i = 3 gives the IntVector2 (1920, 1080).
			IntVector2[] resolutions = Enumerable.Range(0, 5).Select(i => new IntVector2(sizes[i, 0], sizes[i, 1])).ToArray();
			// The buttons stay in the same order as resolutions. That (1920, 1080) becomes
			// Resolution1920x1080 with the caption "1920 x 1080", and the two arrays are passed
			// together as m_SupportedResolutions and m_ResolutionOptions.
			ImagelessButton[] options = resolutions.Select(r => TextButton("Resolution" + r.x + "x" + r.y, entries, r.x + " x " + r.y, l)).ToArray();
			DropdownMenu dropdown = Add<DropdownMenu>(list, "m_Slider", Slider("ResolutionScroll", list.transform), "m_DropdownList", entries);
			Add<VideoSettings>(video, "m_Fullscreen", Box("FullscreenBox", video.transform, "Fullscreen", l), "m_FrameLock", Box("FrameLockBox", video.transform, "Lock 60 fps", l),
				"m_LockCursor", Box("ConfineCursorBox", video.transform, "Confine cursor", l), "m_VSync", Box("VSyncBox", video.transform, "VSync", l),
				"m_ConfirmGraphicsChangeBox", confirm.gameObject, "m_ResolutionsMenu", list, "m_AcceptChanges", Button("AcceptVideoButton", confirm, "Keep", c),
				"m_RevertChanges", Button("RevertVideoButton", confirm, "Revert", c), "m_CurrentResolutionText", Label("ResolutionText", video.transform, ""),
				"m_GraphicsTimeRemainingText", Label("RevertCountdown", confirm, ""), "m_ResolutionDropDownButton", Button("ResolutionButton", video.transform, "Resolution", l),
				"m_ResolutionController", dropdown, "m_SupportedResolutions", resolutions, "m_ResolutionOptions", options);

			GameObject gameplay = Obj("GameplayPanel", window);
			Transform warning = Panel("DifficultyWarning", gameplay.transform, l);
			Label("DifficultyWarningText", warning, "Changing the difficulty restarts the fight. Continue?");
			// The radio gets both the difficulty names and the description texts, each indexed in
			// step.
			Add<GameplayMenu>(gameplay, "m_EdgeScroll", Box("EdgeScrollBox", gameplay.transform, "Edge scrolling", l), "m_SkipTutes", Box("SkipTutorialsOption", gameplay.transform, "Skip tutorials", l),
				"m_FastDialogue", Box("FastDialogueOption", gameplay.transform, "Fast dialogue", l), "m_AutoEnd", Box("AutoEndTurnOption", gameplay.transform, "Auto end turn", l),
				"m_FadeDead", Box("FadeBodiesOption", gameplay.transform, "Fade bodies", l), "m_EnvironmentTooltips", Box("EnvironmentTipsOption", gameplay.transform, "Environment tips", l),
				"m_UnitActionTooltips", Box("ActionTipsOption", gameplay.transform, "Action tips", l), "m_Difficulty", Radio("DifficultyOption", gameplay.transform, _Difficulties, _DifficultyTexts, l),
				"m_EdgeSensitivity", Slider("SensitivitySlider", gameplay.transform), "m_ChangeDifficultyWarning", warning.gameObject,
				"m_ConfirmDifficultyChange", Button("ConfirmDifficultyChange", warning, "Change", c), "m_CancelDifficultyChange", Button("CancelDifficultyChange", warning, "Cancel", c));

			GameObject keys = Obj("KeysPanel", window);
			Transform reset = Panel("ResetBindingsDialog", keys.transform, l);
			Label("ResetBindingsQuestion", reset, "Reset every key to its default?");
			string[] groups = { "General", "Adventure", "Combat" };
			GameObject[] pages = groups.Select(g => Obj(g + "Keys", keys.transform)).ToArray();
			Text description = Label("KeyDescription", keys.transform, "");
			// The menu is created before the loop because every key button refers back to it
			// through m_Menu.
			KeyBindingsMenu menu = Add<KeyBindingsMenu>(keys, "m_Buttons", groups.Select(g => Button(g + "KeysTab", keys.transform, g, l)).ToArray(),
				"m_ResetButton", Button("ResetBindingsButton", keys.transform, "Reset", l), "m_ConfirmReset", Button("ConfirmResetButton", reset, "Reset", c),
				"m_CancelReset", Button("CancelResetButton", reset, "Cancel", c), "m_Tabs", pages, "m_ResetWarningScreen", reset.gameObject, "m_DescriptionText", description);
			// Walks Inputs.Key in declaration order, from Objective to CameraRight inclusive. A
			// key declared outside that range gets no button.
			for(Inputs.Key k = Inputs.Key.Objective; k <= Inputs.Key.CameraRight; k++)
			{
				// The page is chosen by enum position. Keys before Interact go to General,
				// Interact up to but not including ActionPanelUp go to Adventure, and the rest go
				// to Combat. For example, Interact lands on page 1.
				Transform page = pages[k < Inputs.Key.Interact ? 0 : k < Inputs.Key.ActionPanelUp ? 1 : 2].transform;
				ScreenSpaceButton b = Button("Key" + k, page, k.ToString(), l);
				// Each button carries its key and a description such as "Key for Interact", and it
				// writes its binding into the empty Binding label.
				Add<KeyBindingButton>(b.gameObject, "m_BindingText", Label("Binding", b.transform, ""), "m_Key", k, "m_DescriptionText", "Key for " + k, "m_Menu", menu);
			}

			// The controller goes on its own Options object under ui, created after the window it
			// drives through m_MenuRoot.
			return Add<OptionsMenu>(Obj("Options", ui), "m_Buttons", tabs, "m_OkayButton", ok, "m_Tabs", new[] { audio, video, gameplay, keys }, "m_MenuRoot", window.gameObject);
		}

		static void PauseMenu(Transform ui)
		{
			GameObject go = Obj("InGameMenu", ui);
			Layer l = Layer.InGameMenuLayer;
			// The combat panel holds two alternative button sets, normal and easy, and the story
			// panel is separate. All three panels sit on the tutorial layer, while their buttons
			// use the in-game menu layer.
			Transform combat = Panel("CombatPauseMenu", go.transform, Layer.TutorialLayer, true), normal = Obj("CombatPauseNormal", combat).transform,
				easy = Obj("CombatPauseEasy", combat).transform, story = Panel("StoryPauseMenu", go.transform, Layer.TutorialLayer, true);
			// The easy set repeats the normal buttons and adds Skip combat. The story set has only
			// options, quit and resume.
			Add<InGameMenu>(go, "m_OptionsMenuCombat", Button("CombatOptionsButton", normal, "Options", l), "m_RestartFromCheckpoint", Button("RestartCheckpointButton", normal, "Restart from checkpoint", l),
				"m_RestartCombat", Button("RestartCombatButton", normal, "Restart combat", l), "m_QuitCombat", Button("CombatQuitButton", normal, "Quit to menu", l),
				"m_ResumeCombat", Button("CombatResumeButton", normal, "Resume", l),
				"m_OptionsMenuCombatEasy", Button("EasyOptionsButton", easy, "Options", l), "m_RestartFromCheckpointEasy", Button("EasyRestartCheckpointButton", easy, "Restart from checkpoint", l),
				"m_RestartCombatEasy", Button("EasyRestartCombatButton", easy, "Restart combat", l), "m_QuitCombatEasy", Button("EasyQuitButton", easy, "Quit to menu", l),
				"m_SkipCombat", Button("SkipCombatButton", easy, "Skip combat", l), "m_ResumeCombatEasy", Button("EasyResumeButton", easy, "Resume", l),
				"m_OptionsMenuStory", Button("StoryOptionsButton", story, "Options", l), "m_QuitStory", Button("StoryQuitButton", story, "Quit to menu", l),
				"m_ResumeStory", Button("StoryResumeButton", story, "Resume", l),
				"m_CombatMenuObject", combat.gameObject, "m_CombatMenuEasy", easy.gameObject, "m_CombatMenuNormal", normal.gameObject, "m_StoryMenuObject", story.gameObject);
		}

		static void DefeatScreen(Transform ui)
		{
			GameObject go = Obj("DefeatScreen", ui);
			// Normal and easy are alternative button sets inside one window. The difficulty dialog
			// is built with the false flag.
			Transform window = Panel("DefeatWindow", go.transform, Layer.InGameConfirmLayer), normal = Obj("DefeatNormal", window).transform,
				easy = Obj("DefeatEasy", window).transform, dialog = Obj("DefeatDifficultyDialog", window, false).transform;
			Layer l = Layer.OptionsMenuLayer;
			// The radio gets no texts; the descriptions come as separate m_DifficultyTexts labels,
			// entry i matching difficulty i. The easy set again adds a Skip combat button.
			Add<DefeatScreenController>(go, "m_Text", Label("DefeatText", window, "Defeat"),
				"m_RestartCombatButton", Button("RetryButton", normal, "Retry", l), "m_ReloadCombatButton", Button("ReloadCheckpointButton", normal, "Reload checkpoint", l),
				"m_ChangeDifficultyButton", Button("ChangeDifficultyButton", normal, "Change difficulty", l), "m_QuitToMainMenuButton", Button("DefeatQuitButton", normal, "Quit to menu", l),
				"m_RestartCombatButtonEasy", Button("EasyRetryButton", easy, "Retry", l), "m_ReloadCombatButtonEasy", Button("EasyReloadCheckpointButton", easy, "Reload checkpoint", l),
				"m_ChangeDifficultyButtonEasy", Button("EasyChangeDifficultyButton", easy, "Change difficulty", l), "m_QuitToMainMenuButtonEasy", Button("EasyDefeatQuitButton", easy, "Quit to menu", l),
				"m_SkipCombatButton", Button("DefeatSkipButton", easy, "Skip combat", l),
				"m_NewDifficultyCheckbox", Radio("NewDifficulty", dialog, _Difficulties, new string[0], l),
				"m_DifficultyTexts", _DifficultyTexts.Select((t, i) => Label("NewDifficultyText" + i, dialog, t, false).gameObject).ToArray(),
				"m_ConfirmNewDifficulty", Button("ConfirmNewDifficulty", dialog, "Retry", l), "m_CancelNewDifficulty", Button("CancelNewDifficulty", dialog, "Cancel", l),
				"m_BaseObject", window.gameObject, "m_StandardMenuObject", normal.gameObject, "m_EasyMenuObject", easy.gameObject, "m_ConfirmDifficultyObject", dialog.gameObject,
				"m_DefeatMusic", Music("DefeatMusic", go.transform, 20f));
		}

		static void Icons(Transform ui)
		{
			GameObject go = Obj("SaveLoadIcons", ui);
			Transform loading = Obj("LoadingScreen", go.transform).transform, autosave = Obj("Autosave", go.transform).transform;
			Image backdrop = Pic("LoadingBackdrop", loading, 1920, 1080), icon = Pic("LoadingIcon", loading, 64, 64);
			// The backdrop is opaque black, unlike the transparent starting colours elsewhere.
			backdrop.color = Color.black;
			// The loading icon appears both in m_LoadingScreenGraphics and on its own in
			// m_LoadingIconGraphics.
			Add<SaveLoadIcons>(go, "m_LoadingScreenParent", loading.gameObject, "m_AutosaveParent", autosave.gameObject,
				"m_LoadingScreenGraphics", new Graphic[] { backdrop, icon, Label("LoadingText", loading, "Loading") }, "m_LoadingIconGraphics", new Graphic[] { icon },
				"m_AutosaveGraphics", new Graphic[] { Pic("AutosaveIcon", autosave, 64, 64), Label("AutosaveLabel", autosave, "Saving") },
				"m_LoadingAudio", Sound("LoadingSound", go.transform, ExtendedAudioSource.MixerType.UISFX, 4f));
		}
	}
}
