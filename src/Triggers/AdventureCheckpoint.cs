/*
 * Runs a checkpoint's triggers as a queue. m_Triggers is filled from the inspector list, and
 * FireTrigger takes the front entry, chains itself to that trigger's OnFinish, and calls Exit once
 * the queue is empty. A fresh start, or a resume without save data, first runs an optional setup
 * or resume trigger, and that trigger's finish marks the checkpoint active and starts the queue.
 * ResumeFromSave rebuilds the player position, the current trigger and the pending queue from XML,
 * then reapplies each trigger's saved state. SerializeState writes the same layout back out.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Xml.Linq;
using Echoes.Units;

namespace Echoes.Triggers
{
	public class AdventureCheckpoint : Checkpoint
	{
		/// <summary>
		/// The trigger FireTrigger most recently started, or the one restored from save; its index
		/// is written as ActiveTrigger.
		/// </summary>
		private CheckpointTrigger m_CurrentTrigger = null;

		[SerializeField] private List<CheckpointTrigger> m_AllTriggers = new List<CheckpointTrigger>();

		/// <summary>
		/// Triggers not yet started, in run order; FireTrigger removes from the front, so this list
		/// shrinks as the checkpoint progresses.
		/// </summary>
		private List<CheckpointTrigger> m_Triggers = new List<CheckpointTrigger>();

		private const string _Index			= "Index";
		private const string _SetupData		= "SetupData";
		private const string _X				= "X";
		private const string _Y				= "Y";
		private const string _Trigger		= "Trigger";
		private const string _ActiveTrigger	= "ActiveTrigger";
		private const string _InactiveTrigger = "InactiveTrigger";

		public override void Activate()
		{
			// Queue order follows m_AllTriggers. ValidateSetup is subscribed before FireTrigger so
			// the checkpoint is already active when the first trigger's UpdateSaveState runs.
			m_Triggers.AddRange (m_AllTriggers);

			if (m_SetupTrigger)
			{
				m_SetupTrigger.OnFinish += ValidateSetup;
				m_SetupTrigger.OnFinish += FireTrigger;
				m_SetupTrigger.Activate ();
			}
			else
			{
				ValidateSetup ();
				FireTrigger ();
			}
		}

		public override void ResumeWithoutSave()
		{
			m_Triggers.AddRange (m_AllTriggers);

			if (m_ResumeWithoutSaveData)
			{
				m_ResumeWithoutSaveData.OnFinish += ValidateSetup;
				m_ResumeWithoutSaveData.OnFinish += FireTrigger;
				m_ResumeWithoutSaveData.Activate ();
			}
			else if (m_ResumeTrigger)
			{
				m_ResumeTrigger.OnFinish += ValidateSetup;
				m_ResumeTrigger.OnFinish += FireTrigger;
				m_ResumeTrigger.Activate ();
			}
			else
			{
				ValidateSetup ();
				FireTrigger ();
			}
		}

		public override void ResumeFromSave (XElement saveData)
		{
			// Only the first SetupData element is read, because the loop breaks after one pass.
			// Position and the current trigger are restored only when X, Y and ActiveTrigger all
			// parse.
			var setups = from el in saveData.Descendants() where el.Name == _SetupData select el;
			foreach (XElement setup in setups)
			{
				float x, y;
				int index;

				if (setup.Attribute (_X) != null && float.TryParse (setup.Attribute (_X).Value, out x) &&
					setup.Attribute (_Y) != null && float.TryParse (setup.Attribute (_Y).Value, out y) &&
					setup.Attribute (_ActiveTrigger) != null && int.TryParse (setup.Attribute (_ActiveTrigger).Value, out index))
				{
					// The z coordinate is not saved; it is always set to -3 here.
					Tahira.instance.transform.position = new Vector3 (x, y, -3);

					for (int i = 0; i < m_AllTriggers.Count; i++)
					{
						if (m_AllTriggers [i].index == index)
						{
							m_CurrentTrigger = m_AllTriggers [i];
							// The restored trigger is not activated here; SetStateOnLoad below
							// activates it if its saved Active flag is true, and its finish then
							// resumes the queue.
							m_CurrentTrigger.OnFinish += FireTrigger;
							break;
						}
					}
				}

				break; // We should only have one SetupData in the AdventureCheckpoint.
			}

			// The pending queue is rebuilt from the saved indices in XML order. Indices that match
			// no trigger are dropped.
			var inactive = from el in saveData.Descendants() where el.Name == _InactiveTrigger select el;
			foreach (XElement trigger in inactive)
			{
				int index;
				if (trigger.Attribute (_Index) != null && int.TryParse (trigger.Attribute (_Index).Value, out index))
				{
					for (int i = 0; i < m_AllTriggers.Count; i++)
					{
						if (m_AllTriggers [i].index == index)
						{
							m_Triggers.Add (m_AllTriggers [i]);
							break;
						}
					}
				}
			}

			if (m_ResumeTrigger)
			{
				m_ResumeTrigger.OnFinish += ValidateSetup;
				m_ResumeTrigger.Activate();
			}
			else
			{
				// Without a resume trigger the checkpoint becomes active here, before the saved
				// trigger states below are applied, so saves raised while they load are not
				// suppressed.
				ValidateSetup ();
			}

			var updates = from el in saveData.Descendants() where el.Name == _Trigger select el;
			foreach (XElement trigger in updates)
			{
				int index;
				if (trigger.Attribute (_Index) != null && int.TryParse (trigger.Attribute (_Index).Value, out index))
				{
					for (int i = 0; i < m_AllTriggers.Count; i++)
					{
						if (m_AllTriggers [i].index == index)
						{
							m_AllTriggers [i].SetStateOnLoad (trigger);

							// Only triggers still active after loading get the save hook, so
							// completing them writes a fresh save.
							if (m_AllTriggers[i].active)
							{
								m_AllTriggers [i].OnCompleteCondition += UpdateSaveState;
							}

							break;
						}
					}
				}
			}
		}

		public override XElement SerializeState ()
		{
			// Returns null once inactive. Checkpoint.Exit clears the flag before serializing, so
			// on exit OnSerialize receives null.
			if (!m_IsActiveCheckpoint)
			{
				return null;
			}

			XElement stateData = new XElement (_SuspendedState);

			XElement setupData = new XElement (_SetupData);
			setupData.SetAttributeValue (_X, Tahira.instance.transform.position.x);
			setupData.SetAttributeValue (_Y, Tahira.instance.transform.position.y);
			setupData.SetAttributeValue (_ActiveTrigger, m_CurrentTrigger.index);

			// The pending indices are nested inside SetupData; ResumeFromSave finds them with
			// Descendants.
			for (int i = 0; i < m_Triggers.Count; i++)
			{
				XElement inactiveTrigger = new XElement (_InactiveTrigger);
				inactiveTrigger.SetAttributeValue (_Index, m_Triggers[i].index);
				setupData.Add (inactiveTrigger);
			}
			stateData.Add (setupData);

			// One Trigger element is written per trigger, started or not, each tagged with its
			// index so loading can match it by index.
			for (int i = 0; i < m_AllTriggers.Count; i++)
			{
				XElement checkpointData = m_AllTriggers [i].SaveStateToXML ();
				checkpointData.SetAttributeValue (_Index, m_AllTriggers [i].index);
				stateData.Add (checkpointData);
			}

			return stateData;
		}

		/// <summary>
		/// Example: with a queue of [A, B], A is started and the queue becomes [B]. A's finish
		/// starts B, and B's finish finds the queue empty and calls Exit.
		/// </summary>
		private void FireTrigger()
		{
			if (m_Triggers.Count > 0)
			{
				m_CurrentTrigger = m_Triggers[0];
				m_Triggers.RemoveAt (0);

				m_CurrentTrigger.OnFinish += FireTrigger;
				m_CurrentTrigger.OnCompleteCondition += UpdateSaveState;

				m_CurrentTrigger.Activate ();

				// Saved after removal and activation, so the save lists the new current trigger
				// only as ActiveTrigger and not as pending.
				UpdateSaveState ();
			}
			else
			{
				Exit ();
			}
		}

		public override void Exit ()
		{
			// Triggers still listening are disabled before the base exit serializes and runs the
			// exit trigger.
			for (int i = 0; i < m_AllTriggers.Count; i++)
			{
				if (m_AllTriggers [i].active)
				{
					m_AllTriggers [i].Disable ();
				}
			}

			base.Exit ();
		}
	}
}
