/*
 * A serialized step that makes a chosen unit move or jump by a set vector, first switching walk
 * mode only when it differs from the wanted setting.
 */
using Echoes.GameManagement;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
	[System.Serializable]
	public class ScriptedMovement
	{
		[SerializeField]
		private UnitManager m_Unit;
		public UnitManager unit { get { return m_Unit; } }

		[SerializeField]
		private Vector2 m_Move;
		[SerializeField]
		private bool m_Walking;

		public void Move()
		{
			if (m_Unit.walking != m_Walking)
				m_Unit.ToggleWalk(m_Walking);
			m_Unit.movement.Move(m_Move);
		}

		public void Jump()
		{
			if (m_Unit.walking != m_Walking)
				m_Unit.ToggleWalk(m_Walking);
			m_Unit.movement.Jump(m_Move);
		}
	}
}
