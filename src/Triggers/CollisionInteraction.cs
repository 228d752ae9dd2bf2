/*
 * A checkpoint trigger that, once activated, listens to Tahira.instance's OnEnter event and meets
 * its condition when the entered collider is the configured one. Activate finishes at once while
 * the listener stays attached. Disable removes the listener and, when repeatable, subscribes Reset
 * to OnCompleteCondition so that completion attaches the check again.
 */
using UnityEngine;
using Echoes.Units;

namespace Echoes.Triggers {
    public class CollisionInteraction : CheckpointTrigger {
        #region Inspector_Variables
        [SerializeField] BaseTrigger m_CompletionSequence;
        [SerializeField] Collider2D m_Collider;
        [SerializeField] bool m_Repeatable;
        #endregion
        #region Properties
        protected override BaseTrigger onCompletionSequence {
            get { return m_CompletionSequence; }
        }
        #endregion
        #region Methods
        public override void Activate() {
            m_Activated = true;
            Tahira.instance.OnEnter += CheckCollision;
            Finish();
        }

private void CheckCollision(Collider2D c) {
            if (c == m_Collider)
                MeetCondition();
        }

public override void Disable() {
            Tahira.instance.OnEnter -= CheckCollision;
            // Removing before adding keeps Reset from being subscribed twice over repeated Disable
            // calls.
            OnCompleteCondition -= Reset;
            if (m_Repeatable)
                OnCompleteCondition += Reset;
        }

private void Reset() {
            Tahira.instance.OnEnter += CheckCollision;
        }
        #endregion
    }
}
