using UnityEngine;
using System.Collections.Generic;
using Echoes.Units;
using Echoes.Stealth;

namespace Echoes
{
	/// <summary>
	/// Event manager for the combat scene that records events.
	/// </summary>
	public class CombatEventManager : MonoBehaviour 
	{
		/// <summary>
		/// The stored static reference to the instance of CombatEventManager.
		/// </summary>
		static CombatEventManager _Instance = null;
		/// <summary>
		/// The public static access point to the instance of CombatEventManager.
		/// </summary>
		public static CombatEventManager instance {
			get {
				// Lazily found in the scene and cached until OnDestroy.
				return _Instance ?? (_Instance = FindObjectOfType<CombatEventManager>());
			}
		}
		/// <summary>
		/// Returns if a unit is in combat or not.
		/// </summary>
		public static bool IsUnitInCombat(UnitManager unit) 
		{
			// The implicit Unity bool check makes this false when no manager exists.
			return instance && instance.m_UnitsInCombat.Contains(unit);
		}
		/// <summary>
		/// Returns if someone is in combat or not.
		/// </summary>
		public static bool combatInProgress {
			get { return instance && instance.m_UnitsInCombat.Count > 0; }
		}
		/// <summary>
		/// Returns if we're in a denial combat or not.
		/// </summary>
		public static bool denialInProgress {
			get { return instance && instance.m_DenyInProgress; }
		}
		/// <summary>
		/// Returns if we're in a counter attack or not.
		/// </summary>
		public static bool counterInProgress {
			get { return instance && instance.m_CounterInProgress; }
		}

		/// <summary>
		/// Whether denial is in progress.
		/// </summary>
		bool m_DenyInProgress;
		/// <summary>
		/// Whether a counter attack is in progress.
		/// </summary>
		bool m_CounterInProgress;

		/// <summary>
		/// All units that are currently in combat.
		/// </summary>
		List<UnitManager> m_UnitsInCombat = new List<UnitManager>();
		/// <summary>
		/// Here for future handle multiple deniers.
		/// </summary>
		Stack<UnitManager> m_DeniersReady = new Stack<UnitManager>();

		/// <summary>
		/// Keeps a single instance; duplicates remove only this component.
		/// </summary>
		void Awake()
		{
			if (_Instance == null)
				_Instance = this;
			else if (_Instance != this) {
				Destroy(this);
				return;
			}

			// This needs CombatManager and StealthManager to exist when this object awakes.
			CombatManager.instance.OnResetCombat += Reset;
			StealthManager.instance.OnStealthStart += ClearUnits;
		}

		void OnDestroy()
		{
			_Instance = null;
		}

		/// <summary>
		/// Clear all units in combat.
		/// </summary>
		void ClearUnits()
		{
			// Entering stealth empties only the combatant list; the denial and counter state stay
			// as they are.
			m_UnitsInCombat.Clear();
		}

		/// <summary>
		/// Reset everything in the manager.
		/// </summary>
		void Reset()
		{
			m_UnitsInCombat.Clear();
			m_DeniersReady.Clear();

			m_DenyInProgress = false;
			m_CounterInProgress = false;
		}

		/// <summary>
		/// Adds a unit to the list of combatants and returns false if already in combat.
		/// </summary>
		public bool AddUnit(UnitManager unit)
		{
			if (!m_UnitsInCombat.Contains(unit)) {
				m_UnitsInCombat.Add(unit);
				return true;
			}
			else {
				return false;
			}
		}

		/// <summary>
		/// Removes units and returns if successful or not.
		/// </summary>
		public bool RemoveUnit(UnitManager unit)
		{
			return m_UnitsInCombat.Remove(unit);
		}

		/// <summary>
		/// Toggles the state of counter attacks.
		/// </summary>
		public void ToggleCounterAttackState(bool state)
		{
			m_CounterInProgress = state;
		}

		/// <summary>
		/// Toggles the state of denial attacks.
		/// </summary>
		public void ToggleDenialAttackState(bool state)
		{
			m_DenyInProgress = state;
		}

		/// <summary>
		/// Adds a denier to list of those ready to make attacks.
		/// </summary>
		public void AddDenier(UnitManager newDenier)
		{
			// Duplicates are skipped so a unit cannot be queued to deny twice.
			if (!m_DeniersReady.Contains(newDenier)) {
				m_DeniersReady.Push(newDenier);
			}
		}

		/// <summary>
		/// Returns the next ready denier to make attack in line, or null if none are available.
		/// </summary>
		public UnitManager GetDenier()
		{
			if (m_DeniersReady.Count > 0) {
				// A stack, so the most recently added denier attacks first.
				return m_DeniersReady.Pop();
			}

			return null;
		}

		/// <summary>
		/// Used to stop further stage denial.
		/// </summary>
		public void ClearDenial()
		{
			// Also drops any queued deniers so no further denial attacks follow.
			m_DenyInProgress = false;
			m_DeniersReady.Clear();
		}
	}
}
