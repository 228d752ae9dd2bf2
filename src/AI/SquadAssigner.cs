using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;

namespace Echoes.AI
{
	/// <summary>
	/// Sits on a UnitSpawnManager and makes a squad of the AI units of each spawn, with its own copy
	/// of the current objective, then hands it to StrategyLayerAI. Outside of loading a save, this
	/// is where squads come from.
	/// </summary>
	[RequireComponent(typeof(UnitSpawnManager))]
	public class SquadAssigner : MonoBehaviour
	{
		[SerializeField]
		Objective m_Objective;

		public event System.Action<SquadLayerAI> OnCreateSquad;

		void Awake()
		{
			GetComponent<UnitSpawnManager>().OnSpawnUnits += CreateSquad;
		}

		/// <summary>
		/// Squads made from now on take this objective; those already made keep theirs.
		/// </summary>
		public void ChangeObjective(Objective objective)
		{
			m_Objective = objective;
		}

		void CreateSquad(List<UnitManager> units)
		{
			SquadLayerAI squad = new GameObject(StrategyLayerAI._Squad).AddComponent<SquadLayerAI>();
			squad.SetObjective(m_Objective.Clone(squad.gameObject));
			for (int i = 0; i < units.Count; i++)
			{
				if (units[i].ai)
				{
					squad.Add(units[i].ai);
				}
			}
			StrategyLayerAI.instance.AddSquad(squad);

			if (OnCreateSquad != null)
			{
				OnCreateSquad(squad);
			}
		}
	}
}
