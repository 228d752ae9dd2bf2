using UnityEngine;
using Echoes.Units;

namespace Echoes
{
	// A class that attaches itself somewhere on the grid to follow the actions of a unit
	public class UnitTracker : MonoBehaviour
	{
		/// <summary>
		/// Set once; the setter ignores later assignments while a unit is already tracked.
		/// </summary>
		protected UnitManager m_Unit;												// The unit being tracked

		// Just an interface to set the unit being tracked
		public UnitManager unit
		{
			set
			{
				// Assigning null does nothing, and a tracked unit cannot be swapped for another
				// through this setter.
				if(m_Unit == null)
					m_Unit = value;
			}
		}

		// On enable, so that this takes the base unit's position without lag
		void OnEnable()
		{
			if(m_Unit == null)
				return;
			// Without this the object would stay at its old position for one frame until Update
			// runs.
			if(m_Unit.transform != null)
				transform.position = AdjustPosition(m_Unit.transform.position);
		}

		// Update is called once per frame
		void Update()
		{
			// If the unit doesn't exist, just return without moving
			if(m_Unit == null)
				return;
			// If the unit is dead, then get rid of the attached object
			if(m_Unit.combat.dead)
			{
				// The tracker destroys itself when its unit dies, so it never outlives the unit in
				// combat.
				Destroy(gameObject);
				return;
			}
			// Sub updates are for derived classes to do some housework before the transform changes
			SubUpdate();
			// Derived classes can change the followed position through AdjustPosition without
			// overriding Update.
			transform.position = AdjustPosition(m_Unit.transform.position);
		}
		
		// Used by derived classes to perform a task while maintaining the tracking functionality
		protected virtual void SubUpdate() { return; }

		// This is called after SubUpdate and before setting the new transform position to change it, in case of an offscreen unit
		protected virtual Vector3 AdjustPosition(Vector3 v) { return v; }
	}
}
