/*
 * Defines the trigger contract: a trigger does its work in Activate and signals completion through
 * Finish, which invokes the one-shot OnFinish callback and then clears it. Checkpoint adds saving
 * through static OnSerialize and OnHitSavePoint hooks, gated by m_IsActiveCheckpoint;
 * ValidateSetup sets that flag and Exit clears it before running the optional exit trigger.
 * CheckpointTrigger adds a condition lifecycle: MeetCondition disables the trigger, plays an
 * optional completion sequence, and then CompleteCondition marks it complete and raises
 * OnCompleteCondition. m_HoldForDuration chooses whether OnFinish fires from Finish or only at
 * completion.
 */
using UnityEngine;
using System.Collections;
using System.Xml.Linq;


namespace Echoes.Triggers
{
	public abstract class BaseTrigger : MonoBehaviour
	{
		/// <summary>
		/// Callers chain work with += before calling Activate; Finish clears the delegate after
		/// invoking it, so each subscription fires at most once.
		/// </summary>
		public System.Action		OnFinish					= null;

		[SerializeField]
		[HideInInspector]
		private int m_SerializedTriggerIndex					= -1;
		public int triggerIndex
		{
			get { return m_SerializedTriggerIndex; }
			set { m_SerializedTriggerIndex = value; }
		}

		public abstract void Activate();

		/// <summary>
		/// Clears callbacks on every BaseTrigger that FindObjectsOfType returns, which by default
		/// excludes inactive objects.
		/// </summary>
		public static void CleanupAllTriggers()
		{
			BaseTrigger[] allTriggers = FindObjectsOfType<BaseTrigger> ();
			foreach (BaseTrigger trigger in allTriggers)
			{
				trigger.CleanupTrigger ();
			}
		}

		protected virtual void CleanupTrigger()
		{
			OnFinish = null;
		}

		public virtual XElement WriteTriggerDataToXML( string name )
		{
			return null;
		}

		public virtual void ResumeTriggerFromXMLData( XElement data )
		{}

		/// <summary>
		/// Must be started with StartCoroutine. It waits in scaled time and then calls this class's
		/// Finish.
		/// </summary>
		protected IEnumerator EndAfterWait( float waitTime )
		{
			yield return new WaitForSeconds( waitTime );
			Finish();
		}

		/// <summary>
		/// The reset runs after the invoke, so a handler that subscribes to OnFinish while it is
		/// firing is wiped out by that reset.
		/// </summary>
		protected void Finish()
		{
			if (OnFinish != null)
			{
				OnFinish();
				OnFinish = null;
			}
		}
	}

	//=============================================================

	public abstract class Checkpoint : BaseTrigger
	{
		public const string 		_SuspendedState				= "SuspendedState";

		/// <summary>
		/// These static hooks are shared by every checkpoint; whichever checkpoint is active drives
		/// them.
		/// </summary>
		public static System.Action<XElement>			OnSerialize					= null;
		public static System.Action						OnHitSavePoint				= null;


		protected bool m_IsActiveCheckpoint						= false;

		[SerializeField] private int m_Index					= -1;
		public int index { get { return m_Index; } }

		[SerializeField] protected BaseTrigger m_SetupTrigger;
		[SerializeField] protected BaseTrigger m_ResumeTrigger;
		[SerializeField] protected BaseTrigger m_ResumeWithoutSaveData;
		[SerializeField] protected BaseTrigger m_ExitTrigger;

		public abstract void ResumeWithoutSave();
		public abstract void ResumeFromSave( XElement saveData );
		public abstract XElement SerializeState ();

		/// <summary>
		/// True only when an exit trigger is assigned and not destroyed.
		/// </summary>
		public bool canSkip { get { return (bool)m_ExitTrigger; } }

		protected virtual void OnBecomeActive()
		{}
		protected virtual void OnBecomeInactive()
		{}

		/// <summary>
		/// Does nothing while inactive. When active, it serializes first and then raises the
		/// save-point notification.
		/// </summary>
		protected void UpdateSaveState()
		{
			if (m_IsActiveCheckpoint)
			{
				if (OnSerialize != null)
				{
					OnSerialize( SerializeState () );
				}

				if (OnHitSavePoint != null)
				{
					OnHitSavePoint();
				}
			}
		}

		/// <summary>
		/// OnBecomeActive runs before the flag is set, so any UpdateSaveState call made inside it
		/// is ignored.
		/// </summary>
		protected void ValidateSetup()
		{
			OnBecomeActive ();
			m_IsActiveCheckpoint = true;
		}

		public virtual void Exit()
		{
			// Cleared first so SerializeState and UpdateSaveState see the checkpoint as inactive
			// from here on.
			m_IsActiveCheckpoint = false;

			if (OnSerialize != null)
			{
				OnSerialize (SerializeState ());
			}

			OnBecomeInactive ();

			if (m_ExitTrigger)
			{
				m_ExitTrigger.OnFinish += Finish;
				m_ExitTrigger.Activate();
			}
			else
			{
				Finish ();
			}
		}
	}

	//=============================================================

	public abstract class CheckpointTrigger : BaseTrigger
	{
		protected const string		_Trigger						= "Trigger";
		protected const string		_Complete						= "Complete";
		protected const string		_Active							= "Active";

		/// <summary>
		/// A one-shot callback like OnFinish: CompleteCondition invokes it and then clears it.
		/// </summary>
		public System.Action		OnCompleteCondition				= null;

		[SerializeField]
		[HideInInspector] private int m_Index						= -1;
		public int index
		{
			get { return m_Index; }
			// The index can be set only while it is still negative. Example: from -1, setting 4
			// stores 4, and a later set of 7 leaves it at 4 until ForceResetIndex runs.
			set { if (m_Index < 0) m_Index = value; }
		}
		public void ForceResetIndex() { m_Index = -1; }

		/// <summary>
		/// When true, Finish below does nothing, and OnFinish fires from CompleteCondition instead.
		/// </summary>
		[SerializeField] protected bool m_HoldForDuration			= false;
		protected abstract BaseTrigger onCompletionSequence { get; }
		[SerializeField] protected BaseTrigger m_SkipSequence;

		protected bool m_Activated									= false;
		public virtual bool active { get { return m_Activated; } }

		protected bool m_Complete									= false;
		public virtual bool complete { get { return m_Complete; } }
				
		public abstract void Disable();

		protected override void CleanupTrigger ()
		{
			base.CleanupTrigger ();
			OnCompleteCondition = null;
		}

		public virtual XElement SaveStateToXML()
		{
			XElement data = new XElement (_Trigger);

			data.SetAttributeValue (_Active, m_Activated.ToString());
			data.SetAttributeValue (_Complete, complete.ToString());

			return data;
		}

		/// <summary>
		/// Both attributes must be present and parse; otherwise the state is left unchanged.
		/// Example: Active=True, Complete=True activates the trigger and then skips it, ending
		/// complete and inactive.
		/// </summary>
		public virtual void SetStateOnLoad( XElement loadData )
		{
			if (loadData == null || loadData.Value == null)
			{
				return;
			}

			bool activated, completed;

			if (loadData.Attribute (_Active) != null && bool.TryParse (loadData.Attribute (_Active).Value, out activated) &&
				loadData.Attribute (_Complete) != null && bool.TryParse (loadData.Attribute (_Complete).Value, out completed))
			{
				if (activated)
				{
					Activate ();
				}

				if (completed)
				{
					Skip ();
				}
			}
		}

		protected void MeetCondition()
		{
			// Disabling first stops the trigger from meeting its condition again while the
			// completion sequence plays.
			Disable ();

			if (onCompletionSequence)
			{
				onCompletionSequence.OnFinish += CompleteCondition;
				onCompletionSequence.Activate ();
			}
			else
			{
				CompleteCondition ();
			}
		}

		/// <summary>
		/// The flags are set before OnCompleteCondition fires, so a save raised from it records
		/// this trigger as complete.
		/// </summary>
		protected virtual void CompleteCondition()
		{
			m_Activated		= false;
			m_Complete		= true;

			if (OnCompleteCondition != null)
			{
				OnCompleteCondition ();
				OnCompleteCondition = null;
			}

			if (m_HoldForDuration && OnFinish != null)
			{
				OnFinish ();
				OnFinish = null;
			}
		}

		/// <summary>
		/// Hides BaseTrigger.Finish without overriding it. Calls compiled in BaseTrigger, such as
		/// EndAfterWait, still reach the base version and ignore m_HoldForDuration.
		/// </summary>
		protected void Finish()
		{
			if (!m_HoldForDuration && OnFinish != null)
			{
				OnFinish();
				OnFinish = null;
			}
		}

		/// <summary>
		/// Marks the trigger complete without raising OnCompleteCondition or OnFinish; the skip
		/// sequence is started but not awaited.
		/// </summary>
		public void Skip()
		{
			if (m_SkipSequence)
			{
				m_SkipSequence.Activate();
			}

			m_Activated = false;
			m_Complete = true;
		}
	}
}
