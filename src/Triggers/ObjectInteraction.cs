/*
 * A checkpoint trigger that registers an interaction callback on an interactable object. When that
 * callback fires, it switches off every interactable object's interactions and meets its
 * condition. CompleteCondition switches them back on, raises OnCompleteCondition once and clears
 * its subscribers, and also raises OnFinish when m_HoldForDuration is set. Disable removes the
 * callback and, when the trigger is repeatable, subscribes ResetObject so that completion adds the
 * callback again. BlockInteraction turns repeating off for good. Saving records whether the
 * indicator icon is showing, and loading restores it only for an activated trigger.
 */
using System.Xml.Linq;
using UnityEngine;

namespace Echoes.Triggers
{
    /// <summary>
    /// Hold the scene before triggering an action and the continue after the finishing trigger
    /// </summary>
    public class ObjectInteraction : CheckpointTrigger
    {
        #region Constants
        const string _Icon = "IconVisible";
        #endregion
        #region Inspector_Variables
        [SerializeField] InteractableObject m_InteractableObject;
        [SerializeField] bool m_Repeatable;
        [SerializeField] BaseTrigger m_CompletionSequence;
        #endregion
        #region Properties
        protected override BaseTrigger onCompletionSequence
        {
            get { return m_CompletionSequence; }
        }
        #endregion
        #region Methods
        public override void Activate()
        {
            m_Activated = true;
            m_InteractableObject.AddInteraction(StartInteraction);
            Finish();
        }
        public void BlockInteraction()
        {
            m_Repeatable = false;
            Disable();
            // Disable runs with repeating already off, so it adds no ResetObject; this removal
            // drops one added by an earlier Disable.
            OnCompleteCondition -= ResetObject;
        }
        public override void Disable()
        {
            m_InteractableObject.RemoveInteraction(StartInteraction);
            if (m_Repeatable)
                OnCompleteCondition += ResetObject;
        }
        void ResetObject()
        {
            m_InteractableObject.AddInteraction(StartInteraction);
        }
        void StartInteraction()
        {
            InteractableObject.ToggleAllInteractions(false);
            MeetCondition();
        }
        protected override void CompleteCondition()
        {
            // A repeatable interaction stays activated after completion; a one-off interaction
            // becomes inactive.
            m_Activated = m_Repeatable;
            m_Complete = true;
            InteractableObject.ToggleAllInteractions(true);
            if (OnCompleteCondition != null)
            {
                OnCompleteCondition();
                // Subscribers are cleared after the call, so ResetObject runs at most once per
                // Disable.
                OnCompleteCondition = null;
            }
            // OnFinish is raised on completion only when the trigger holds, and its subscribers
            // are then cleared.
            if (m_HoldForDuration && OnFinish != null)
            {
                OnFinish();
                OnFinish = null;
            }
        }
        public override XElement SaveStateToXML()
        {
            XElement element = base.SaveStateToXML();
            if (m_Activated && m_InteractableObject.indicatorVisible)
            {
                // The attribute is written only when the trigger is activated and the indicator is
                // showing; without it, loading hides the indicator.
                element.SetAttributeValue(_Icon, true.ToString());
            }
            return element;
        }
        public override void SetStateOnLoad(XElement loadData)
        {
            // Missing load data leaves both the base state and the indicator unchanged.
            if (loadData == null || loadData.Value == null) return;

            base.SetStateOnLoad(loadData);
            if (m_Activated && loadData.Attribute(_Icon) != null)
                m_InteractableObject.SetIndicatorState(true);
            else
                m_InteractableObject.SetIndicatorState(false);
        }
        #endregion
    }
}
