/*
 * Gives a new objective to the assigned squad assigners and to every squad they have reported.
 * Awake subscribes AddSquad to each assigner's OnCreateSquad, so only squads created after Awake
 * are collected. The XML methods save each squad as the index of its first unit and rebuild the
 * list from those indices on load.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Echoes.Triggers
{
	public class ChangeSquadObjective : BaseTrigger
	{
		private const string _Squad						= "Squad";

		[SerializeField] private Echoes.AI.Objective m_Objective;
		[SerializeField] private Echoes.AI.SquadAssigner[] m_SquadCreators			=		new Echoes.AI.SquadAssigner[]{};
		private List<AI.SquadLayerAI> m_Squads									=			new List<AI.SquadLayerAI>();


		void Awake()
		{
			for (int i = 0; i < m_SquadCreators.Length; i++)
			{
				m_SquadCreators[i].OnCreateSquad += AddSquad;
			}
		}

		public override void Activate ()
		{
			for (int i = 0; i < m_SquadCreators.Length; i++)
			{
				m_SquadCreators[i].ChangeObjective( m_Objective );
			}

			for (int i = 0; i < m_Squads.Count; i++)
			{
				// Each squad gets its own clone of the objective, tied to that squad's object,
				// instead of sharing one instance.
				m_Squads[i].SetObjective( m_Objective.Clone( m_Squads[i].gameObject ) );
			}

			Finish ();
		}
		
		void AddSquad( AI.SquadLayerAI squad )
		{
			if (squad != null && !m_Squads.Contains(squad))
			{
				m_Squads.Add( squad );
			}
		}

		/// <summary>
		/// Returns null when no squad is tracked, and omits squads that have no units. Example:
		/// squads whose first units have indices 7 and none yields one Squad element holding 7.
		/// </summary>
		public override System.Xml.Linq.XElement WriteTriggerDataToXML (string name)
		{
			if (m_Squads.Count == 0)
			{
				return null;
			}

			System.Xml.Linq.XElement squadData = new System.Xml.Linq.XElement (name);

			for (int i = 0; i < m_Squads.Count; i++)
			{
				if (m_Squads[i].units.Count > 0)
				{
					System.Xml.Linq.XElement element = new System.Xml.Linq.XElement (_Squad);
					element.Value = m_Squads[i].units[0].unit.index.ToString();

					squadData.Add (element);
				}
			}

			return squadData;
		}

		public override void ResumeTriggerFromXMLData (System.Xml.Linq.XElement data)
		{
			if (data == null)
			{
				return;
			}

			// The current list is cleared only when the first resolvable unit is found, so data
			// with no valid unit keeps the existing squads.
			bool clearedPreviousData = false;
			// Any descendant element whose text parses as an int is treated as a unit index,
			// whatever its name.
			foreach (System.Xml.Linq.XElement element in data.Descendants())
			{
				int unitIndex;
				if (int.TryParse (element.Value, out unitIndex))
				{
					Units.UnitManager unit = CombatManager.instance.GetUnitByIndex(unitIndex);
					if (unit && unit.ai)
					{
						if (!clearedPreviousData)
						{
							m_Squads.Clear();
							clearedPreviousData = true;
						}

						if (!m_Squads.Contains(unit.ai.squad))
						{
							m_Squads.Add(unit.ai.squad);
						}
					}
				}
			}
		}
	}
}
