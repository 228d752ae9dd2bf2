using UnityEngine;

namespace Echoes
{
	/// <summary>
	/// Reads the fast-forward key each frame. While it is held, units that are not walking move
	/// and animate at double speed and play their fast attack sounds.
	/// </summary>
	public class FastForward : MonoBehaviour
	{
		static bool _FastForward;

		/// <summary>
		/// Whether the fast-forward key is held.
		/// </summary>
		public static bool fastForward
		{
			get { return _FastForward; }
		}

		void Update()
		{
			_FastForward = Inputs.KeyHeld(Inputs.Key.FastForward);
		}

		void OnDisable()
		{
			_FastForward = false;
		}
	}
}
