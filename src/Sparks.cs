using UnityEngine;

namespace Echoes
{
	/// <summary>
	/// Hit sparks: one burst of the spark animation, faced the way a unit faces.
	/// </summary>
	[RequireComponent(typeof(Animator))]
	public class Sparks : MonoBehaviour
	{
		const string _Spark = "Spark";
		const string _FacingUp = "Facing Up";

		Animator m_Animator;

		/// <summary>
		/// Faces the sparks as UnitMovement.FaceDirection faces a unit (Facing.zero keeps the
		/// current facing), then plays them once.
		/// </summary>
		public void Spark(IntVector2.Facing facing)
		{
			if(m_Animator == null)
				m_Animator = GetComponent<Animator>();
			if(facing != IntVector2.Facing.zero)
			{
				IntVector2 v = (IntVector2)facing;
				m_Animator.SetBool(_FacingUp, v.x + v.y == 1);
				Vector3 scale = transform.localScale;
				scale.x = (v.y == 0) ? -1 : 1;
				transform.localScale = scale;
			}
			m_Animator.SetTrigger(_Spark);
		}
	}
}
