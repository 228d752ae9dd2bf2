/*
 * Turns one set of sprite renderers on and another off, then finishes immediately.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public class EnableAndDisableSprites : BaseTrigger
	{
		[SerializeField] private SpriteRenderer[] m_EnableSprites	= new SpriteRenderer[0];
		[SerializeField] private SpriteRenderer[] m_DisableSprites = new SpriteRenderer[0];

        public override void Activate()
		{
			for (int i = 0; i < m_EnableSprites.Length; ++i)
			{
				m_EnableSprites[i].enabled = true;
			}
			
			// Disables run after enables, so a renderer listed in both arrays ends up disabled.
			for (int i = 0; i < m_DisableSprites.Length; ++i)
			{
				m_DisableSprites[i].enabled = false;
			}
			
			Finish();
		}
	}    
}
