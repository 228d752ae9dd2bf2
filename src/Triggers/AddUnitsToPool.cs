/*
 * Collects units once in Awake, from the explicit list and from each parent transform's children
 * that carry a UnitManager. On activation it adds each collected unit to the unit pool manager,
 * then finishes.
 */
using System.Collections.Generic;

namespace Echoes.Triggers
{
    public class AddUnitsToPool : BaseTrigger
    {
        [UnityEngine.SerializeField]
        private Units.UnitManager[] m_UnitsToAdd = new Units.UnitManager[0];
        [UnityEngine.SerializeField]
        private UnityEngine.Transform[] m_Parents = new UnityEngine.Transform[0];

        private List<Units.UnitManager> m_Units = new List<Units.UnitManager>();

        private void Awake()
        {
            m_Units.AddRange(m_UnitsToAdd);

            for (int pIndex = 0; pIndex < m_Parents.Length; ++pIndex)
            {
                // Iterating a Transform visits only its direct children, so grandchildren are not
                // searched. A unit that is listed explicitly and is also parented here appears
                // twice in the list.
                foreach (UnityEngine.Transform child in m_Parents[pIndex])
                {
                    Units.UnitManager unit = child.GetComponent<Units.UnitManager>();

                    if (unit)
                    {
                        m_Units.Add(unit);
                    }
                }
            }
        }

        public override void Activate()
        {
            for (int uIndex = 0; uIndex < m_Units.Count; ++uIndex)
            {
                UnitPoolManager.instance.AddUnit(m_Units[uIndex]);
            }

            Finish();
        }
    }
}
