using UnityEngine;

namespace Echoes.Triggers
{
	/// <summary>
	/// Puts up ladders from the battle's ladder pool on free tiles of its spawn range.
	/// </summary>
	public class AddLadders : BaseTrigger
	{
		[SerializeField] private int m_Count = 1;

		public override void Activate()
		{
			LadderManager.instance.CreateLadders(m_Count);
			Finish();
		}
	}
}
