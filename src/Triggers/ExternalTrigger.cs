/*
 * Base for triggers driven by an outside event; subclasses subscribe in Enable and unsubscribe in
 * Disable.
 */
using UnityEngine;

namespace Echoes.Triggers
{
	public abstract class ExternalTrigger : BaseTrigger
	{
		[SerializeField] private bool m_EnableOnAwake	= false;
		
		void Awake()
		{
			// Subscribes on its own only when m_EnableOnAwake is set; otherwise something else
			// must call Enable, such as ToggleExternalTrigger.
			if (m_EnableOnAwake)
			{
				Enable();
			}
		}

        public abstract void Disable();
        public abstract void Enable();
	}   
}
