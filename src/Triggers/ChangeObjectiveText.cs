using UnityEngine;

namespace Echoes.Triggers
{
	/// <summary>
	/// Adds, replaces or removes an objective line, chosen by its index in the objectives data, on
	/// the story objective panel or, in a battle, on the combat objective panel.
	/// </summary>
	public class ChangeObjectiveText : BaseTrigger
	{
		public enum Change
		{
			Add,
			Replace,
			Remove
		}

		[SerializeField] private bool m_CombatPanel			= false;
		[SerializeField] private Change m_Change			= Change.Add;
		[SerializeField] private int m_Index				= 0;
		/// <summary>
		/// The line that takes the place of m_Index; read only by Replace.
		/// </summary>
		[SerializeField] private int m_NewIndex				= 0;

		public override void Activate()
		{
			ObjectivePanel panel = m_CombatPanel ? (ObjectivePanel)CombatObjectivePanel.instance : StoryObjectivePanel.instance;

			switch (m_Change)
			{
				case Change.Add:
					panel.AddObjectiveText(m_Index);
					break;

				case Change.Replace:
					panel.ReplaceText(m_Index, m_NewIndex);
					break;

				case Change.Remove:
					panel.RemoveText(m_Index);
					break;
			}

			Finish();
		}
	}
}
