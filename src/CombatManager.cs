using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Echoes.Units;
using Echoes.GameManagement;
using Echoes.Stealth;
using Echoes.AI;
using Echoes.CameraTools;

namespace Echoes
{
	/// <summary>
	/// Manages building a system of prioritising units for combat turns.
	/// </summary>
	public class CombatManager : MonoBehaviour 
	{
		public const string _Unit = "Unit";
			/// <summary>
			/// Indentation groups these keys under the element or attribute they belong to.
			/// </summary>
			public const string _ForceIdle = "Force Idle";
		public const string _StoryMode = "Story";
		public const string _FacingUp = "Facing Up";
		public const string _Position = "Position";
		public const string _Stats = "Stats";
			public const string _X = "X";
			public const string _Y = "Y";
			public const string _Index = "Index";
			public const string _Type = "Type";
			public const string _Facing = "Facing";
			public const string _HP = "HP";
			public const string _Guard = "Guard";
			public const string _Will = "Willpower";
			public const string _Kills = "Kills";
			public const string _Rank = "Rank";
		public const string _State = "CombatState";
			public const string _Neutral = "Neutral";
			public const string _FadeBodies = "FadeBodies";

		/// <summary>
		/// Seconds a body stays fully visible before fading, then the length of the fade.
		/// </summary>
		const float _DeadUnitVisibleTime = 60f;
		const float _DeadUnitFadeTime = 5f;
		
		/// <summary>
		/// The stored static reference to the instance of CombatManager.
		/// </summary>
		static CombatManager _Instance = null;
		/// <summary>
		/// The public static access point to the instance of CombatManager.
		/// </summary>
		public static CombatManager instance {
			get {
				// Unity's null check, so a manager destroyed with its scene is looked up again.
				if (_Instance == null)
					_Instance = FindObjectOfType<CombatManager>();
				return _Instance;
			}
		}

		/// <summary>
		/// Whether you can perform combat right now.
		/// </summary>
		public static bool inCombat {
			// Combat needs a manager that is not suspended and a queue that has been built.
			get { return instance != null && !instance.suspended && instance.queue.initialised; }
		}

		/// <summary>
		/// Event fired when a level combat has started.
		/// </summary>
		public static event System.Action<int> OnStartLevelCombat;
		/// <summary>
		/// Event fired when the faction begins its turn.
		/// </summary>
		public event System.Action<Faction> OnFactionStartTurn;
		/// <summary>
		/// Event fired when a class in the queue starts its turn.
		/// </summary>
		public event System.Action<UnitStats.Class> OnClassStartTurn;
		/// <summary>
		/// Event fired when a class in the queue ends its turn.
		/// </summary>
		public event System.Action<UnitStats.Class, List<object>> OnClassEndTurn;
		/// <summary>
		/// Event fired when the active unit changes.
		/// </summary>
		public event System.Action<UnitManager> OnActiveUnitChange;
		/// <summary>
		/// Event fired when combat begins.
		/// </summary>
		public event System.Action OnCombatStart;
		/// <summary>
		/// Event fired when the phase type changes.
		/// </summary>
		public event System.Action OnAdvancePhase;
		/// <summary>
		/// Event fired when a round starts.
		/// </summary>
		public event System.Action OnStartTurn;
		/// <summary>
		/// Event fired when the combat is reset.
		/// </summary>
		public event System.Action OnResetCombat;
		/// <summary>
		/// Event fired when the combat is paused.
		/// </summary>
		public event System.Action OnSuspendCombat;
		/// <summary>
		/// Event fired when the combat resumes.
		/// </summary>
		public event System.Action OnResumeCombat;

		/// <summary>
		/// The public wrapper for other faction determination.
		/// </summary>
		public static Faction OtherFaction(Faction f)
		{
			// Anything that is not Player, including Unspecified, maps to Player's opponent Enemy.
			return f == Faction.Player ? Faction.Enemy : Faction.Player;
		}

		/// <summary>
		/// [SerializeField] Player group for reference by queue.
		/// </summary>
		[SerializeField] Transform m_Player;
		/// <summary>
		/// [SerializeField] Enemy group for reference by queue.
		/// </summary>
		[SerializeField] Transform m_Enemy;
		/// <summary>
		/// [SerializeField] Enemy faction units marked as dead.
		/// </summary>
		[SerializeField] Transform m_DeadUnits;

		/// <summary>
		/// [SerializeField] Sound played every time the turn cycles back to player.
		/// </summary>
		[SerializeField] AudioTools.AudioSource2D m_AdvanceTurnCycle;
		/// <summary>
		/// [SerializeField] Sound played every time the next turn is up.
		/// </summary>
		[SerializeField] AudioTools.AudioSource2D m_AdvanceTurnQueue;
		/// <summary>
		/// [SerializeField] Sound played when right click tied to sharing plans.
		/// </summary>
		[SerializeField] AudioTools.AudioSource2D m_RightClickSound;
		/// <summary>
		/// [SerializeField] Sound played when a ranked up.
		/// </summary>
		[SerializeField] AudioTools.AudioSource2D m_RankUpSound;

		/// <summary>
		/// The public access point to the right click sound.
		/// </summary>
		public AudioTools.AudioSource2D rightClickSound { get { return m_RightClickSound; } } 
		/// <summary>
		/// The public access point to the rank up sound.
		/// </summary>
		public AudioTools.AudioSource2D rankUpSound { get { return m_RankUpSound; } }

		/// <summary>
		/// The list of all units currently on the scene.
		/// </summary>
		List<UnitManager> m_UnitsInScene = new List<UnitManager>();
		/// <summary>
		/// The public access point of the units on the scene.
		/// </summary>
		public List<UnitManager> allUnits { get { return m_UnitsInScene; } }

		/// <summary>
		/// The stored unit index.
		/// </summary>
		int m_UnitIndex = 0;
		/// <summary>
		/// The stored faction turn.
		/// </summary>
		Faction m_ActiveFaction = Faction.Unspecified;
		/// <summary>
		/// The public access point to the faction turn.
		/// </summary>
		public Faction activeFaction { get { return m_ActiveFaction; } }
		/// <summary>
		/// The stored active unit.
		/// </summary>
		UnitManager m_ActiveUnit;
		/// <summary>
		/// The public access point to the active unit.
		/// </summary>
		public UnitManager activeUnit { get { return m_ActiveUnit; } }
		/// <summary>
		/// The stored last active unit from the player's faction.
		/// </summary>
		UnitManager m_LastPlayerActive;
		/// <summary>
		/// The public access point to the last active player's unit.
		/// </summary>
		public UnitManager lastActivePlayerUnit { get { return m_LastPlayerActive; } }

		/// <summary>
		/// The stored queue.
		/// </summary>
		UnitQueue m_Queue = new UnitQueue();
		/// <summary>
		/// The public access point to the queue.
		/// </summary>
		public UnitQueue queue { get { return m_Queue; } }
		/// <summary>
		/// Whether the combat has been suspended and is now in specific update mode.
		/// </summary>
		bool m_Suspended = false;
		/// <summary>
		/// Public access point to whether combat has been suspended.
		/// </summary>
		public bool suspended { get { return m_Suspended;} }

		/// <summary>
		/// Whether the combat has been frozen without idling.
		/// </summary>
		bool m_Frozen = false;
		/// <summary>
		/// Public access point to whether the combat has been frozen.
		/// </summary>
		public bool frozen { get { return m_Frozen; } }

		void Start()
		{
			// The combat UI is hidden until the grid is set up.
			if (!Grid.instance.isSetup) {
				SuspendAndHideCombat();
			}
		}

		void OnDestroy()
		{
			StopAllCoroutines();
			// Resets static combat state on the unit classes so it does not leak into the next
			// scene.
			UnitCombat.ResetCombat();
			UnitManager.ResetCombat();
			UnitMovement.ResetCombat();

			_Instance = null;
		}

		/// <summary>
		/// Initialises the unit queue at the start of combat.
		/// </summary>
		void Initialize()
		{
			// Subscriptions and queue setup happen once; ResetCombat unsubscribes and resets the
			// queue.
			if (queue.initialised) {
				return;
			}

			PlayerTurnManager.instance.OnFactionEndTurn += AdvanceCombat;
			StrategyLayerAI.instance.OnFactionEndTurn += AdvanceCombat;

			if (OnCombatStart != null) {
				OnCombatStart();
			}

			// The level-start event fires only when the save checkpoint is this scene's combat.
			if (SaveGameManager.instance && SaveGameManager.instance.currentCheckpoint ==
					SceneSettings.combatIndex && OnStartLevelCombat != null) {
				OnStartLevelCombat(SceneSettings.sceneIndex);
			}

			queue.InitialiseQueue(allUnits);
		}

		// Advances the combat via turn order checks.
		public void AdvanceCombat()
		{
			StartCoroutine(AdvanceTurn());
		}

		/// <summary>
		/// Advances the turn order through a coroutine to allow for displays.
		/// </summary>
		IEnumerator AdvanceTurn()
		{
			Initialize();
			if (OnAdvancePhase != null) {
				OnAdvancePhase();
			}
			// Waits one frame so the phase display can update before the turn ends.
			yield return null;

			List<object> holdObjects = new List<object>();
			if (OnClassEndTurn != null) {
				OnClassEndTurn(m_Queue.currentClass, holdObjects);
			}
			// Listeners add objects to hold the turn change and remove them when done; this waits
			// until the list is empty.
			while(holdObjects.Count > 0) {
				yield return null;
			}

			List<UnitManager> allActive = queue.SetActiveGroup();
			if (OnClassStartTurn != null) {
				OnClassStartTurn(m_Queue.currentClass);
			}
			if (allActive != null) {
				// Only units on the grid or tracked by stealth take a turn.
				allActive = allActive.Where(u => Grid.instance.IsInGrid(u) || StealthManager.instance.Contains(u)).ToList();
			}
			if (queue.firstTurn) {
				if (OnStartTurn != null) {
					OnStartTurn();
				}
			}
			else if (queue.newTurn) {
				// Each unit's turn state is reset at a new round, but not on the first turn.
				for (int i = 0; i < allUnits.Count; i++) {
					allUnits[i].turn.ResetUnitTurn();
				}

				if (!m_AdvanceTurnCycle.isPlaying) {
					m_AdvanceTurnCycle.Play();
				}

				if (OnStartTurn != null) {
					OnStartTurn();
				}
			}
			else if (!m_AdvanceTurnQueue.isPlaying) {
				m_AdvanceTurnQueue.Play();
			}

			// This assumes SetActiveGroup returned a list; a null here would throw.
			for (int i = 0; i < allActive.Count; i++) {
				allActive[i].turn.StartUnitTurn();
			}

			if (m_Queue.currentFaction == Faction.Player) {
				// Neutral AI units in the player faction do not get player control.
				for (int i = 0; i < allActive.Count; ) {
					if (allActive[i].control == UnitManager.UnitController.NeutralAI) {
						allActive.RemoveAt(i);
					}
					else {
						i++;
					}
				}

				m_ActiveFaction = Faction.Player;
				PlayerTurnManager.instance.SetActiveUnits(allActive);
			}
			else {
				if (allActive.Count != 0) {
					m_ActiveFaction = Faction.Enemy;
					StrategyLayerAI.instance.SetActiveUnits(allActive);
				}
				else {
					// With no enemy units to act, this skips straight to the next group.
					StartCoroutine(AdvanceTurn());
				}
			}
		}

		#region Public Actions

		/// <summary>
		/// Returns whether it toggled the value or not.
		/// </summary>
		public bool ToggleFreeze(bool freeze)
		{
			// Returns false when the state is already the requested one, so units are not frozen
			// or thawed twice.
			if (freeze != m_Frozen) {
				m_Frozen = freeze;
			}
			else {
				return false;
			}

			for (int i = 0; i < allUnits.Count; i++) {
				if (m_Frozen) {
					allUnits[i].Freeze(this);
				}
				else {
					allUnits[i].Thaw(this);
				}
			}

			// The component is disabled while frozen.
			enabled = !freeze;

			return true;
		} 

		/// <summary>
		/// Allows us to feed control to outside elements, such as during dialogue.
		/// </summary>
		public void SuspendCombat()
		{
			// A repeated suspend is ignored, so Pause is not called twice with the same owner.
			if (m_Suspended) {
				return;
			}

			m_Suspended = true;
			CombatOverlay.instance.gameObject.SetActive(false);
			UnitUI.instance.gameObject.SetActive(false);

			UnitUI.instance.Hide();
			GridUI.instance.HideMoves(null);
			CombatCamera.instance.enabled = false;
			StrategyLayerAI.instance.Pause(this);
			PlayerTurnManager.instance.Pause(this);
			if (OnSuspendCombat != null) {
				OnSuspendCombat();
			}
		}

		/// <summary>
		/// Suspends and hides combat.
		/// </summary>
		public void SuspendAndHideCombat()
		{
			// The grid UI is hidden only here; plain SuspendCombat leaves it visible.
			GridUI.instance.gameObject.SetActive(false);
			SuspendCombat();
		}

		/// <summary>
		/// Allows us to regain control from outside elements, such as after dialogue.
		/// </summary>
		public void ResumeCombat()
		{
			if (!m_Suspended) {
				return;
			}

			m_Suspended = false;
			CombatOverlay.instance.gameObject.SetActive(true);
			UnitUI.instance.gameObject.SetActive(true);
			GridUI.instance.gameObject.SetActive(true);
			CombatCamera.instance.enabled = true;
			StrategyLayerAI.instance.Resume(this);
			PlayerTurnManager.instance.Resume(this);
			if (OnResumeCombat != null) {
				OnResumeCombat();
			}
		}

		/// <summary>
		/// Add a specified unit to combat.
		/// </summary>
		public void AddUnitToCombat(UnitManager newUnit)
		{
			if (m_UnitsInScene.Contains(newUnit)) {
				return;
			}

			m_UnitsInScene.Add(newUnit);
			// A negative index marks a new unit; loaded units keep their saved index, and the
			// counter moves past it so new indices don't collide. For example, loading index 7
			// makes the next new unit 8.
			if (newUnit.index < 0) {
				newUnit.index = m_UnitIndex;
				m_UnitIndex++;
			}
			else {
				m_UnitIndex = Mathf.Max(m_UnitIndex, newUnit.index + 1);
			}

			newUnit.transform.parent = newUnit.faction == Faction.Player ? m_Player : m_Enemy;

			// Units added mid-combat join the live queue and start their turn if it is already
			// their class's turn.
			if (m_Queue.initialised) {
				m_Queue.Add(newUnit);
				if (newUnit.faction == Faction.Player && m_Queue.CheckTurn(newUnit)) {
					newUnit.turn.StartUnitTurn();
				}
			}
		}

		/// <summary>
		/// Removes specified unit from combat.
		/// </summary>
		public void RemoveUnitFromCombat(UnitManager deadUnit)
		{
			// An index of -1 marks the unit as no longer in combat.
			deadUnit.index = -1;
			queue.Remove(deadUnit);
			Grid.instance.RemoveUnit(deadUnit);
		}

		/// <summary>
		/// Cleanup the dead unit and optionally create a visual representation.
		/// </summary>
		public void CleanupDeadUnit(UnitManager deadUnit, bool createSprite)
		{
			allUnits.Remove(deadUnit);

			if (createSprite) {
				SpriteRenderer dead = new GameObject(deadUnit.name).AddComponent<SpriteRenderer>();
				dead.sprite = deadUnit.sprite.sprite;
				dead.sortingLayerID = deadUnit.sprite.sortingLayerID;
				dead.color = deadUnit.sprite.color;
				dead.transform.position = deadUnit.transform.position;
				// Pushed one unit along z so the body draws behind live units.
				dead.transform.Translate(Vector3.forward);
				dead.transform.localScale = deadUnit.transform.localScale;
				dead.transform.parent = m_DeadUnits;

				// Bodies fade only when the setting is on; otherwise they stay until ResetCombat.
				if (GlobalVariableManager.settings.GetBoolean(_FadeBodies, false)) {
					StartCoroutine(HideDeadSprite(dead));
				}
			}

			deadUnit.RePool();
		}

		/// <summary>
		/// Deletes the dead unit's body after a certain time.
		/// </summary>
		IEnumerator HideDeadSprite(SpriteRenderer dead)
		{
			yield return new WaitForSeconds(_DeadUnitVisibleTime);

			float currentTime = 0;
			while (currentTime < _DeadUnitFadeTime) {
				currentTime += Time.deltaTime;
				Color c = dead.color;
				// Alpha goes linearly from 1 to 0 over five seconds; at 2.5 seconds it is 0.5.
				c.a = Mathf.Lerp(1, 0, currentTime/_DeadUnitFadeTime);
				dead.color = c;

				yield return null;
			}

			Destroy(dead.gameObject);
		}

		/// <summary>
		/// Returns the units in the specified faction.
		/// </summary>
		public List<UnitManager> GetUnitsInFaction(Faction faction)
		{
			List<UnitManager> unitsInFaction = new List<UnitManager>();
			for (int i = 0; i < m_UnitsInScene.Count; i++) {
				if (m_UnitsInScene[i].faction == faction) {
					unitsInFaction.Add(m_UnitsInScene[i]);
				}
			}
			
			return unitsInFaction;
		}

		/// <summary>
		/// Returns a unit based on its index, which allows us to reload unit names on load.
		/// </summary>
		public UnitManager GetUnitByIndex(int index)
		{
			for (int i = 0; i < m_UnitsInScene.Count; i++) {
				if (m_UnitsInScene[i].index == index) {
					return m_UnitsInScene[i];
				}
			}

			return null;
		}
		#endregion

		#region Save/Load Functions

		/// <summary>
		/// Resets all variables, recreates queue and removes all current units from the field.
		/// </summary>
		public void ResetCombat()
		{
			// Stops pending turn advances and body fades before the state is cleared.
			StopAllCoroutines();

			if (OnResetCombat != null) {
				// Listeners are told first, while the units are still present.
				OnResetCombat();
			}
			m_ActiveUnit = null;
			if (OnActiveUnitChange != null) {
				OnActiveUnitChange(null);
			}

			m_Queue.Reset();

			for (int i = 0; i < m_UnitsInScene.Count; i++) {
				m_UnitsInScene[i].RePool();
			}

			m_UnitIndex = 0;
			m_UnitsInScene.Clear();
			m_LastPlayerActive = null;

			PlayerTurnManager.instance.OnFactionEndTurn -= AdvanceCombat;
			StrategyLayerAI.instance.OnFactionEndTurn -= AdvanceCombat;

			Deployment.instance.Reset();
			// Destroy is deferred until the end of the frame, so iterating the children here does
			// not break.
			foreach (Transform t in m_DeadUnits)
				Destroy(t.gameObject);
		}

		/// <summary>
		/// Updates the last active unit, and changes the active unit.
		/// </summary>
		public void ChangeActiveUnit(UnitManager newActiveUnit)
		{
			m_ActiveUnit = newActiveUnit;
			// Remembers the last player-controlled unit; a null or AI unit leaves it unchanged.
			if (m_ActiveUnit && m_ActiveUnit.control == UnitManager.UnitController.Player) {
				m_LastPlayerActive = m_ActiveUnit;
			}
			if (OnActiveUnitChange != null) {
				OnActiveUnitChange(newActiveUnit);
			}
		}

		/// <summary>
		/// Serializes the combat state.
		/// </summary>
		public System.Xml.Linq.XElement Save()
		{
			System.Xml.Linq.XElement ser = new System.Xml.Linq.XElement(_State);
			for (int i = 0; i < m_UnitsInScene.Count; i++) {
				// Inactive units, such as pooled ones, are not saved.
				if (!m_UnitsInScene[i].gameObject.activeInHierarchy ||
						!m_UnitsInScene[i].gameObject.activeSelf) {
					continue;
				}

				System.Xml.Linq.XElement u = new System.Xml.Linq.XElement(_Unit);
				u.SetAttributeValue(_Type, (int)m_UnitsInScene[i].unitType);
				u.SetAttributeValue(_X, m_UnitsInScene[i].movement.position.x);
				u.SetAttributeValue(_Y, m_UnitsInScene[i].movement.position.y);
				u.SetAttributeValue(_Index, m_UnitsInScene[i].index);
				u.SetAttributeValue(_Facing, (int)m_UnitsInScene[i].movement.facing);
				u.SetAttributeValue(_HP, m_UnitsInScene[i].stats.currentHP);
				u.SetAttributeValue(_Guard, m_UnitsInScene[i].stats.currentGuard);
				u.SetAttributeValue(_Will, m_UnitsInScene[i].stats.willpower);

				if (m_UnitsInScene[i].faction == Faction.Player) {
					// Rank, kills and the neutral flag are written only for player units; kills
					// are left out when zero.
					u.SetAttributeValue(_Rank, ((int)m_UnitsInScene[i].stats.rank).ToString());

					if (m_UnitsInScene[i].stats.kills > 0) {
						u.SetAttributeValue(_Kills, m_UnitsInScene[i].stats.kills);
					}
					if (m_UnitsInScene[i].control == UnitManager.UnitController.NeutralAI) {
						u.SetAttributeValue(_Neutral, true.ToString());
					}
				}

				ser.Add(u);
			}

			ser.Add(StealthManager.instance.GetSerializedState());
			return ser;
		}

		/// <summary>
		/// Parses the load data based on the element requirement.
		/// </summary>
		public void Load(System.Xml.Linq.XElement loadData)
		{
			// Descendants also matches Unit elements nested in the stealth state.
			foreach (System.Xml.Linq.XElement u in loadData.Descendants().Where(el => el.Name == _Unit)) {
				int type;
				int x;
				int y;
				int index;
				int facing;
				int hp;
				int guard;
				int will;

				// The unit is skipped unless all eight required integers parse.
				if (u.Attribute(_Type) != null && int.TryParse(u.Attribute(_Type).Value, out type) &&
					u.Attribute(_X) != null && int.TryParse(u.Attribute(_X).Value, out x) &&
					u.Attribute(_Y) != null && int.TryParse(u.Attribute(_Y).Value, out y) &&
					u.Attribute(_Index) != null && int.TryParse(u.Attribute(_Index).Value, out index) &&
					u.Attribute(_Facing) != null && int.TryParse(u.Attribute(_Facing).Value, out facing) &&
					u.Attribute(_HP) != null && int.TryParse(u.Attribute(_HP).Value, out hp) &&
					u.Attribute(_Guard) != null && int.TryParse(u.Attribute(_Guard).Value, out guard) &&
					u.Attribute(_Will) != null && int.TryParse(u.Attribute(_Will).Value, out will)) {
					int kills;
					int rank;

					UnitManager deserialised = UnitPoolManager.instance.GetUnitOfType((UnitManager.UnitType)type);
					// Skips the unit when the pool has none of this type.
					if (!deserialised) {
						continue;
					}

					// The index is set before AddToCombat so AddUnitToCombat keeps it instead of
					// assigning a new one.
					deserialised.index = index;

					if (u.Attribute(_Rank) != null && int.TryParse(u.Attribute(_Rank).Value, out rank) &&
						System.Enum.IsDefined(typeof(UnitStats.Rank), rank)) {
						deserialised.stats.SetRank((UnitStats.Rank)rank, false);
					}
					// Only the presence of the attribute counts, not its value.
					if (u.Attribute(_Neutral) != null) {
						deserialised.SwitchControl(UnitManager.UnitController.NeutralAI);
					}

					deserialised.AddToCombat(new IntVector2(x, y), (IntVector2.Facing)facing);
					// Stats are applied after the unit joins combat, so they are not overwritten
					// by its setup.
					deserialised.stats.SetStats(hp, guard, will, false);

					if (u.Attribute(_Kills) != null && int.TryParse(u.Attribute(_Kills).Value, out kills)) {
						deserialised.stats.kills = kills;
					}
				}
			}

			StealthManager.instance.ResumeFromSave(loadData);
		}
		#endregion

		/// <summary>
		/// Class defining Player and Enemy as faction types.
		/// </summary>
		public enum Faction
		{
			Unspecified,
			Player,
			Enemy
		}
	}
}
