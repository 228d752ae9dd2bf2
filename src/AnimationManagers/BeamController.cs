using UnityEngine;

namespace Echoes.AnimationManagers
{
	/// <summary>
	/// Tahira's beam effect in the story; the animation itself lives in its Animator.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class BeamController : MonoBehaviour
	{
		const string _Fire = "Fire";

		/// <summary>
		/// Plays the beam once; nothing waits for it to end.
		/// </summary>
		public void StartAnimation()
		{
			GetComponent<Animator>().SetTrigger(_Fire);
		}
	}
}
