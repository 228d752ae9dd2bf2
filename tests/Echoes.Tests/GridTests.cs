using System.Collections.Generic;
using System.Linq;
using Echoes.Triggers;
using Echoes.Units;
using UnityEngine;
using Xunit;

namespace Echoes.Tests
{
	/// <summary>
	/// The combat grid as GridSetup builds it from GridData: a 5 by 3 Ground field whose middle
	/// column has a Cliff at (2,0) and a Ledge at (2,2), so (2,1) is the only way across.
	///   y=2  G G L G G
	///   y=1  G G G G G
	///   y=0  G G C G G
	/// </summary>
	public class GridTests
	{
		static Grid BuildGrid()
		{
			// Unload what an earlier test left, so OnDestroy clears the cached Grid.instance.
			foreach (GameObject old in Host.objects)
				Object.Destroy(old);
			Host.Step();
			Host.Reset();
			GameTest.ForgetEarlierRuns();
			GameObject go = new GameObject("Grid");
			go.transform.position = new Vector3(10f, 5f, 0f);
			Grid grid = go.AddComponent<Grid>();
			GridData ground = Data(go, Grid.TileTypes.Ground, new[] { new IntRect(0, 0, 5, 3) }, new IntVector2[0]);
			GridData cliff = Data(go, Grid.TileTypes.Cliff, new IntRect[0], new[] { new IntVector2(2, 0) });
			GridData ledge = Data(go, Grid.TileTypes.Ledge, new IntRect[0], new[] { new IntVector2(2, 2) });
			GridSetup setup = Host.Add<GridSetup>(go, s => Host.SetField(s, "m_GridData", new[] { ground, cliff, ledge }));
			setup.SetupGrid(false);
			return grid;
		}

		static GridData Data(GameObject go, Grid.TileTypes type, IntRect[] areas, IntVector2[] tiles)
		{
			return Host.Add<GridData>(go, d =>
			{
				Host.SetField(d, "m_TileType", type);
				Host.SetField(d, "m_Areas", areas);
				Host.SetField(d, "m_Ranges", new GridRange[0]);
				Host.SetField(d, "m_SingleTiles", tiles);
			});
		}

		/// <summary>A unit of the faction (10 HP, so alive) placed on the tile through the grid.</summary>
		static UnitManager Unit(Grid grid, CombatManager.Faction faction, int x, int y)
		{
			GameObject go = new GameObject(faction.ToString());
			UnitManager unit = null;
			Host.Build(() =>
			{
				Need<Animator>(go);
				unit = Need<UnitManager>(go);
				Need<UnitCombat>(go);
				UnitStats stats = Need<UnitStats>(go);
				Host.SetField(stats, "m_Class", faction == CombatManager.Faction.Player ? UnitStats.Class.Knight : UnitStats.Class.Footsoldier);
				// As on the game's unit prefabs: UnitManager.Awake takes the HP from the difficulty table.
				Host.SetField(stats, "m_DifficultyBasedHP", new[] { 10 });
			});
			grid.MoveUnit(unit, new IntVector2(x, y));
			return unit;
		}

		static T Need<T>(GameObject go) where T : Component
		{
			return go.GetComponent<T>() ?? go.AddComponent<T>();
		}

		[Fact]
		public void TilesBoundsAndConversions()
		{
			Grid grid = BuildGrid();
			Assert.True(grid.isSetup);
			Assert.Equal(new IntVector2(5, 3), grid.dimensions);
			Assert.True(grid.IsInGrid(2, 1));
			Assert.False(grid.IsInGrid(new IntVector2(2, 0)));
			Assert.True(grid.IsCliffTile(new IntVector2(2, 0)) && grid.IsLedgeTile(new IntVector2(2, 2)));
			Assert.True(grid.IsInBounds(new IntVector2(2, 0)));
			Assert.False(grid.IsInBounds(new IntVector2(5, 0)) || grid.IsInBounds(null) || grid.IsInBounds(IntVector2.down));
			Assert.Null(grid.GetUnit(null));
			Assert.Equal(2, grid.Adjacents(new IntVector2(2, 1)).Count);
			Assert.Equal(3, grid.AdjacentsInBounds(new IntVector2(2, 0)).Count);

			// Tile (0,0) sits on the grid object; +x is up-right and +y up-left on screen.
			Assert.True(new Vector2(10f, 5f) == grid.ToWorld(0, 0));
			Vector2 right = grid.ToWorld(IntVector2.upRight) - grid.ToWorld(IntVector2.zero);
			Vector2 left = grid.ToWorld(IntVector2.upLeft) - grid.ToWorld(IntVector2.zero);
			Assert.True(right.x > 0 && right.y > 0 && left.x < 0 && left.y > 0);
			Assert.Equal(new IntVector2(3, 2), grid.ToGrid(grid.ToWorld(3, 2) + new Vector2(0.2f, 0.1f)));
			Assert.Equal(new IntVector2(-2, 4), (IntVector2)Grid.ToIsometric(Grid.ToOrthographic(new Vector2(-2f, 4f))));
			Assert.True(Grid.GetZPosition(2f) > Grid.GetZPosition(1f));

			Assert.Equal(IntVector2.upLeft, (IntVector2)IntVector2.Facing.upLeft);
			Assert.Equal(IntVector2.Facing.upRight, (IntVector2.Facing)new IntVector2(3, -1));
			Assert.Equal(IntVector2.Facing.downRight, (IntVector2.Facing)(int)IntVector2.downRight);
			Assert.Equal(IntVector2.Facing.zero, (IntVector2.Facing)IntVector2.zero);
			Assert.Equal(IntVector2.Facing.upLeft, new IntVector2(1, 1).RelativeFacing(new IntVector2(1, 3)));
			Assert.Equal(5, new IntVector2(1, 1).Distance(new IntVector2(3, -2)));
			Assert.True(new IntVector2(1, 2) == new PathInfo(new IntVector2(1, 2)) && IntVector2.zero != null && (IntVector2)null == Grid.s_NullPath);
		}

		[Fact]
		public void RangeCountsStraightDistance()
		{
			Grid grid = BuildGrid();
			PathInfo[,] attack = new PathInfo[5, 3];
			grid.FindRange(new IntVector2(1, 0), 1, attack, true);
			Assert.Equal(3, attack.Cast<PathInfo>().Count(p => p != null));
			Assert.Null(attack[2, 0]);
			Assert.Equal(new IntVector2(1, 0), attack[0, 0].parent);
			PathInfo[,] sight = new PathInfo[5, 3];
			grid.FindRange(new IntVector2(1, 0), 1, sight, false);
			Assert.Equal(4, sight.Cast<PathInfo>().Count(p => p != null));
		}

		[Fact]
		public void PathsGoAroundTerrainUnitsAndDenial()
		{
			Grid grid = BuildGrid();
			int updates = 0;
			grid.OnBoardStateUpdate += () => updates++;
			UnitManager player = Unit(grid, CombatManager.Faction.Player, 0, 0);
			UnitManager enemy = Unit(grid, CombatManager.Faction.Enemy, 0, 2);
			Assert.Equal(2, updates);
			Assert.Same(enemy, grid.GetUnit(0, 2));
			Assert.False(grid.CanMoveUnit(player, new IntVector2(0, 2)));
			Assert.True(grid.CanMoveUnit(player, new IntVector2(2, 0)));
			Assert.Equal(new[] { enemy }, grid.GetDeniers(player, new IntVector2(0, 1)));
			Assert.False(grid.CheckDenial(player, new IntVector2(1, 0)));

			PathInfo[,] paths = new PathInfo[5, 3];
			grid.FindPaths(player, 5, new PathInfo(new IntVector2(0, 0)), paths);
			Assert.Null(paths[0, 2]);
			Assert.Null(paths[2, 0]);
			// Both ways to (1,1) are two steps; the one leaving the denied tile (0,1) costs more.
			Assert.Equal(new IntVector2(1, 0), paths[1, 1].parent);
			Assert.True(paths[0, 1].weightedLengthIncludingSelf > paths[0, 1].lengthIncludingSelf);
			// (3,0) is three tiles away in a line, but the cliff makes it five steps.
			Assert.Equal(5, paths[3, 0].lengthExcludingSelf);
			paths = new PathInfo[5, 3];
			grid.FindPaths(player, 4, new PathInfo(new IntVector2(0, 0)), paths);
			Assert.Null(paths[3, 0]);

			// An ally on the only crossing closes the far side.
			Unit(grid, CombatManager.Faction.Player, 2, 1);
			paths = new PathInfo[5, 3];
			grid.FindPaths(player, 10, new PathInfo(new IntVector2(0, 0)), paths);
			Assert.Null(paths[3, 1]);

			grid.MoveUnit(player, new IntVector2(1, 0));
			Assert.Null(grid.GetUnit(0, 0));
			Assert.Same(player, grid.GetUnit(new IntVector2(1, 0)));
			grid.RemoveUnit(enemy);
			Assert.Null(grid.GetUnit(0, 2));
		}

		[Fact]
		public void AFasterTierJoiningMidRoundLeavesTheActiveGroupInTurn()
		{
			Grid grid = BuildGrid();
			UnitManager knight = Unit(grid, CombatManager.Faction.Player, 0, 0), merc = Unit(grid, CombatManager.Faction.Player, 1, 0);
			Host.SetField(merc.stats, "m_Class", UnitStats.Class.LightMerc);
			Host.SetField(merc.stats, "m_Speed", UnitQueue.Speed.Fast);
			UnitQueue queue = new UnitQueue();
			queue.InitialiseQueue(new List<UnitManager> { knight });
			queue.SetActiveGroup();
			queue.Add(merc);
			Assert.Equal(UnitStats.Class.Knight, queue.currentClass);
			Assert.Equal(new[] { merc }, queue.SetActiveGroup());
		}
	}
}
