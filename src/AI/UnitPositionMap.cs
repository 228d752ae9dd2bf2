using Echoes.Units;

namespace Echoes.AI
{
	/// <summary>
	/// The best paths from every grid tile to one unit, cached for StrategyLayerAI. It runs the
	/// rectangle search of IntRect from a one-tile rectangle on the unit, so each path's parents
	/// lead to the unit's tile; the map stops being current once the unit leaves that tile.
	/// </summary>
	public class UnitPositionMap
	{
		private UnitManager m_Unit;
		private IntRect m_Area;

		public UnitPositionMap(UnitManager unit)
		{
			m_Unit = unit;
		}

		public UnitManager unit { get { return m_Unit; } }
		public bool hasPaths { get { return m_Area != null && m_Area.hasPaths; } }
		public bool isCurrent { get { return m_Area != null && m_Area.Contains(m_Unit.movement.position); } }

		public void GeneratePaths()
		{
			m_Area = new IntRect(m_Unit.movement.position.x, m_Unit.movement.position.y, 1, 1);
			m_Area.DetermineDistances();
		}

		/// <summary>
		/// The path from position to the unit, or null when none was found.
		/// </summary>
		public PathInfo GetBestPath(IntVector2 position) { return m_Area == null ? null : m_Area.GetBestPath(position); }
	}
}
