/*
 * Shows the current objectives in a panel that slides between an open and a closed position.
 * Objective text is read for the current scene from an XML asset into an index-to-text table.
 * Setup runs lazily on first use unless a subclass calls it first, and subclasses decide through
 * canToggle whether the player can slide the panel. Adding, removing, replacing or clearing
 * objectives rebuilds the text through WriteObjective, which also opens the panel, fires an
 * animator trigger and may play an update sound. Bracketed decision names in objective text are
 * replaced with their values.
 */
using Echoes.AudioTools;
using Echoes.GameManagement;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes
{
    public abstract class ObjectivePanel : MonoBehaviour
    {
        private const float _TransitionTime = 0.4f;
        private const string _Prefix = " - ";
        private const string _Fire = "Fire";

        [SerializeField]
        private TextAsset m_ObjectivesXML;

        [SerializeField]
        private Text m_ObjectiveText;

        /// <summary>
        /// When false, clicks do nothing and ForceVisible only marks the panel visible without
        /// moving it; the new position then applies on the next OnEnable.
        /// </summary>
        protected abstract bool canToggle { get; }

        [SerializeField]
        private AudioSource2D
            m_UpdateSound,
            m_OpenSound,
            m_CloseSound;

        [SerializeField]
        private ScreenSpaceButton m_ToggleButton;

        [SerializeField]
        private Image m_ButtonImage;

        [SerializeField]
        private Animator m_Animator;

        [SerializeField]
        private Vector2
            m_OpenPosition = Vector2.zero,
            m_ClosedPosition = Vector2.zero;

        private bool m_Visible;
        /// <summary>
        /// Set by Setup; AddObjectiveText checks it so objectives can be added before any explicit
        /// setup.
        /// </summary>
        protected bool m_Setup;

        private Coroutine m_MoveCoroutine;

        private Dictionary<int, string> m_Objectives = new Dictionary<int, string>();

        private StringBuilder m_ObjectiveString = new StringBuilder();
        /// <summary>
        /// Indices currently shown, in display order: non-negative indices in the order they were
        /// added, then negative indices after them.
        /// </summary>
        private List<int> m_CurrentObjectives = new List<int>();

        protected void Setup()
        {
            m_Objectives = ObjectiveParser.ParseObjectives(m_ObjectivesXML, SceneSettings.sceneIndex);
            ClearObjectiveText();

            m_ToggleButton.OnClick += ToggleVisibility;
            m_Setup = true;
        }

        /// <summary>
        /// A disabled object cannot run the move coroutine, so it is stopped and cleared here.
        /// OnEnable then snaps the panel to the end position for the current state.
        /// </summary>
        protected void OnDisable()
        {
            if (m_MoveCoroutine != null)
            {
                StopCoroutine(m_MoveCoroutine);
                m_MoveCoroutine = null;
            }
        }

        protected void OnEnable()
        {
            // Jumps straight to the position for m_Visible and mirrors the button image
            // horizontally when open, matching the end state of MovePanel.
            transform.GetComponent<RectTransform>().anchoredPosition = m_Visible ? m_OpenPosition : m_ClosedPosition;
            Vector3 localScale = Vector3.one;
            if (m_Visible)
                localScale.x = -1;
            m_ButtonImage.transform.localScale = localScale;
        }

        public void ForceVisible()
        {
            if (!m_Visible)
            {
                m_Visible = true;

                // Stops any running move so the new one starts from wherever the panel currently
                // is.
                if (m_MoveCoroutine != null)
                {
                    StopCoroutine(m_MoveCoroutine);
                    m_MoveCoroutine = null;
                }

                if (canToggle)
                {
                    m_MoveCoroutine = StartCoroutine(MovePanel());

                }
            }
        }

        protected void ToggleVisibility()
        {
            // Clicks during a move are ignored, so each toggle finishes before the next one
            // starts.
            if (!canToggle || m_MoveCoroutine != null) { return; }

            m_Visible = !m_Visible;

            m_MoveCoroutine = StartCoroutine(MovePanel());
        }

        private IEnumerator MovePanel()
        {
            Vector2
                target = m_Visible ? m_OpenPosition : m_ClosedPosition,
                origin = transform.GetComponent<RectTransform>().anchoredPosition;

            // The time scales with the distance still to travel. For example, a panel halfway
            // along takes 0.4 × 0.5 = 0.2 seconds to finish.
            float
                moveTime = _TransitionTime * Vector2.Distance(origin, target) / Vector2.Distance(m_OpenPosition, m_ClosedPosition),
                currentTime = 0;

            // The open or close sound plays only for moves of at least 0.3 seconds, which is three
            // quarters of the full travel or more, and only while Fader reports idle.
            if (moveTime >= 0.3f && Fader.instance.idle)
            {
                (m_Visible ? m_OpenSound : m_CloseSound).Play();
            }

            while (currentTime < moveTime)
            {
                currentTime += Time.deltaTime;
                // Vector2.Lerp clamps its fraction to 1, so the last frame lands exactly on the
                // target even when time overshoots.
                transform.GetComponent<RectTransform>().anchoredPosition = Vector2.Lerp(origin, target, currentTime / moveTime);

                yield return null;
            }

            Vector3 localScale = Vector3.one;
            if (m_Visible)
                localScale.x = -1;
            m_ButtonImage.transform.localScale = localScale;
            // Clearing the handle here is what lets ToggleVisibility accept the next click.
            m_MoveCoroutine = null;
        }

        public void AddObjectiveText(int index)
        {
            if (!m_Setup)
            {
                Setup();
            }

            // Indices not in the table, and indices already shown, are ignored.
            if (!m_Objectives.ContainsKey(index) || m_CurrentObjectives.Contains(index))
            {
                return;
            }

            if (index < 0)
            {
                m_CurrentObjectives.Add(index);
            }

            else
            {
                // Inserts before the first negative entry, or appends if there is none. For
                // example, with [3, -1], adding 5 gives [3, 5, -1], and then adding -2 gives [3,
                // 5, -1, -2].
                for (int i = 0; i <= m_CurrentObjectives.Count; ++i)
                {
                    if (i == m_CurrentObjectives.Count)
                    {
                        m_CurrentObjectives.Add(index);
                        break;
                    }

                    if (m_CurrentObjectives[i] < 0)
                    {
                        m_CurrentObjectives.Insert(i, index);
                        break;
                    }
                }
            }

            WriteObjective();
        }

        public void RemoveText(int index)
        {
            if (m_CurrentObjectives.Remove(index))
            {
                WriteObjective();
            }
        }

        public void ReplaceText(int oldIndex, int newIndex)
        {
            // Only the first match is replaced, in place, so the new objective keeps the old one's
            // position.
            for (int i = 0; i < m_CurrentObjectives.Count; ++i)
            {
                if (m_CurrentObjectives[i] == oldIndex)
                {
                    m_CurrentObjectives[i] = newIndex;
                    WriteObjective();
                    break;
                }
            }
        }

        public void ClearObjectiveText()
        {
            m_CurrentObjectives.Clear();
            WriteObjective();
        }

        public void WriteObjective()
        {
            // Recorded before the rebuild so that the update sound is skipped when the panel was
            // empty, such as on the first write after setup.
            bool hadText = m_ObjectiveString.Length > 0;

            m_ObjectiveString = new StringBuilder();

            // i advances only when an entry is kept; entries whose index is missing from the table
            // are removed from the current list in place.
            for (int i = 0; i < m_CurrentObjectives.Count;)
            {
                if (m_Objectives.ContainsKey(m_CurrentObjectives[i]))
                {
                    m_ObjectiveString.Append(_Prefix);
                    m_ObjectiveString.AppendLine(ParseVariables(m_Objectives[m_CurrentObjectives[i]]));
                    ++i;
                }

                else
                {
                    m_CurrentObjectives.RemoveAt(i);
                }
            }

            m_ObjectiveText.text = m_ObjectiveString.ToString();

            if (m_Animator && m_Animator.isActiveAndEnabled && m_Animator.runtimeAnimatorController != null)
            {
                m_Animator.SetTrigger(_Fire);
            }

            // Every rewrite, including a clear, opens the panel if it was closed.
            if (!m_Visible)
            {
                ForceVisible();
            }

            if (hadText && m_UpdateSound && !m_UpdateSound.isPlaying && canToggle)
            {
                m_UpdateSound.Play();
            }
        }

        private string ParseVariables(string text)
        {
            // Splitting on both brackets drops them and leaves each variable name as a separate
            // piece. For example, "Saved [rescued] of 5" gives "Saved ", "rescued" and " of 5"; if
            // rescued is an int decision of 2, the result is "Saved 2 of 5". Any piece that
            // matches a key is replaced, bracketed or not, and int keys are checked before float
            // keys.
            string[] splitString = text.Split(new char[] { '[', ']' });
            StringBuilder replaced = new StringBuilder();
            for (int i = 0; i < splitString.Length; ++i)
            {
                if (GlobalVariableManager.decisions.HasIntKey(splitString[i]))
                {
                    splitString[i] = GlobalVariableManager.decisions.GetInt(splitString[i], 0).ToString();
                }
                else if (GlobalVariableManager.decisions.HasFloatKey(splitString[i]))
                {
                    splitString[i] = GlobalVariableManager.decisions.GetFloat(splitString[i], 0).ToString();
                }

                replaced.Append(splitString[i]);
            }

            return replaced.ToString();
        }
    }
}
