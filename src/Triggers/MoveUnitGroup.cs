/*
 * Moves a collected group of units by an offset plus optional follow-up offsets, either jumping
 * straight to the final point or walking through each waypoint. The group is built from four
 * sources: the configured list, every UnitManager under the parent transforms at Awake, units
 * spawned by the listed spawn groups, and units found in the grid area on activation. When
 * holding, walking units are tracked, and the trigger finishes once each has raised OnMoveEnd. The
 * group's unit indices can be written to XML and read back to rebuild the list.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using Echoes.Units;
using Echoes.Triggers;

namespace Echoes.Triggers
{
	public class MoveUnitGroup : BaseTrigger
	{
		[SerializeField] private bool m_HoldForDuration;
		[SerializeField] private bool m_Walk;
		[SerializeField] private bool m_Jump;
		[SerializeField] private bool m_TreatAsGridCoords;
		[SerializeField] private bool m_ClearOnComplete;
		[SerializeField] private bool m_SingleSpawnGroupOnly;

		[SerializeField] private List<UnitManager> m_Units = new List<UnitManager>();
		[SerializeField] private Transform[] m_Parents = new Transform[0];
		[SerializeField] private UnitSpawnManager[] m_SpawnGroups = new UnitSpawnManager[0];

		[SerializeField] private IntRect m_GridArea = new IntRect(0, 0, 0, 0);

		[SerializeField] private Vector2 m_RelativeMove = Vector2.zero;
		[SerializeField] private List<Vector2> m_SubsequentMoves = new List<Vector2>();
		

		private List<UnitManager> m_UnitsMoving = new List<UnitManager>();

		private void Awake()
		{
			for(int i = 0; i < m_Parents.Length; ++i)
			{
				// Passing true includes inactive children, so units that are currently disabled
				// still join the group.
				Component[] children = m_Parents[i].GetComponentsInChildren(typeof(UnitManager), true);

				for(int j = 0; j < children.Length; ++j)
				{
					UnitManager unit = children[j] as UnitManager;

					if(!m_Units.Contains(unit)) m_Units.Add(unit);
				}
			}

			for(int i = 0; i < m_SpawnGroups.Length; ++i)
			{
				// The subscription happens in Awake, so units spawned before activation are also
				// collected.
				m_SpawnGroups[i].OnSpawnUnits += AddSpawnedUnits;
			}
		}

		public override void Activate()
		{
			// Units standing in the grid area are added on every activation; duplicates are
			// skipped.
			foreach(IntVector2 tile in m_GridArea.tiles)
			{
 				UnitManager unit = Grid.instance.GetUnit(tile);
 				if(unit && m_Units.Contains(unit) == false) m_Units.Add(unit);
			}

			Vector2 move = m_RelativeMove;
			List<Vector2> moves = new List<Vector2>(m_SubsequentMoves);

			if(m_TreatAsGridCoords)
			{
				// Converts a copy, so every activation starts from the configured grid moves.
				move = Grid.ToOrthographic(m_RelativeMove);

				for(int i = 0; i < moves.Count; ++i)
					moves[i] = Grid.ToOrthographic(moves[i]);
			}

			for(int i = 0; i < m_Units.Count; ++i)
			{
				// Dead units and units inactive in the hierarchy are skipped and never tracked.
				if(!m_Units[i].combat.dead && m_Units[i].gameObject.activeInHierarchy)
				{
					if(m_Jump)
					{
						// Jump example: a unit at (2,1) with move (1,0) and follow-up moves
						// (0,1),(0,1) makes a single jump to (3,3).
						Vector2 destination = (Vector2)m_Units[i].transform.position + move;

						for(int j = 0; j < moves.Count; ++j)
							destination += moves[j];

						m_Units[i].movement.Jump(destination);
					}

					else
					{
						// Walking queues every waypoint instead; with the same values the queue is
						// (3,1), (3,2), (3,3).
						Queue<Vector2> movements = new Queue<Vector2>();
						Vector2 destination = (Vector2)m_Units[i].transform.position + move;

						movements.Enqueue(destination);
						
						for(int j = 0; j < moves.Count; ++j)
						{
							destination = destination + moves[j];
							movements.Enqueue(destination);
						}

						m_Units[i].ToggleWalk(m_Walk);
						m_Units[i].movement.Move(movements);

						// Only walking units are tracked, because jumps raise no move-end wait
						// here.
						if(m_HoldForDuration) m_UnitsMoving.Add(m_Units[i]);
					}
				}
			}

			if(m_UnitsMoving.Count > 0)
				UnitMovement.OnMoveEnd += CheckMovingUnits;
			else
			{
				// Clearing on completion empties the group, so a later activation only moves units
				// added after this point.
				if(m_ClearOnComplete) m_Units.Clear();
				Finish();
			}
		}

		private void CheckMovingUnits(UnitManager unit)
		{
			m_UnitsMoving.Remove(unit);

			if(m_UnitsMoving.Count == 0)
			{
				UnitMovement.OnMoveEnd -= CheckMovingUnits;
				if(m_ClearOnComplete) m_Units.Clear();
				Finish();
			}
		}

		private void AddSpawnedUnits(List<UnitManager> newUnits)
		{
			// With m_SingleSpawnGroupOnly set, each spawn replaces the whole group with just the
			// newly spawned units.
			if(m_SingleSpawnGroupOnly) m_Units.Clear();

			for(int i = 0; i < newUnits.Count; ++i)
			{
				if(m_Units.Contains(newUnits[i]) == false) m_Units.Add(newUnits[i]);
			}
		}

		protected override void CleanupTrigger()
		{
			base.CleanupTrigger();
			UnitMovement.OnMoveEnd -= CheckMovingUnits;
		}

		public override XElement WriteTriggerDataToXML(string name)
		{
			// Nothing is written unless there are both units and spawn groups. Only units with a
			// non-negative index are saved, and null is returned if none qualify.
			if(m_Units.Count == 0 || m_SpawnGroups.Length == 0) return null;

			bool containsUnits = false;

			XElement root = new XElement(name);

			for(int i = 0; i < m_Units.Count; ++i)
			{
				if(m_Units[i] && m_Units[i].index >= 0)
				{
					containsUnits = true;
					XElement child = new XElement("Unit") { Value = m_Units[i].index.ToString() };
					root.Add(child);
				}
			}

			return containsUnits ? root : null;
		}

		public override void ResumeTriggerFromXMLData(XElement data)
		{
			if(data == null) return;

			bool cleared = false;

			// Descendants visits every nested element, and entries that fail to parse or match no
			// unit are skipped. The list is cleared only when the first valid unit is found, so
			// bad or empty data leaves the configured group intact.
			foreach(XElement child in data.Descendants())
			{
	            int unitIndex;

	            if(int.TryParse(child.Value, out unitIndex))
	            {
	                UnitManager unit = CombatManager.instance.GetUnitByIndex(unitIndex);

	                if(unit)
	                {
	                	if(!cleared)
	                	{
	                		m_Units.Clear();
	                		cleared = true;
	                	}

	                	if(!m_Units.Contains(unit))
	                		m_Units.Add(unit);
	            	}
	            }
			}
		}
	} 
}
