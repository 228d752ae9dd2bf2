/*
 * Stops the movement of each listed unit, then finishes at once. The list holds the serialized
 * units plus, from Awake, every UnitManager under the parent transforms, including inactive ones.
 */
using UnityEngine;
using System.Collections.Generic;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class StopUnits : BaseTrigger
	{
		[SerializeField] private List<UnitManager> m_Units		= new List<UnitManager>();
		[SerializeField] private Transform[] m_Parents			= new Transform[0];

        void Awake()
		{
			for (int i = 0; i < m_Parents.Length; ++i)
			{
				foreach (UnitManager child in m_Parents[i].GetComponentsInChildren(typeof(UnitManager), true))
				{
					// Contains keeps a unit that is already listed from being added twice.
					if (!m_Units.Contains(child))
					{
						m_Units.Add(child);
					}
				}
			}
		}
		
		public override void Activate()
		{		
			for (int i = 0; i < m_Units.Count; ++i)
			{
				m_Units[i].movement.Stop();
			}
			
			Finish();
		}
	} 
}
