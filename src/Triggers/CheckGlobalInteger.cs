/*
 * Branches a trigger sequence on a stored integer. It compares a global decision value with a
 * constant, runs the pass or fail trigger, and finishes only when that trigger finishes.
 * CheckCondition is public and static, so it needs no instance.
 */
using UnityEngine;

using Echoes.GameManagement;

namespace Echoes.Triggers
{
	public class CheckGlobalInteger : BaseTrigger
	{	
		/// <summary>
		/// The stored value is the left operand, so GreaterThan means stored &gt; m_CheckValue.
		/// </summary>
		[SerializeField] private int m_CheckValue           = 0;
        [SerializeField] private Comparison m_CheckToPerform    = Comparison.EqualTo;
        [SerializeField] private BaseTrigger m_NextIfPass       = null;
        [SerializeField] private BaseTrigger m_NextIfFail       = null;
        [SerializeField] private string m_Key				    = string.Empty;		
        
        public enum Comparison
        {
            EqualTo,
            NotEqualTo,
            GreaterThan,
            LessThan
        }
		
		public override void Activate()
		{
			bool success = CheckCondition(m_Key, m_CheckToPerform, m_CheckValue);
			
			// If the chosen branch has no trigger, this trigger finishes right away.
			BaseTrigger trigger = success ? m_NextIfPass : m_NextIfFail;
			if (trigger != null)
			{
				// Hooking Finish to the branch's OnFinish makes this trigger end only after the
				// branch ends.
				trigger.OnFinish += Finish;
				trigger.Activate();
			}
			
			else
			{
				Finish();
			}
		}

        public static bool CheckCondition(string key, Comparison checkType, int checkValue)
        {
            bool success = false;
			// Reading a missing key would store the default in the decisions, so it fails unread.
			if (!GlobalVariableManager.decisions.HasIntKey(key))
				return false;
			// Each case reads the value with Int32.MinValue as the fallback; for example, stored 5
			// and check 3 with GreaterThan gives 5 > 3, which is true.
			switch (checkType)
			{
				case Comparison.EqualTo:
					success = GlobalVariableManager.decisions.GetInt(key, System.Int32.MinValue) == checkValue;
					break;
				
				case Comparison.NotEqualTo:
					success = !(GlobalVariableManager.decisions.GetInt(key, System.Int32.MinValue) == checkValue);
					break;
					
				case Comparison.GreaterThan:
                    success = GlobalVariableManager.decisions.GetInt(key, System.Int32.MinValue) > checkValue;
					break;
					
				case Comparison.LessThan:
					success = GlobalVariableManager.decisions.GetInt(key, System.Int32.MinValue) < checkValue;
					break;				
			}
			// A stored value of exactly Int32.MinValue is treated as unset, so every comparison
			// fails for it, including NotEqualTo.
			success &= (GlobalVariableManager.decisions.GetInt(key, System.Int32.MinValue) != System.Int32.MinValue);
            return success;
        }
	}  
}
