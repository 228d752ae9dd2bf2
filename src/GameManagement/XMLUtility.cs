using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Echoes.GameManagement
{
/// <summary>
/// Names and helpers for the save-profile XML. Lookups search all descendants, not just direct
/// children, so a name matches at any depth.
/// </summary>
public static class XMLUtility 
{
	/// <summary>
	/// The name of the save file totally
	/// </summary>
	public const string _SaveFile = "SaveFile";

	/// <summary>
	/// The editor save directory.
	/// This is only used in the editor, so you can do a "New Game" and then quit, saving your changes into a separate space to prevent that same data from being used in build.
	/// </summary>
	public const string _EditorSaveDirectory = "/.SaveGames/";

	/// <summary>
	/// The save directory
	/// </summary>
	public const string _SaveDirectory = "/SaveGames/";

	/// <summary>
	/// The name to look for when loading setting stats
	/// </summary>
	public const string _SettingsName = "Settings";

	/// <summary>
	/// The name used for "Profile" type xml elements, that contain all of the data for an individual file.
	/// </summary>
	public const string _Profile = "Profile";

	/// <summary>
	/// The file type of Profile files.
	/// </summary>
	public const string _XSav = ".sav";

	/// <summary>
	/// The name for the attribute that designates the scene name
	/// </summary>
	public const string _Scene = "Scene";

	/// <summary>
	/// The name for the global variable that determines the game's difficulty.
	/// </summary>
	public const string _Difficulty = "Difficulty";

	/// <summary>
	/// The name of the Global Variable that represents the lowest difficulty recorded for the profile.
	/// </summary>
	public const string _LowestDifficulty = "LowestDifficulty";

	/// <summary>
	/// The name of the file that is loaded when starting up the game without having previously selected a profile.
	/// </summary>
	public const string _DefaultProfileName = "Profile1"+ _XSav;

	/// <summary>
	/// The xml element that holds all of the player's mute toggles.
	/// </summary>
	public const string _PlayerSettings = "PlayerSettings";

	/// <summary>
	/// The name of the element that contains checkpoint information
	/// </summary>
	public const string _Checkpoint = "Checkpoint";

	/// <summary>
	/// The name of the element containing the keybinds.
	/// </summary>
	public const string _KeyBindings = "KeyBindings";

	/// <summary>
	/// The name of the xml element that contains all GlobalVariables for the save file.
	/// </summary>
	public const string _GlobalVariables = "GlobalVariables";
	
	/// <summary>
	/// The name of the xml element that contains the last loaded save
	/// </summary>
	public const string _LastLoaded = "LastLoaded";

	/// <summary>
	/// The name of the Initialised attribute within the save file, which tells the game if the file has been initialised for a new game.
	/// </summary>
	public const string _Initialised = "Initialised";

	/// <summary>
	/// The suffix appended to old save files
	/// </summary>
	public const string _Old = ".old";

	/// <summary>
	/// The day as an int
	/// </summary>
	public const string _Day = "Day";

	/// <summary>
	/// The month as an int
	/// </summary>
	public const string _Month = "Month";

	/// <summary>
	/// The year as an int
	/// </summary>
	public const string _Year = "Year";

	/// <summary>
	/// Name of the resolution element for game settings
	/// </summary>
	public const string _Resolution = "Resolution";

	/// <summary>
	/// The unit child element within a profile
	/// </summary>
	public const string _Unit = "Unit";

	/// <summary>
	/// Sets the value of an element, where changing the name will 
	/// first search for that element within the element before creating 
	/// that child element.
	/// </summary>
	/// <param name="element">Element.</param>
	/// <param name="name">Name.</param>
	/// <param name="value">Value.</param>
	public static void SetValueInXML(XElement element, string name, string value)
	{
		// Keeps only the first matching descendant and deletes the duplicates from the tree. The
		// index stays at 1 because RemoveAt shifts the next item into that slot.
		List<XElement> elements = element.Descendants().Where(el => el.Name == name).ToList();
		if(elements.Count > 0)
		{
			int i = 1;
			while(i < elements.Count)
			{
				elements[i].Remove();
				elements.RemoveAt(i);
			}
		}
		if(elements.Count == 0)
		{
			XElement newElement = new XElement(name);
			// A missing element is created as a direct child of the given element.
			element.Add(newElement);
			elements.Add(newElement);
		}
		elements[0].Value = value;
	}

	/// <summary>
	/// Given an xml element and a parameter value, will attempt to parse the value as an int.
	/// Sets the value automatically to the default if no element is found.
	/// </summary>
	/// <returns>The int from within the given xml element.</returns>
	/// <param name="element">The parent element.</param>
	/// <param name="name">Name of the element within the parent.</param>
	/// <param name="defaultValue">The default value.</param>
	public static int GetIntFromXML(XElement element, string name, int defaultValue)
	{
		// Unlike the float and bool readers, this writes the default into the XML when the element
		// is missing.
		XElement data = GetData(name, element);
		if(data == null)
		{
			SetValueInXML(element, name, defaultValue.ToString());
			return defaultValue;
		}
		int val;
		if(!int.TryParse(data.Value, out val))
		{
			val = defaultValue;
			// An unparsable value is overwritten in the XML with the default, so the next read
			// parses cleanly.
			data.Value = defaultValue.ToString();
		}
		return val;
	}
		
	/// <summary>
	/// Given an xml element and a parameter value, will attempt to parse the value as a float.
	/// </summary>
	/// <returns>The float from within the given xml element.</returns>
	/// <param name="element">The parent element.</param>
	/// <param name="name">Name of the element within the parent.</param>
	/// <param name="defaultValue">The default value.</param>
	public static float GetFloatFromXML(XElement element, string name, float defaultValue)
	{
		XElement data = GetData(name, element);
		if(data == null)
		{
			return defaultValue;
		}
		float val;
		if(!float.TryParse(data.Value, out val))
		{
			val = defaultValue;
			// Uses the current culture for both parse and ToString, so the stored text follows the
			// machine's number format.
			data.Value = defaultValue.ToString();
		}
		return val;
	}
		
	/// <summary>
	/// Given an xml element and a parameter value, will attempt to parse the value as a bool.
	/// </summary>
	/// <returns>The bool from within the given xml element.</returns>
	/// <param name="element">The parent element.</param>
	/// <param name="name">Name of the element within the parent.</param>
	/// <param name="defaultValue">The default value.</param>
	public static bool GetBoolFromXML(XElement element, string name, bool defaultValue)
	{
		XElement data = GetData(name, element);
		if(data == null)
		{
			return defaultValue;
		}
		bool val;
		if(!bool.TryParse(data.Value, out val))
		{
			val = defaultValue;
			data.Value = defaultValue.ToString();
		}
		return val;
	}

	/// <summary>
	/// Given a parent xml element and a name, searches the list of descendent elements until one matches the name,
	/// then returns that child element.
	/// </summary>
	/// <returns>The data.</returns>
	/// <param name="name">Name.</param>
	/// <param name="master">Master.</param>
	public static XElement GetData(string name, XElement master)
	{
		if(master == null)
		{
			return null;
		}
		// Deletes duplicate matches as a side effect, so even reading can change the document.
		List<XElement> elements = master.Descendants().Where(el => el.Name == name).ToList();
		if(elements.Count == 0)
		{
			return null;
		}
		if(elements.Count > 1)
		{
			int i = 1;
			while(i < elements.Count)
			{
				elements[i].Remove();
				elements.RemoveAt(i);
			}
		}
		return elements[0];
	}

	/// <summary>
	/// Add a state to the XML document.
	/// </summary>
	/// <param name="newState">Element.</param>
	/// <param name="master">Master.</param>
	public static void AddSerializedState(XElement newState, XElement master)
	{
		if(master == null || newState == null)
		{
			return;
		}
		// Clears every existing element with that name at any depth before adding the new one, so
		// only one copy remains, as a direct child of master.
		ClearSerializedState(master, newState.Name);
		master.Add(newState);
	}
	/// <summary>
	/// Clears the serialized state of the given xml element's name
	/// </summary>
	/// <param name="master">Master.</param>
	/// <param name="name">Name.</param>
	public static void ClearSerializedState(XElement master, XName name)
	{
		List<XElement> items = master.Descendants().Where(el => el.Name == name).ToList();
		foreach(XElement item in items)
		{
			item.Remove();
		}
	}
}
}
