/*
 * Adds each configured screen shake to the shared shake instance, then finishes at once; an empty
 * array adds nothing.
 */
using UnityEngine;

using Echoes.CameraTools;

namespace Echoes.Triggers
{
	public class AddScreenShake : BaseTrigger
	{
		[SerializeField] private ScreenShakeData[] m_ScreenShake = new ScreenShakeData[0]; 
		
		public override void Activate()
		{
            for (int i = 0; i < m_ScreenShake.Length; ++i)
			{
				ScreenShake.instance.AddShake(m_ScreenShake[i].Clone());
			}
			
			Finish();
		}
	}   
}
