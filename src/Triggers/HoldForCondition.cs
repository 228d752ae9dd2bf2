/*
 * A checkpoint trigger that, once activated, listens for boolean decisions being set and meets its
 * condition when the configured name is set to the configured state, which is true by default.
 * Activate finishes at once, so the hold lasts until that decision is set; Disable unsubscribes.
 */
using UnityEngine;

namespace Echoes.Triggers {
    public class HoldForCondition : CheckpointTrigger {
        #region Inspector_Variables
        [SerializeField] BaseTrigger m_CompletionSequence;
        [SerializeField] string m_Condition = string.Empty;
        [SerializeField] bool m_HoldState = true;
        #endregion
        #region Properties
        protected override BaseTrigger onCompletionSequence {
            get { return m_CompletionSequence; }
        }
        #endregion
        #region Methods
        public override void Activate() {
            m_Activated = true;
            GameManagement.GlobalVariableManager.decisions.OnSetBool += CheckCondition;
            Finish();
        }
        void CheckCondition(string cond, bool state) {
            // Both the name and the value must match; setting the name to the other value does
            // nothing.
            if (cond == m_Condition && state == m_HoldState)
                MeetCondition();
        }
        public override void Disable() {
            GameManagement.GlobalVariableManager.decisions.OnSetBool -= CheckCondition;
        }
        #endregion
    }
}
