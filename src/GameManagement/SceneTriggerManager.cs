using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Echoes.Triggers;

namespace Echoes.GameManagement
{
	/// <summary>
	/// Runs the scene's checkpoints one after another in index order, starting at the profile's
	/// checkpoint, and raises OnEndTriggers once the last one has finished. Scenes without one (the
	/// boot scene, map interludes) leave instance null.
	/// </summary>
	public class SceneTriggerManager : MonoBehaviour
	{
		private const string _TriggerData = "TriggerData";

		public static event System.Action OnEndTriggers = delegate { };
		public static event System.Action<int> OnHitCheckpoint = delegate { };

		private List<Checkpoint> m_Checkpoints = new List<Checkpoint>();
		private Checkpoint m_Current = null;
		private int m_Position = -1;

		private static SceneTriggerManager _Instance = null;
		public static SceneTriggerManager instance
		{
			get { return _Instance ?? (_Instance = FindObjectOfType<SceneTriggerManager>()); }
		}

		/// <summary>
		/// Only a checkpoint with an exit sequence can be skipped.
		/// </summary>
		public static bool canSkip
		{
			get { return instance && instance.m_Current && instance.m_Current.canSkip; }
		}

		public bool inCombat
		{
			get { return m_Current is CombatCheckpoint; }
		}

		/// <summary>
		/// While the main menu is up, the profile belongs to the game behind it, not to the level
		/// playing as its backdrop.
		/// </summary>
		private static bool menuUp
		{
			get { return StartupMenu.instance && StartupMenu.instance.menuActive; }
		}

		/// <summary>
		/// Exits the current checkpoint through its exit sequence; its end moves on to the next one.
		/// </summary>
		public static void ExitCurrentTrigger()
		{
			instance.m_Current.Exit();
		}

		private void Start()
		{
			// The scene is built the same way each time, so numbering its triggers in the order
			// they are found gives each the same index of its own in every run.
			BaseTrigger[] triggers = FindObjectsOfType<BaseTrigger>();
			for(int i = 0; i < triggers.Length; i++) triggers[i].triggerIndex = i;
			CombatCheckpoint.OnSaveCombat += SaveTriggerData;
			CombatCheckpoint.OnLoadCombat += LoadTriggerData;
			StartCoroutine(RunScene());
		}

		private void OnDestroy()
		{
			CombatCheckpoint.OnSaveCombat -= SaveTriggerData;
			CombatCheckpoint.OnLoadCombat -= LoadTriggerData;
			_Instance = null;
		}

		/// <summary>
		/// Stops the chain without saving or raising anything, for a level that is about to be
		/// replaced.
		/// </summary>
		public void Unload()
		{
			StopAllCoroutines();
			BaseTrigger.CleanupAllTriggers();
			m_Current = null;
		}

		/// <summary>
		/// Waits for the asset bundles (dialogue and animators hang off them), then starts at the
		/// first checkpoint whose index is not below the profile's: from its suspended state when
		/// there is one, else as a restart when it is not the scene's first checkpoint.
		/// </summary>
		private IEnumerator RunScene()
		{
			AssetBundleLoader.instance.StartBundleLoad();
			while(!AssetBundleLoader.instance.loaded)
			{
				yield return null;
			}

			if(SaveLoadIcons.instance) SaveLoadIcons.instance.HideLoadingScreen();

			m_Checkpoints = FindObjectsOfType<Checkpoint>().OrderBy(c => c.index).ToList();
			// The menu backdrop always plays from the start and keeps off the profile.
			m_Position = menuUp ? -1 : m_Checkpoints.FindIndex(c => c.index >= SaveGameManager.instance.currentCheckpoint);
			XElement state = m_Position < 0 ? null : SaveGameManager.instance.GetDataFromProfile(Checkpoint._SuspendedState);

			if(state == null && m_Position <= 0)
			{
				m_Position = -1;
				ActivateNext();
				yield break;
			}

			m_Current = m_Checkpoints[m_Position];
			m_Current.OnFinish += ActivateNext;
			if(state != null)
			{
				m_Current.ResumeFromSave(state);
			}
			else
			{
				m_Current.ResumeWithoutSave();
			}
		}

		/// <summary>
		/// Starts the next checkpoint fresh, or ends the scene's triggers after the last one.
		/// </summary>
		private void ActivateNext()
		{
			if(++m_Position >= m_Checkpoints.Count)
			{
				m_Current = null;
				OnEndTriggers();
				return;
			}

			m_Current = m_Checkpoints[m_Position];
			// Raised before Activate: it clears the previous checkpoint's suspended state, and the
			// new checkpoint saves its own as soon as its first trigger starts.
			if(!menuUp) OnHitCheckpoint(m_Current.index);
			m_Current.OnFinish += ActivateNext;
			m_Current.Activate();
		}

		#region Per-trigger save data
		/// <summary>
		/// Adds each trigger's own data (units it tracks) to the combat save, as an element named
		/// after its trigger index.
		/// </summary>
		private void SaveTriggerData(XElement state)
		{
			foreach(BaseTrigger trigger in FindObjectsOfType<BaseTrigger>())
			{
				XElement data = trigger.WriteTriggerDataToXML(_TriggerData + trigger.triggerIndex);
				if(data != null) state.Add(data);
			}
		}

		/// <summary>
		/// Hands each trigger its element, or null when it saved none.
		/// </summary>
		private void LoadTriggerData(XElement state)
		{
			foreach(BaseTrigger trigger in FindObjectsOfType<BaseTrigger>())
			{
				trigger.ResumeTriggerFromXMLData(state.Element(_TriggerData + trigger.triggerIndex));
			}
		}
		#endregion
	}
}
