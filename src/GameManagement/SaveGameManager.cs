/*
 * Keeps the game's save data as XML elements in memory: one settings element and up to five
 * profile slots, with one profile active at a time. Awake reads the version numbers, the settings
 * file and every profile. Profiles come from Steam Remote Storage when Steam is initialised, or
 * from UTF-32 files under the data path otherwise. It then activates the profile marked
 * LastLoaded, or slot 1. Other systems feed state in through Start's event bindings and the
 * Add/Get methods, and each WriteSave stamps the version, raises OnSaveProfile and then writes the
 * active profile. Slot numbers taken by public methods are 1-based while the array is 0-based.
 */
using UnityEngine;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Echoes.Triggers;
using Echoes.GameManagement;

namespace Echoes.GameManagement
{
	public class SaveGameManager : MonoBehaviour 
	{
		private const string _VMaj = "VersionMajor";
		private const string _VMin = "VersionMinor";
		private const string _VRev = "VersionRevision";

		/// <summary>
		/// Number of profile slots; public slot numbers run from 1 to this value.
		/// </summary>
		private const int _NumberOfProfiles = 5;
		[SerializeField]
		private TextAsset m_VersionData;
		private	int[] m_VersionNumber = new int[3];

		/// <summary>
		/// m_ActiveProfile is the entry of m_AllProfiles for m_CurrentProfile; m_PlayerSettings is
		/// the settings root and is assigned on every path through Awake.
		/// </summary>
		private XElement m_ActiveProfile, m_PlayerSettings;
		private XElement[] m_AllProfiles = new XElement[_NumberOfProfiles];
		/// <summary>
		/// 1-based slot number of the active profile; subtract one to index m_AllProfiles or a
		/// Steam slot.
		/// </summary>
		private int m_CurrentProfile = 1;
		private string m_ProfilePath, m_SettingsPath;

		/// <summary>
		/// Mirrors the profile's Initialised value; UpdateLevel sets it true and CreateProfile sets
		/// it false.
		/// </summary>
		private bool m_CurrentSaveIsInitialised;
		private int m_CurrentLevel, m_CurrentCheckpoint;

		/// <summary>
		/// SetDifficulty keeps these in 0 to 3, with the lowest difficulty chosen tracked alongside
		/// the current one.
		/// </summary>
		private int m_CurrentDifficulty, m_LowestDifficulty;

		private static SaveGameManager _Instance = null;

		/// <summary>
		/// OnSaveProfile fires inside WriteSave before the write to storage, so subscribers can add
		/// state first; OnLoadProfile fires at the end of SetActiveProfile.
		/// </summary>
		public static event System.Action OnSaveProfile, OnLoadProfile;

		public static SaveGameManager instance
		{
			get
			{
				return _Instance;
			}
		}

		public static int difficulty
		{
			get
			{
				// Falls back to 3 when no manager exists or it has been destroyed.
				return _Instance ? instance.m_CurrentDifficulty : 3;
			}
		}

		public static int lowestDifficulty
		{
			get
			{
				return _Instance ? instance.m_LowestDifficulty : 3;
			}
		}

		public int currentCheckpoint
		{
			get
			{
				return m_CurrentCheckpoint;
			}
		}

		public int currentLevel
		{
			get
			{
				return m_CurrentLevel;
			}
		}

		public int profileIndex
		{
			get
			{
				return m_CurrentProfile;
			}
		}

		/// <summary>
		/// Returns the array itself, so callers see and share the stored numbers.
		/// </summary>
		public int[] versionNumber
		{
			get
			{
				return m_VersionNumber;
			}
		}

		public bool saveExists
		{
			get
			{
				return m_CurrentSaveIsInitialised;
			}
		}

		private void Awake()
		{
			// Only the first manager survives; later copies destroy their game object and skip all
			// loading.
			if(_Instance == null)
			{
				_Instance = this;
			}
			else if(_Instance != this)
			{
				Destroy(gameObject);
				return;
			}

			// Each descendant whose text parses as an integer fills the next slot: elements
			// reading 1, 4 and 2 give version 1.4.2, and a non-numeric element is skipped without
			// advancing the index.
			XElement versionXML = XElement.Parse(m_VersionData.text);
			int index = 0;
			foreach(XElement v in versionXML.Descendants())
			{
				if(!int.TryParse(v.Value, out m_VersionNumber[index])) continue;
				
				++index;
				if(index >= m_VersionNumber.Length) break;
			}

			StringBuilder workingPath;
			workingPath = new StringBuilder(Application.dataPath);
			workingPath.Append("/SaveGames/");

			// A .SaveGames folder under the data path is renamed to SaveGames before any path
			// below is used.
			if(Directory.Exists(new StringBuilder(Application.dataPath).Append("/.SaveGames/").ToString()))
			{
				Directory.Move
				(
					new StringBuilder(Application.dataPath).Append("/.SaveGames/").ToString(),
					workingPath.ToString()
				);
			}

			// workingPath still holds the SaveGames folder here, so this yields
			// SaveGames/Settings.sav.
			workingPath.Append("Settings").Append(".sav");
			m_SettingsPath = workingPath.ToString();
			if(File.Exists(m_SettingsPath))
			{
				// WriteSettings writes UTF-32 bytes, so that decoding is tried first;
				// XElement.Load then handles files in encodings an XML reader can detect.
				try 
				{
					m_PlayerSettings = XElement.Parse(Encoding.UTF32.GetString(File.ReadAllBytes(m_SettingsPath)));
				}
				catch 
				{
					try
					{
						m_PlayerSettings = XElement.Load(m_SettingsPath);
					} 
					catch
					{
						// When neither format parses, the file is deleted and the default settings
						// are used in its place.
						File.Delete(m_SettingsPath);
						m_PlayerSettings = new XElement("SaveFile");
					}
				}
			}
			else m_PlayerSettings = new XElement("SaveFile");

			GlobalVariableManager.settings.SetValuesFromXML(GetDataFromSettings("GlobalVariables"));

			// Rebuilt because workingPath now ends in the settings file name; the folder is
			// created so later profile writes have a target.
			workingPath = new StringBuilder(Application.dataPath).Append("/SaveGames/");
			Directory.CreateDirectory(workingPath.ToString());

			// With Steam, slots come from cloud storage and local profile files are not read.
			if(SteamManager.Initialized)
			{
				m_AllProfiles = SteamCloudsaves.GetProfiles();

				for(int i = 0; i < m_AllProfiles.Length; ++i)
				{
					// Every slot flagged LastLoaded is activated in order; each activation writes
					// the previous one back with the flag cleared, so the last flagged slot stays
					// active.
					if(XMLUtility.GetBoolFromXML(m_AllProfiles[i], "LastLoaded", false))
					{
						SetActiveProfile(i + 1);
					}
				}
			}
			else
			{ 
				for(int i = 1; i <= _NumberOfProfiles; ++i)
				{
					workingPath = new StringBuilder(Application.dataPath).Append("/SaveGames/").Append("Profile").Append(i).Append(".sav");
					string path = workingPath.ToString();
					
					XElement profile = null;
					if(File.Exists(path))
					{
						try 
						{
							profile = XElement.Parse(Encoding.UTF32.GetString(File.ReadAllBytes(path)));
						}
						catch
						{
							try
							{
								profile = XElement.Load(path);
							} 
							catch
							{
								// An unreadable profile is deleted and its slot left empty; later
								// slots still load.
								File.Delete(path);
							}
						}
					}
					
					if(profile != null)
					{//Profile exists
						m_AllProfiles[i - 1] = profile;
						
						//Check to see whether it was the last one played
						if(XMLUtility.GetBoolFromXML(profile, "LastLoaded", false))
						{
							SetActiveProfile(i);
						}
					}
				}
			}

			// When no slot was flagged, slot 1 is activated, which creates and writes an empty
			// profile if the slot is empty.
			if(m_ActiveProfile == null) SetActiveProfile(1);
		}

		/// <summary>
		/// Checkpoint hits clear suspended state and save, serialized states go into the active
		/// profile, save points write it, and level loads record the scene.
		/// </summary>
		private void Start()
		{
			//Bind the behaviours to the writing of the save
			SceneTriggerManager.OnHitCheckpoint += UpdateCheckpoint;
			Checkpoint.OnSerialize += AddStateToProfile;
			Checkpoint.OnHitSavePoint += WriteSave;
			LevelLoader.OnLoadLevel += UpdateLevel;
		}

		public XElement GetDataFromProfile(string name)
		{
			return m_ActiveProfile != null ? XMLUtility.GetData(name, m_ActiveProfile) : null;
		}

		public XElement GetDataFromSettings(string name)
		{
			return XMLUtility.GetData(name, m_PlayerSettings);
		}

		public void AddStateToProfile(XElement newState)
		{
			// States arriving while no profile is active are dropped.
			if(m_ActiveProfile == null) return;

			XMLUtility.AddSerializedState(newState, m_ActiveProfile);
		}

		public void AddStateToSettings(XElement newState)
		{
			XMLUtility.AddSerializedState(newState, m_PlayerSettings);
		}
		#region Save/load

		/// <summary>
		/// Removes SuspendedState from the active profile and writes the profile at once.
		/// </summary>
		public void ClearSuspendState()
		{
			XMLUtility.ClearSerializedState(m_ActiveProfile, "SuspendedState");
			WriteSave();
		}

		public XElement GetProfile(int index)
		{
			// Out-of-range numbers return null instead of being clamped; an in-range empty slot
			// also returns null.
			if(index <= 0 || index > _NumberOfProfiles) return null;

			return m_AllProfiles[index - 1];
		}

		public XElement CreateProfile(int index)
		{
			// Clamped like SetActiveProfile, so 0 maps to slot 1 and 9 to slot 5; an occupied slot
			// is returned unchanged.
			index = Mathf.Clamp(index, 1, _NumberOfProfiles);
			if(m_AllProfiles[index - 1] != null)
			{
				return m_AllProfiles[index - 1];
			}

			// A new profile starts with Initialised false and the current version, and stays in
			// memory until the next WriteSave.
			XElement data = new XElement("Profile");

			XElement elem = new XElement("Initialised");
			elem.Value = false.ToString();
			data.Add(elem);
			XMLUtility.SetValueInXML(data, _VMaj, m_VersionNumber[0].ToString());
			XMLUtility.SetValueInXML(data, _VMin, m_VersionNumber[1].ToString());
			XMLUtility.SetValueInXML(data, _VRev, m_VersionNumber[2].ToString());

			m_AllProfiles[index - 1] = data;
			m_CurrentSaveIsInitialised = false;

			return data;
		}

		//Index is relative to the save selected in the menus, so don't get fancy
		public void SetActiveProfile(int index)
		{
			// Clamps to 1..5; for example 7 selects slot 5.
			index = Mathf.Clamp(index, 1, _NumberOfProfiles);

			// The outgoing profile is written with LastLoaded false before m_CurrentProfile and
			// m_ProfilePath move, so it goes to its own file or Steam slot.
			if(m_ActiveProfile != null)
			{//If we have a loaded profile, unload it
				XMLUtility.SetValueInXML(m_ActiveProfile, "LastLoaded", false.ToString());
				WriteSave();
			}

			m_ActiveProfile = m_AllProfiles[index - 1];
			if(m_ActiveProfile == null)
			{//If our profile doesn't exist, create it
				m_ActiveProfile = CreateProfile(index);
			}

			XMLUtility.SetValueInXML(m_ActiveProfile, "LastLoaded", true.ToString());
			m_CurrentProfile = index;
			StringBuilder workingPath = new StringBuilder(Application.dataPath);
			workingPath.Append("/SaveGames/");
			workingPath.Append("Profile");
			workingPath.Append(index);
			workingPath.Append(".sav");
			// Set even when Steam is used, where WriteSave does not read it.
			m_ProfilePath = workingPath.ToString();

			// Cached fields are refreshed from the profile; missing entries give difficulty 0,
			// scene 1, checkpoint 0 and not initialised.
			m_CurrentDifficulty = XMLUtility.GetIntFromXML(m_ActiveProfile, "Difficulty", 0);
			m_LowestDifficulty = XMLUtility.GetIntFromXML(m_ActiveProfile, "LowestDifficulty", 0);

			m_CurrentLevel = XMLUtility.GetIntFromXML(m_ActiveProfile, "Scene", 1);
			m_CurrentCheckpoint = XMLUtility.GetIntFromXML(m_ActiveProfile, "Checkpoint", 0);
			m_CurrentSaveIsInitialised = XMLUtility.GetBoolFromXML(m_ActiveProfile, "Initialised", false);

			GlobalVariableManager.decisions.SetValuesFromXML(GetDataFromProfile("GlobalVariables"));

			// A profile missing any version field (read as -1) loses its SuspendedState; only
			// presence is checked, and WriteSave below stamps the current version either way.
			int[] compareVersionNum = new int[3];
			compareVersionNum[0] = XMLUtility.GetIntFromXML(m_ActiveProfile, _VMaj, -1);
			compareVersionNum[1] = XMLUtility.GetIntFromXML(m_ActiveProfile, _VMin, -1);
			compareVersionNum[2] = XMLUtility.GetIntFromXML(m_ActiveProfile, _VRev, -1);

			for(int i = 0; i < compareVersionNum.Length; ++i)
			{
				if(compareVersionNum[i] >= 0) continue;
				
				XMLUtility.ClearSerializedState(m_ActiveProfile, "SuspendedState");
				break;
			}
			WriteSave();

			if(OnLoadProfile != null) OnLoadProfile();
		}

		public void DeleteActiveProfile()
		{
			if(SteamManager.Initialized)
			{
				// Steam slots are 0-based, hence the minus one.
				SteamCloudsaves.DeleteProfile(m_CurrentProfile - 1);
			}
			else
			{
				File.Delete(m_ProfilePath);
			}
			m_ActiveProfile = null;
			m_AllProfiles[m_CurrentProfile - 1] = null;
			// Each remaining slot is activated in turn, so the highest-numbered one ends active:
			// with slots 2 and 4 left, 2 is activated, then written with LastLoaded false when 4
			// takes over.
			for(int i = 0; i < m_AllProfiles.Length; ++i)
			{
				if(m_AllProfiles[i] != null) SetActiveProfile(i + 1);
			}
			// With no slots left, slot 1 is recreated empty.
			if(m_ActiveProfile == null) SetActiveProfile(1);
		}

		public void ReplaceActiveProfile()
		{
			if(SteamManager.Initialized)
			{
				SteamCloudsaves.DeleteProfile(m_CurrentProfile - 1);
			}
			else
			{
				File.Delete(m_ProfilePath);
			}
			// Clearing the active profile first stops SetActiveProfile from writing the old data
			// back, so the slot is recreated empty.
			m_ActiveProfile = null;
			m_AllProfiles[m_CurrentProfile - 1] = null;
			SetActiveProfile(m_CurrentProfile);
		}

		/// <summary>
		/// Settings globals and input bindings are written before encoding, so anything they add to
		/// m_PlayerSettings is included; the file is always UTF-32.
		/// </summary>
		public void WriteSettings()
		{
			GlobalVariableManager.settings.WriteValues(true);
			Inputs.instance.WriteBindings();

			File.WriteAllBytes(m_SettingsPath, Encoding.UTF32.GetBytes(m_PlayerSettings.ToString()));
		}

		/// <summary>
		/// Runs on each save point through the Start binding, and after profile, level and
		/// checkpoint changes; the version stamp is what SetActiveProfile checks before keeping
		/// SuspendedState.
		/// </summary>
		private void WriteSave()
		{
			XMLUtility.SetValueInXML(m_ActiveProfile, _VMaj, m_VersionNumber[0].ToString());
			XMLUtility.SetValueInXML(m_ActiveProfile, _VMin, m_VersionNumber[1].ToString());
			XMLUtility.SetValueInXML(m_ActiveProfile, _VRev, m_VersionNumber[2].ToString());

			GlobalVariableManager.decisions.WriteValues(false);
			//Allow other scripts to write to their save slots before we write to disk
			if(OnSaveProfile != null) OnSaveProfile();

			// Under Steam the profile goes to cloud slot m_CurrentProfile - 1; otherwise
			// m_ProfilePath receives UTF-32 bytes.
			if(SteamManager.Initialized)
			{
				SteamCloudsaves.WriteProfile(m_ActiveProfile, m_CurrentProfile - 1);
			}
			else
			{
				File.WriteAllBytes(m_ProfilePath, Encoding.UTF32.GetBytes(m_ActiveProfile.ToString()));
			}
		}

		/// <summary>
		/// Records today's date and marks the save as started on every level load; the profile is
		/// written only for a positive scene index.
		/// </summary>
		public void UpdateLevel(int index)
		{
			m_CurrentSaveIsInitialised = true;
			XElement date;

			date = new XElement("Day");
			date.Value = System.DateTime.Now.Day.ToString();
			XMLUtility.AddSerializedState(date, m_ActiveProfile);

			date = new XElement("Month");
			date.Value = System.DateTime.Now.Month.ToString();
			XMLUtility.AddSerializedState(date, m_ActiveProfile);

			date = new XElement("Year");
			date.Value = System.DateTime.Now.Year.ToString();
			XMLUtility.AddSerializedState(date, m_ActiveProfile);

			XMLUtility.SetValueInXML(m_ActiveProfile, "Initialised", true.ToString());
			if(index > 0)
			{
				// Entering a different scene resets the checkpoint to -1, which also clears
				// SuspendedState and writes once before the write below; reloading the same scene
				// keeps the checkpoint.
				if(m_CurrentLevel != index) UpdateCheckpoint(-1);

				m_CurrentLevel = index;
				XMLUtility.SetValueInXML(m_ActiveProfile, "Scene", index.ToString());
				XMLUtility.SetValueInXML(m_ActiveProfile, "Initialised", true.ToString());

				WriteSave();
			}
		}

		public void UpdateCheckpoint(int index)
		{
			m_CurrentCheckpoint = index;
			// Any SuspendedState is discarded when a checkpoint is reached, and the profile is
			// written at once.
			XMLUtility.ClearSerializedState(m_ActiveProfile, "SuspendedState");

			XMLUtility.SetValueInXML(m_ActiveProfile, "Checkpoint", index.ToString());

			WriteSave();
		}

		/// <summary>
		/// Not written to storage here; the values reach disk with the next WriteSave. Example:
		/// with lowest 1, choosing 3 leaves lowest at 1, choosing -1 clamps to 0 and lowers it to
		/// 0, and setLowest with 2 sets it to 2.
		/// </summary>
		public void SetDifficulty(int newDifficulty, bool setLowest = false)
		{
			m_CurrentDifficulty = Mathf.Clamp(newDifficulty, 0, 3);

			m_LowestDifficulty = setLowest ? m_CurrentDifficulty : 
				Mathf.Min(m_LowestDifficulty, m_CurrentDifficulty);

			XMLUtility.SetValueInXML(m_ActiveProfile, "Difficulty", m_CurrentDifficulty.ToString());
			XMLUtility.SetValueInXML(m_ActiveProfile, "LowestDifficulty", m_LowestDifficulty.ToString());
		}
		#endregion
	}
}
