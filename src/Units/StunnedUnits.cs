using System;
using UnityEngine;

namespace Echoes.Units
{
	/// <summary>
	/// Stuns units hit by stunning attacks. A stunned unit loses the actions it has left, so it can
	/// neither act nor counter-attack until its next turn gives them back.
	/// </summary>
	public class StunnedUnits : MonoBehaviour
	{
		const string _ObjectName = "Stunned Units";

		static StunnedUnits _Instance = null;

		/// <summary>
		/// Created on first access, so a combat scene needs none placed in it.
		/// </summary>
		public static StunnedUnits instance
		{
			get { return _Instance ?? (_Instance = new GameObject(_ObjectName).AddComponent<StunnedUnits>()); }
		}

		/// <summary>
		/// Fired after a unit has been stunned.
		/// </summary>
		public event Action<UnitManager> OnStunUnit;

		void OnDestroy()
		{
			if (_Instance == this)
			{
				_Instance = null;
			}
		}

		public void StunUnit(UnitManager unit)
		{
			while (unit.turn.hasAction)
			{
				unit.turn.UseAction();
			}
			if (OnStunUnit != null)
			{
				OnStunUnit(unit);
			}
		}
	}
}
