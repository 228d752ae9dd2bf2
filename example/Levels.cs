// Build indexes 1 and 2: the menu backdrop and first level, and the map interlude; small made-up places.
using System.Collections.Generic;
using System.Linq;
using Echoes.AudioTools;
using Echoes.CameraTools;
using Echoes.Units;
using Echoes.GameManagement;
using Echoes.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Layer = Echoes.TransparencyButton.Layer;

namespace Echoes.Example
{
	public static partial class Scenes
	{
		/// <summary>The story actors bundle's prefab.</summary>
		static GameObject Actors()
		{
			GameObject go = Host.Prefab("StoryActors");
			Add<StoryActors>(go, "m_DefaultPortrait", Sprite.Blank("NoPortrait", 200, 200), "m_Actors", ArrayOf<StoryActors>("Actor",
				Nested<StoryActors>("Actor", "m_Name", "tahira", "m_InGameName", "Tahira", "m_Portraits", new List<Sprite> { Sprite.Blank("TahiraCalm", 200, 200), Sprite.Blank("TahiraResolute", 200, 200) }),
				Nested<StoryActors>("Actor", "m_Name", "elder", "m_InGameName", "Elder", "m_Portraits", new List<Sprite> { Sprite.Blank("ElderCalm", 200, 200), Sprite.Blank("ElderGrave", 200, 200) })));
			return go;
		}

		static SceneSettings Settings(int index, int combatIndex = -1)
		{
			return Add<SceneSettings>(Obj("SceneSettings"), "m_SceneIndex", index, "m_CombatIndex", combatIndex);
		}

		/// <summary>
		/// The menu backdrop and first level: Tahira walks to a standing stone, its flashback
		/// (with a rumble) plays the stone's conversation, she may leave a stone on the cairn (her
		/// words there play by themselves), and
		/// the path east pans the camera ahead and ends the level: on a title card if she left a
		/// stone, else on a fade. The setup plays the ambience, which fades the scene in and starts
		/// the music, then waits for the menu.
		/// </summary>
		public static void Wilds()
		{
			s_Slot = 183;
			GameObject camera = MainCamera().gameObject;
			camera.AddComponent<StoryCamera>();
			// Shakes from the start, so the story camera moves the shake's container, not the camera.
			camera.AddComponent<ScreenShake>();
			Settings(1);
			Transform ui = Canvas("LevelUI");
			Fader(ui);
			Story(ui);
			Adventure(ui);
			GameObject tahira = Prop("Tahira", null, 0f, 0f, -3f);
			tahira.AddComponent<Animator>();
			tahira.AddComponent<Tahira>();
			GameObject stone = Prop("StandingStone", null, 3f, 0.5f, 0f);
			stone.AddComponent<Collider2D>();
			GameObject mark = Prop("StoneMark", stone.transform, 3f, 1.5f, 0f);
			InteractableObject interactable = Add<InteractableObject>(stone, "m_DisplayName", "Standing stone", "m_HoverSprite", Sprite.Blank("StandingStoneLit", 64, 128),
				"m_Indicator", Add<InteractionIndicator>(mark, "m_InactiveSprite", mark.GetComponent<SpriteRenderer>().sprite, "m_ActiveSprite", Sprite.Blank("StoneMarkLit", 32, 32)));
			GameObject path = Obj("PathEast");
			path.transform.position = new Vector3(7f, 0f, 0f);
			Collider2D pathEnd = path.AddComponent<Collider2D>();
			pathEnd.size = new Vector2(1f, 6f);
			GameObject memory = Prop("BurningValley", null, 3f, 0f, 1f);
			memory.SetActive(false);
			Add<Parallax>(Prop("DistantHills", null, 0f, 3f, 5f), "m_Multiplier", -0.5f, "m_CameraAnchor", new Vector2(0f, 0f));
			GameObject cairn = Prop("Cairn", null, -3f, 0.5f, 0f);
			cairn.AddComponent<Collider2D>();
			InteractableObject cairnStones = Add<InteractableObject>(cairn, "m_DisplayName", "Cairn of the fallen", "m_HoverSprite", Sprite.Blank("CairnLit", 64, 64));

			Transform triggers = Obj("Triggers").transform;
			triggers.gameObject.AddComponent<SceneTriggerManager>();
			AudioSource2D ambience = Sound("Ambience", triggers, ExtendedAudioSource.MixerType.Soundscape, 30f);
			ambience.GetComponent<AudioSource>().loop = true;
			Add<ActionOnPlayClip>(Obj("FadeInOnAmbience", triggers), "m_EnableOnAwake", true, "m_Audio", ambience,
				"m_PlaySequence", Add<FadeScene>(Obj("FadeIn", triggers), "m_FadeIn", true, "m_FadeTime", 1f, "m_ForceHoldForStart", false));
			Add<ActionOnPlayClip>(Obj("MusicOnAmbience", triggers), "m_EnableOnAwake", true, "m_Audio", ambience,
				"m_PlaySequence", Add<ChangeMusic>(Obj("PlayMusic", triggers), "m_FadeTime", 1f, "m_NewSources", new[] { Music("WildsMusic", triggers, 60f) }));
			PlayAudioSources start = Add<PlayAudioSources>(Obj("PlayAmbience", triggers), "m_AudioSources", new List<AudioSource2D> { ambience });
			AudioSource2D memoryIn = Sound("MemoryIn", triggers, ExtendedAudioSource.MixerType.StorySFX, 1f);
			// The flashback's soundscape loops silently from the start; the flashback fades it in and out.
			AudioSource2D memoryScape = Sound("MemorySoundscape", triggers, ExtendedAudioSource.MixerType.Soundscape, 30f);
			Set(memoryScape, "m_Volume", 0f);
			Set(memoryScape.GetComponent<AudioSource>(), "loop", true, "playOnAwake", true);
			Flashback flashback = Add<Flashback>(Obj("StoneFlashback", triggers), "m_ConversationIndex", 1, "m_CameraPosition", new Vector2(3f, 0f),
				"m_FlashbackObjects", new[] { memory }, "m_ObjectsToHide", new[] { stone }, "m_AmbientSoundscape", ambience,
				"m_FlashbackSoundscape", memoryScape,
				"m_FlashbackEffect", memoryIn, "m_EndFlashbackEffect", Sound("MemoryOut", triggers, ExtendedAudioSource.MixerType.StorySFX, 1f));
			Add<ActionOnPlayClip>(Obj("ShakeOnMemory", triggers), "m_EnableOnAwake", true, "m_Audio", memoryIn, "m_PlaySequence", Add<AddScreenShake>(Obj("MemoryRumble", triggers),
				"m_ScreenShake", new[] { new ScreenShakeData { type = ScreenShake.ShakeType.Horizontal, speed = 40f, intensity = 0.2f, duration = 1f, decay = true } }));
			// The objectives: the stone's from the start, the path's once its memory begins (or a
			// resume skips the look at it). Each interaction is recorded for the achievement; a stone
			// set on the cairn keeps the decision and plays a timed conversation.
			BaseTrigger toPath = Add<ChangeObjectiveText>(Obj("ObjectiveToPath", triggers), "m_Change", ChangeObjectiveText.Change.Replace, "m_Index", 1, "m_NewIndex", 2);
			AudioSource2D stoneSet = Sound("StoneSet", triggers, ExtendedAudioSource.MixerType.StorySFX, 1f);
			foreach(var (audio, step) in new (AudioSource2D, BaseTrigger)[] { (ambience, Add<ChangeObjectiveText>(Obj("ObjectiveStone", triggers), "m_Index", 1)), (memoryIn, toPath),
				(memoryIn, Add<RecordInteraction>(Obj("RecordTheStone", triggers), "m_InteractionIndex", 0)), (stoneSet, Add<ChangeGlobalInteger>(Obj("LeaveAStone", triggers), "m_IntName", "CairnStones", "m_ChangeAmount", 1)),
				(stoneSet, Add<RecordInteraction>(Obj("RecordTheCairn", triggers), "m_InteractionIndex", 1)), (stoneSet, Add<PlayConversation>(Obj("WordsAtTheCairn", triggers), "m_Conversation", 2, "m_Timed", true)) })
				Add<ActionOnPlayClip>(Obj(step.name + "On" + audio.name, triggers), "m_EnableOnAwake", true, "m_Audio", audio, "m_PlaySequence", step);
			CheckpointTrigger look = Add<ObjectInteraction>(Obj("LookAtStone", triggers), "m_Index", 1, "m_HoldForDuration", true, "m_InteractableObject", interactable, "m_CompletionSequence", flashback, "m_SkipSequence", toPath);
			// Optional: armed after the flashback, it holds nothing up; leaving the level asks whether it was done.
			CheckpointTrigger honour = Add<ObjectInteraction>(Obj("HonourTheFallen", triggers), "m_Index", 3, "m_InteractableObject", cairnStones,
				"m_CompletionSequence", Add<PlayAudioSources>(Obj("SetAStone", triggers), "m_AudioSources", new List<AudioSource2D> { stoneSet }));
			CheckpointTrigger leave = Add<CollisionInteraction>(Obj("LeaveEast", triggers), "m_Index", 2, "m_HoldForDuration", true, "m_Collider", pathEnd,
				"m_CompletionSequence", Add<CameraPan>(Obj("LookEast", triggers), "m_Pan", new CameraMoveData(new Vector2(11f, 0f), 1.5f, 8.1f)));
			Add<AdventureCheckpoint>(Obj("Checkpoint1", triggers), "m_Index", 1, "m_AllTriggers", new List<CheckpointTrigger> { look, honour, leave },
				"m_SetupTrigger", Add<SplitOnStartupMenuState>(Obj("WaitForMenu", triggers), "m_SequenceIfActive", start, "m_SequenceIfInactive", start), "m_ResumeTrigger", start,
				"m_ExitTrigger", Add<CheckGlobalInteger>(Obj("IfAStoneWasLeft", triggers), "m_Key", "CairnStones", "m_CheckValue", 1,
					"m_NextIfPass", Add<FadeSceneWithText>(Obj("TitleCard", triggers), "m_TextFadeTime", 1f, "m_TitleText", "The Wilds", "m_LocationText", "A stone left for the fallen"),
					"m_NextIfFail", Add<FadeScene>(Obj("FadeOut", triggers), "m_FadeTime", 1f)));
			// The level ends once the fader is idle, after the title card.
			Add<AdventureCheckpoint>(Obj("Checkpoint2", triggers), "m_Index", 2, "m_SetupTrigger", Add<FadeScene>(Obj("AfterTheCard", triggers), "m_FadeTime", 0f));
		}

		/// <summary>The map interlude between the levels: it preloads and moves on by itself.</summary>
		public static void Map()
		{
			MainCamera();
			GameObject map = Prop("Map", null, 0f, 0f, 1f);
			map.AddComponent<Animator>();
			Image black = Pic("MapOverlay", Canvas("MapUI"), 1920, 1080);
			black.color = Color.black;
			Add<MapLevelAdvancer>(map, "m_BlackOverlay", black, "m_Music", Music("MapMusic", map.transform, 20f), "m_Animator", map.GetComponent<Animator>(), "m_MapDuration", 4f);
		}

		/// <summary>A world object drawn with a blank sprite named after it.</summary>
		static GameObject Prop(string name, Transform parent, float x, float y, float z)
		{
			GameObject go = Obj(name, parent);
			go.transform.position = new Vector3(x, y, z);
			go.AddComponent<SpriteRenderer>().sprite = Sprite.Blank(name, 64, 64);
			return go;
		}

		static void Fader(Transform ui)
		{
			GameObject go = Obj("Fader", ui);
			Image overlay = Pic("FaderOverlay", go.transform, 1920, 1080);
			Add<Fader>(go, "m_Overlay", overlay, "m_SceneNameText", Label("SceneName", go.transform, ""), "m_SceneLocationText", Label("SceneLocation", go.transform, ""),
				"m_TextFix", Label("FaderTextFix", go.transform, ""));
		}

		/// <summary>The dialogue scroll: speaker and line texts by speaker slot, two options with
		/// the Option1 and Option2 keys, the portraits.</summary>
		static void Story(Transform ui)
		{
			GameObject go = Obj("Dialogue", ui);
			Source(go, 0.5f);
			Add<AudioSource2D>(go, "m_Mixer", ExtendedAudioSource.MixerType.UISFX);
			GameObject scroll = UI("DialogueScroll", go.transform, 800, 200);
			scroll.AddComponent<Animator>();
			string[] slots = { "Line", "Speaker", "IbaLine", "IbaName", "MysticLine", "MysticName", "TariqName", "TariqLine" };
			Text[] texts = slots.Select(n => Label(n, scroll.transform, "")).ToArray();
			ImagelessButton[] options = new[] { 1, 2 }.Select(i => TextButton("DialogueOption" + i, scroll.transform, "", Layer.ScreenUILayer)).ToArray();
			Set(options[0], "m_ClickInt", 0, "m_Hotkey", Inputs.Key.Option1, "m_AltHotkey", Inputs.Key.Option1Alt);
			Set(options[1], "m_ClickInt", 1, "m_Hotkey", Inputs.Key.Option2, "m_AltHotkey", Inputs.Key.Option2Alt);
			Add<StoryManager>(go, "m_StoryScript", Data("Dialogue.xml"), "m_Scroll", scroll.GetComponent<Animator>(),
				"m_TextClones", Enumerable.Range(0, 10).Select(i => Label("Previous" + i, scroll.transform, "")).ToArray(), "m_TextObjects", texts,
				"m_CurrentImage", Pic("Portrait", go.transform, 200, 200), "m_PreviousImage", Pic("PreviousPortrait", go.transform, 200, 200), "m_Options", options,
				"m_ScrollOpen", Sound("ScrollOpen", go.transform, ExtendedAudioSource.MixerType.UISFX, 0.5f), "m_ScrollAdvance", Sound("ScrollAdvance", go.transform, ExtendedAudioSource.MixerType.UISFX, 0.5f),
				"m_ScrollClose", Sound("ScrollClose", go.transform, ExtendedAudioSource.MixerType.UISFX, 0.5f));
		}

		/// <summary>The adventure HUD: help and menu buttons, help overlay, the name scroll of the
		/// highlighted object and the objectives panel.</summary>
		static void Adventure(Transform ui)
		{
			GameObject hud = Obj("AdventureHUD", ui);
			GameObject help = Obj("HelpOverlay", hud.transform, false);
			help.AddComponent<HelpOverlayManager>();
			Label("HelpText", help.transform, "Move with W A S D or the arrows, run or walk with Shift, interact with E or Space, F1 for help, Esc for the menu.");
			ScreenSpaceButton helpButton = Button("HelpButton", hud.transform, "Help", Layer.ScreenUILayer), menuButton = Button("MenuButton", hud.transform, "Menu", Layer.ScreenUILayer);
			Add<AdventureMenu>(hud, "m_HelpButton", helpButton, "m_MenuButton", menuButton, "m_HelpOverlay", help,
				"m_Graphics", Graphics(helpButton).Concat(Graphics(menuButton)).ToArray());

			GameObject name = Obj("ObjectName", ui);
			Image scroll = Pic("NameScroll", name.transform, 300, 60);
			Add<InteractableObjectName>(name, "m_ObjectNameText", Label("NameText", scroll.transform, ""), "m_ObjectPanel", scroll.gameObject,
				"m_SmallScroll", Sprite.Blank("SmallScroll", 300, 60), "m_LargeScroll", Sprite.Blank("LargeScroll", 500, 60));

			ScreenSpaceButton toggle = Button("ObjectivesButton", ui, null, Layer.ScreenUILayer);
			GameObject panel = UI("Objectives", ui, 400, 200);
			Add<Animator>(panel);
			Text objectives = Label("ObjectivesText", panel.transform, "");
			// The objectives show only while she is under the player's control, as the rest of the HUD.
			Add<AdventureUI>(panel, "m_Graphics", new Graphic[] { toggle.GetComponent<Image>(), objectives });
			Add<StoryObjectivePanel>(panel, "m_ObjectivesXML", Data("Objectives.xml"), "m_ObjectiveText", objectives,
				"m_UpdateSound", Sound("ObjectiveUpdate", panel.transform, ExtendedAudioSource.MixerType.UISFX, 0.5f), "m_OpenSound", Sound("ObjectiveOpen", panel.transform, ExtendedAudioSource.MixerType.UISFX, 0.5f),
				"m_CloseSound", Sound("ObjectiveClose", panel.transform, ExtendedAudioSource.MixerType.UISFX, 0.5f), "m_ToggleButton", toggle, "m_ButtonImage", toggle.GetComponent<Image>(),
				"m_Animator", panel.GetComponent<Animator>(), "m_OpenPosition", new Vector2(-700f, 300f), "m_ClosedPosition", new Vector2(-1100f, 300f));
		}

	}
}
