/*
 * Fades out a unit's shadow sprite when that unit is killed or falls off a ledge, and re-enables
 * its TransparencySetter when the unit resets. The shadow's parent must hold the UnitManager, and
 * this object the SpriteRenderer. All three handlers filter the static events down to that one
 * unit.
 */
using System.Collections;
using UnityEngine;

namespace Echoes.Units {
    public class ShadowFade : MonoBehaviour {
        private UnitManager m_Unit;
        private SpriteRenderer m_Image;
        private Coroutine m_FadeCoroutine;

        private void Start() {
            m_Unit = transform.parent.GetComponent<UnitManager>();
            m_Image = transform.GetComponent<SpriteRenderer>();
            // Without a unit on the parent or a SpriteRenderer here, no events are subscribed and
            // the component does nothing.
            if (!m_Unit || !m_Image) {
                return;
            }

            UnitManager.OnResetUnit += Reset;
            UnitCombat.OnKillUnit += StartFade;
            UnitMovement.OnLedgeFall += StartFastFade;
        }

        private void OnDestroy() {
            UnitManager.OnResetUnit -= Reset;
            UnitCombat.OnKillUnit -= StartFade;
            UnitMovement.OnLedgeFall -= StartFastFade;
        }

        private void StartFade(UnitManager attacker, UnitManager deadUnit) {
            // Only the parent unit's kill starts a fade, and only while no fade is stored in
            // m_FadeCoroutine.
            if (deadUnit != m_Unit || m_FadeCoroutine != null) {
                return;
            }

            TransparencySetter trans = GetComponent<TransparencySetter>();
            if (trans) {
                // The TransparencySetter is switched off for the fade and back on in Reset.
                trans.enabled = false;
            }

            m_FadeCoroutine = StartCoroutine(Fade(1f));
        }

        private void StartFastFade(UnitManager fallingUnit) {
            if (fallingUnit != m_Unit) {
                return;
            }

            TransparencySetter trans = GetComponent<TransparencySetter>();
            if (trans) {
                trans.enabled = false;
            }

            // A ledge fall replaces any running fade with a faster one.
            if (m_FadeCoroutine != null) {
                StopCoroutine(m_FadeCoroutine);
            }

            m_FadeCoroutine = StartCoroutine(Fade(0.2f));
        }

        private IEnumerator Fade(float time) {
            Color baseColor = m_Image.color;
            Color targetColor = baseColor;
            targetColor.a = 0f;

            // Duration scales with the starting alpha: alpha 1 with time 1 fades over 2 seconds,
            // and alpha 0.5 with time 0.2 fades over 0.2 seconds.
            float baseTime = baseColor.a * 2f * time;
            float fadeTime = 0f;
            while (fadeTime <= baseTime) {
                fadeTime += Time.deltaTime;
                // Color.Lerp clamps its factor to 1, so the final frame that overshoots baseTime
                // sets alpha to exactly 0.
                m_Image.color = Color.Lerp(baseColor, targetColor, (fadeTime) / (baseTime));
                yield return null;
            }
        }

        private void Reset(UnitManager unit) {
            if (unit != m_Unit) {
                return;
            }

            // A fade still running stops, and the next kill fades the shadow again.
            if (m_FadeCoroutine != null) {
                StopCoroutine(m_FadeCoroutine);
                m_FadeCoroutine = null;
            }

            TransparencySetter trans = GetComponent<TransparencySetter>();
            if (trans) {
                trans.enabled = true;
            }
        }
    }
}
