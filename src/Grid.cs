using UnityEngine;
using System;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes
{
	/// <summary>
	/// The combat grid of the scene: tile types, which unit stands where, and the path and range
	/// searches. Tile (x, y) is drawn at this object's position plus ToOrthographic(x, y), so the
	/// object sits on the centre of tile (0,0); a step of +x goes up-right on screen and +y
	/// up-left. GridSetup fills it.
	/// </summary>
	public class Grid : MonoBehaviour
	{
		/// <summary>
		/// The value of a cell no search reached, so fresh arrays compare equal to it.
		/// </summary>
		public static readonly PathInfo s_NullPath = null;

		/* A tile is a diamond 1.92 wide and 0.96 high in world units (192 by 96 pixels at 100 pixels per unit), so one step is about 1.07 units long */
		private const float _HalfTileWidth = 0.96f;
		private const float _HalfTileHeight = 0.48f;
		/// <summary>
		/// Added to a path node whose tile an enemy would deny on leaving, so a route with fewer
		/// denials wins even when it is longer.
		/// </summary>
		private const int _DenialCost = 100;

		private static Grid _Instance = null;
		public static Grid instance { get { return _Instance ?? (_Instance = FindObjectOfType<Grid>()); } }

		/// <summary>
		/// Ground and Deployment tiles can be walked on; a unit pushed onto a Cliff or Ledge tile falls
		/// off it; Empty is off the grid.
		/// </summary>
		public enum TileTypes
		{
			Empty,
			Ground,
			Deployment,
			Cliff,
			Ledge
		}

		public event Action OnGridSetup;
		public event Action OnModifyGrid;
		/// <summary>
		/// Raised whenever a unit is placed, moved or removed.
		/// </summary>
		public event Action OnBoardStateUpdate;

		private TileTypes[,] m_Tiles;
		private UnitManager[,] m_Units;
		private IntVector2 m_Dimensions = IntVector2.zero;
		private List<IntVector2> m_StealthTiles = new List<IntVector2>();

		public bool isSetup { get { return m_Tiles != null; } }
		/// <summary>
		/// Width (x) and height (y) in tiles; per-tile arrays are sized [dimensions.x, dimensions.y].
		/// </summary>
		public IntVector2 dimensions { get { return m_Dimensions; } }

		void OnDestroy()
		{
			_Instance = null;
		}

		/// <summary>
		/// Replaces the whole grid with these tile types, empty of units and stealth tiles.
		/// </summary>
		public void Setup(TileTypes[,] tiles)
		{
			m_Tiles = tiles;
			m_Dimensions = new IntVector2(tiles.GetLength(0), tiles.GetLength(1));
			m_Units = new UnitManager[m_Dimensions.x, m_Dimensions.y];
			m_StealthTiles.Clear();
			if(OnGridSetup != null)
				OnGridSetup();
		}

		/// <summary>
		/// Sets every tile of the area that lies in the grid to the type.
		/// </summary>
		public void ChangeTiles(IntRect area, TileTypes type)
		{
			for( int t = 0; t < area.tiles.Count; t++ )
				if(IsInBounds(area.tiles[t]))
					m_Tiles[area.tiles[t].x, area.tiles[t].y] = type;
			if(OnModifyGrid != null)
				OnModifyGrid();
		}

		/// <summary>
		/// Registers an ambush target tile; false when it is off the grid or already registered.
		/// </summary>
		public bool AddStealthTile(IntVector2 position)
		{
			if(!IsInGrid(position) || m_StealthTiles.Contains(position))
				return false;
			m_StealthTiles.Add(position);
			return true;
		}

		#region Conversions
		/// <summary>
		/// Screen depth for a world y: higher on screen is further back. The scale keeps every unit in
		/// a narrow band, so something pushed back by 1 draws behind them all.
		/// </summary>
		public static float GetZPosition(float y) { return y / 100f; }

		/// <summary>
		/// A world offset in grid steps (not rounded).
		/// </summary>
		public static Vector2 ToIsometric(Vector2 orthographic)
		{
			return new Vector2((orthographic.x / _HalfTileWidth + orthographic.y / _HalfTileHeight) / 2,
				(orthographic.y / _HalfTileHeight - orthographic.x / _HalfTileWidth) / 2);
		}

		/// <summary>
		/// A grid offset in world units: (1,0) is (0.96, 0.48) and (0,1) is (-0.96, 0.48).
		/// </summary>
		public static Vector2 ToOrthographic(Vector2 isometric)
		{
			return new Vector2((isometric.x - isometric.y) * _HalfTileWidth, (isometric.x + isometric.y) * _HalfTileHeight);
		}
		public static Vector2 ToOrthographic(IntVector2 isometric) { return ToOrthographic(new Vector2(isometric.x, isometric.y)); }

		/// <summary>
		/// The world centre of a tile.
		/// </summary>
		public Vector2 ToWorld(IntVector2 position) { return (Vector2)transform.position + ToOrthographic(position); }
		public Vector2 ToWorld(int x, int y) { return ToWorld(new IntVector2(x, y)); }
		/// <summary>
		/// The tile under a world point; it may lie outside the grid.
		/// </summary>
		public IntVector2 ToGrid(Vector2 world) { return (IntVector2)ToIsometric(world - (Vector2)transform.position); }
		#endregion

		#region Tiles
		public bool IsInBounds(IntVector2 position)
		{
			return position != null && position.x >= 0 && position.y >= 0 && position.x < m_Dimensions.x && position.y < m_Dimensions.y;
		}

		/// <summary>
		/// Whether the tile can be stood on (Ground or Deployment).
		/// </summary>
		public bool IsInGrid(IntVector2 position)
		{
			return IsInBounds(position) && (m_Tiles[position.x, position.y] == TileTypes.Ground || m_Tiles[position.x, position.y] == TileTypes.Deployment);
		}
		public bool IsInGrid(int x, int y) { return IsInGrid(new IntVector2(x, y)); }
		/// <summary>
		/// Whether the unit stands on the grid, i.e. it is not pooled, stealthed or removed. The grid's
		/// own record counts, so it holds while MoveUnit reports the move, before the unit's position
		/// is updated; a unit entering from off the grid counts once its position is on it.
		/// </summary>
		public bool IsInGrid(UnitManager unit)
		{
			if(unit && m_Units != null && IsInBounds(unit.movement.position))
				foreach(UnitManager u in m_Units)
					if(ReferenceEquals(u, unit))
						return true;
			return false;
		}

		public bool IsCliffTile(IntVector2 position) { return IsInBounds(position) && m_Tiles[position.x, position.y] == TileTypes.Cliff; }
		public bool IsLedgeTile(IntVector2 position) { return IsInBounds(position) && m_Tiles[position.x, position.y] == TileTypes.Ledge; }

		/// <summary>
		/// The four tiles sharing an edge with the position, whether or not they exist.
		/// </summary>
		public List<IntVector2> OrthogonalAdjacents(IntVector2 position)
		{
			List<IntVector2> adjacents = new List<IntVector2>();
			IntVector2[] steps = IntVector2.diagonals;
			for( int i = 0; i < steps.Length; i++ )
				adjacents.Add(position + steps[i]);
			return adjacents;
		}
		public List<IntVector2> AdjacentsInBounds(IntVector2 position) { return OrthogonalAdjacents(position).FindAll(IsInBounds); }
		/// <summary>
		/// The edge neighbours that can be stood on.
		/// </summary>
		public List<IntVector2> Adjacents(IntVector2 position) { return OrthogonalAdjacents(position).FindAll(IsInGrid); }
		#endregion

		#region Units
		/// <summary>
		/// The unit on the tile, or null, also for null or outside tiles.
		/// </summary>
		public UnitManager GetUnit(IntVector2 position) { return IsInBounds(position) ? m_Units[position.x, position.y] : null; }
		public UnitManager GetUnit(int x, int y) { return GetUnit(new IntVector2(x, y)); }

		/// <summary>
		/// The units of any faction on the edge neighbours.
		/// </summary>
		public List<UnitManager> AdjacentUnits(IntVector2 position)
		{
			List<UnitManager> units = new List<UnitManager>();
			List<IntVector2> adjacents = OrthogonalAdjacents(position);
			for( int i = 0; i < adjacents.Count; i++ )
				if(GetUnit(adjacents[i]))
					units.Add(GetUnit(adjacents[i]));
			return units;
		}

		/// <summary>
		/// A unit may enter a free tile (or its own) that can be stood on, or a Cliff or Ledge tile it
		/// then falls from.
		/// </summary>
		public bool CanMoveUnit(UnitManager unit, IntVector2 position)
		{
			return (GetUnit(position) == null || GetUnit(position) == unit)
				&& (IsInGrid(position) || IsCliffTile(position) || IsLedgeTile(position));
		}

		/// <summary>
		/// Places the unit on the tile, leaving any tile it held; callers check CanMoveUnit first.
		/// </summary>
		public void MoveUnit(UnitManager unit, IntVector2 position)
		{
			ClearUnit(unit);
			m_Units[position.x, position.y] = unit;
			if(OnBoardStateUpdate != null)
				OnBoardStateUpdate();
		}

		public void RemoveUnit(UnitManager unit)
		{
			ClearUnit(unit);
			if(OnBoardStateUpdate != null)
				OnBoardStateUpdate();
		}

		private void ClearUnit(UnitManager unit)
		{
			for( int x = 0; x < m_Dimensions.x; x++ )
				for( int y = 0; y < m_Dimensions.y; y++ )
					if(m_Units[x, y] == unit)
						m_Units[x, y] = null;
		}

		/// <summary>
		/// The enemies next to the tile that would attack the unit as it leaves it.
		/// </summary>
		public List<UnitManager> GetDeniers(UnitManager unit, IntVector2 position)
		{
			return AdjacentUnits(position).FindAll(u => u.combat.CanDeny(unit));
		}
		/// <summary>
		/// Whether leaving the tile would be denied.
		/// </summary>
		public bool CheckDenial(UnitManager unit, IntVector2 position) { return GetDeniers(unit, position).Count > 0; }
		#endregion

		#region Searches
		/// <summary>
		/// Fills paths with the cheapest route from start to each tile within movement steps, each
		/// node's parents leading back to start (and on through start's own parents), start
		/// included. Tiles of other units are closed, tiles on start's parent chain are not entered
		/// again, a node whose tile is denied costs _DenialCost more (weightedLength), and cells
		/// that already hold a cheaper node keep it. Without a unit it is the attack reach instead:
		/// the tiles within straight grid distance movement, each a child of start.
		/// </summary>
		public void FindPaths(UnitManager unit, int movement, PathInfo start, PathInfo[,] paths)
		{
			if(unit == null)
			{
				FillRange(start, movement, paths, true);
				return;
			}
			if(!IsInBounds(start))
				return;
			paths[start.x, start.y] = start;
			// Fewest steps a node has reached each tile with: a node that is not cheaper is still
			// spread when it got there in fewer steps, so the step limit never hides a tile.
			int[,] steps = new int[m_Dimensions.x, m_Dimensions.y];
			int startLength = start.lengthExcludingSelf;
			Queue<PathInfo> open = new Queue<PathInfo>();
			open.Enqueue(start);
			while(open.Count > 0)
			{
				PathInfo current = open.Dequeue();
				int step = current.lengthExcludingSelf - startLength + 1;
				if(step > movement)
					continue;
				List<IntVector2> adjacents = Adjacents(current);
				for( int i = 0; i < adjacents.Count; i++ )
				{
					IntVector2 v = adjacents[i];
					if(!current.CheckParents(v) || (GetUnit(v) && GetUnit(v) != unit))
						continue;
					PathInfo next = new PathInfo(v, current);
					if(CheckDenial(unit, next))
						next.AddDenial(_DenialCost);
					bool cheaper = paths[v.x, v.y] == s_NullPath || next.weightedLengthIncludingSelf < paths[v.x, v.y].weightedLengthIncludingSelf;
					bool shorter = steps[v.x, v.y] == 0 || step < steps[v.x, v.y];
					if(cheaper)
						paths[v.x, v.y] = next;
					if(shorter)
						steps[v.x, v.y] = step;
					if(cheaper || shorter)
						open.Enqueue(next);
				}
			}
		}

		/// <summary>
		/// The unit's moves (its movement before its first turn, then what is left) and every tile it
		/// could attack from them, the move tiles included.
		/// </summary>
		public void FindPathsAndAttacks(UnitManager unit, PathInfo[,] moves, PathInfo[,] attacks)
		{
			FindPaths(unit, unit.turn.effectiveMovement, new PathInfo(unit.movement.position), moves);
			foreach(PathInfo move in moves)
			{
				if(move == s_NullPath)
					continue;
				PathInfo[,] range = new PathInfo[m_Dimensions.x, m_Dimensions.y];
				FindRange(move, unit.stats.attackRange, range, true);
				for( int x = 0; x < m_Dimensions.x; x++ )
					for( int y = 0; y < m_Dimensions.y; y++ )
						if(attacks[x, y] == s_NullPath)
							attacks[x, y] = range[x, y];
			}
		}

		/// <summary>
		/// Fills result with the tiles within straight grid distance range of origin, origin
		/// included, each a child of the origin node. With gridOnly (attack reach) only tiles that
		/// can be stood on are filled; without it (stealth sight) every tile in bounds is.
		/// </summary>
		public void FindRange(IntVector2 origin, int range, PathInfo[,] result, bool gridOnly)
		{
			FillRange(new PathInfo(origin), range, result, gridOnly);
		}

		private void FillRange(PathInfo root, int range, PathInfo[,] result, bool gridOnly)
		{
			for( int x = 0; x < m_Dimensions.x; x++ )
				for( int y = 0; y < m_Dimensions.y; y++ )
					if(root.Distance(x, y) <= range && (!gridOnly || IsInGrid(x, y)))
						result[x, y] = root.Distance(x, y) == 0 ? root : new PathInfo(new IntVector2(x, y), root);
		}
		#endregion
	}
}
