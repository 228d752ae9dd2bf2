/*
 * Drives the player's end-turn control during combat. Each frame, Update decides whether the
 * advance button is usable and pulses it with sound and animation when the turn is ready. With the
 * auto-end-turn setting on, it starts a countdown coroutine that ends the group turn when it
 * reaches zero. A separate indicator slides up at each class turn start to show the newly active
 * class. The two animations share the coroutine handles m_Countdown and m_TurnPhaseMove: a
 * countdown never starts while the phase indicator is moving, a new phase display waits until any
 * countdown has finished, and clearing m_Visible makes a running countdown stop without advancing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Echoes.GameManagement;
using Echoes.AudioTools;
using Echoes.Units;

namespace Echoes
{
  public class AdvanceTurnSequence : MonoBehaviour
  {
    /// <summary>
    /// Settings key read in Update; when the setting is missing it counts as on.
    /// </summary>
    private const string _AutoEndTurn = "AutoEndTurn";
    private const string _On = "On";
    private const string _Off = "Off";
    [SerializeField]
    private UnityEngine.UI.Text m_TimerText;
    private const float _TransitionTime = 0.5f;
    private const float _HoldTime = 2f;
    [SerializeField]
    private Sprite[] m_TurnPhaseIndicators = new Sprite[0];
    [SerializeField]
    private ButtonAnimator m_Animator;
    [SerializeField]
    private TransparencyButton m_Button;
    [SerializeField]
    private AudioSource2D m_AdvanceReady;
    [SerializeField]
    private AudioSource2D m_CountdownAudio;
    [SerializeField]
    private AudioSource2D m_StopCountdownAudio;
    [SerializeField]
    private TransparencyButton m_StopButton;
    [SerializeField]
    private RectTransform m_CountdownIndicator;
    [SerializeField]
    private Vector2 m_AALowerAnchor = Vector2.zero;
    [SerializeField]
    private Vector2 m_AAUpperAnchor = Vector2.zero;
    [SerializeField]
    private RectTransform m_TurnPhaseIndicator;
    [SerializeField]
    private Vector2 m_PhaseLowerAnchor = Vector2.zero;
    [SerializeField]
    private Vector2 m_PhaseUpperAnchor = Vector2.zero;
    private Image m_TurnPhaseImage;
    /// <summary>
    /// Non-null while CountdownToAdvance runs; the coroutine clears it only at its very end, after
    /// the indicator has slid back down.
    /// </summary>
    private Coroutine m_Countdown;
    private Coroutine m_TurnPhaseMove;
    /// <summary>
    /// Seconds left in the countdown; Update and StopAdvance zero it so the countdown loop ends on
    /// its next check.
    /// </summary>
    private float m_CurrentTime;
    /// <summary>
    /// True while a countdown is showing; the countdown loops test it every frame, and it alone
    /// enables the stop button.
    /// </summary>
    private bool m_Visible;
    /// <summary>
    /// Set by the stop button to keep Update from restarting the countdown until Advance or Reset
    /// clears it.
    /// </summary>
    private bool m_IsSuspended;

    private void Awake() {
      m_TurnPhaseImage = m_TurnPhaseIndicator.GetComponent<Image>();
      CombatManager.instance.OnClassStartTurn += ShowNewClass;
      CombatManager.instance.OnResetCombat += Reset;
      CombatManager.instance.OnSuspendCombat += Suspend;
      m_StopButton.OnClick += StopAdvance;
      m_Button.OnClick += Advance;
    }

    private void OnDisable() {
      m_AdvanceReady.Stop();
      if (m_Animator.animating) {
        m_Animator.StopAnimating();
      }
      // Stopping coroutines leaves their handles set, so they are cleared here; otherwise Update
      // would treat a countdown as still running and never start another after re-enable.
      StopAllCoroutines();
      m_Countdown = null;
      m_TurnPhaseMove = null;
    }

    private void Update() {
      // The button is usable only in combat outside deployment and stealth, on the player's
      // faction, and when no active unit is busy.
      bool visibilityCondition = CombatManager.inCombat &&
          !Deployment.inDeployment &&
          !Stealth.StealthManager.instance.inStealth &&
          CombatManager.instance.activeFaction == CombatManager.Faction.Player &&
          !(CombatManager.instance.activeUnit && !CombatManager.instance.activeUnit.idle);
      if (GlobalVariableManager.settings.GetBoolean(_AutoEndTurn, true)
          && !m_IsSuspended) {
        if (m_Countdown == null) {
          if (PlayerTurnManager.instance.readyToAdvance && visibilityCondition && m_TurnPhaseMove == null) {
            m_Countdown = StartCoroutine(CountdownToAdvance());
          }
        } else {
          // Conditions lost mid-countdown: the coroutine is not stopped but told to leave its
          // loop, skip Advance and slide the indicator away.
          if (!PlayerTurnManager.instance.readyToAdvance || !visibilityCondition || m_TurnPhaseMove != null) {
            m_Visible = false;
            m_CurrentTime = 0f;
          }
        }
      }
      // The pulse plays only when no countdown exists, so with auto-end-turn active and
      // unsuspended it never shows, because the first branch has already started one this frame.
      if (PlayerTurnManager.instance.readyToAdvance
          && visibilityCondition && m_TurnPhaseMove == null && m_Countdown == null) {
        if (!m_AdvanceReady.isPlaying) {
          m_AdvanceReady.Play();
        }
        if (!m_Animator.animating) {
          m_Animator.Animate();
        }
      } else {
        if (m_AdvanceReady.isPlaying) {
          m_AdvanceReady.Stop();
        }
        if (m_Animator.animating) {
          m_Animator.StopAnimating();
        }
      }
      m_Button.enabled = visibilityCondition;
      m_StopButton.enabled = m_Visible;
    }

    /// <summary>
    /// Returns both indicators to their lower anchors and resets the display to 3 without changing
    /// m_IsSuspended.
    /// </summary>
    private void Suspend() {
      m_TurnPhaseMove = null;
      m_TurnPhaseIndicator.anchoredPosition = m_PhaseLowerAnchor;
      m_Countdown = null;
      m_CurrentTime = 4f;
      m_TimerText.text = "3";
      m_Visible = false;
      m_CountdownIndicator.anchoredPosition = m_AALowerAnchor;
      m_CountdownAudio.Stop();
    }

    private void Reset() {
      m_AdvanceReady.Stop();
      if (m_Animator.animating) {
        m_Animator.StopAnimating();
      }
      // Fully stops both animations and clears suspension, so the next ready turn can count down
      // again.
      StopAllCoroutines();
      m_Countdown = null;
      m_TurnPhaseMove = null;
      m_Visible = false;
      m_IsSuspended = false;
    }

    private void Advance() {
      PlayerTurnManager.instance.EndGroupTurn();
      m_Visible = false;
      m_IsSuspended = false;
    }

    private void StopAdvance() {
      m_StopCountdownAudio.Play();
      m_Visible = false;
      // Blocks automatic restarts; the running countdown sees m_Visible false, skips Advance and
      // slides away.
      m_IsSuspended = true;
      m_CurrentTime = 0f;
    }

    private IEnumerator CountdownToAdvance() {
      if (!m_Visible) {
        m_TimerText.text = "3";
        m_Visible = true;
      }
      m_CountdownIndicator.anchoredPosition = m_AALowerAnchor;
      float currentTime = 0f;
      while (currentTime < _TransitionTime && m_Visible) {
        currentTime = currentTime + Time.deltaTime;
        // Lerp clamps its fraction to 1, so overshooting the half second on the last frame still
        // lands exactly on the upper anchor.
        m_CountdownIndicator.anchoredPosition = Vector2.Lerp(m_AALowerAnchor, m_AAUpperAnchor, currentTime / _TransitionTime);
        yield return null;
      }
      // Counting from 4 and flooring shows 3 for the first second, then 2, 1 and 0, with a chime
      // at each change; for example, at 2.99 s left the floor becomes 2. The turn advances once
      // time reaches zero, about four seconds after the slide.
      m_CurrentTime = 4f;
      int timer = 3;
      while (m_CurrentTime > 0f && m_Visible) {
        m_CurrentTime = m_CurrentTime - Time.deltaTime;
        int newTimer = Mathf.Max(Mathf.FloorToInt(m_CurrentTime), 0);
        if (newTimer != timer) {
          m_CountdownAudio.Play();
          m_TimerText.text = newTimer.ToString();
          timer = newTimer;
        }
        yield return null;
      }
      if (m_Visible) {
        Advance();
      }
      // The slide down runs even when cancelled, and m_Countdown is cleared only after it, so no
      // new countdown or phase display starts until the indicator is lowered.
      currentTime = 0f;
      while (currentTime < _TransitionTime) {
        currentTime = currentTime + Time.deltaTime;
        m_CountdownIndicator.anchoredPosition = Vector2.Lerp(m_AAUpperAnchor, m_AALowerAnchor, currentTime / _TransitionTime);
        yield return null;
      }
      m_Countdown = null;
    }

    private void ShowNewClass(UnitStats.Class newclass) {
      // A class change during a display restarts the indicator from its lower anchor.
      if (m_TurnPhaseMove != null) {
        StopCoroutine(m_TurnPhaseMove);
        m_TurnPhaseMove = null;
        m_TurnPhaseIndicator.anchoredPosition = m_PhaseLowerAnchor;
      }
      // StartCoroutine cannot run on an inactive object, so the display is skipped then.
      if (gameObject.activeInHierarchy) {
        StartCoroutine(HoldForCountdown());
      }
    }

    private IEnumerator HoldForCountdown() {
      // Waiting for the countdown keeps the two slides from overlapping.
      while (m_Countdown != null) {
        yield return null;
      }
      m_TurnPhaseMove = StartCoroutine(ShowCurrentActiveClass());
    }

    private IEnumerator ShowCurrentActiveClass() {
      // The class's integer value minus one picks the sprite, so a value of 1 uses element 0.
      m_TurnPhaseImage.sprite = m_TurnPhaseIndicators[(int)CombatManager.instance.queue.currentClass - 1];
      m_TurnPhaseImage.SetNativeSize();
      float currentTime = 0f;
      Vector2 origin = m_TurnPhaseIndicator.anchoredPosition;
      while (currentTime < _TransitionTime) {
        currentTime = currentTime + Time.deltaTime;
        m_TurnPhaseIndicator.anchoredPosition = Vector2.Lerp(origin, m_PhaseUpperAnchor, currentTime / _TransitionTime);
        yield return null;
      }
      // Holds at the top for _HoldTime seconds before sliding back down.
      yield return new WaitForSeconds(_HoldTime);
      currentTime = 0f;
      origin = m_TurnPhaseIndicator.anchoredPosition;
      while (currentTime < _TransitionTime) {
        currentTime = currentTime + Time.deltaTime;
        m_TurnPhaseIndicator.anchoredPosition = Vector2.Lerp(origin, m_PhaseLowerAnchor, currentTime / _TransitionTime);
        yield return null;
      }
      m_TurnPhaseMove = null;
    }
  }
}
