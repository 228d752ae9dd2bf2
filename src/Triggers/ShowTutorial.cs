using System.Linq;
using System.Xml.Linq;
using UnityEngine;

using Echoes.GameManagement;

namespace Echoes.Triggers
{
	/// <summary>
	/// Shows a tutorial in the tutorial box a line at a time, with an optional arrow: Okay shows
	/// the next line, and the last Okay, Skip or the fight's reset hides the box and the arrow and
	/// finishes. With the SkipTutorials setting on it finishes at once.
	/// </summary>
	public class ShowTutorial : BaseTrigger
	{
		private const string _SkipTutorials = "SkipTutorials";

		/// <summary>
		/// An XML document of which every element below the root is one line.
		/// </summary>
		[SerializeField] private TextAsset m_TutorialText;
		[SerializeField] private TutorialOverlay.ArrowType m_Arrow		= TutorialOverlay.ArrowType.None;
		[SerializeField] private Vector2 m_ArrowPosition				= Vector2.zero;
		[SerializeField] private bool m_ArrowOnGrid						= false;

		private int m_LinesLeft;

		public override void Activate()
		{
			if (GlobalVariableManager.settings.GetBoolean(_SkipTutorials, false))
			{
				Finish();
				return;
			}

			// Counted as the box splits the text, so the last Okay is known.
			m_LinesLeft = XElement.Parse(m_TutorialText.text).Descendants().Count();
			TutorialBox.instance.SetTutorialText(m_TutorialText.text);
			TutorialBox.instance.OnClickOkay += NextLine;
			TutorialBox.instance.OnSkipTutorial += EndTutorial;
			// The end of the fight, a skip included, ends the tutorial too.
			CombatManager.instance.OnResetCombat += EndTutorial;

			if (m_Arrow != TutorialOverlay.ArrowType.None)
			{
				TutorialOverlay.instance.ShowArrow(m_Arrow, m_ArrowPosition, 0f, m_ArrowOnGrid);
			}

			NextLine();
		}

		private void NextLine()
		{
			if (m_LinesLeft == 0)
			{
				EndTutorial();
				return;
			}

			m_LinesLeft--;
			TutorialBox.instance.ShowText(true, true);
		}

		private void EndTutorial()
		{
			TutorialBox.instance.OnClickOkay -= NextLine;
			TutorialBox.instance.OnSkipTutorial -= EndTutorial;
			CombatManager.instance.OnResetCombat -= EndTutorial;
			TutorialBox.instance.Hide();

			if (TutorialOverlay.instance)
			{
				TutorialOverlay.instance.Hide();
			}

			Finish();
		}
	}
}
