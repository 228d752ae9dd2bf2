using System;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes
{
	/// <summary>
	/// The turn controller of one faction, as CombatManager drives it: it is handed the units of the
	/// active speed tier, is paused and resumed per owner object, and raises OnFactionEndTurn when
	/// its units are done.
	/// </summary>
	public interface IFactionManager
	{
		event Action OnFactionEndTurn;

		void SetActiveUnits(List<UnitManager> units);

		void Pause(object obj);

		void Resume(object obj);
	}
}
