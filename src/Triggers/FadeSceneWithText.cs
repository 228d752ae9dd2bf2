/*
 * Starts a fade-in that shows the title and location text over m_TextFadeTime seconds, then
 * finishes immediately without waiting for the fade.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class FadeSceneWithText : BaseTrigger
	{
		[SerializeField] private float m_TextFadeTime	= 2.0f;
		[SerializeField] private string m_TitleText		= string.Empty;
        [SerializeField] private string m_LocationText	= string.Empty;
		
		public override void Activate()
		{
			Fader.instance.FadeInWithText(m_TextFadeTime, m_TitleText, m_LocationText);
            Finish();
        }
	}  
}
