/*
 * Passes a configured amount and integer name to the global decisions store's ChangeInt, then
 * finishes immediately without waiting.
 */
using UnityEngine;

using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class ChangeGlobalInteger : BaseTrigger
	{
		[SerializeField] private string m_IntName; 
        [SerializeField] private int m_ChangeAmount = 0;
		
		public override void Activate()
		{
			GlobalVariableManager.decisions.ChangeInt(m_IntName, m_ChangeAmount);
			Finish();
		}
	} 
}
