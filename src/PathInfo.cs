/*
 * Represents a grid cell in a pathfinding search, linked to the cell it was reached from, so that
 * a path is a chain of parents back to the start. Lengths, weighted lengths, congestion and
 * direction changes are all found by walking this chain on every access. fScore adds the
 * distance-to-target estimate set at construction. The parent setters check for links that would
 * form a loop, since every chain walk depends on reaching a node with no parent.
 */
using UnityEngine;

namespace Echoes
{
	public class PathInfo : IntVector2, System.IComparable<PathInfo>
	{
		protected PathInfo m_Parent;
		protected int m_DenialCost = 0;

		protected int m_Heuristic = int.MaxValue;
		public int heuristic { get { return m_Heuristic; } }
		/// <summary>
		/// Adds the heuristic to the node count including self: three nodes back to the start with
		/// a heuristic of 4 give 7.
		/// </summary>
		public int fScore { get { return m_Heuristic + lengthIncludingSelf; } }

		public int lengthIncludingSelf { get { return m_Parent == null ? 1 : m_Parent.lengthIncludingSelf + 1; } }
		public int lengthExcludingSelf { get { return m_Parent == null ? 0 : m_Parent.lengthExcludingSelf + 1; } }

		/// <summary>
		/// Each step adds 1 plus that node's own denial cost. For example, a start with cost 0,
		/// then a node with cost 2, then one with cost 0 gives 1, 4, 5.
		/// </summary>
		public int weightedLengthIncludingSelf { get { return (m_Parent == null ? 1 : m_Parent.weightedLengthIncludingSelf + 1) + m_DenialCost; } }
		public int weightedLengthExcludingSelf { get { return (m_Parent == null ? 0 : m_Parent.weightedLengthExcludingSelf + 1) + m_DenialCost; } }

		public PathInfo parent { get { return m_Parent; } }

		/// <summary>
		/// Counts the occupied cells along the path according to Grid, including this node but
		/// excluding the start.
		/// </summary>
		public int congestion
		{
			get
			{
				int c = 0;
				PathInfo path = this;
				while (path.parent != null)
				{
                    if (Grid.instance.GetUnit(path))
                        ++c;
                    path = path.parent;
				}
				return c;
			}
		}

		private IntVector2.Facing m_ParentFacing = IntVector2.Facing.zero;
		/// <summary>
		/// Counts turns by comparing each node's facing toward its parent with its parent's own
		/// facing; the start, whose facing is zero, is skipped.
		/// </summary>
		public int directionChanges
		{
			get
			{
				int c = 0;
				PathInfo path = this;
				while (path.parent != null)
				{
					if (path.parent.m_ParentFacing != IntVector2.Facing.zero && path.parent.m_ParentFacing != path.m_ParentFacing)
						++c;
					path = path.parent;
				}
				return c;
			}
		}

		public PathInfo(IntVector2 pos)
		{
			x = pos.x;
			y = pos.y;
		}
		
		public PathInfo(IntVector2 pos, int l)
		{
			x = pos.x;
			y = pos.y;
		}

		public PathInfo(IntVector2 pos, PathInfo p)
		{
			x = pos.x;
			y = pos.y;
			TrySetParent(p);
		}

		public PathInfo(IntVector2 pos, PathInfo p, IntVector2 target)
		{
			x = pos.x;
			y = pos.y;
			TrySetParent(p);
			m_Heuristic = Distance(target);
		}
		
		/// <summary>
		/// Walks up from p; if this node is found there, linking would create a loop, so the method
		/// returns false and leaves the parent unchanged.
		/// </summary>
		public bool TrySetParent(PathInfo p)
		{
			PathInfo par = p;
			while (par != null)
			{
				if (par == this)
				{
					return false;
				}
				par = par.parent;
			}
			m_Parent = p;
			if (m_Parent != null)
				m_ParentFacing = RelativeFacing(m_Parent);
			return true;
		}
		
		/// <summary>
		/// If this node appears in p's chain, it falls back to its current parent, or to none,
		/// instead of p.
		/// </summary>
		public void ForceSetParent(PathInfo p)
		{
			PathInfo par = p;
			while (par != null)
			{
				if (par == this)
				{
					if (par.parent == null)
						m_Parent = null;
					else
						ForceSetParent(par.parent);
					return;
				}
				par = par.parent;
			}
			m_Parent = p;
			if (m_Parent != null)
				m_ParentFacing = (IntVector2.Facing)(m_Parent - this);
		}

		/// <summary>
		/// Shorter paths sort first, and any path sorts before null.
		/// </summary>
		public int CompareTo(PathInfo other)
		{
			if (other == null)
				return -1;
			return lengthExcludingSelf - other.lengthExcludingSelf;
		}
		
		/// <summary>
		/// Returns true when v is not any ancestor of this node; the node itself is not checked.
		/// </summary>
		public bool CheckParents(IntVector2 v)
		{
			PathInfo par = m_Parent;
			while (par != null)
			{
				if (par == v)
					return false;
				par = par.parent;
			}
			return true;
		}

		public void AddDenial(int denialValue)
		{
			m_DenialCost += denialValue;
		}
	}
}
