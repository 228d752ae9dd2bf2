// Build index 3: the battle, the last level; its end returns to build index 0.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Echoes.AI;
using Echoes.AudioTools;
using Echoes.CameraTools;
using Echoes.GameManagement;
using Echoes.Stealth;
using Echoes.Triggers;
using Echoes.Units;
using Echoes.Units.Abilities;
using UnityEngine;
using UnityEngine.UI;
using Class = Echoes.Units.UnitStats.Class;
using Layer = Echoes.TransparencyButton.Layer;
using Mixer = Echoes.AudioTools.ExtendedAudioSource.MixerType;
using Type = Echoes.Units.UnitManager.UnitType;

namespace Echoes.Example
{
	public static partial class Scenes
	{
		/// <summary>The grid's origin, so that its centre tile (3, 2) is at the world origin: tile
		/// (x, y) sits at world (0.96 (x - y - 1), 0.48 (x + y - 5)).</summary>
		static readonly Vector3 _Grid = new Vector3(-0.96f, -2.4f, 0f);

		/// <summary>
		/// A 7 by 5 field. Tahira, a knight, a light and a heavy mercenary deploy on the west
		/// column (x 0); barbarians and their chief drop in on the east as one AI squad that goes
		/// for the party, an archer as a squad of its own that holds its ground until the raiders
		/// close in and then makes for the shrine. Between them a control zone, a supply cache, a
		/// stealth ambush tile on a hideout (0, 5) out of the raiders' sight until they advance,
		/// two linked transit tiles and a ladder for the raiders' reinforcements, placed east of the
		/// south passage at the setup; a raider climbs it when the raiders end their first turn, and
		/// his death stops the battle for Tahira's words. A tutorial holds the first player turn
		/// until it is read or skipped. The setup plays the battle horn, whose listeners set the
		/// field up one after another; the music is in layers. The chief's death wins the first
		/// fight: its exit sequence keeps the party's stats and ranks and clears the field, and a
		/// second fight starts from the kept party against a second chief. Its end grants the story
		/// achievement (on Wayfarer the pause menu can skip each fight), Tahira's death brings the
		/// defeat screen; the ending checkpoint rolls the credits, and the level after the last is
		/// build index 0.
		/// </summary>
		public static void Battle()
		{
			s_Slot = 180;
			MainCamera().gameObject.AddComponent<CombatCamera>();
			Settings(3, 1);
			Transform ui = Canvas("BattleUI");
			Fader(ui);

			GameObject combat = Obj("Combat");
			combat.transform.position = _Grid;
			Transform players = Obj("PlayerUnits", combat.transform).transform;
			Add<CombatManager>(combat, "m_Player", players, "m_Enemy", Obj("EnemyUnits", combat.transform).transform, "m_DeadUnits", Obj("DeadUnits", combat.transform).transform,
				"m_AdvanceTurnCycle", Sound("TurnSound", combat.transform, Mixer.UISFX, 1f), "m_AdvanceTurnQueue", Sound("RoundSound", combat.transform, Mixer.UISFX, 1f),
				"m_RightClickSound", Sound("BackSound", combat.transform, Mixer.UISFX, 0.5f), "m_RankUpSound", Sound("RankUpSound", combat.transform, Mixer.UISFX, 1f));
			Add<StealthManager>(combat, "m_TilesParent", Obj("StealthTiles", combat.transform).transform, "m_GlintSync", Obj("Glints", combat.transform).AddComponent<AnimatorSynchroniser>());
			foreach(System.Type t in new[] { typeof(CombatEventManager), typeof(PlayerTurnManager), typeof(StrategyLayerAI), typeof(Grid) })
				combat.AddComponent(t);
			Add<BorderBuilder>(combat, "m_Sprites", Enumerable.Range(0, 5).Select(i => Sprite.Blank("Border" + i, 64, 32)).ToArray());
			GridData deployment = Tiles(combat, Grid.TileTypes.Deployment, new IntRect(0, 0, 1, 5));
			GridSetup grid = Add<GridSetup>(combat, "m_GridData", new[] { Tiles(combat, Grid.TileTypes.Ground, new IntRect(0, 0, 7, 5), new IntVector2(0, 5)), deployment });
			BattleUI(ui, deployment);

			UnitManager tahira = Unit("Tahira", Class.Tahira, Type.tahira, players, typeof(LaserBeam), typeof(MagicMortar), typeof(Slippery));
			// In a fight she is a unit: the movement keys do not walk her.
			Add<Tahira>(tahira.gameObject, "m_PlayerControl", false);
			// The mortar is enabled only while its target is being picked.
			tahira.GetComponent<MagicMortar>().enabled = false;
			Set(tahira.GetComponent<MagicMortar>(), "m_PrimaryBeam", Add<Animator>(Obj("MortarBeam", tahira.transform)), "m_SecondaryBeam", Add<Animator>(Sound("MortarPulse", tahira.transform, Mixer.CombatSFX, 1f).gameObject),
				"m_BeamUp", Sound("BeamUp", tahira.transform, Mixer.CombatSFX, 1f).transform, "m_PulseUp", Obj("PulseUp", tahira.transform).transform);
			Set(tahira.GetComponent<LaserBeam>(), "m_BeamAudio", Sound("BeamSound", tahira.transform, Mixer.CombatSFX, 1f), "m_FrameDelays", new[] { 0, 2, 4, 6, 8, 10 });
			UnitManager[] party = { tahira, Unit("Knight", Class.Knight, Type.knight, players, typeof(Charge), typeof(CrushingBlow), typeof(KnightOfAvestan), typeof(SuperiorTraining)),
				Unit("LightMercenary", Class.LightMerc, Type.light_mercenary, players, typeof(Sprint), typeof(KillerInstinct), typeof(LoneWarrior)),
				Unit("HeavyMercenary", Class.HeavyMerc, Type.heavy_mercenary, players, typeof(Earthquake), typeof(HeavyMetal), typeof(Stun)) };

			// The raiders wait in pools until the drops spawn them in their squads.
			GameObject pools = Obj("UnitPools", combat.transform);
			UnitPooler[] poolers = new[] { Type.barbarian, Type.barbarian_chief, Type.archer }.Select(t => Add<UnitPooler>(Obj(t + "Pool", pools.transform), "m_AddChildrenOnStart", true, "m_UnitClass", t)).ToArray();
			// The second barbarian can also charge.
			for(int i = 1; i <= 2; i++)
				Unit("Barbarian" + i, Class.Barbarian, Type.barbarian, poolers[0].transform, new[] { typeof(Charge), typeof(BruteStrength), typeof(Cannibalism), typeof(DefensiveFormation) }.Skip(2 - i).ToArray());
			UnitManager chief = Unit("Chief", Class.Barbarian, Type.barbarian_chief, poolers[1].transform, typeof(BattleCry), typeof(Cannibalism));
			// A second chief leads the raiders in the second fight.
			Unit("Warchief", Class.Barbarian, Type.barbarian_chief, poolers[1].transform, typeof(BattleCry), typeof(Cannibalism));
			Unit("Archer", Class.Archer, Type.archer, poolers[2].transform, typeof(Ranged), typeof(Slippery));
			Add<UnitPoolManager>(pools, "m_UnitPools", poolers.ToList());

			Transform triggers = Obj("Triggers").transform;
			triggers.gameObject.AddComponent<SceneTriggerManager>();
			GameObject raiders = Obj("Raiders", triggers);
			IList spawns = ListOf<UnitSpawnManager>("CombatSpawnInfo");
			foreach(var (x, y, type) in new[] { (1, 2, Type.barbarian_chief), (0, 1, Type.barbarian), (0, 3, Type.barbarian) })
				spawns.Add(Nested<UnitSpawnManager>("CombatSpawnInfo", "unitType", type, "position", new IntVector2(x, y)));
			UnitSpawnManager spawner = Add<UnitSpawnManager>(raiders, "m_Spawns", spawns, "m_SpawnAnchor", new IntVector2(5, 0), "m_BaseFacing", IntVector2.Facing.downLeft);
			Objective shrine = Add<Objective>(Obj("TakeTheShrine", triggers), "m_ID", 2, "m_SquadName", "Raiders", "m_Area", new IntRect(3, 2, 1, 1));
			// The raiders go for the party; the archer, a squad of its own, holds its ground until they
			// close in and then makes for the shrine.
			Objective hunt = Add<Objective>(Obj("HuntTheParty", triggers), "m_SquadName", "Raiders"), hold = Add<ObjectiveHoldPosition>(Obj("HoldTheRidge", triggers), "m_ID", 1, "m_SquadName", "Archers");
			Add<SquadAssigner>(raiders, "m_Objective", hunt);
			IList archerSpawns = ListOf<UnitSpawnManager>("CombatSpawnInfo");
			archerSpawns.Add(Nested<UnitSpawnManager>("CombatSpawnInfo", "unitType", Type.archer, "position", new IntVector2(1, 4)));
			UnitSpawnManager archers = Add<UnitSpawnManager>(Obj("Archers", triggers), "m_Spawns", archerSpawns, "m_SpawnAnchor", new IntVector2(5, 0), "m_BaseFacing", IntVector2.Facing.downLeft);
			SquadAssigner archerSquads = Add<SquadAssigner>(archers.gameObject, "m_Objective", hold);
			// A resumed squad finds its objective among the AI's base objectives by id.
			Set(combat.GetComponent<StrategyLayerAI>(), "m_BaseObjectives", new List<Objective> { hunt, hold, shrine });
			Func<string, int, Animator[]> drops = (n, k) => Enumerable.Range(1, k).Select(i => Add<Animator>(n == "Crack" ? Obj(n + i, triggers) : Prop(n + i, triggers, 0f, 0f, -1f))).ToArray();

			ControlZone zone = Add<ControlZone>(Obj("Shrine", triggers), "m_Area", new IntRect(3, 2, 1, 1), "m_Faction", CombatManager.Faction.Enemy);
			Sprite[] cacheSprites = Trio("Supplies");
			GuardRestorePoint cache = Add<GuardRestorePoint>(Obj("SupplyCache", triggers), "m_ButtonSprites", cacheSprites, "m_GridPosition", new IntVector2(2, 0),
				"m_GridSprite", Sprite.Blank("CacheTile", 64, 32), "m_GridSpriteLit", Sprite.Blank("CacheTileLit", 64, 32));
			TransitionTile[] transit = new[] { (1, 4, IntVector2.Facing.upLeft), (4, 0, IntVector2.Facing.downRight) }.Select((t, i) => Add<TransitionTile>(Obj("Passage" + (i + 1), triggers),
				"m_ButtonSprites", Trio("Transit"), "m_GridSprite", Sprite.Blank("PassageTile", 64, 32), "m_GridSpriteLit", Sprite.Blank("PassageTileLit", 64, 32),
				"m_Position", new IntVector2(t.Item1, t.Item2), "m_Facing", t.Item3, "m_EntryMask", Obj("PassageMaskIn" + (i + 1), triggers), "m_ExitMask", Obj("PassageMaskOut" + (i + 1), triggers))).ToArray();
			Set(transit[0], "m_TileOut", transit[1]);
			Set(transit[1], "m_TileOut", transit[0]);
			Image glint = Pic("AmbushGlint", triggers, 64, 32);
			StealthGridTile hide = Add<StealthGridTile>(Pic("AmbushTile", triggers, 64, 32).gameObject, "m_Position", new DirectionalTile(0, 5, IntVector2.Facing.downRight),
				"m_InactiveImages", Four("Ambush"), "m_ActiveImages", Four("AmbushActive"), "m_HighlitImages", Four("AmbushLit"), "m_Animator", Add<Animator>(glint.gameObject),
				"m_BlockedImage", Sprite.Blank("AmbushBlocked", 64, 32), "m_AmbushSightedImage", Sprite.Blank("AmbushSighted", 64, 32));
			StealthGroup stealth = Add<StealthGroup>(Obj("Ambush", triggers), "m_Tiles", new[] { hide }, "m_ButtonSprites", Trio("Stealth"));
			Ladder ladder = Add<Ladder>(Add<Animator>(Obj("Ladder", triggers)).gameObject, "m_ButtonSprites", Trio("Ladder"), "m_GridSprite", Sprite.Blank("LadderTile", 64, 32),
				"m_GridSpriteLit", Sprite.Blank("LadderTileLit", 64, 32), "m_LadderUpAudio", Sound("LadderUp", triggers, Mixer.CombatSFX, 1f), "m_LadderDownAudio", Sound("LadderDown", triggers, Mixer.CombatSFX, 1f));
			Add<LadderManager>(Obj("Ladders", combat.transform), "m_DefaultObjective", shrine, "m_SpawnRange", new IntRect(5, 0, 1, 1), "m_AllLadders", new[] { ladder });

			// The battle's music is in layers that play in step: the drums join when the raiders close
			// in and leave when the shrine is taken.
			MusicSource music = Music("BattleMusic", triggers, 90f), drums = Music("WarDrums", triggers, 90f);
			Add<LayeredMusic>(Obj("MusicLayers", triggers), "m_Layers", new[] { music, drums });

			// The horn's listeners run in this order when the battle starts.
			AudioSource2D horn = Sound("BattleHorn", triggers, Mixer.Soundscape, 2f), impact = Sound("DropImpact", triggers, Mixer.CombatSFX, 1f);
			BaseTrigger[] setup = new BaseTrigger[]
			{
				Add<FadeScene>(Obj("FadeIn", triggers), "m_FadeIn", true, "m_FadeTime", 1f, "m_ForceHoldForStart", false),
				Add<LayeredMusicChange>(Obj("PlayMusic", triggers), "m_TracksToAdd", new[] { music }),
				Add<SetupCombat>(Obj("SetupGrid", triggers), "m_Setup", grid, "m_Tiers", new List<Class> { Class.Tahira, Class.Knight, Class.LightMerc, Class.HeavyMerc, Class.Barbarian, Class.Archer }),
				// With no bounds set the battle camera could not zoom out; this lets it, half as far again.
				Add<SetCombatCameraBounds>(Obj("CameraZoom", triggers), "m_MaxZoom", 8.1f),
				Add<ToggleStoryMode>(Obj("ShowCombat", triggers), "m_Enable", false),
			}.Concat(party.Select((u, i) => Add<AddUnitToCombat>(Obj("Deploy" + u.name, triggers), "m_Unit", u, "m_Target", new DirectionalTile(0, new[] { 2, 1, 3, 0 }[i], IntVector2.Facing.upRight), "m_HoldForDuration", false)))
			.Concat(new BaseTrigger[]
			{
				Add<BarbarianDrop>(Obj("RaidersDrop", triggers), "m_Spawner", spawner, "m_Barbarians", drops("BarbarianDrop", 2), "m_Chiefs", drops("ChiefDrop", 1), "m_Cracks", drops("Crack", 3),
					"m_ImpactSounds", impact),
				Add<BarbarianDrop>(Obj("ArchersDrop", triggers), "m_Spawner", archers, "m_ImpactSounds", impact),
				Add<AddControlZones>(Obj("AddShrine", triggers), "m_Zones", new[] { zone }),
				Add<AddGuardRestorePoint>(Obj("AddCache", triggers), "m_GuardRestorePoints", new[] { cache }),
				Add<AddTransitionTiles>(Obj("AddPassages", triggers), "m_Tiles", transit),
				Add<SetupStealthGroups>(Obj("AddAmbush", triggers), "m_Tiles", new[] { stealth }),
				Add<SetDefeatScreenText>(Obj("DefeatMessage", triggers), "m_DefeatMessage", "Tahira has fallen. The valley burns."),
				triggers.gameObject.AddComponent<StartDeployment>(),
			}).ToArray();
			foreach(BaseTrigger t in setup)
				Add<ActionOnPlayClip>(Obj("OnHorn" + t.name, triggers), "m_EnableOnAwake", true, "m_Audio", horn, "m_PlaySequence", t);
			// A resume sets the same field up without the deployment and the drop: the party joins
			// the pools first, so that CombatManager.Load puts every unit back where it was saved.
			AudioSource2D rally = Sound("RallyHorn", triggers, Mixer.Soundscape, 2f);
			BaseTrigger poolParty = Add<AddUnitsToPool>(Obj("PoolParty", triggers), "m_Parents", new[] { players });
			foreach(BaseTrigger t in new[] { poolParty }.Concat(setup.Where(t => !(t is AddUnitToCombat || t is BarbarianDrop || t is StartDeployment))))
				Add<ActionOnPlayClip>(Obj("OnRally" + t.name, triggers), "m_EnableOnAwake", true, "m_Audio", rally, "m_PlaySequence", t);

			// The objective at the start, and Tahira's words on the death of the raider who climbs
			// the ladder; both again on a resume. The ladder goes up at the setup only (a resume
			// takes it from the save). The tutorial holds the first player turn (the queue reports
			// the end of no class's turn before it); the raider climbs as the raiders end their first.
			Story(ui);
			Tutorial(ui);
			UnitManager climber = Unit("Barbarian3", Class.Barbarian, Type.barbarian, poolers[0].transform, typeof(BruteStrength), typeof(Cannibalism), typeof(DefensiveFormation));
			IList climbs = ListOf<UnitSpawnManager>("CombatSpawnInfo");
			climbs.Add(Nested<UnitSpawnManager>("CombatSpawnInfo", "unitType", Type.barbarian, "position", IntVector2.zero));
			UnitSpawnManager reinforcements = Add<UnitSpawnManager>(Obj("Reinforcements", triggers), "m_Spawns", climbs, "m_BaseFacing", IntVector2.Facing.downLeft);
			Add<SquadAssigner>(reinforcements.gameObject, "m_Objective", shrine);
			foreach(BaseTrigger t in new BaseTrigger[] { Add<ChangeObjectiveText>(Obj("ObjectiveRaiders", triggers), "m_CombatPanel", true, "m_Index", 1),
				Add<DialogOnUnitDeath>(Obj("WordsOnTheClimber", triggers), "m_Unit", climber, "m_Conversation", 3) })
				foreach(var (call, on) in new[] { (horn, "OnHorn"), (rally, "OnRally") })
					Add<ActionOnPlayClip>(Obj(on + t.name, triggers), "m_EnableOnAwake", true, "m_Audio", call, "m_PlaySequence", t);
			Add<ActionOnPlayClip>(Obj("OnHornAddLadders", triggers), "m_EnableOnAwake", true, "m_Audio", horn, "m_PlaySequence", Add<AddLadders>(Obj("AddLadders", triggers)));
			CheckpointTrigger[] turns =
			{
				Add<SequenceAtInterval>(Obj("TutorialAtTheStart", triggers), "m_Index", 4, "m_SequenceTurn", Class.Unspecified, "m_EndTurn", 0,
					"m_CompletionSequence", Add<ShowTutorial>(Obj("BattleTutorial", triggers), "m_TutorialText", Data("BattleTutorial.xml"),
						"m_Arrow", TutorialOverlay.ArrowType.WorldSpaceArrow, "m_ArrowPosition", new Vector2(3f, 2f), "m_ArrowOnGrid", true)),
				Add<SequenceAtInterval>(Obj("ReinforcementsClimb", triggers), "m_Index", 5, "m_SequenceTurn", Class.Barbarian, "m_EndTurn", 0,
					"m_CompletionSequence", Add<SpawnAtLadders>(Obj("ClimbTheLadders", triggers), "m_Spawners", new List<UnitSpawnManager> { reinforcements })),
			};
			// A won fight fades out before its exit sequence clears the field.
			FadeScene fadeOut = Add<FadeScene>(Obj("FadeOut", triggers), "m_FadeTime", 1f);
			ResetCombat clearField = Add<ResetCombat>(Obj("ClearField", triggers));
			CheckpointTrigger[] conditions =
			{
				Add<TakeZoneOfControl>(Obj("HoldTheShrine", triggers), "m_Index", 1, "m_ControlZone", zone, "m_TriggerFaction", CombatManager.Faction.Player,
					"m_PlayerTakesSequence", Cue(triggers, "ShrineBell", Mixer.StorySFX, Add<LayeredMusicChange>(Obj("DrumsOut", triggers), "m_TracksToRemove", new[] { drums }))),
				Add<OnKillUnit>(Obj("TahiraFalls", triggers), "m_Index", 2, "m_Unit", tahira, "m_CompletionTrigger", triggers.gameObject.AddComponent<ShowDefeatScreen>()),
				// The raiders' first blow sends the archers on to the shrine.
				Add<UnitsEnterCombat>(Obj("RaidersCloseIn", triggers), "m_Index", 6, "m_Spawners", new[] { spawner }, "m_CompletionTrigger", Cue(triggers, "WarCry", Mixer.Soundscape,
					Add<ChangeSquadObjective>(Obj("ArchersAdvance", triggers), "m_Objective", shrine, "m_SquadCreators", new[] { archerSquads }),
					Add<LayeredMusicChange>(Obj("DrumsIn", triggers), "m_TracksToAdd", new[] { drums }))),
				Add<OnKillUnit>(Obj("ChiefFalls", triggers), "m_Index", 3, "m_HoldForDuration", true, "m_Unit", chief, "m_CompletionTrigger", fadeOut),
			};
			// The first fight's end keeps the party's stats and ranks and clears the field; Tahira,
			// fallen when the defeat screen skips the fight, first rejoins the party.
			Add<CombatCheckpoint>(Obj("Checkpoint1", triggers), "m_Index", 1, "m_AllTriggers", turns.Concat(conditions).ToList(),
				"m_SetupTrigger", Add<PlayAudioSources>(Obj("SoundTheHorn", triggers), "m_AudioSources", new List<AudioSource2D> { horn }),
				"m_ResumeTrigger", Add<PlayAudioSources>(Obj("SoundTheRally", triggers), "m_AudioSources", new List<AudioSource2D> { rally }),
				"m_ExitTrigger", Cue(triggers, "Regroup", Mixer.Soundscape, setup.OfType<AddUnitToCombat>().First(), Add<LogPlayerStats>(Obj("KeepPartyStats", triggers)), Add<StoreUnitRanks>(Obj("KeepRanks", triggers)), clearField));

			// The second fight: the party as the first left it, on the deployment tiles in the
			// order it joined, against the raiders led by whichever chief the drop brings onto (6, 2),
			// with the combat shown again (a defeat screen hides it). A restart from this checkpoint
			// sets the whole field up around the kept party, pooled first like the party of a resume.
			BaseTrigger deployParty = Add<SpawnStoredPlayerUnits>(Obj("DeployParty", triggers), "m_DeploymentTiles", new[] { 2, 1, 3, 0 }.Select(y => new IntVector2(0, y)).ToArray(),
				"m_DeploymentFacing", IntVector2.Facing.upRight);
			Add<CombatCheckpoint>(Obj("Checkpoint2", triggers), "m_Index", 2, "m_AllTriggers", new List<CheckpointTrigger> { conditions[1],
					Add<OnKillUnit>(Obj("SecondChiefFalls", triggers), "m_Index", 3, "m_HoldForDuration", true, "m_UnitPosition", new IntVector2(6, 2), "m_CompletionTrigger", fadeOut) },
				"m_SetupTrigger", Cue(triggers, "SecondHorn", Mixer.Soundscape, new[] { setup[0], deployParty }.Concat(setup.Where(t => t is ToggleStoryMode || t is BarbarianDrop || t is StartDeployment)).ToArray()),
				"m_ResumeWithoutSaveData", Cue(triggers, "SecondHornAfterLoad", Mixer.Soundscape, setup.SelectMany(t => t is AddUnitToCombat ? new[] { poolParty, deployParty } : new[] { t }).Distinct().ToArray()),
				"m_ResumeTrigger", Add<PlayAudioSources>(Obj("SoundTheRallyAgain", triggers), "m_AudioSources", new List<AudioSource2D> { rally }),
				"m_ExitTrigger", Cue(triggers, "Victory", Mixer.Soundscape, Add<StoryAchievement>(Obj("StoryComplete", triggers), "m_Trigger", AchievementManager.StoryAchievementTriggers.CompleteStory), clearField));
			CreditsSequence credits = Credits(ui);
			Set(credits, "m_Skippable", false);
			Add<AdventureCheckpoint>(Obj("Checkpoint3", triggers), "m_Index", 3, "m_SetupTrigger", credits);
		}

		/// <summary>A sound whose listeners run the steps in order when it plays, and the step that
		/// plays it: one step made of several.</summary>
		static PlayAudioSources Cue(Transform parent, string name, Mixer mixer, params BaseTrigger[] steps)
		{
			AudioSource2D sound = Sound(name, parent, mixer, 2f);
			foreach(BaseTrigger t in steps)
				Add<ActionOnPlayClip>(Obj("On" + name + t.name, parent), "m_EnableOnAwake", true, "m_Audio", sound, "m_PlaySequence", t);
			return Add<PlayAudioSources>(Obj("Play" + name, parent), "m_AudioSources", new List<AudioSource2D> { sound });
		}

		static GridData Tiles(GameObject go, Grid.TileTypes type, IntRect area, params IntVector2[] singles)
		{
			return Add<GridData>(go, "m_TileType", type, "m_Areas", new[] { area }, "m_Ranges", new GridRange[0], "m_SingleTiles", singles);
		}

		/// <summary>Main, hover and inactive sprites of a button.</summary>
		static Sprite[] Trio(string name)
		{
			return new[] { Sprite.Blank(name, 64, 64), Sprite.Blank(name + "Hover", 64, 64), Sprite.Blank(name + "Off", 64, 64) };
		}

		static Sprite[] Four(string name)
		{
			return Enumerable.Range(0, 4).Select(i => Sprite.Blank(name + i, 64, 32)).ToArray();
		}

		static IList ListOf<T>(string type)
		{
			return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(T).GetNestedType(type, BindingFlags.NonPublic)));
		}

		/// <summary>A unit of the class: attack 3, guard 2, willpower 3 and HP by difficulty, its
		/// abilities, player control for the player's side and the AI for the enemy's.</summary>
		static UnitManager Unit(string name, Class c, Type type, Transform parent, params System.Type[] abilities)
		{
			GameObject go = Prop(name, parent, 0f, 0f, 0f);
			go.AddComponent<Animator>();
			bool player = UnitStats.GetFactionByClass(c) == CombatManager.Faction.Player;
			UnitManager unit = Add<UnitManager>(go, "m_UnitType", type, "m_Control", player ? UnitManager.UnitController.Player : UnitManager.UnitController.EnemyAI,
				"m_DisplayName", name, "m_HelpTextName", name, "m_LargePortrait", Sprite.Blank(name + "Portrait", 128, 128), "m_OptionsOffset", new Vector2(0f, 1.5f));
			Add<UnitStats>(go, "m_Class", c, "m_Rank", UnitStats.Rank.Recruit, "m_RankNames", new[] { "Recruit", "Veteran", "Elite", "Hero" }, "m_Speed", UnitQueue.GetUnitSpeedByClass(c), "m_AttackRange", c == Class.Archer ? 3 : 1,
				"m_DifficultyBasedAttack", new[] { 3, 3, 3, 4 }, "m_DifficultyBasedGuard", new[] { 2, 2, 3, 3 }, "m_DifficultyBasedWillpower", new[] { 3, 3, 3, 3 },
				"m_DifficultyBasedHP", player ? new[] { 14, 12, 10, 8 } : new[] { 6, 8, 10, 12 });
			Add<UnitCombat>(go, "m_FrameDelays", Nested<UnitCombat>("CombatTimings", "m_TimingArray", new[] { 6, 6, 12, 12, 12, 12, 6, 6 }));
			Add<UnitTurn>(go, "m_BaseMovement", 3);
			go.AddComponent<UnitMovement>();
			go.AddComponent<IdleAnimations>();
			go.AddComponent<Sparks>();
			UnitSounds(go.AddComponent<UnitAudio>());
			go.AddComponent(player ? typeof(PlayerInteraction) : typeof(UnitLayerAI));
			foreach(System.Type a in abilities)
			{
				Component ability = go.AddComponent(a);
				if(a.GetField("m_ButtonSprites", BindingFlags.Instance | BindingFlags.NonPublic) != null)
					Set(ability, "m_ButtonSprites", Trio(a.Name));
				// Hit and end frames of the special animation, back and front.
				if(a.GetField("m_AnimationTiming", BindingFlags.Instance | BindingFlags.NonPublic) != null)
					Set(ability, "m_AnimationTiming", new[] { 6, 6, 14, 14 });
			}
			return unit;
		}

		/// <summary>Silent placeholder clips for each of the unit's sounds: attacks, deaths, idling,
		/// the movement loops, specials, vocals, and its reaction to each class.</summary>
		static void UnitSounds(UnitAudio audio)
		{
			Func<string, UnitAudio.ClipWithVolume> clip = n =>
			{
				UnitAudio.ClipWithVolume c = new UnitAudio.ClipWithVolume();
				Set(c, "m_Clip", AudioClip.Create(audio.name + n, 22050, 1, 44100, false));
				return c;
			};
			foreach(FieldInfo f in typeof(UnitAudio).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
			{
				if(f.FieldType == typeof(UnitAudio.ClipWithVolume))
					f.SetValue(audio, clip(f.Name.Substring(2)));
				else if(f.FieldType == typeof(UnitAudio.ClipWithVolume[]))
					f.SetValue(audio, new[] { clip(f.Name.Substring(2)) });
			}
			Set(audio, "m_ReactClips", Enum.GetValues(typeof(Class)).Cast<Class>().Select(c =>
			{
				UnitAudio.UnitSpecificSoundEffect react = new UnitAudio.UnitSpecificSoundEffect { characterClass = c };
				Set(react, "m_BackClip", clip("ReactBack"), "m_FrontClip", clip("ReactFront"));
				return react;
			}).ToArray());
		}

		/// <summary>The battle's interface: grid tiles, the action menu, the confirm and attack
		/// buttons, deployment, the turn button, the overlay, help and the unit displays.</summary>
		static void BattleUI(Transform ui, GridData deployment)
		{
			// World-space parts sit on the grid; their local units are world units.
			Transform world = Obj("BattleWorldUI").transform;
			GameObject grid = Obj("GridUI", world), units = Obj("UnitUI", world);
			GameObject tile = Host.Prefab("GridTile");
			Image tileImage = Pic("TileImage", tile.transform, 64, 32);
			tile.AddComponent<RectTransform>();
			tile.AddComponent<Image>().sprite = Sprite.Blank("GridTile", 64, 32);
			Add<UITileManager>(tile, "m_GridImage", tileImage);
			Text flankText = Label("FlankingText", tile.transform, "");
			GridUI gridUI = Add<GridUI>(grid, "m_TilePrefab", tile.GetComponent<UITileManager>(), "m_FlankingTextPrefab", flankText, "m_PathingSound", Sound("PathSound", grid.transform, Mixer.UISFX, 0.3f),
				"m_PathHeads", Four("PathHead"), "m_FlankingSprites", Four("Flank"), "m_EnemyFlankingSprites", Four("EnemyFlank"), "m_AmbushSprites", Four("AmbushArrow"));
			foreach(string s in new[] { "m_MoveSprite", "m_AttackSprite", "m_FocusSprite", "m_DenialSprite", "m_DenialPathSprite", "m_PlayerPathSprite" })
				Set(gridUI, s, Sprite.Blank(s.Substring(2), 64, 32));
			foreach(string parent in new[] { "m_GridParent", "m_FlankingParent", "m_FlankingTextParent", "m_ExternalTilesParent", "m_PlayerEdgeParent", "m_EnemyEdgeParent", "m_PlayerPathParent" })
				Set(gridUI, parent, UI(parent.Substring(2), grid.transform).GetComponent<RectTransform>());

			// The radial action menu follows the active unit; the context button moves onto its tile.
			GameObject menu = Obj("ActionMenu", world);
			WorldSpaceButton[] slots = new[] { "ActionTop", "ActionLeft", "ActionRight", "ActionBottom", "ActionContext" }.Select((n, i) => WorldButton(n, menu.transform, new Vector3(new[] { 0f, -1f, 1f, 0f, 0f }[i], new[] { 1f, 0f, 0f, -1f, -2f }[i], 0f))).ToArray();
			Text actionName = Label("ActionName", menu.transform, "");
			Add<PlayerActions>(menu, "m_Buttons", slots, "m_Graphics", slots.SelectMany(b => Graphics(b)).Concat(new[] { actionName }).ToArray(), "m_Text", actionName,
				"m_BlankRed", Sprite.Blank("BlankRed", 64, 64), "m_AttackSound", Sound("AttackChoice", menu.transform, Mixer.UISFX, 0.5f), "m_CouterSound", Sound("CounterChoice", menu.transform, Mixer.UISFX, 0.5f),
				"m_SpecAttackSound", Sound("SpecialChoice", menu.transform, Mixer.UISFX, 0.5f), "m_Move", Trio("MoveIcon"), "m_Attack", Trio("AttackIcon"), "m_GuardBoost", Trio("GuardBoostIcon"),
				"m_SpecOptions", Trio("SpecialIcon"), "m_Sleep", Trio("WaitIcon"), "m_EndStealth", Trio("EndStealthIcon"), "m_Back", Trio("BackIcon"));

			// Confirm buttons and the popups over the units.
			WorldSpaceButton attack = WorldButton("ConfirmAttack", units.transform, Vector3.zero);
			attack.gameObject.SetActive(false);
			Text damage = Label("PredictedDamage", attack.transform, "");
			damage.gameObject.AddComponent<FloatUp>();
			Add<ConfirmAttackText>(damage.gameObject, "confirmAttackButton", attack);
			UnitUI unitUI = Add<UnitUI>(units, "m_ConfirmMove", WorldButton("ConfirmMove", units.transform, Vector3.zero), "m_AttackButton", attack);
			foreach(string popup in new[] { "m_DamageIcon", "m_HealthPopup", "m_CritPopup", "m_GuardPopup", "m_WillpowerPopup", "m_GuardRegenPopup", "m_RankUpPopup" })
				Set(unitUI, popup, damage);

			Layer l = Layer.ScreenUILayer;
			Add<Deployment>(Obj("Deployment", ui), "m_Tiles", deployment, "m_StartButton", Button("StartBattleButton", ui, "Start battle", l));
			GameObject turn = Obj("TurnControls", ui);
			ScreenSpaceButton end = Button("EndTurnButton", turn.transform, "End turn", l, null, Inputs.Key.AdvanceTurn);
			Add<AdvanceTurnSequence>(turn, "m_Button", end, "m_Animator", end.gameObject.AddComponent<ButtonAnimator>(), "m_TimerText", Label("TurnTimer", turn.transform, ""),
				"m_TurnPhaseIndicators", Enumerable.Range(1, 7).Select(i => Sprite.Blank(((Class)i) + "Turn", 300, 60)).ToArray(), "m_StopButton", Button("StopCountdownButton", turn.transform, "Stop", l),
				"m_CountdownIndicator", UI("Countdown", turn.transform).GetComponent<RectTransform>(), "m_TurnPhaseIndicator", Pic("PhaseBanner", turn.transform, 300, 60).GetComponent<RectTransform>(),
				"m_AdvanceReady", Sound("TurnReady", turn.transform, Mixer.UISFX, 0.5f), "m_CountdownAudio", Sound("CountdownTick", turn.transform, Mixer.UISFX, 0.5f), "m_StopCountdownAudio", Sound("CountdownStop", turn.transform, Mixer.UISFX, 0.5f));

			GameObject overlay = Obj("CombatOverlay", ui);
			GameObject tutorial = Panel("BattleHelpOverlay", overlay.transform, Layer.TutorialLayer).gameObject;
			tutorial.AddComponent<HelpOverlayManager>();
			Label("BattleHelpText", tutorial.transform, "Click a unit, then an action. Enter ends the turn. Tab shows the objectives.");
			Image[] queue = Enumerable.Range(1, 8).Select(i => Pic("QueuePortrait" + i, overlay.transform, 64, 64)).ToArray();
			ScreenSpaceButton helpButton = Button("BattleHelpButton", overlay.transform, "Help", l, null, Inputs.Key.Help);
			Add<CombatOverlay>(overlay, "m_PortraitLookup", ArrayOf<CombatOverlay>("ClassPortraits", Enum.GetValues(typeof(Class)).Cast<Class>().Select(c => Nested<CombatOverlay>("ClassPortraits",
					"portrait", Sprite.Blank(c + "Queue", 64, 64), "greyedPortrait", Sprite.Blank(c + "QueueDone", 64, 64), "characterClass", c)).ToArray()),
				"m_Portraits", queue, "m_ActiveGroupIndicators", Enumerable.Range(1, 8).Select(i => Pic("QueueMarker" + i, overlay.transform, 64, 8, false)).ToArray(),
				"m_ActivePortrait", Pic("ActivePortrait", overlay.transform, 128, 128), "m_DefaultQueueImage", Sprite.Blank("EmptyQueue", 64, 64), "m_TutorialOverlay", tutorial,
				"m_FullStats", Stats("ActiveUnitStats", overlay.transform), "m_HelpButton", helpButton, "m_HealthButton", Button("ShieldsButton", overlay.transform, "Shields", l, null, Inputs.Key.ShowShields),
				"m_OptionsButton", Button("BattleMenuButton", overlay.transform, "Menu", l), "m_ActiveUnitPortrait", Button("ActiveUnitButton", overlay.transform, null, l),
				"m_HelpSwitcher", Add<ButtonImageSwitcher>(helpButton.gameObject, "m_AltSprites", Trio("HelpOn")));
			Add<EnemyRangeIndicator>(Obj("EnemyRange", world), "m_EnemyRangeTile", Pic("EnemyRangeTile", Obj("RangeTemplates", world, false).transform, 64, 32),
				"m_ImagesParent", Obj("RangeTiles", world).transform, "m_Button", Button("EnemyRangeButton", overlay.transform, "Enemy range", l, null, Inputs.Key.EnemyRange));
			Add<GridEdgeIndicator>(Obj("GridEdge", world), "m_Button", Button("GridEdgeButton", overlay.transform, "Grid edge", l, null, Inputs.Key.ShowGridEdge),
				"m_Parent", Obj("EdgeTiles", world).transform, "m_EdgeColor", Color.yellow);
			GameObject shield = Host.Prefab("UnitShield");
			Add<UnitShieldManager>(shield, "m_Health", Label("ShieldHP", shield.transform, ""), "m_Guard", Label("ShieldGuard", shield.transform, ""), "m_Willpower", Label("ShieldWillpower", shield.transform, ""),
				"m_Movement", Label("ShieldMovement", shield.transform, ""), "m_RankSprites", Trio("Rank"), "m_RankImage", Pic("ShieldRank", shield.transform, 16, 16),
				"m_BaseSprite", Sprite.Blank("Shield", 32, 32), "m_GuardBroken", Sprite.Blank("ShieldBroken", 32, 32), "m_RankUpAnimatiom", shield.AddComponent<Animator>());
			shield.AddComponent<Image>().sprite = Sprite.Blank("Shield", 32, 32);
			shield.AddComponent<TransparencySetter>();
			Add<UnitShieldSpawner>(Obj("Shields", world), "m_Prefab", shield);
			GameObject observed = UI("ObservedUnit", ui);
			Add<ObservedUnitPanelController>(observed, "m_Animator", observed.AddComponent<Animator>(), "m_StatTracker", Stats("ObservedStats", observed.transform),
				"m_UnitPortrait", Pic("ObservedPortrait", observed.transform, 128, 128), "m_UnitName", Label("ObservedName", observed.transform, ""),
				// The panels are for units of 2, 3 and 4 abilities and passives, a button each.
				"m_PassivePanels", Enumerable.Range(1, 3).Select(i => Pic("Passives" + i, observed.transform, 200, 64)).Select((p, i) => Add<UnitPassivesPanel>(p.gameObject,
					"m_Buttons", Enumerable.Range(1, i + 2).Select(j => Button("Passive" + (i + 1) + j, p.transform, null, l)).ToArray(),
					"m_PassiveIcons", Trio("PassiveIcon"), "m_AbilityIcons", Trio("AbilityIcon"))).ToArray());

			GameObject help = UI("HelpBox", ui, 400, 200);
			Add<HelpBoxController>(help, "m_HelpTextData", new[] { Data("HelpText.xml") }, "m_Title", Label("HelpTitle", help.transform, ""), "m_HotkeyTitle", Label("HelpHotkeyTitle", help.transform, "Hotkey"),
				"m_Hotkey", Label("HelpHotkey", help.transform, ""), "m_Subtitle", Label("HelpSubtitle", help.transform, ""), "m_Body", Label("HelpBody", help.transform, ""),
				"m_BodyNoSub", Label("HelpText", help.transform, ""), "m_PassivesIcon", Obj("HelpPassiveIcon", help.transform), "m_AbilitiesIcon", Obj("HelpAbilityIcon", help.transform));

			ScreenSpaceButton toggle = Button("BattleObjectivesButton", ui, null, l, null, Inputs.Key.Objective);
			GameObject panel = UI("BattleObjectives", ui, 400, 200);
			Add<CombatObjectivePanel>(panel, "m_ObjectivesXML", Data("Objectives.xml"), "m_ObjectiveText", Label("BattleObjectivesText", panel.transform, ""),
				"m_UpdateSound", Sound("BattleObjectiveUpdate", panel.transform, Mixer.UISFX, 0.5f), "m_OpenSound", Sound("BattleObjectiveOpen", panel.transform, Mixer.UISFX, 0.5f),
				"m_CloseSound", Sound("BattleObjectiveClose", panel.transform, Mixer.UISFX, 0.5f), "m_ToggleButton", toggle, "m_ButtonImage", toggle.GetComponent<Image>(),
				"m_Animator", panel.AddComponent<Animator>(), "m_OpenPosition", new Vector2(-700f, 300f), "m_ClosedPosition", new Vector2(-1100f, 300f));
		}

		/// <summary>The tutorial box, its Okay and Skip buttons each in a group of its own (the box
		/// shows and hides the groups), and the tutorial's arrows.</summary>
		static void Tutorial(Transform ui)
		{
			GameObject go = Obj("Tutorial", ui);
			Image box = Pic("TutorialBox", go.transform, 600, 200);
			Add<TutorialBox>(go, "m_Text", Label("TutorialText", box.transform, ""), "m_RootObject", box.gameObject, "m_OkayReminder", Sound("OkayReminder", go.transform, Mixer.UISFX, 1f),
				"m_OkayButton", Button("TutorialOkay", Obj("TutorialOkayGroup", box.transform).transform, "Okay", Layer.TutorialLayer),
				"m_SkipButton", Button("TutorialSkip", Obj("TutorialSkipGroup", box.transform).transform, "Skip", Layer.TutorialLayer));
			GameObject arrows = Obj("TutorialArrows"), overlay = Obj("TutorialOverlay", arrows.transform);
			Add<TutorialOverlay>(arrows, "m_RootObject", overlay, "m_ScreenSpaceArrow", Pic("TutorialScreenArrow", go.transform, 64, 64).transform,
				"m_WorldSpaceArrow", Prop("TutorialArrow", overlay.transform, 0f, 0f, -1f).transform, "m_MovementIcon", Prop("TutorialMoveIcon", overlay.transform, 0f, 0f, -1f).transform);
		}

		/// <summary>A button of the world-space interface at the local position.</summary>
		static WorldSpaceButton WorldButton(string name, Transform parent, Vector3 position)
		{
			Image image = Pic(name, parent, 64, 64);
			image.transform.localPosition = position;
			return Add<WorldSpaceButton>(image.gameObject, "m_Layer", Layer.WorldUILayer);
		}

		static UnitStatTracker Stats(string name, Transform parent)
		{
			GameObject go = UI(name, parent);
			UnitStatTracker stats = go.AddComponent<UnitStatTracker>();
			foreach(FieldInfo f in typeof(UnitStatTracker).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Text)))
				f.SetValue(stats, Label(name + f.Name.Substring(2), go.transform, ""));
			foreach(FieldInfo f in typeof(UnitStatTracker).GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(Color[])))
				f.SetValue(stats, new[] { Color.white, Color.green, Color.yellow, new Color(1f, 0.5f, 0f), Color.red });
			return stats;
		}
	}
}
