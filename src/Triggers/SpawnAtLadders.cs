using System.Collections.Generic;
using UnityEngine;

namespace Echoes.Triggers
{
	/// <summary>
	/// Reinforcements climb every standing ladder, the spawners taken in turn; with no ladder
	/// standing nobody comes.
	/// </summary>
	public class SpawnAtLadders : BaseTrigger
	{
		[SerializeField] private List<UnitSpawnManager> m_Spawners = new List<UnitSpawnManager>();

		public override void Activate()
		{
			LadderManager.instance.SpawnAll(m_Spawners);
			Finish();
		}
	}
}
