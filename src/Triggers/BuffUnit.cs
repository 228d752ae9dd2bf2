/*
 * Changes the stats of each unit found on the tiles of a rectangular area, either setting HP,
 * guard, willpower and attack to fixed values or adding deltas to them. Each stat array is indexed
 * by the saved difficulty, clamped to its last entry, so one array can hold values per difficulty.
 */
using Echoes.GameManagement;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class BuffUnit : BaseTrigger
    {
        [SerializeField]
        private int m_ExtraActions;
        [SerializeField]
        private bool m_SetInsteadOfChange;
        [SerializeField]
        private int[] m_AttackDelta = new int[0];
        [SerializeField]
        private int[] m_GuardDelta = new int[0];
        [SerializeField]
        private int[] m_HPDelta = new int[0];
        [SerializeField]
        private int[] m_WillDelta = new int[0];
        [SerializeField]
        private IntRect m_BuffArea = new IntRect(0, 0, 0, 0);

        public override void Activate()
        {
            for (int index = 0; index < m_BuffArea.tiles.Count; ++index)
            {
                UnitManager buffUnit = Grid.instance.GetUnit(m_BuffArea.tiles[index]);

                // Tiles with no unit are skipped.
                if (buffUnit)
                {
                    if (m_SetInsteadOfChange)
                    {
                        // In set mode an empty array keeps the unit's current value. Index
                        // example: with m_HPDelta {10, 20, 30} and difficulty 4, Min(4, 2) picks
                        // 30.
                        buffUnit.stats.SetStats(m_HPDelta.Length > 0 ? m_HPDelta[Mathf.Min(SaveGameManager.difficulty, m_HPDelta.Length - 1)] : buffUnit.stats.currentHP,
                                                m_GuardDelta.Length > 0 ? m_GuardDelta[Mathf.Min(SaveGameManager.difficulty, m_GuardDelta.Length - 1)] : buffUnit.stats.currentGuard,
                                                m_WillDelta.Length > 0 ? m_WillDelta[Mathf.Min(SaveGameManager.difficulty, m_WillDelta.Length - 1)] : buffUnit.stats.willpower,
                                                false);
                        // Attack is set indirectly by buffing the gap to the base attack. For
                        // example, a chosen 7 against a base of 5 buffs by 2.
                        buffUnit.stats.BuffAttack(m_AttackDelta.Length > 0 ? m_AttackDelta[Mathf.Min(SaveGameManager.difficulty, m_AttackDelta.Length - 1)] - buffUnit.stats.baseAttack : 0);
                        // Set mode passes one more than m_ExtraActions, while change mode below
                        // passes m_ExtraActions itself.
                        buffUnit.turn.ChangeBaseActions(m_ExtraActions + 1);
                    }
                    else
                    {
                        // In change mode an empty array adds 0, which leaves that stat as it is.
                        buffUnit.stats.BuffAttack(m_AttackDelta.Length > 0 ? m_AttackDelta[Mathf.Min(SaveGameManager.difficulty, m_AttackDelta.Length - 1)] : 0);
                        buffUnit.stats.BuffGuard(m_GuardDelta.Length > 0 ? m_GuardDelta[Mathf.Min(SaveGameManager.difficulty, m_GuardDelta.Length - 1)] : 0);
                        buffUnit.stats.BuffHealth(m_HPDelta.Length > 0 ? m_HPDelta[Mathf.Min(SaveGameManager.difficulty, m_HPDelta.Length - 1)] : 0);
                        buffUnit.stats.BuffWillpower(m_WillDelta.Length > 0 ? m_WillDelta[Mathf.Min(SaveGameManager.difficulty, m_WillDelta.Length - 1)] : 0);
                        buffUnit.turn.ChangeBaseActions(m_ExtraActions);
                    }
                }
            }

            Finish();
        }
    }
}
