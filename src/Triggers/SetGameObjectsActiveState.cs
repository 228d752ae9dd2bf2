/*
 * Sets every listed GameObject active or inactive according to m_SetActive, then finishes
 * immediately.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers
{
	public class SetGameObjectsActiveState : BaseTrigger
	{
		[SerializeField] private GameObject[] m_ObjectsToSetState	= new GameObject[0];
		[SerializeField] private bool m_SetActive					= true;
		
		public override void Activate()
		{
			for (int i = 0; i < m_ObjectsToSetState.Length; ++i)
			{
				// Null or destroyed entries are skipped.
				if (m_ObjectsToSetState[i])
				{
					m_ObjectsToSetState[i].SetActive(m_SetActive);
				}
			}		
			
			Finish();
		}
	}   
}
