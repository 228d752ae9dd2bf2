/*
 * Fades the sprites of a set of units in or out. The set is the configured list plus any units
 * standing on the tiles of the given areas. The colour comes from the scene sprite colour, with
 * only its alpha changed. A zero fade time sets the alpha at once; otherwise a coroutine animates
 * it each frame.
 */
using System.Collections;
using System.Collections.Generic;
using Echoes.Units;
using UnityEngine;

namespace Echoes.Triggers
{
    public class FadeUnits : BaseTrigger
    {
        [SerializeField]
        private float m_FadeTime;
        [SerializeField]
        private bool m_HoldForDuration;
        [SerializeField]
        private IntRect[] m_Areas = new IntRect[0];
        [SerializeField]
        private List<UnitManager> m_Units = new List<UnitManager>();
        [SerializeField]
        private bool m_FadeIn = true;

        public override void Activate()
        {
            for (int aIndex = 0; aIndex < m_Areas.Length; ++aIndex)
            {
                for (int tIndex = 0; tIndex < m_Areas[aIndex].tiles.Count; ++tIndex)
                {
                    UnitManager unit = Grid.instance.GetUnit(m_Areas[aIndex].tiles[tIndex]);

                    // Skips empty tiles and units already in the list. The list keeps these
                    // additions across activations.
                    if (unit && !m_Units.Contains(unit))
                    {
                        m_Units.Add(unit);
                    }
                }
            }

            if (m_FadeTime == 0)
            {
                Color c = SceneSettings.spriteColor;
                c.a = m_FadeIn ? 1 : 0;

                for (int uIndex = 0; uIndex < m_Units.Count; ++uIndex)
                {
                    m_Units[uIndex].sprite.color = c;
                }
            }
            else
            {
                StartCoroutine(FadeAll());
            }

            // Finishes now unless it is holding for a nonzero fade, in which case FadeAll finishes
            // when its loop ends.
            if (!m_HoldForDuration || m_FadeTime == 0f)
            {
                Finish();
            }
        }

        private IEnumerator FadeAll()
        {
            float time = 0f;

            while (time < m_FadeTime)
            {
                time += Time.deltaTime;

                Color c = SceneSettings.spriteColor;
                // Example: a fade time of 2 and a time of 1 give alpha 0.5 when fading in.
                // Mathf.Lerp clamps t, so a last frame that overshoots the fade time still lands
                // on the end alpha.
                c.a = Mathf.Lerp(m_FadeIn ? 0 : 1, m_FadeIn ? 1 : 0, time / m_FadeTime);

                for (int index = 0; index < m_Units.Count; ++index)
                {
                    m_Units[index].sprite.color = c;
                }

                yield return null;
            }

            if (m_HoldForDuration)
            {
                Finish();
            }
        }
    }
}
