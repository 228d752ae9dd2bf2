/*
 * Fades the screen in or out in a chosen color once the shared fader is idle. m_ForceHoldForStart
 * decides whether the trigger finishes at once or from the coroutine. m_HoldForDuration then
 * decides whether the coroutine also waits out the fade time.
 */
using UnityEngine;
using System.Collections;

namespace Echoes.Triggers
{
	public class FadeScene : BaseTrigger
	{
		[SerializeField] private bool m_FadeIn							    = false;
		[SerializeField] private float m_FadeTime							= 2.0f;
		[SerializeField] private Color m_FadeColor							= Color.black;
		
		[SerializeField] private bool m_HoldForDuration						= true;
		[SerializeField] private bool m_ForceHoldForStart					= true;
		
		public override void Activate()
		{
			StartCoroutine(FadeOnceIdle());
			
			// Without the hold, the sequence goes on at once, even while the coroutine is still
			// waiting for the fader to become idle.
			if(!m_ForceHoldForStart)
			{
				Finish();
			}
		}

        IEnumerator FadeOnceIdle()
        {
            while (!Fader.instance.idle)
            {
                yield return null;
            }
			
			// The color is set before the fade starts, so the fade uses it.
			Fader.instance.SetColor(m_FadeColor);
			
            if (m_FadeIn)
            {
                Fader.instance.FadeSceneIn(m_FadeTime);
            }
            else
            {
                Fader.instance.FadeSceneOut(m_FadeTime);
            }
            if (m_ForceHoldForStart)
            {
                if (m_HoldForDuration)
                {
                    // Finishing is handed to the inherited EndAfterWait with the fade time, for
                    // example 2 seconds by default.
                    StartCoroutine(EndAfterWait(m_FadeTime));
                }

                else
                {
                    Finish();
                }
            }
        }
	}  
}
