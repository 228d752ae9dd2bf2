/*
 * Counts ends of turn for one unit class and, on a regular schedule after a start turn, runs a
 * repeat sequence. Once an end turn has passed, it meets the checkpoint condition instead. While a
 * sequence runs, it can add itself to a shared hold list passed with the turn-end event, and it
 * removes itself when that sequence finishes or the condition completes. The counter is saved and
 * restored with the checkpoint.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class SequenceAtInterval : CheckpointTrigger
    {
        private const string _TurnCounter = "TurnCounter";
        [SerializeField]
        private UnitStats.Class m_SequenceTurn;
        [SerializeField]
        private BaseTrigger m_RepeatSequence;
        [SerializeField]
        private BaseTrigger m_CompletionSequence;
        [SerializeField]
        private int m_StartTurn;
        [SerializeField]
        private int m_Interval = 1;
        /// <summary>
        /// -1, or any negative value, means the sequence never ends.
        /// </summary>
        [SerializeField]
        private int m_EndTurn = -1;
        private int m_TurnCounter;
        /// <summary>
        /// A hold list borrowed from the current turn-end event; it is null when nothing is held.
        /// </summary>
        private List<object> m_Holds;

        protected override BaseTrigger onCompletionSequence
        {
            get
            {
                // Falls back to the repeat sequence when no completion sequence is set.
                return m_CompletionSequence ?? m_RepeatSequence;
            }
        }

        public override void Activate()
        {
            m_Activated = true;
            CombatManager.instance.OnClassEndTurn += IncrementTurn;
            CombatManager.instance.OnResetCombat += Disable;
            Finish();
        }

        private void IncrementTurn(UnitStats.Class characterClass, List<object> holds)
        {
            if (characterClass != m_SequenceTurn)
            {
                return;
            }

            ++m_TurnCounter;

            // Fires when counter minus start minus 1 is a multiple of the interval, so the
            // interval must be nonzero. Example: start 2 and interval 3 fire at counts 3, 6 and 9.
            if (m_TurnCounter > m_StartTurn && (m_TurnCounter - m_StartTurn - 1) % m_Interval == 0)
            {
                // The end is checked only on firing counts. With end 7 in the example above, count
                // 9 completes instead of repeating.
                if (m_EndTurn >= 0 && m_TurnCounter > m_EndTurn)
                {
                    if (holds != null && onCompletionSequence)
                    {
                        m_Holds = holds;
                        m_Holds.Add(this);
                        OnCompleteCondition += ClearHolds;
                    }

                    MeetCondition();
                }
                else if (m_RepeatSequence != null)
                {
                    if (holds != null)
                    {
                        m_Holds = holds;
                        m_Holds.Add(this);
                        m_RepeatSequence.OnFinish += ClearHolds;
                    }
                    
                    m_RepeatSequence.Activate();
                }
            }
        }

        private void ClearHolds()
        {
            m_Holds.Remove(this);
            m_Holds = null;
        }

        public override void Disable()
        {
            m_Activated = false;
            CombatManager.instance.OnClassEndTurn -= IncrementTurn;
            CombatManager.instance.OnResetCombat -= Disable;
        }

        public override XElement SaveStateToXML()
        {
            var xml = base.SaveStateToXML();

            var turnCount = new XElement(_TurnCounter);
            turnCount.Value = m_TurnCounter.ToString();
            xml.Add(turnCount);

            return xml;
        }

        public override void SetStateOnLoad(XElement loadData)
        {
            base.SetStateOnLoad(loadData);
            
            if (m_Activated)
            {
                int counter;

                // Reads the first TurnCounter element under the load data, and only when the base
                // load has left the trigger activated.
                foreach (var element in loadData.Descendants())
                {
                    if (element.Name == _TurnCounter && int.TryParse(element.Value, out counter))
                    {
                        m_TurnCounter = counter;
                        break;
                    }
                }
            }
        }
    }
}
