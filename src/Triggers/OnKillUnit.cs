/*
 * A checkpoint condition that is met when one particular unit is killed. The unit is either
 * assigned directly or looked up lazily on the grid at a stored position. While active it listens
 * to the static kill event and to the combat reset, which disables it. Its save data records the
 * unit's grid position, so a load can find the unit again before reactivating.
 */
using System.Xml.Linq;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class OnKillUnit : CheckpointTrigger
    {
        /// <summary>
        /// Attribute names for the saved grid coordinates of the unit.
        /// </summary>
        private const string _X = "X";
        private const string _Y = "Y";

        [SerializeField]
        private UnitManager m_Unit;
        [SerializeField]
        private BaseTrigger m_CompletionTrigger;
        [SerializeField]
        private IntVector2 m_UnitPosition;

        private UnitManager unit
        {
            get
            {
                // The lookup happens only while the field is null; once a unit is found, it is
                // cached.
                if (m_Unit == null)
                    m_Unit = Grid.instance.GetUnit(m_UnitPosition);
                return m_Unit;
            }
        }

        public override bool complete
        {
            get
            {
                // Counts as complete if the unit is dead or no longer activated. With no unit at
                // all it is never complete.
                return unit && (unit.combat.dead || !unit.activated);
            }
        }

        protected override BaseTrigger onCompletionSequence
        {
            get
            {
                return m_CompletionTrigger;
            }
        }

        public override void Activate()
        {
            // Without a unit there is nothing to watch, so it finishes without subscribing.
            if (!unit)
            {
                Finish();
                return;
            }

            m_Activated = true;
            UnitCombat.OnKillUnit += CheckDeadUnit;
            CombatManager.instance.OnResetCombat += Disable;
            Finish();
        }

        private void CheckDeadUnit(UnitManager attacker, UnitManager deadUnit)
        {
            // Compares with the cached field, which Activate has already filled through the unit
            // property.
            if (deadUnit == m_Unit)
            {
                MeetCondition();
            }
        }

        public override void Disable()
        {
            m_Activated = false;
            CombatManager.instance.OnResetCombat -= Disable;
            UnitCombat.OnKillUnit -= CheckDeadUnit;
        }

        protected override void CleanupTrigger()
        {
            base.CleanupTrigger();

            UnitCombat.OnKillUnit -= CheckDeadUnit;
            CombatManager.instance.OnResetCombat -= Disable;
        }

        public override void SetStateOnLoad(XElement loadData)
        {
            if (loadData == null || loadData.Value == null)
            {
                return;
            }

            bool activated, completed;

            // Both the active and the complete attributes must be present and parse as booleans;
            // otherwise nothing is restored.
            if (loadData.Attribute(_Active) != null && bool.TryParse(loadData.Attribute(_Active).Value, out activated) &&
                loadData.Attribute(_Complete) != null && bool.TryParse(loadData.Attribute(_Complete).Value, out completed))
            {
                if (activated)
                {
                    int xIndex, yIndex;

                    // The coordinates are optional. When they are absent or unparsable, the
                    // current m_Unit is kept and the unit property handles lookup.
                    if (loadData.Attribute(_X) != null && int.TryParse(loadData.Attribute(_X).Value, out xIndex) &&
                        loadData.Attribute(_Y) != null && int.TryParse(loadData.Attribute(_Y).Value, out yIndex))
                    {
                        m_Unit = Grid.instance.GetUnit(xIndex, yIndex);
                    }

                    Activate();
                }

                if (completed)
                {
                    Skip();
                }
            }
        }

        public override XElement SaveStateToXML()
        {
            var xml = base.SaveStateToXML();

            // The position is written only while the trigger is active and has a unit, matching
            // what the load path reads before calling Activate.
            if (m_Activated && m_Unit)
            {
                xml.SetAttributeValue(_X, m_Unit.movement.position.x.ToString());
                xml.SetAttributeValue(_Y, m_Unit.movement.position.y.ToString());
            }

            return xml;
        }
    }
}
