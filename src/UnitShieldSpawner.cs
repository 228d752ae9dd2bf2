/*
 * Creates one shield prefab instance under this object for each unit added to combat, binding it
 * through SetUnit, and destroys them all when combat resets.
 */
using UnityEngine;
using Echoes.Units;

namespace Echoes
{
	public class UnitShieldSpawner : MonoBehaviour
	{
		[SerializeField]
		private GameObject m_Prefab = null;

		private void Awake()
		{
			UnitManager.OnAddUnitToCombat += CreateStatTracker;
			CombatManager.instance.OnResetCombat += Reset;
		}

		private void CreateStatTracker(UnitManager unit)
		{
			GameObject unitStatsObj = Instantiate(m_Prefab);
			UnitShieldManager shields = unitStatsObj.GetComponent<UnitShieldManager>();
			shields.SetUnit(unit, transform);
		}

		private void Reset()
		{
			// Destroy is deferred to the end of the frame, so looping over the children while
			// destroying them is not disturbed.
			foreach (Transform child in transform)
			{
				Destroy(child.gameObject);
			}
		}

		private void OnDestroy()
		{
			UnitManager.OnAddUnitToCombat -= CreateStatTracker;
			if (CombatManager.instance)
			{
				CombatManager.instance.OnResetCombat -= Reset;
			}
		}
	}
}
