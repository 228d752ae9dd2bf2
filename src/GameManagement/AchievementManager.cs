/*
 * Tracks gameplay events to award achievements, keeping progress across fights in the save profile
 * and mirroring unlocks to Steam. Start keeps a single persistent instance, builds one
 * AchievementData per AchievementID, subscribes handlers to combat, movement, turn and save
 * events, and asks Steam for the player's stored stats. Handlers either update per-fight counters
 * and per-fight flag tables or complete an achievement directly. WriteAndReset adds the per-fight
 * counts into the totals and writes everything back as one XML element, and GetProgress reads that
 * element back whenever a profile or level loads. A second component hands its animators to the
 * asset bundle loader once bundle loading starts.
 */
using System;
using System.Xml.Linq;
using UnityEngine;
using Echoes.Units;
using Echoes.Units.Abilities;
using Echoes.Stealth;

namespace Echoes.GameManagement
{
	public class AchievementManager : MonoBehaviour
	{
		/// <summary>
		/// Element names are shared by the writer (WriteAndReset) and the reader (GetProgress), so
		/// renaming one leaves saved values unread when they are loaded again.
		/// </summary>
		const string _Achievements = "Achievements";
		const string _NoneLeftBehind = "NoneLeftBehind";
		const string _AllTheThings = "AllTheThings";
		const string _SafeTahira = "SafeTahira";
		const string _AmbushKills = "AmbushKills";
		const string _CliffKills = "CliffKills";

		/// <summary>
		/// An enemy left at this health or lower completes HES_DEAD_JIM: -30 qualifies, but -20
		/// does not.
		/// </summary>
		private readonly int _OverkillThreshold = -25;
		/// <summary>
		/// Cumulative targets are compared against this fight's count plus the saved total.
		/// </summary>
		private readonly int _AmbushKillTarget = 50;
		private readonly int _CliffKillTarget = 20;
		/// <summary>
		/// Baruti counts as dropped low only while still alive with 1 to 5 health.
		/// </summary>
		private readonly int _BarutiFortHPThreshold = 5;
		private readonly int _DodgeDamageThreshold = 30;
		private readonly int _ClawKillTarget = 10;
		/// <summary>
		/// These per-turn counts are compared against the kill count that the turn events pass in.
		/// </summary>
		private readonly int _TrickShotCount = 2;
		private readonly int _TahiraSpecCount = 6;
		private readonly int _SlamCount = 4;
		private readonly int _ValiantDeathThreshold = 10;

		/// <summary>
		/// Saved fight tables are loaded only if their length equals this value, which matches the
		/// seven slots that LevelToCombatIndex can return.
		/// </summary>
		private readonly int _TotalFights = 7;
		private readonly int _TotalInteractions = 6;
		
		private static AchievementManager _Instance = null;
		public static AchievementManager instance
		{
			// If Start has not yet registered an instance, the first access finds the component in
			// the scene instead.
			get { return _Instance ?? (_Instance = FindObjectOfType<AchievementManager>()); }
		}

		private AchievementManager.AchievementData[] m_Achievements;
		/// <summary>
		/// Stays -1 until Start creates m_Achievements, which CompleteAchievement indexes by enum
		/// value.
		/// </summary>
		private int m_AchievementCount = -1;

		private void Start()
		{
			// The first instance survives scene loads. A later duplicate removes itself and
			// returns before subscribing, so each event is handled by one manager.
			if (!_Instance)
			{
				_Instance = this;
				DontDestroyOnLoad(gameObject);
			}
            else if (_Instance != this)
            {
                Destroy(this);
				return;
            }
			// The array is indexed by each enum value's integer, which relies on AchievementID
			// using default values counting up from 0: its 18 members give indices 0 to 17.
			m_AchievementCount = Enum.GetValues(typeof(AchievementID)).Length;
			m_Achievements = new AchievementData[m_AchievementCount];
			for (int i = 0; i < m_AchievementCount; ++i)
			{
				m_Achievements[i] = new AchievementData((AchievementID)i);
			}

			SetupChecks();

			// Achievements earned before the stats callback arrives are kept only locally, because
			// CompleteAchievement writes to Steam only once m_SteamStatsAreValid is set.
			if (SteamManager.Initialized)
			{
				m_SteamGameID = (ulong)Steamworks.SteamUtils.GetAppID();
				m_StatsReceivedSteam = Steamworks.Callback<Steamworks.UserStatsReceived_t>.Create(OnSteamStatsReceived);
				Steamworks.SteamUserStats.RequestCurrentStats();
			}
		}

		private void OnDestroy()
		{
			// Removing the handlers from the static events stops a destroyed manager from
			// receiving them.
			ClearChecks();
		}

		protected Steamworks.Callback<Steamworks.UserStatsReceived_t> m_StatsReceivedSteam;
		private ulong m_SteamGameID;
		private bool m_SteamStatsAreValid;

		/// <summary>
		/// The early return makes repeat triggers do nothing. The enum member's name is sent as the
		/// Steam achievement key, so those names must match the keys Steam expects.
		/// </summary>
		private void CompleteAchievement(AchievementID complete)
		{
			if (m_Achievements[(int)complete].achieved)
				return;

			m_Achievements[(int)complete].achieved = true;

			if (m_SteamStatsAreValid)
			{
				Steamworks.SteamUserStats.SetAchievement(complete.ToString());
                Steamworks.SteamUserStats.StoreStats();
			}
		}

		/// <summary>
		/// Callbacks for other app IDs are ignored. On success, each local achieved flag is
		/// overwritten with the value Steam reports, including flags that were set before this
		/// callback.
		/// </summary>
		private void OnSteamStatsReceived(Steamworks.UserStatsReceived_t callback)
		{
			if (!SteamManager.Initialized || m_SteamGameID != callback.m_nGameID)
				return;

			if (callback.m_eResult == Steamworks.EResult.k_EResultOK)
			{
				m_SteamStatsAreValid = true;
				for (int i = 0; i < m_Achievements.Length; i++)
				{
					bool found = Steamworks.SteamUserStats.GetAchievement(m_Achievements[i].name.ToString(), out m_Achievements[i].achieved);

					if (!found)
					{
						Debug.LogError("Failed to get achievement data for " + m_Achievements[i].name.ToString());
                    }
				}
			}
		}

		/// <summary>
		/// Maps a scene index to a slot from 0 to 6 in the fight tables; any other scene gives -1,
		/// which callers treat as not a tracked fight. For example, scene 8 maps to slot 4 and
		/// scene 5 gives -1.
		/// </summary>
		private int LevelToCombatIndex(int levelIndex)
		{
			if (levelIndex == 3)
				return 0;
			if (levelIndex == 4)
				return 1;
			if (levelIndex == 6)
				return 2;
			if (levelIndex == 7)
				return 3;
			if (levelIndex == 8)
				return 4;
			if (levelIndex == 9)
				return 5;
			if (levelIndex == 11)
				return 6;
			return -1;
		}

		/// <summary>
		/// Each subscription here has a matching removal in ClearChecks, so adding a handler means
		/// adding it in both places.
		/// </summary>
		private void SetupChecks()
		{
			CombatManager.OnStartLevelCombat += ResetOnStartCombat;
			SceneTriggerManager.OnEndTriggers += WriteAndReset;
			UnitStats.OnDamageDealt += DamageDealtChecks;
			UnitCombat.OnUnitDeath += DeathChecks;
			UnitMovement.OnKnockOffCliff += FallCheck;
			SaveGameManager.OnLoadProfile += GetProgress;
			UnitTurn.KillsThisTurn += KillChecks;
			UnitTurn.CliffKillsThisTurn += CliffKillChecks;
			UnitTurn.DodgedThisTurn += DodgeChecks;
		}

		private void ClearChecks()
		{
			CombatManager.OnStartLevelCombat -= ResetOnStartCombat;
			SceneTriggerManager.OnEndTriggers -= WriteAndReset;
			UnitStats.OnDamageDealt -= DamageDealtChecks;
			UnitCombat.OnUnitDeath -= DeathChecks;
        	UnitMovement.OnKnockOffCliff -= FallCheck;
			SaveGameManager.OnLoadProfile -= GetProgress;
			UnitTurn.KillsThisTurn -= KillChecks;
			UnitTurn.CliffKillsThisTurn -= CliffKillChecks;
			UnitTurn.DodgedThisTurn -= DodgeChecks;
		}

		/// <summary>
		/// Reloads the saved progress on every scene load, which also zeroes the per-fight
		/// counters.
		/// </summary>
		void OnLevelWasLoaded(int newLevel)
		{
			GetProgress();
		}

		/// <summary>
		/// Combat start marks the fight's slots as passed; a player death or health damage to
		/// Tahira during that fight sets them back to '0'.
		/// </summary>
		private void ResetOnStartCombat(int levelIndex)
		{
			int index = LevelToCombatIndex(levelIndex);
            if (index >= 0)
            {
                m_NoDeathsTable[index] = '1';
                m_TahiraSafeTable[index] = '1';
            }
		}

		/// <summary>
		/// Each table holds one char per slot, where '1' means the condition held; the tables are
		/// saved as strings of the same length.
		/// </summary>
		private char[] m_NoDeathsTable = new char[7] { '0', '0', '0', '0', '0', '0', '0' };
		private char[] m_TahiraSafeTable = new char[7] { '0', '0', '0', '0', '0', '0', '0' }; 
		private char[] m_InteractionTable = new char[6] { '0', '0', '0', '0', '0', '0' };
		/// <summary>
		/// Clears all tables and totals, then writes this empty state straight to the profile.
		/// </summary>
		public void ResetAchievementData()
		{
			m_NoDeathsTable = new char[7] { '0', '0', '0', '0', '0', '0', '0' };
			m_TahiraSafeTable = new char[7] { '0', '0', '0', '0', '0', '0', '0' }; 
			m_InteractionTable = new char[6] { '0', '0', '0', '0', '0', '0' };
			m_AmbushKillsThisFight = 0;
			m_CliffKillsThisFight = 0;
			m_TotalAmbushKills = 0;
			m_TotalCliffKills = 0;
			WriteAndReset();
		}

		/// <summary>
		/// A missing achievements element resets and saves a blank state. Each table is replaced
		/// only when its saved string has the expected length; otherwise the table already in
		/// memory is kept.
		/// </summary>
		private void GetProgress()
		{
			XElement savedStats = SaveGameManager.instance.GetDataFromProfile(_Achievements);

			if (savedStats == null)
			{
				ResetAchievementData();
				return;
			}

			XElement killData = XMLUtility.GetData(_AmbushKills, savedStats);
			if (killData != null)
			{
				// If the text is not a number, TryParse leaves the total at 0.
				int.TryParse(killData.Value, out m_TotalAmbushKills);
            }

			XElement fallData = XMLUtility.GetData(_CliffKills, savedStats);
			if (fallData != null)
			{
				int.TryParse(fallData.Value, out m_TotalCliffKills);
            }

			XElement allTheThings = XMLUtility.GetData(_AllTheThings, savedStats);
			if (allTheThings != null && allTheThings.Value.Length == _TotalInteractions)
			{
				m_InteractionTable = allTheThings.Value.ToCharArray();
            }
			
			XElement tahiraSafe = XMLUtility.GetData(_SafeTahira, savedStats);
			if (tahiraSafe != null && tahiraSafe.Value.Length == _TotalFights)
			{
				m_TahiraSafeTable = tahiraSafe.Value.ToCharArray();
            }

			XElement noDeaths = XMLUtility.GetData(_NoneLeftBehind, savedStats);
			if (noDeaths != null && noDeaths.Value.Length == _TotalFights)
			{
				m_NoDeathsTable = noDeaths.Value.ToCharArray();
            }

			m_CliffKillsThisFight = 0;
			m_AmbushKillsThisFight = 0;
			m_BarutiDroppedLow = false;
		}

		/// <summary>
		/// Per-fight counts are added to the totals only in tracked combat scenes; for example, 3
		/// ambush kills this fight added to a total of 40 gives 43. Per-fight state is then cleared
		/// and the whole element is rebuilt and handed to the save profile.
		/// </summary>
		private void WriteAndReset()
		{
			int index = LevelToCombatIndex(SceneSettings.sceneIndex);
            if (index >= 0)
            {
                m_TotalAmbushKills += m_AmbushKillsThisFight;
                m_TotalCliffKills += m_CliffKillsThisFight;
            }
			m_CliffKillsThisFight = 0;
			m_AmbushKillsThisFight = 0;
            m_BarutiDroppedLow = false;

			XElement achievements = new XElement(_Achievements);
			XElement ambush = new XElement(_AmbushKills);
			ambush.Value = m_TotalAmbushKills.ToString();
			achievements.Add(ambush);
			XElement cliff = new XElement(_CliffKills);
			cliff.Value = m_TotalCliffKills.ToString();
			achievements.Add(cliff);
			XElement things = new XElement(_AllTheThings);
			things.Value = new string(m_InteractionTable);
			achievements.Add(things);
			XElement noDeaths = new XElement(_NoneLeftBehind);
			noDeaths.Value = new string(m_NoDeathsTable);
			achievements.Add(noDeaths);
			XElement safe = new XElement(_SafeTahira);
			safe.Value = new string(m_TahiraSafeTable);
			achievements.Add(safe);
			SaveGameManager.instance.AddStateToProfile(achievements);
		}

		private void DamageDealtChecks(UnitManager attacker, UnitManager defender, UnitStats.DamageDealt damage)
		{
			// Any health damage to Tahira during a tracked fight clears her safe flag for that
			// fight.
			if (defender.stats.characterClass == UnitStats.Class.Tahira)
			{
				if (damage.healthDamage > 0)
				{
					int index = LevelToCombatIndex(SceneSettings.sceneIndex);
					if (index >= 0)
						m_TahiraSafeTable[index] = '0';
				}
			}
			if (defender.unitType == UnitManager.UnitType.baruti && damage.healthRemains <= _BarutiFortHPThreshold && damage.healthRemains > 0)
			{
				// The flag is only read in HitStoryCheck, which awards LEAD_FROM_THE_FRONT from
				// it.
				m_BarutiDroppedLow = true;
			}
			if (defender.faction == CombatManager.Faction.Enemy && damage.healthRemains <= _OverkillThreshold)
			{
				CompleteAchievement(AchievementID.HES_DEAD_JIM);
			}
		}

		private void DeathChecks(UnitManager deadUnit)
		{
			// Any player death clears the no-deaths flag for the current fight.
			if (deadUnit.faction == CombatManager.Faction.Player)
			{
				int index = LevelToCombatIndex(SceneSettings.sceneIndex);
				if (index >= 0)
					m_NoDeathsTable[index] = '0';
            }
			if (deadUnit.faction == CombatManager.Faction.Player && deadUnit.stats.kills >= _ValiantDeathThreshold)
            {
                CompleteAchievement(AchievementID.A_VALIANT_DEATH);
            }
			// Counts an enemy's death during stealth toward the ambush kill total.
			if (deadUnit.faction == CombatManager.Faction.Enemy && StealthManager.instance.inStealth)
			{
				++m_AmbushKillsThisFight;
				// For example, 45 saved kills plus 5 this fight reach the target of 50.
				if (m_AmbushKillsThisFight + m_TotalAmbushKills >= _AmbushKillTarget)
				{
					CompleteAchievement(AchievementID.PEEK_A_BOO);
				}
			}
		}

		/// <summary>
		/// Receives a unit's kills for one turn. The special-attack achievements depend on the
		/// attack type currently set on the killer's turn: 6 kills with LaserBeam complete
		/// TAHIRA_UNBOUND, and 4 with Earthquake complete SLAM.
		/// </summary>
		private void KillChecks(UnitManager killer, int kills)
		{
			if (killer.turn.currentSpecialAttack == typeof(LaserBeam) && kills >= _TahiraSpecCount)
			{
				CompleteAchievement(AchievementID.TAHIRA_UNBOUND);
			}
			if (killer.turn.currentSpecialAttack == typeof(MagicMortar) && kills >= _TahiraSpecCount)
			{
				CompleteAchievement(AchievementID.WALK_IN_THE_LIGHT);
			}
			if (killer.turn.currentSpecialAttack == typeof(Earthquake) && kills >= _SlamCount)
			{
				CompleteAchievement(AchievementID.SLAM);
			}
			if (killer.unitType == UnitManager.UnitType.light_mercenary && kills >= _ClawKillTarget)
			{
				CompleteAchievement(AchievementID.STRIKE);
			}
		}

		private void DodgeChecks(UnitManager dodger, int dodged)
		{
			if (dodger.faction == CombatManager.Faction.Player && dodged >= _DodgeDamageThreshold)
			{
				CompleteAchievement(AchievementID.CANT_CATCH_ME);
			}
		}

		/// <summary>
		/// Two or more cliff kills by a player unit in one turn complete TRICK_SHOT.
		/// </summary>
		private void CliffKillChecks(UnitManager killer, int kills)
		{
			if (killer.faction == CombatManager.Faction.Player && kills >= _TrickShotCount)
				CompleteAchievement(AchievementID.TRICK_SHOT);
		}

		/// <summary>
		/// The per-fight counters are cleared by WriteAndReset and GetProgress; the totals persist
		/// through the profile.
		/// </summary>
		private int m_AmbushKillsThisFight = 0;
		private int m_CliffKillsThisFight = 0;
		private int m_TotalAmbushKills = 0;
		private int m_TotalCliffKills = 0;
		private bool m_BarutiDroppedLow = false;

		/// <summary>
		/// Any enemy that falls counts, whoever pushed it; 20 falls, combining this fight and the
		/// saved total, complete MIND_THE_GAP.
		/// </summary>
		private void FallCheck(UnitManager attacker, UnitManager faller)
		{
			if (faller.faction == CombatManager.Faction.Enemy)
			{
				++m_CliffKillsThisFight;
				if (m_CliffKillsThisFight + m_TotalCliffKills >= _CliffKillTarget)
				{
					CompleteAchievement(AchievementID.MIND_THE_GAP);
				}
			}
		}

		public void SetInteractionIndex(int index)
		{
			// Indices outside the table are ignored; a set flag reaches the profile on the next
			// WriteAndReset.
			if (index < 0 || index >= m_InteractionTable.Length)
				return;
			m_InteractionTable[index] = '1';
		}

		public enum StoryAchievementTriggers { CompleteStory }
		/// <summary>
		/// Checks the Baruti flag before WriteAndReset clears it. After saving, story completion
		/// awards the end-game achievements.
		/// </summary>
		public void HitStoryCheck(StoryAchievementTriggers trigger)
		{
			if (m_BarutiDroppedLow)
				CompleteAchievement(AchievementID.LEAD_FROM_THE_FRONT);
			WriteAndReset();
			if (trigger == StoryAchievementTriggers.CompleteStory)
			{
				// Relies on the WIN_GAME entries being the first enum values: a lowestDifficulty
				// of 2 completes ids 0 to 2, which are WAYFARER, VOYAGER and LEADER.
				for (int i = 0; i <= SaveGameManager.lowestDifficulty; ++i)
				{
					CompleteAchievement((AchievementID)i);
				}
				// The two fight-table achievements need every slot set to '1', and they are only
				// checked when lowestDifficulty is at least 2.
				if (SaveGameManager.lowestDifficulty >= 2)
				{
					bool safeCheck = true;
					for (int i = 0; i < m_TahiraSafeTable.Length; i++)
					{
						if (m_TahiraSafeTable[i] != '1')
						{
							safeCheck = false;
							break;
						}
					}
					if (safeCheck)
						CompleteAchievement(AchievementID.PLAY_IT_SAFE);

					bool noDeaths = true;
					for (int i = 0; i < m_NoDeathsTable.Length; i++)
					{
						if (m_NoDeathsTable[i] != '1')
						{
							noDeaths = false;
							break;
						}
					}
					if (noDeaths)
						CompleteAchievement(AchievementID.NO_ONE_LEFT_BEHIND);
				}
				bool allInteractions = true;
				for (int i = 0; i < m_InteractionTable.Length; i++)
				{
                    if (m_InteractionTable[i] != '1')
                    {
                        allInteractions = false;
                        break;
                    }
                }
                if (allInteractions)
                    CompleteAchievement(AchievementID.ALL_INTERACTIONS);
			}
		}

		/// <summary>
		/// Member order matters: the values index m_Achievements, HitStoryCheck casts difficulty
		/// numbers onto the first four, and the names are used as Steam keys.
		/// </summary>
		private enum AchievementID
		{
			WIN_GAME_WAYFARER,
			WIN_GAME_VOYAGER,
			WIN_GAME_LEADER,
			WIN_GAME_PRINCESS,
			TAHIRA_UNBOUND,
			WALK_IN_THE_LIGHT,
			SLAM,
			TRICK_SHOT,
			STRIKE,
			CANT_CATCH_ME,
			PLAY_IT_SAFE,
			LEAD_FROM_THE_FRONT,
			NO_ONE_LEFT_BEHIND,
			MIND_THE_GAP,
			HES_DEAD_JIM,
			A_VALIANT_DEATH,
			PEEK_A_BOO,
			ALL_INTERACTIONS,
		};

		/// <summary>
		/// The achieved flag is also written directly by Steam's GetAchievement through an out
		/// parameter.
		/// </summary>
		private class AchievementData
        {
			public AchievementID name;
			public bool achieved;
			public AchievementData(AchievementID id)
			{
				name = id;
			}
		}
    }
	
	public class AnimationBundleRequest : MonoBehaviour
	{
		[SerializeField]
		string m_BundleName;
		[SerializeField]
		Animator m_Animator;
		[SerializeField]
		Animator[] m_Animators = new Animator[0];

		/// <summary>
		/// Falls back to an Animator on the same object, and subscribes only when there is at least
		/// one animator to fill.
		/// </summary>
		void Awake()
		{
			if (!m_Animator)
				m_Animator = GetComponent<Animator>();

			if (m_Animator || m_Animators.Length > 0)
				AssetBundleLoader.OnStartLoadingBundles += RequestBundle;
		}

		/// <summary>
		/// Unsubscribes after sending its requests so they are made once; if no loader instance
		/// exists yet, it stays subscribed and tries again the next time loading starts.
		/// </summary>
		private void RequestBundle()
		{
			if (AssetBundleLoader.instance)
			{
				AssetBundleLoader.instance.RequestAnimator(m_Animator, m_BundleName, false);
				for (int i = 0; i < m_Animators.Length; ++i)
				{
					if (m_Animators[i])
						AssetBundleLoader.instance.RequestAnimator(m_Animators[i], m_BundleName, false);
				}
				AssetBundleLoader.OnStartLoadingBundles -= RequestBundle;
			}
		}

		void OnDestroy()
		{
			AssetBundleLoader.OnStartLoadingBundles -= RequestBundle;
		}
    }
}
