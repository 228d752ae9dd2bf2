using System;
using System.Collections.Generic;
using UnityEngine;
using Echoes.Units;

namespace Echoes.AnimationManagers
{
	/// <summary>
	/// Stands in for animation events on a unit: each callback runs after a number of animation
	/// frames at 24 per second, counted at the unit's current speed and held while its animator
	/// is disabled. Callbacks due on the same frame run in the order they were added.
	/// </summary>
	public class AnimationEventManager : MonoBehaviour
	{
		const float _Framerate = 24f;

		class PendingEvent
		{
			public Action callback;
			public float time;
		}

		UnitManager m_Unit;
		UnitManager unit { get { return m_Unit ?? (m_Unit = GetComponent<UnitManager>()); } }

		List<PendingEvent> m_Events = new List<PendingEvent>();

		public void AddEvent(Action callback, int frames)
		{
			m_Events.Add(new PendingEvent { callback = callback, time = frames / _Framerate });
		}

		/// <summary>
		/// Drops every pending event, for a unit forced back to idle or reset.
		/// </summary>
		public void ClearEvents()
		{
			m_Events.Clear();
		}

		void Update()
		{
			float delta = unit.animator.isActiveAndEnabled ? Time.deltaTime * unit.currentSpeed : 0f;
			for (int i = 0; i < m_Events.Count; i++)
			{
				m_Events[i].time -= delta;
			}
			// A callback may add events or clear the list, so the list is read afresh each step.
			for (int i = 0; i < m_Events.Count;)
			{
				if (m_Events[i].time <= 0)
				{
					Action callback = m_Events[i].callback;
					m_Events.RemoveAt(i);
					callback();
				}
				else
				{
					i++;
				}
			}
		}
	}
}
