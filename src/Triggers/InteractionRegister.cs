/*
 * A checkpoint trigger that meets its condition once every listed object interaction has reported
 * completion. Activate subscribes each entry to its interaction's completion event and then calls
 * Finish straight away. Each completion marks its entry and rechecks the whole set, and
 * MeetCondition runs once no entry is left unmarked. While the trigger is activated, completed
 * entries are written to save XML as index-named child elements and restored from it.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Echoes.Triggers
{
    public class InteractionRegister : CheckpointTrigger
    {
        [SerializeField]
        private BaseTrigger m_CompletionSequence;
        [SerializeField]
        private InteractionStructure[] m_Interactions = new InteractionStructure[0];

        [Serializable]
        private class InteractionStructure
        {
            [SerializeField]
            private ObjectInteraction m_Interaction;
            /// <summary>
            /// Not serialized with the component; after loading, it is restored from save data
            /// through the interacted setter.
            /// </summary>
            private bool m_Interacted = false;
            private InteractionRegister m_Register;

            public bool interacted
            {
                get { return m_Interacted; }
                set { m_Interacted = value; }
            }

            public void Setup(InteractionRegister register)
            {
                m_Register = register;
                // Subscribing here means each entry records only completions that happen after the
                // register is activated.
                m_Interaction.OnCompleteCondition += RecordInteraction;
            }

            private void RecordInteraction()
            {
                m_Interacted = true;
                m_Register.CheckAllInteractions();
            }

            public void Disable()
            {
                m_Interaction.OnCompleteCondition -= RecordInteraction;
            }
        }

        protected override BaseTrigger onCompletionSequence
        {
            get { return m_CompletionSequence; }
        }

        /// <summary>
        /// Returns at the first unmarked entry, so MeetCondition runs only on the completion that
        /// marks the last one; with an empty array no event is subscribed and this never runs.
        /// </summary>
        private void CheckAllInteractions()
        {
            for (int i = 0; i < m_Interactions.Length; ++i)
            {
                if (!m_Interactions[i].interacted)
                    return;
            }

            MeetCondition();
        }

        public override void Disable()
        {
            // Unsubscribes every entry, so later completions are no longer recorded.
            for (int i = 0; i < m_Interactions.Length; ++i)
                m_Interactions[i].Disable();
        }

        public override void Activate()
        {
            for (int i = 0; i < m_Interactions.Length; ++i)
                m_Interactions[i].Setup(this);

            Finish();
        }

        public override XElement SaveStateToXML()
        {
            XElement parent = base.SaveStateToXML();

            // A trigger that was never activated writes nothing beyond the base state.
            if (m_Activated)
            {
                for (int i = 0; i < m_Interactions.Length; ++i)
                {
                    if (m_Interactions[i].interacted)
                    {
                        // Each completed interaction is saved as a child element named
                        // "Interaction" plus its array index, so reordering m_Interactions breaks
                        // old saves.
                        XElement interaction = new XElement("Interaction" + i);
                        parent.Add(interaction);
                    }
                }
            }

            return parent;
        }

        public override void SetStateOnLoad(XElement loadData)
        {
            base.SetStateOnLoad(loadData);

            if (!m_Activated)
                return;
            for (int i = 0; i < m_Interactions.Length; ++i)
            {
                // Looks among all descendants for the element named after each index. Restoring
                // the flags does not call CheckAllInteractions, so loading does not by itself meet
                // the condition.
                if (loadData.Descendants().Where(el => el.Name == "Interaction" + i).Count() > 0)
                    m_Interactions[i].interacted = true;
            }
        }
    }
}
