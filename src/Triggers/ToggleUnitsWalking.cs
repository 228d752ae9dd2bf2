/*
 * Sets the walk state of each listed unit, then finishes. Awake adds the units found on the parent
 * transforms' children.
 */
using UnityEngine;
using System.Collections.Generic;

using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class ToggleUnitsWalking : BaseTrigger
	{
		[SerializeField] private Transform[] m_Parents;
		[SerializeField] private List<UnitManager> m_Units		= new List<UnitManager>();
        [SerializeField] private bool m_Walking					= true;

        void Awake()
		{
			for (int i = 0; i < m_Parents.Length; ++i)
			{
				// Iterating a Transform yields only its direct children, so units nested deeper
				// are not collected.
				foreach (Transform child in m_Parents[i])
				{
					UnitManager unit = child.GetComponent<UnitManager>();
					if (unit)
					{
						m_Units.Add(unit);
					}
				}
			}
		}
		
		public override void Activate()
		{	
			for (int i = 0; i < m_Units.Count; ++i)
			{
				m_Units[i].ToggleWalk(m_Walking);
			}
			
			Finish();
		}
	}   
}
