/*
 * Keeps a placeholder interaction registered on the attached `InteractableObject`: it registers in
 * `Start`, and the handler registers itself again each time it runs.
 */
using UnityEngine;

namespace Echoes
{
	[RequireComponent(typeof(InteractableObject))]
	public class DummyInteraction : MonoBehaviour 
	{
		InteractableObject m_Object;
		
		// Use this for initialization
		void Start () 
		{
			m_Object = GetComponent<InteractableObject>();
			if(m_Object == null)
			{
				Destroy(this);
				return;
			}
			m_Object.AddInteraction(Interaction);
		}
		
		/// <summary>
		/// Re-adds itself every time it is invoked, so the interaction stays available after each
		/// use.
		/// </summary>
		void Interaction()
		{
			m_Object.AddInteraction(Interaction);
		}
	}
}
