/*
 * Applies fixed stat changes at Start to each unit set in the inspector: health, guard and guard
 * boost, attack, current and max willpower, and base action count.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Echoes.Units
{
    public class UnitBuff : MonoBehaviour
    {
        [SerializeField]
        int m_HealthChange;
        [SerializeField]
        int m_GuardChange;
        [SerializeField]
        int m_GuardBoostChange;
        [SerializeField]
        int m_AttackChange;
        [SerializeField]
        int m_MaxWillpowerChange;
        [SerializeField]
        int m_CurrentWillpowerChange;
        [SerializeField]
        int m_ExtraActions;

        [SerializeField]
        List<UnitManager> m_Units = new List<UnitManager>();

        // Use this for initialization
        void Start()
        {
            // The same changes are applied to every listed unit, once when this component starts;
            // an empty list changes nothing.
            for (var a = 0; a < m_Units.Count; ++a)
            {
                m_Units[a].stats.BuffHealth(m_HealthChange);
                m_Units[a].stats.BuffGuard(m_GuardChange, m_GuardBoostChange);
                m_Units[a].stats.BuffAttack(m_AttackChange);
                m_Units[a].stats.BuffWillpower(m_CurrentWillpowerChange, m_MaxWillpowerChange);
                m_Units[a].turn.ChangeBaseActions(m_ExtraActions);
            }
        }
    }
}
