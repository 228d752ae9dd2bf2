using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Echoes.AI;
using Echoes.AudioTools;
using Echoes.CameraTools;
using Echoes.Stealth;
using Echoes.Units;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>
	/// A battle from deployment on, with the speed tiers LightMerc (player), Archer (enemy, no AI
	/// squad) and Knight (player). Every unit has attack 3, guard 2 and HP 10.
	///   y=1  .  D  A      D = deployment tile, A = the archer
	///   y=0  D  .  .
	/// </summary>
	public class BattleTests
	{
		static readonly Sprite _Sprite = Sprite.Blank("ui", 8, 8);

		/// <summary>Sets fields by name and value pairs, as a scene's serialized data does.</summary>
		static T Set<T>(T target, params object[] fields)
		{
			for (int i = 0; i < fields.Length; i += 2)
				Host.SetField(target, (string)fields[i], fields[i + 1]);
			return target;
		}

		/// <summary>A UI object under the parent with an Image, and its component T (added unless it is the Image or the RectTransform).</summary>
		static T Ui<T>(string name, GameObject parent, bool active = true) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			go.AddComponent<Image>().sprite = _Sprite;
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		static AudioSource2D Sound() => new GameObject("Sound").AddComponent<AudioSource2D>();

		static UnitManager Unit(UnitStats.Class type, UnitManager.UnitController control, int movement)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<Animator>();
			go.AddComponent<SpriteRenderer>();
			UnitManager unit = Set(go.AddComponent<UnitManager>(), "m_Control", control);
			Set(go.AddComponent<UnitStats>(), "m_Class", type, "m_Speed", UnitQueue.GetUnitSpeedByClass(type), "m_DifficultyBasedAttack", new[] { 3 },
				"m_DifficultyBasedGuard", new[] { 2 }, "m_DifficultyBasedHP", new[] { 10 }, "m_DifficultyBasedWillpower", new[] { 2 });
			object timings = Set(Activator.CreateInstance(typeof(UnitCombat).GetNestedType("CombatTimings", BindingFlags.NonPublic)), "m_TimingArray", new int[8]);
			Set(go.AddComponent<UnitCombat>(), "m_FrameDelays", timings);
			Set(go.AddComponent<UnitTurn>(), "m_BaseMovement", movement);
			go.AddComponent<UnitMovement>();
			go.AddComponent<IdleAnimations>();
			Set(go.AddComponent<UnitAudio>(), "m_ReactClips", new UnitAudio.UnitSpecificSoundEffect[0]);
			if (control == UnitManager.UnitController.Player)
				go.AddComponent<PlayerInteraction>();
			return unit;
		}

		/// <summary>Input, camera, the combat managers, a 3x2 grid, the grid UI, the action menu, UnitUI and Deployment.</summary>
		static void BuildScene(out TransparencyButton start, out WorldSpaceButton confirmMove)
		{
			Set(new GameObject("Inputs").AddComponent<Inputs>(), "m_DefaultBindings",
				new TextAsset("<KeyBindings><General><Binding InputType=\"1\" KeyCode=\"" + (int)KeyCode.Mouse0 + "\"/></General></KeyBindings>"));
			GameObject cam = new GameObject("Camera");
			cam.transform.position = new Vector3(0f, 0.5f, -10f);
			cam.AddComponent<Camera>();
			cam.AddComponent<CombatCamera>();

			GameObject combat = new GameObject("Combat");
			Set(combat.AddComponent<CombatManager>(), "m_Player", combat.transform, "m_Enemy", combat.transform, "m_DeadUnits", combat.transform,
				"m_AdvanceTurnCycle", Sound(), "m_AdvanceTurnQueue", Sound());
			combat.AddComponent<StealthManager>();
			combat.AddComponent<CombatEventManager>();
			combat.AddComponent<PlayerTurnManager>();
			combat.AddComponent<StrategyLayerAI>();
			Grid.TileTypes ground = Grid.TileTypes.Ground, deployment = Grid.TileTypes.Deployment;
			combat.AddComponent<Grid>().Setup(new[,] { { deployment, ground }, { ground, deployment }, { ground, ground } });
			GridData deploy = Set(combat.AddComponent<GridData>(), "m_TileType", deployment, "m_Areas", new IntRect[0],
				"m_Ranges", new GridRange[0], "m_SingleTiles", new[] { new IntVector2(0, 0), new IntVector2(1, 1) });
			Set(combat.AddComponent<BorderBuilder>(), "m_Sprites", Enumerable.Repeat(_Sprite, 5).ToArray());

			GameObject canvas = new GameObject("Canvas"), tile = Host.Prefab("Tile");
			Image gridImage = Ui<Image>("Grid", tile);
			UITileManager tilePrefab = Set(tile.AddComponent<Image>().gameObject.AddComponent<UITileManager>(), "m_GridImage", gridImage);
			GridUI gridUI = Set(canvas.AddComponent<GridUI>(), "m_TilePrefab", tilePrefab, "m_PathingSound", Sound());
			foreach (string parent in new[] { "m_GridParent", "m_FlankingParent", "m_FlankingTextParent", "m_ExternalTilesParent", "m_PlayerEdgeParent", "m_EnemyEdgeParent", "m_PlayerPathParent" })
				Set(gridUI, parent, Ui<RectTransform>(parent, canvas));
			Set(new GameObject("Help").AddComponent<HelpBoxController>(), "m_HelpTextData", new TextAsset[0]);
			PlayerActions actions = Set(canvas.AddComponent<PlayerActions>(), "m_AttackSound", Sound(), "m_CouterSound", Sound(),
				"m_Buttons", Enumerable.Range(0, 5).Select(i => Ui<TransparencyButton>("Slot", canvas)).ToArray());
			foreach (string images in new[] { "m_Move", "m_Attack", "m_GuardBoost", "m_SpecOptions", "m_Sleep", "m_EndStealth", "m_Back" })
				Set(actions, images, new[] { _Sprite, _Sprite, _Sprite });

			// UnitUI: the confirm-move button, an inactive attack-button template whose child Text
			// (ConfirmAttackText) shows the damage, and that Text (with a FloatUp) as every number's template.
			confirmMove = Ui<WorldSpaceButton>("Confirm Move", canvas);
			WorldSpaceButton attack = Ui<WorldSpaceButton>("Attack", canvas, false);
			Text text = new GameObject("Number").AddComponent<Text>();
			text.transform.SetParent(attack.transform, false);
			text.gameObject.AddComponent<FloatUp>();
			Set(text.gameObject.AddComponent<ConfirmAttackText>(), "confirmAttackButton", attack);
			UnitUI unitUI = Set(canvas.AddComponent<UnitUI>(), "m_ConfirmMove", confirmMove, "m_AttackButton", attack);
			foreach (string template in new[] { "m_DamageIcon", "m_HealthPopup", "m_CritPopup", "m_GuardPopup", "m_WillpowerPopup", "m_GuardRegenPopup", "m_RankUpPopup" })
				Set(unitUI, template, text);
			start = Ui<TransparencyButton>("Start", canvas);
			Set(canvas.AddComponent<Deployment>(), "m_Tiles", deploy, "m_StartButton", start);
		}

		static void Click(int x, int y)
		{
			Host.Click(Camera.main.WorldToScreenPoint(Grid.instance.ToWorld(x, y)));
			Host.Step(2);
		}

		[Fact]
		public void DeployedUnitsFightFromTheFastestTierOn()
		{
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			TransparencyButton start = null;
			WorldSpaceButton confirmMove = null;
			UnitManager merc = null, knight = null, archer = null;
			Host.Build(() =>
			{
				BuildScene(out start, out confirmMove);
				merc = Unit(UnitStats.Class.LightMerc, UnitManager.UnitController.Player, 2);
				knight = Unit(UnitStats.Class.Knight, UnitManager.UnitController.Player, 0);
				archer = Unit(UnitStats.Class.Archer, UnitManager.UnitController.EnemyAI, 6);
			});
			merc.AddToCombat(new IntVector2(1, 1), IntVector2.Facing.upRight);
			knight.AddToCombat(new IntVector2(0, 0), IntVector2.Facing.upRight);
			archer.AddToCombat(new IntVector2(2, 1), IntVector2.Facing.downLeft);
			Host.Step();

			// Deployment: the merc is picked up and put on the knight's tile, and the two swap.
			Deployment.instance.StartDeployment();
			Click(1, 1);
			Click(0, 0);
			Assert.True(Deployment.inDeployment);
			Assert.True(merc.movement.position == new IntVector2(0, 0) && knight.movement.position == new IntVector2(1, 1));
			Assert.Same(knight, Grid.instance.GetUnit(new IntVector2(1, 1)));

			// The start button ends deployment and gives the first turn to the fastest tier.
			List<UnitStats.Class> tiers = new List<UnitStats.Class>();
			CombatManager.instance.OnClassStartTurn += tiers.Add;
			start.OnClick();
			Host.Step(2);
			Assert.False(Deployment.inDeployment);
			Assert.Equal(new[] { UnitStats.Class.LightMerc }, tiers);
			Assert.Same(merc, CombatManager.instance.activeUnit);

			// A chosen move is carried out by UnitUI's confirm button.
			merc.playerInteraction.SetMoveTarget(new IntVector2(0, 1));
			confirmMove.OnClick();
			Host.Run(3);
			Assert.True(merc.movement.position == new IntVector2(0, 1));
			Assert.Equal(1, merc.turn.movement);

			// Ending the turn starts the archers' tier, which with no AI squad passes to the knights.
			PlayerTurnManager.instance.EndGroupTurn();
			Host.Step(4);
			Assert.Equal(new[] { UnitStats.Class.LightMerc, UnitStats.Class.Archer, UnitStats.Class.Knight }, tiers);

			// The knight attacks the adjacent archer through UnitUI's attack button: 3 damage takes
			// the 2 guard, then 1 HP. The archer still holds its action and counters for 2 (3, less 1
			// for its broken guard), which the knight's guard takes.
			knight.playerInteraction.GoToSelectAttack();
			knight.playerInteraction.SetEnemy(archer);
			WorldSpaceButton attackButton = UnitUI.instance.GetComponentInChildren<WorldSpaceButton>();
			Assert.Equal("3", attackButton.GetComponentInChildren<Text>().text);
			attackButton.OnClick();
			Host.Run(3);
			Assert.True(archer.stats.currentGuard == 0 && archer.stats.currentHP == 9 && !archer.turn.hasAction);
			Assert.True(knight.stats.currentGuard == 0 && knight.stats.currentHP == 10 && !knight.turn.hasAction);
			Assert.True(Host.errors.Count == 0, string.Join("\n", Host.errors));
		}
	}
}
