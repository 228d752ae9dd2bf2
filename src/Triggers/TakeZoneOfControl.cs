/*
 * A checkpoint condition tied to a control zone being held by a chosen faction. It fires once, or,
 * when repeatable, each time the zone changes to that faction, staying subscribed through combat
 * resets. The completion sequence depends on which faction holds the zone when the condition
 * completes. A repeatable trigger saves the zone's faction, so a load restores it.
 */
using System.Xml.Linq;

namespace Echoes.Triggers
{
    public class TakeZoneOfControl : CheckpointTrigger
    {
        private const string _ControlState = "Control";

        [UnityEngine.SerializeField]
        private BaseTrigger m_PlayerTakesSequence;
        [UnityEngine.SerializeField]
        private BaseTrigger m_EnemyTakesSequence;
        [UnityEngine.SerializeField]
        private ControlZone m_ControlZone;
        [UnityEngine.SerializeField]
        private CombatManager.Faction m_TriggerFaction;
        [UnityEngine.SerializeField]
        private bool m_Repeatable;

        protected override BaseTrigger onCompletionSequence
        {
            get
            {
                // Player control picks the player sequence; any other faction picks the enemy one.
                return m_ControlZone.faction == CombatManager.Faction.Player ? m_PlayerTakesSequence : m_EnemyTakesSequence;
            }
        }

        public override bool complete
        {
            get
            {
                // A repeatable trigger is complete whenever the zone is held by the trigger
                // faction. Otherwise, it is complete once m_Complete is set.
                return m_Repeatable && m_ControlZone.faction == m_TriggerFaction || !m_Repeatable && m_Complete;
            }
        }

        public override void Activate()
        {
            // If the zone is already held at activation, the condition is met at once and no
            // listener is added.
            if (m_ControlZone.faction == m_TriggerFaction)
            {
                Finish();
                MeetCondition();
                return;
            }

            m_Activated = true;
            m_ControlZone.OnFactionChange += SwitchControl;
            CombatManager.instance.OnResetCombat += Disable;
            Finish();
        }

        private void SwitchControl()
        {
            if (m_ControlZone.faction == m_TriggerFaction)
            {
                MeetCondition();
            }
        }

        public override void Disable()
        {
            // Repeatable triggers ignore Disable and keep listening after a combat reset.
            if (!m_Repeatable)
            {
                m_Activated = false;
                m_ControlZone.OnFactionChange -= SwitchControl;
                CombatManager.instance.OnResetCombat -= Disable;
            }
        }

        protected override void CompleteCondition()
        {
            if (!m_Repeatable)
            {
                m_Activated = false;
                m_Complete = true;
            }

            // Completion listeners run once and are then cleared, so a repeatable trigger notifies
            // only the listeners attached since its last completion.
            if (OnCompleteCondition != null && complete)
            {
                OnCompleteCondition();
                OnCompleteCondition = null;
            }

            // Only a non-repeatable trigger that holds for its duration reports its finish here.
            if (!m_Repeatable && m_HoldForDuration && OnFinish != null)
            {
                OnFinish();
                OnFinish = null;
            }
        }

        public override XElement SaveStateToXML()
        {
            var xml = base.SaveStateToXML();

            if (m_Activated && m_Repeatable)
            {
                xml.SetAttributeValue(_ControlState, ((int)m_ControlZone.faction).ToString());
            }

            return xml;
        }

        public override void SetStateOnLoad(XElement loadData)
        {
            if (loadData == null || loadData.Value == null)
            {
                return;
            }

            base.SetStateOnLoad(loadData);
            
            int factionValue;

            // IsDefined rejects saved numbers that are not a Faction value.
            if (m_Activated && m_Repeatable && loadData.Attribute(_ControlState) != null &&
                int.TryParse(loadData.Attribute(_ControlState).Value, out factionValue) && System.Enum.IsDefined(typeof(CombatManager.Faction), factionValue))
            {
                // Detaching around the restore stops the loaded faction change from counting as a
                // capture.
                m_ControlZone.OnFactionChange -= SwitchControl;
                m_ControlZone.ChangeControllingFaction((CombatManager.Faction)factionValue);
                m_ControlZone.OnFactionChange += SwitchControl;
            }
        }
    }
}
