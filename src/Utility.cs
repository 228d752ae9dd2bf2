using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace Echoes
{
	/// <summary>
	/// Picking helpers built on UnityEngine.Random.
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Randomly selects an element from the given array.
		/// </summary>
		/// <returns>A randomly selected element of the generic array type. Null if the array has length 0.</returns>
		/// <param name="array">Array.</param>
		public static T GetRandom<T>(this T[] array)
		{
			// An empty array gives default(T) instead of throwing, which is null only for
			// reference types.
			if(array.Length == 0)
			{
				return default(T);
			}
			else
			{
				// Unity's integer Random.Range excludes the maximum, so the index stays within
				// 0..Length-1.
				return array[Random.Range(0, array.Length)];
			}
		}
		public static T GetRandom<T>(List<T> list)
		{
			if(list.Count == 0)
			{
				return default(T);
			}
			else
			{
				return list[Random.Range(0, list.Count)];
			}
		}
	}
}
