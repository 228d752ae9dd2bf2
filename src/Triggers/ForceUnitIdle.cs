/*
 * Forces the assigned unit into its idle state and finishes immediately.
 */
using UnityEngine;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class ForceUnitIdle : BaseTrigger
	{
		[SerializeField] private UnitManager m_Unit;

		public override void Activate()
		{
			m_Unit.ForceToIdleState();

			Finish();
		}
	}
}
