using UnityEngine;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

namespace Echoes.GameManagement
{
	/// <summary>
	/// Reads level objectives from one XML document. The keys are the Index attributes of the
	/// Objective elements.
	/// </summary>
	public static class ObjectiveParser 
	{
		private const string _Index = "Index";
		private const string _Objective = "Objective";
		private const string _Scene = "Scene";
		private const string _Generic = "Generic";

		/// <summary>
		/// Gets the objectives for the given level and all generic objectives in the whole game.
		/// Generic objectives are added first; a level objective with an index already in use is ignored.
		/// </summary>
		/// <returns>The parsed objectives.</returns>
		/// <param name="text">Text asset representing the XML file.</param>
		/// <param name="sceneIndex">Index number of the level</param>
		public static Dictionary<int, string> ParseObjectives(TextAsset text, int sceneIndex)
		{
			Dictionary<int, string> output = new Dictionary<int, string>();
			// Throws on malformed XML and when text is null.
			XElement element = XElement.Parse(text.text);

			// Generic objectives go in first, so on a clash with a level objective of the same
			// index the generic text is kept.
			GetObjectives(element.Descendants().Where(el=> el.Name == _Objective && el.Parent.Name == _Generic), output);

			GetObjectives(element.Descendants().Where(el=> el.Name == _Objective && 
														   el.Parent.Name == _Scene &&
														   el.Parent.Attribute(_Index) != null &&
														   el.Parent.Attribute(_Index).Value == sceneIndex.ToString()), output);

			
			return output;
		}

		/// <summary>
		/// Gets the objectives from the objective text and places them in the referenced dictionary.
		/// </summary>
		/// <param name="objectives">Text representing the objectives</param>
		/// <param name="output">Dictionary holding objectives as they are extracted, special indeces</param>
		private static void GetObjectives(IEnumerable<XElement> objectives, Dictionary<int, string> output)
		{
			foreach(XElement objective in objectives)
			{
				int index;
				// Objectives with a missing or non-integer Index are dropped without a log
				// message.
				if(objective.Attribute(_Index) != null && int.TryParse(objective.Attribute(_Index).Value, out index))
				{
					if(output.ContainsKey(index))
					{
						Debug.LogError("Duplicate key in objectives: " + index + ". Ignoring second instance of key");
						continue; // skip to next value in the array
					}
					// objective.Value holds all nested text joined together, without the tags.
					output.Add(index, objective.Value);
				}
			}
		}
	}
}
