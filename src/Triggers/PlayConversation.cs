using System.Collections;
using UnityEngine;

using Echoes.CameraTools;
using Echoes.GameManagement;
using Echoes.Units;

namespace Echoes.Triggers
{
	/// <summary>
	/// Plays a conversation of the scene's chapter from one of its openings and finishes when it
	/// has ended; a timed one moves on by itself after each line's hold time. While it runs, a
	/// line's Camera script pans the story camera to its point, and the player cannot advance
	/// until the pan is over, and its Conditions are stored as decision integers. Tahira stands
	/// while it runs and takes control, with the camera, back at its end.
	/// </summary>
	public class PlayConversation : BaseTrigger
	{
		[SerializeField] private int m_Conversation		= -1;
		[SerializeField] private int m_RootIndex		= 0;
		[SerializeField] private bool m_Timed			= false;

		private StoryManager m_Story;
		private bool m_HeldTahira;

		public override void Activate()
		{
			m_Story = StoryManager.instance;
			m_Story.OnAdvanceConversation += ShowEntry;
			m_Story.OnEndConversation += EndConversation;

			m_HeldTahira = Tahira.instance && Tahira.instance.playerControl;
			if (m_HeldTahira)
			{
				Tahira.instance.DisablePlayerControl();
			}

			if (m_Timed)
			{
				m_Story.TogglePlayerInteraction(false);
			}

			m_Story.StartConversation(m_Conversation, m_RootIndex);
		}

		private void ShowEntry(ConversationEntry entry)
		{
			// The end of the conversation is announced without an entry.
			if (entry == null)
			{
				return;
			}

			for (int i = 0; i < entry.conditions.Count; i++)
			{
				GlobalVariableManager.decisions.SetInt(entry.conditions[i].key, entry.conditions[i].value);
			}

			if (entry.cameraMove.HasValue)
			{
				Conversation.CameraMove move = entry.cameraMove.Value;

				// Without a time the pan takes the camera's own time for the distance.
				if (move.time.HasValue)
				{
					StoryCamera.instance.Move(move.move, move.time.Value);
				}
				else
				{
					StoryCamera.instance.MoveDynamic(move.move);
				}

				m_Story.EnableHold();
				StartCoroutine(HoldWhilePanning());
			}
		}

		private IEnumerator HoldWhilePanning()
		{
			while (StoryCamera.instance.moving)
			{
				yield return null;
			}

			m_Story.DisableHold();
		}

		private void EndConversation()
		{
			m_Story.OnAdvanceConversation -= ShowEntry;
			m_Story.OnEndConversation -= EndConversation;

			if (m_Timed)
			{
				m_Story.TogglePlayerInteraction(true);
			}

			if (m_HeldTahira)
			{
				Tahira.instance.EnablePlayerControl();
			}

			Finish();
		}
	}
}
