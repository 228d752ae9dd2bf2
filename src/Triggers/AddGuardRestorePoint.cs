/*
 * Activates each assigned guard restore point, skipping null or destroyed slots through Unity's
 * object truth test, then finishes immediately.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class AddGuardRestorePoint : BaseTrigger
	{
		[SerializeField] private GuardRestorePoint[] m_GuardRestorePoints				= new GuardRestorePoint[]{};

		public override void Activate()
		{
			for (int i = 0; i < m_GuardRestorePoints.Length; i++)
			{
				if(m_GuardRestorePoints[i])
				{
					m_GuardRestorePoints[i].Activate();
				}
			}

			Finish();
		}
	}
}
