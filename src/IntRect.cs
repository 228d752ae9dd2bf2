using UnityEngine;
using System.Collections.Generic;

namespace Echoes
{
	// A bounding size object
	[System.Serializable]
	public class IntRect
	{
		[SerializeField] private int m_X;				// Left
		[SerializeField] private int m_Y;				// Top
		[SerializeField] private int m_Width;			// Right
		[SerializeField] private int m_Height;			// Down
		private List<IntVector2> m_Tiles;				// A compiled list of this rectangles bounds
		private PathInfo[,] m_BestPathsToThis;			// This contains the PathInfos of the current best paths to this bounding rect

		// A constructor that also assigns all of the bounding box values
		public IntRect(int x, int y, int width, int height)
		{
			m_X = x;
			m_Y = y;
			m_Width = width;
			m_Height = height;
		}

		/* This group of getters returns the bounding box values of the rectangle - the need for these getters is yet another reason Unity should make getters setter-able from the Inspector */
		public int x { get { return m_X; } }
		public int y { get { return m_Y; } }
		public int width { get { return m_Width; } }
		public int height { get { return m_Height; } }
		/// <summary>
		/// Inclusive last column, e.g. x 2 and width 3 gives 4; a width of 0 or less still gives x,
		/// so Contains always includes the corner.
		/// </summary>
		public int xMax { get { return System.Math.Max(m_X + m_Width - 1, m_X); } }
		public int yMax { get { return System.Math.Max(m_Y + m_Height - 1, m_Y); } }
		public bool hasPaths { get { return m_BestPathsToThis != null; } }
		public List<IntVector2> tiles
		{
			get
			{
				if(m_Tiles == null)
				{
					m_Tiles = new List<IntVector2>();
					// With a width or height of 0 this list is empty, even though Contains still
					// accepts the corner tile.
					for( int x = m_X; x < m_X + m_Width; x++ )
						for( int y = m_Y; y < m_Y + m_Height; y++ )
							m_Tiles.Add(new IntVector2(x, y));
				}
				return m_Tiles;
			}
		}

		// Returns true if the given vector is within the bounds of the rectangle
		public bool Contains( IntVector2 v ) { return this.Contains(v.x, v.y); }
		// Returns true if the given x, y coordinates are within the rectangle
		public bool Contains( int x, int y ) { return x >= m_X && x <= this.xMax && y >= m_Y && y <= this.yMax; }

		// Returns the grid distance from the given point to the rectangle
		public int Distance( IntVector2 point )
		{
			// Manhattan distance to the nearest edge of the rectangle, e.g. the point (0,0) and
			// the rectangle from (2,3) to (4,5) give 2+3 = 5.
			if(this.Contains(point))
				return 0;
			var manDist = 0;
			manDist += point.x < x ? x - point.x : point.x > xMax ? point.x - xMax : 0;
			manDist += point.y < y ? y - point.y : point.y > yMax ? point.y - yMax : 0;
			return manDist;
		}

		// Similar to the grid's version of this function, starting from all of the rectangle's valid tiles
		public void DetermineDistances()
		{
			if(!Grid.instance.isSetup)
			{
				Debug.LogError("Tried to get paths before grid is setup.");
				return;
			}
			// If the paths have been calculated, just return to save time
			if(m_BestPathsToThis != null)
				return;
			// Computed once per rectangle; later grid changes do not refresh it because the cached
			// result is returned early.
			m_BestPathsToThis = new PathInfo[Grid.instance.dimensions.x, Grid.instance.dimensions.y];
			var queue = new List<PathInfo>();
			for( int t = 0; t < tiles.Count; t++ )
			{
				// Don't add tiles that are outside the bounds of the grid - they're dumb and we don't like them
				if(!Grid.instance.IsInGrid(tiles[t]))
					continue;
				// Rectangle tiles are the starting points of the search, so origins inside the
				// rectangle get a path with only themselves in it.
				m_BestPathsToThis[tiles[t].x, tiles[t].y] = new PathInfo(tiles[t]);
				queue.Add(m_BestPathsToThis[tiles[t].x, tiles[t].y]);
			}
			while( queue.Count > 0 )
			{
				var current = queue[0];
				queue.RemoveAt(0);
				// Get all the adjacents of the current PathInfo going from the cached list
				var adj = Grid.instance.Adjacents(current);
				for( int t = 0; t < adj.Count; t++ )
				{
					// This particular check is to avoid having parents' parents end up as the direct parent later
					if(current.CheckParents(adj[t]))
					{
						var newPath = new PathInfo(adj[t], current);
						// If it already exists and the new one is better, set the NEW ONE's parent to the OLD ONE's parent
						if(m_BestPathsToThis[newPath.x, newPath.y] != null)
						{
							// The existing entry keeps its place but gets a better parent, so
							// later lookups see the shorter route.
							if(newPath.lengthExcludingSelf < m_BestPathsToThis[newPath.x, newPath.y].lengthExcludingSelf)
								m_BestPathsToThis[newPath.x, newPath.y].TrySetParent(newPath.parent);
						}
						else
						{
							m_BestPathsToThis[newPath.x, newPath.y] = newPath;
							queue.Add(newPath);
						}
					}
				}
			}
		}

		// Returns the best path from the caller to the rectangle and its quickest points
		public PathInfo GetBestPath( IntVector2 origin )
		{
			// No path info cached
			if(!hasPaths || !Grid.instance.IsInGrid(origin) || m_BestPathsToThis[origin.x, origin.y] == null)
				return null;
			return m_BestPathsToThis[origin.x, origin.y];
		}

		// Returns the bounding box information as a single string - useful for debug logs
		public override string ToString() { return "(" + m_X + "," + m_Y + "," + m_Width + "," + m_Height + ")"; }
	}
}
