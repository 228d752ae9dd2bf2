/*
 * Runs a combat section as an ordered queue of CheckpointTriggers and can save and restore it
 * mid-combat. Activate or ResumeWithoutSave fills the queue and, after an optional setup trigger,
 * AdvanceTriggers pops and activates each trigger in turn, chaining on OnFinish until the queue
 * empties and Exit runs. SerializeState writes a deployment flag, the combat state, every
 * trigger's state and the still-queued triggers. ResumeFromSave reads these back, rebuilds the
 * queue, restores trigger states and the current trigger, then resumes combat. While the
 * checkpoint is active, each turn start refreshes the save state.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using System;

using Echoes.GameManagement;

namespace Echoes.Triggers {
	public class CombatCheckpoint : Checkpoint {
		/// <summary>
		/// Let other systems append their own data to the combat save and read it back on load.
		/// </summary>
		public static event Action<XElement> OnSaveCombat;
		public static event Action<XElement> OnLoadCombat;

		/// <summary>
		/// m_AllTriggers is the full serialized list; m_Triggers is the queue of triggers not yet
		/// activated, consumed from the front.
		/// </summary>
		[SerializeField] private List<CheckpointTrigger> m_AllTriggers = new List<CheckpointTrigger>();
		private List<CheckpointTrigger> m_Triggers = new List<CheckpointTrigger>();
		private CheckpointTrigger m_CurrentTrigger;

		private const string _Index = "Index";
		private const string _PastDeployment = "PastDeployment";
		private const string _CurrentTrigger = "CurrentTrigger";
		private const string _InactiveTrigger = "InactiveTrigger";

		protected override void OnBecomeActive(){
			// Subscribed on becoming active and removed on becoming inactive, so the save state is
			// refreshed at each turn start while this checkpoint is active.
			CombatManager.instance.OnStartTurn += UpdateSaveState;
			if(SaveLoadIcons.instance) { CombatManager.instance.OnStartTurn += SaveLoadIcons.instance.ShowAutosave; }
		}
		protected override void OnBecomeInactive(){
			CombatManager.instance.OnStartTurn -= UpdateSaveState;
			if(SaveLoadIcons.instance) { CombatManager.instance.OnStartTurn -= SaveLoadIcons.instance.ShowAutosave; }
		}

		public override void Activate(){
			m_Triggers.AddRange(m_AllTriggers);

			if(m_SetupTrigger){
				// Validation runs first and then the first trigger starts, both once the setup
				// trigger finishes.
				m_SetupTrigger.OnFinish += ValidateSetup;
				m_SetupTrigger.OnFinish += AdvanceTriggers;
				m_SetupTrigger.Activate();
			}
			else{
				ValidateSetup();
				AdvanceTriggers();
			}
		}

		public override void ResumeWithoutSave(){
			m_Triggers.AddRange(m_AllTriggers);
			
			if(m_ResumeWithoutSaveData){
				m_ResumeWithoutSaveData.OnFinish += ValidateSetup;
				m_ResumeWithoutSaveData.OnFinish += AdvanceTriggers;
				m_ResumeWithoutSaveData.Activate();
			}
			else{
				ValidateSetup();
				AdvanceTriggers();
			}
		}
		public override void ResumeFromSave(XElement saveData){
			// The save counts as past deployment if any PastDeployment element parses to true;
			// otherwise the combat restarts as if there were no save.
			var pastDeploymentData = saveData.Descendants().Where((el) => {return el.Name == _PastDeployment;});
			var pastDeployment = false;
			foreach(var pastDeploymentElement in pastDeploymentData){
				bool pastDeploymentState;
				if(bool.TryParse(pastDeploymentElement.Value, out pastDeploymentState)){
					if(pastDeploymentState){
						pastDeployment = true;
						break;
					}
				}
			}
			if(!pastDeployment){
				ResumeWithoutSave();
				return;
			}

			// The queue order follows the InactiveTrigger order in the save, which SerializeState
			// writes from the queue; indices that match no trigger are skipped.
			var allInactiveTriggers = saveData.Descendants().Where((el) => {return el.Name == _InactiveTrigger;});
			foreach(var inactiveTrigger in allInactiveTriggers){
				int index;
				if(inactiveTrigger.Attribute(_Index) != null && int.TryParse(inactiveTrigger.Attribute(_Index).Value, out index)){
					for (int i = 0; i < m_AllTriggers.Count; i++){
						if(m_AllTriggers[i].index == index){
							m_Triggers.Add(m_AllTriggers[i]);
							break;
						}
					}
				}
			}
			if(m_ResumeTrigger){
				m_ResumeTrigger.OnFinish += ValidateSetup;
				m_ResumeTrigger.Activate();
			}
			else{
				ValidateSetup();
			}

			// Combat state is loaded before trigger states are applied, and listeners receive the
			// whole save element.
			CombatManager.instance.Load(saveData);
			if(OnLoadCombat != null){ OnLoadCombat(saveData); }

			// Any direct child carrying an Index attribute counts, including the InactiveTrigger
			// entries, so those triggers also get SetStateOnLoad. The unit records nested in the
			// combat state carry unit indices and are not trigger state.
			var allIndexedXml = saveData.Elements().Where((el) => {return el.Attribute(_Index) != null;});
			foreach(var indexedXml in allIndexedXml){
				int index = -1;
				if(int.TryParse(indexedXml.Attribute(_Index).Value, out index)){
					for (int i = 0; i < m_AllTriggers.Count; i++){
						if(m_AllTriggers[i].index == index){
							m_AllTriggers[i].SetStateOnLoad(indexedXml);
							if(indexedXml.Attribute(_CurrentTrigger) != null){
								// The trigger flagged CurrentTrigger is rejoined to the chain so
								// that its finish advances the queue; it is not reactivated here.
								m_CurrentTrigger = m_AllTriggers[i];
								m_CurrentTrigger.OnFinish += AdvanceTriggers;
							}
							break;
						}
					}
				}
			}

			CombatManager.instance.AdvanceCombat();
		}
		public override XElement SerializeState(){
			var xml = new XElement(_SuspendedState);
			// PastDeployment is true once deployment is over; during deployment nothing else is
			// saved, which makes ResumeFromSave fall back to ResumeWithoutSave.
			xml.Add(new XElement(_PastDeployment, !Deployment.inDeployment));
			if(Deployment.inDeployment){ return xml; }

			xml.Add(CombatManager.instance.Save());
			for (int i = 0; i < m_AllTriggers.Count; i++){
				var data = m_AllTriggers[i].SaveStateToXML();
				data.SetAttributeValue(_Index, m_AllTriggers[i].index);
				if(m_AllTriggers[i] == m_CurrentTrigger){
					data.SetAttributeValue(_CurrentTrigger, true.ToString());
				}
				xml.Add(data);
			}
			// Triggers still queued are written as bare index entries so the queue can be rebuilt
			// on load.
			for (int i = 0; i < m_Triggers.Count; i++){
				var data = new XElement(_InactiveTrigger);
				data.SetAttributeValue(_Index, m_Triggers[i].index);
				xml.Add(data);
			}
			if(OnSaveCombat != null){ OnSaveCombat(xml); }
			return xml;
		}

		/// <summary>
		/// Each trigger's finish pulls the next one: with three queued triggers, the third's finish
		/// finds the queue empty and calls Exit.
		/// </summary>
		private void AdvanceTriggers(){
			if(m_Triggers.Count > 0){
				m_CurrentTrigger = m_Triggers[0];
				m_Triggers.RemoveAt(0);
				m_CurrentTrigger.OnFinish += AdvanceTriggers;
				m_CurrentTrigger.Activate();
			}
			else{ Exit(); }
		}

		public override void Exit() {
			for (int i = 0; i < m_AllTriggers.Count; i++){
				// Active triggers are disabled before the base exit so none keeps running past the
				// checkpoint.
				if(m_AllTriggers[i].active){
					m_AllTriggers[i].Disable();
				}
			}
			base.Exit();
		}
	}
}
