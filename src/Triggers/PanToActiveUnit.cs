using UnityEngine;

using Echoes.CameraTools;
using Echoes.Units;
using Echoes.GameManagement;

namespace Echoes.Triggers
{
	/// <summary>
	/// Pans the story camera to the combat's active unit and, when held, waits out the pan.
	/// </summary>
	public class PanToActiveUnit : BaseTrigger
	{
		[SerializeField] private float m_PanTime	= 0f;
		[SerializeField] private bool m_DynamicPan	= false;
		
		[SerializeField] private bool m_HoldForDuration = true;

        public override void Activate()
		{
            float panTime = m_PanTime;
            if (CombatManager.instance.activeUnit)
            {
                // A pan time of zero asks the camera for a dynamic pan and keeps the duration it
                // returns for the wait below, for this activation only.
                if (m_PanTime == 0 || m_DynamicPan)
                {
                    panTime = StoryCamera.instance.MoveDynamic((Vector2)CombatManager.instance.activeUnit.transform.position, 0f);
                }

                else
                {
                    StoryCamera.instance.Move((Vector2)CombatManager.instance.activeUnit.transform.position, m_PanTime);
                }
                if (m_HoldForDuration && panTime > 0)
                {
                    StartCoroutine(EndAfterWait(panTime));
                }
            }
            // Finishes at once when not holding, when the pan takes no time, or when there is no
            // active unit to pan to.
            if (!m_HoldForDuration || panTime == 0 || !CombatManager.instance.activeUnit)
            {
                Finish();
            }
        }
	}
}
