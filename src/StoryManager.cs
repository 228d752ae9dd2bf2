/*
 * Runs on-screen dialogue. Once asset bundles are loaded, it parses the story script for the
 * current scene into conversations and shows one conversation at a time on an animated scroll with
 * a speaker portrait, text slots and numbered option buttons. StartConversation fades the portrait
 * in, opens the scroll and fills the text. Each advance comes from a key release, an option click
 * or a timer when player interaction is off; it copies the old page into clone objects, moves to
 * the chosen entry and animates the scroll. m_Idle gates every advance and is true only between
 * animations. A conversation ends when no entries follow, which closes the scroll and clears the
 * state.
 */
using System.Collections.Generic;
using System.Collections;
using Echoes.AudioTools;
using Echoes.GameManagement;
using UnityEngine;
using UnityEngine.UI;

namespace Echoes {
	public class StoryManager : MonoBehaviour
	{
        #region Constants
        #region Animation_Times
        /// <summary>
        /// Length of the open, advance and close animations in seconds; scrollAnimationDelay adds
        /// _SlowDialogAddTime to it for the open and advance waits only.
        /// </summary>
        const float _ScrollAnimationTime = 0.6f;
        const float _SlowDialogAddTime = 0.5f;
        const float _ScrollStartupLag = -0.05f;
        const float _FadeTime = 0.15f;
        #endregion
        #region Animator_Text_Indices
        /// <summary>
        /// Indices into m_TextObjects, one name and one text slot per speaker layout; _OptionOffset
        /// is where option labels start in m_TextClones.
        /// </summary>
        const int _ActorText = 0;
        const int _ActorName = 1;
        const int _IbaText = 2;
        const int _IbaName = 3;
        const int _MysticText = 4;
        const int _MysticName = 5;
        const int _TariqName = 6;
        const int _TariqText = 7;
        const int _OptionOffset = 8;
        #endregion
        #region Animation_Strings
        const string _Visible = "Visible";
        const string _Next = "Next";
        #endregion
        #region Global_Strings
        const string _FastDialogue = "FastDialogue";
        #endregion
        #endregion
        #region Inspector_Variables
        [SerializeField] TextAsset m_StoryScript;
        [SerializeField] Animator m_Scroll;
        /// <summary>
        /// Receives a copy of the outgoing text and colors on each advance, so it needs at least
        /// m_TextObjects.Length elements and at least _OptionOffset plus m_Options.Length elements.
        /// </summary>
        [SerializeField] Text[] m_TextClones = new Text[10];
        [SerializeField] Text[] m_TextObjects = new Text[6];
        [SerializeField] Image m_CurrentImage;
        [SerializeField] Image m_PreviousImage;
        [SerializeField] ImagelessButton[] m_Options;
        [SerializeField] Color m_NarrativeAdvancerColor = Color.blue;
        [SerializeField] AudioSource2D m_ScrollOpen;
        [SerializeField] AudioSource2D m_ScrollAdvance;
        [SerializeField] AudioSource2D m_ScrollClose;
        #endregion
        #region Variables
        #region Instances
        static StoryManager _Instance = null;
        List<Conversation> m_Conversations;
        List<ConversationEntry> m_NextEntries;
        /// <summary>
        /// Speaker number of the entry last shown; an advance compares it to decide on a portrait
        /// cross-fade.
        /// </summary>
        int m_CurrentActor = -1;
        #endregion
        #region Flags
        Conversation m_ActiveConversation;
        ConversationEntry m_CurrentEntry;
        Vector3 m_CurrentTextMovement;
        /// <summary>
        /// Handle of the running timed-advance coroutine, so that TogglePlayerInteraction can stop
        /// it.
        /// </summary>
        Coroutine m_ForceAdvanceCoroutine;
        AudioSource2D m_InteractAudio;
        /// <summary>
        /// m_SelectingAnOption blocks key advances while a menu shows; m_HoldAtEntry blocks player
        /// advances but not timed ones.
        /// </summary>
        bool m_Hidden, m_Idle, m_CrossFading, m_SelectingAnOption, m_AllowPlayerInteraction = true, m_HoldAtEntry;
        #endregion
        #endregion
        #region Events
        /// <summary>
        /// Raised for each entry shown, including textless entries passed through and a final
        /// textless choice, and raised with null when the scroll closes.
        /// </summary>
        public event System.Action<ConversationEntry> OnAdvanceConversation;
        public event System.Action OnSetupComplete, OnStartConversation, OnEndConversation;
        #endregion
        #region Properties
        public static StoryManager instance {
            get { return _Instance ?? (_Instance = FindObjectOfType<StoryManager>()); }
        }
        /// <summary>
        /// Returns m_Hidden, which ResetScroll sets and StartConversation clears, so it is true
        /// only while the scroll is fully cleared.
        /// </summary>
        public bool idle { get { return m_Hidden; } }
        /// <summary>
        /// True once Setup has parsed a script; it stays false when the scene index is -1.
        /// </summary>
        public bool initialised { get { return m_Conversations != null; } }
        /// <summary>
        /// Finds the AudioSource2D on this object on first use and caches it.
        /// </summary>
        public AudioSource2D interactAudio { get { return m_InteractAudio ?? (m_InteractAudio = GetComponent<AudioSource2D>()); } }
        /// <summary>
        /// Example: with the FastDialogue setting false and player interaction on, the delay is 0.6
        /// + 0.5 = 1.1 seconds. A missing setting counts as true, and timed conversations always
        /// wait 0.6 seconds.
        /// </summary>
        float scrollAnimationDelay {
            get {
                float time = _ScrollAnimationTime;
                if (!GlobalVariableManager.settings.GetBoolean(_FastDialogue, true) && m_AllowPlayerInteraction)
                    time += _SlowDialogAddTime;
                return time;
            }
        }
        #endregion
        #region Methods
        #region Initialisation
        /// <summary>
        /// Setup needs the bundled story actors, so it waits for the loader's event while bundles
        /// are still loading.
        /// </summary>
        void Start () {
            if (!AssetBundleLoader.instance.loaded)
                AssetBundleLoader.OnAllBundlesLoaded += Setup;
            else
                Setup();
        }
        void Setup () {
            if (SceneSettings.sceneIndex != -1)
                m_Conversations = ScriptParser.ParseScript(m_StoryScript, SceneSettings.sceneIndex, StoryActors.instance);
            ResetScroll();
            for (int i = 0; i < m_Options.Length; i++) {
                // The int each button passes is used as the index into m_NextEntries.
                m_Options[i].OnClickInt += AdvanceConversation;
            }
            // Unsubscribing here keeps a later bundle event from running Setup again and adding a
            // second set of option handlers.
            AssetBundleLoader.OnAllBundlesLoaded -= Setup;
            if (OnSetupComplete != null)
                OnSetupComplete();
        }
        void OnDestroy () {
            AssetBundleLoader.OnAllBundlesLoaded -= Setup;
            // Stops pending fades, advances and timers along with the object.
            StopAllCoroutines();
            _Instance = null;
        }
        #endregion
        #region Modifiers
        void Update () {
            // Catch player input for a next line click if applicable
            if (initialised && m_Idle && m_AllowPlayerInteraction && TransparencyButton.highestBlockedLayer < TransparencyButton.Layer.TutorialLayer && Inputs.KeyUp(Inputs.Key.Interact, Inputs.Key.InteractAlt, Inputs.Key.LeftClick) && !m_SelectingAnOption) {
                // Keys always choose the first following entry, and m_SelectingAnOption keeps them
                // out of menus.
                AdvanceConversation(0);
                Inputs.EatKeys();
            }
        }
        /// <summary>
        /// Must be started with StartCoroutine; the request is ignored if another conversation is
        /// active when the delay ends.
        /// </summary>
        public IEnumerator StartConversationAfterDelay (float delay, int index, int rootIndex = 0) {
            yield return new WaitForSeconds(delay);
            StartConversation(index, rootIndex);
        }
        /// <summary>
        /// Counts the hold time only after the current animation has finished, then ends the
        /// conversation if nothing follows or else takes the first following entry.
        /// </summary>
        IEnumerator ForceAdvanceAfterTime (float time) {
            while (!m_Idle)
                yield return null;
            yield return new WaitForSeconds(time);
            if (m_NextEntries == null || m_NextEntries.Count == 0) {
                StartCoroutine(EndConversation());
                m_ForceAdvanceCoroutine = null;
            } else {
                ForceAdvanceConversation(0);
                // Sets up the next timed advance using the hold time of the entry that was just
                // shown, unless that choice ended the conversation.
                if (m_CurrentEntry != null)
                    m_ForceAdvanceCoroutine = StartCoroutine(ForceAdvanceAfterTime(m_CurrentEntry.holdTime));
            }
        }
        /// <summary>
        /// Only one conversation runs at a time: calls made while one is active are ignored, and
        /// the first conversation with a matching index is used.
        /// </summary>
        public void StartConversation (int index, int rootIndex = 0) {
            if (!initialised)
                Start();
            if (m_ActiveConversation != null)
                return;
            for (int i = 0; i < m_Conversations.Count; i++) {
                if (m_Conversations[i].index == index) {
                    m_ActiveConversation = m_Conversations[i];
                    break;
                }
            }
            if (m_ActiveConversation == null) {
                Debug.LogError("Couldn't find conversation #" + index);
                return;
            }
            if (OnStartConversation != null)
                OnStartConversation();
            // rootIndex picks the starting entry. Its followers are fetched now because UpdateText
            // uses them to choose between text and a menu.
            m_CurrentEntry = m_ActiveConversation.GetFirstEntry(rootIndex);
            m_NextEntries = m_ActiveConversation.SortedEntries(m_CurrentEntry);

            m_CurrentActor = m_CurrentEntry.speaker;
            // Portrait lookup falls back to the actor's first portrait or the default when the
            // mood has none.
            m_CurrentImage.sprite = StoryActors.instance.Portrait(m_CurrentActor, m_CurrentEntry.mood);
            m_CurrentImage.enabled = true;
            if (OnAdvanceConversation != null)
                OnAdvanceConversation(m_CurrentEntry);
            m_Hidden = false;
            // m_Idle stays false through the fade and the scroll opening, so input is ignored
            // until OpenScroll finishes.
            StartCoroutine(FadeInConversation());
        }
        /// <summary>
        /// Example: at 60 frames per second the alpha rises by about 0.11 a frame and reaches 1
        /// after about 9 frames; Lerp clamps any overshoot at 1.
        /// </summary>
        IEnumerator FadeInConversation () {
            float time = 0f;
            while (time < _FadeTime) {
                time += Time.deltaTime;
                Color fade = m_CurrentImage.color;
                    fade.a = Mathf.Lerp(0f, 1f, time / _FadeTime);
                m_CurrentImage.color = fade;
                yield return null;
            }
            m_Scroll.SetBool(_Visible, true);
            m_ScrollOpen.Play();
            m_CurrentImage.enabled = true;
                
            // Text is filled only after the portrait fade, as the scroll starts to open.
            UpdateText();
            StartCoroutine(OpenScroll());
        }
        IEnumerator OpenScroll () {
            float openTime = scrollAnimationDelay;
            while (openTime > 0f) {
                openTime -= Time.deltaTime;
                yield return null;
            }
            // Timed advancing starts only after the scroll is fully open, in place of a timer
            // started while it opened.
            if (!m_AllowPlayerInteraction)
                TogglePlayerInteraction(false);
            // From here on, player or timed advances are accepted.
            m_Idle = true;
        }
        public void TogglePlayerInteraction (bool canInteract) {
            m_AllowPlayerInteraction = canInteract;
            // Any running timer stops, so disabling again restarts it rather than adding a second
            // one. The coroutine reference stays set, so a later stop call reuses that stale handle.
            if (m_ForceAdvanceCoroutine != null)
                StopCoroutine(m_ForceAdvanceCoroutine);
            if (m_CurrentEntry != null && !m_AllowPlayerInteraction)
                m_ForceAdvanceCoroutine = StartCoroutine(ForceAdvanceAfterTime(m_CurrentEntry.holdTime));
        }
        /// <summary>
        /// While set, player keys and clicks do nothing; timed advances still go through because
        /// they call ForceAdvanceConversation directly.
        /// </summary>
        public void EnableHold () {
            m_HoldAtEntry = true;
        }
        public void DisableHold () {
            m_HoldAtEntry = false;
        }
        /// <summary>
        /// The conversation state is cleared at once, so a new StartConversation can begin while
        /// the scroll is still closing.
        /// </summary>
        IEnumerator EndConversation () {
            if (OnAdvanceConversation != null)
                OnAdvanceConversation(null);
            m_Scroll.SetBool(_Visible, false);
            m_ScrollClose.Play();

            m_ActiveConversation = null;
            m_CurrentEntry = null;
            m_NextEntries = null;

            // Not idle, so input and pending timers do nothing during the close.
            m_Idle = false;
            yield return new WaitForSeconds(_ScrollAnimationTime);
            float time = 0f;
            // A conversation started meanwhile keeps its portrait and text.
            while (time < _FadeTime && m_ActiveConversation == null) {
                time += Time.deltaTime;
                Color fade = m_CurrentImage.color;
                    fade.a = Mathf.Lerp(1f, 0f, time / _FadeTime);
                m_CurrentImage.color = fade;
                yield return null;
            }
            if (m_ActiveConversation == null)
                ResetScroll();
            // OnEndConversation fires even when a new conversation has taken over during the
            // close.
            if (OnEndConversation != null) OnEndConversation();
        }
        /// <summary>
        /// Makes every text, option label and clone transparent and disables the buttons, but
        /// leaves their text content as it is.
        /// </summary>
        void ResetScroll () {
            m_CurrentImage.enabled = false;
            m_PreviousImage.enabled = false;
            Color clear;
            for (int i = 0; i < m_TextObjects.Length; i++) {
                clear = m_TextObjects[i].color;
                clear.a = 0f;
                m_TextObjects[i].color = clear;
            }
            for (int i = 0; i < m_Options.Length; i++) {
                clear = m_Options[i].text.color;
                clear.a = 0f;
                m_Options[i].text.color = clear;
                m_Options[i].enabled = false;
            }
            for (int i = 0; i < m_TextClones.Length; i++) {
                clear = m_TextClones[i].color;
                clear.a = 0f;
                m_TextClones[i].color = clear;
            }
            m_Hidden = true;
        }
        /// <summary>
        /// Entry point for keys and option clicks; it is ignored while holding, in timed mode or
        /// during an animation.
        /// </summary>
        void AdvanceConversation (int index) {
            if (m_HoldAtEntry || !m_AllowPlayerInteraction || !m_Idle)
                return;
            ForceAdvanceConversation(index);
        }
        void ForceAdvanceConversation (int index) {
            // An empty follower list means the current entry was the last one.
            if (m_NextEntries.Count == 0) {
                StartCoroutine(EndConversation());
                return;
            }
            // A chosen entry with no text and nothing after it is still reported to listeners
            // before the scroll closes.
            if (m_NextEntries[index].entry == null && (m_NextEntries[index].nextEntries == null || m_NextEntries[index].nextEntries.Count == 0)) {
                if (OnAdvanceConversation != null)
                    OnAdvanceConversation(m_NextEntries[index]);
                StartCoroutine(EndConversation());
                return;
            }
            // Copies the outgoing page into the clones before UpdateText overwrites the text
            // objects.
            for (int i = 0; i < m_TextObjects.Length; i++) {
                m_TextClones[i].text = m_TextObjects[i].text;
                m_TextClones[i].color = m_TextObjects[i].color;
            }
            for (int i = 0; i < m_Options.Length; i++) {
                m_TextClones[i+_OptionOffset].text = m_Options[i].text.text;
                m_TextClones[i+_OptionOffset].color = m_Options[i].text.color;
            }
            m_Scroll.SetTrigger(_Next);
            m_ScrollAdvance.Play();
            m_CurrentEntry = m_NextEntries[index];
            m_NextEntries = m_ActiveConversation.SortedEntries(m_CurrentEntry);

            if (OnAdvanceConversation != null) OnAdvanceConversation(m_CurrentEntry);
            // UpdateText may pass through textless entries, so m_CurrentEntry below can be later
            // than the chosen entry.
            UpdateText();

            int prevActor = m_CurrentActor;
            m_CurrentActor = m_CurrentEntry.speaker;
            // The cross-fade happens only when the speaker stays the same: the old sprite moves to
            // m_PreviousImage at full alpha and the current image starts transparent. A new
            // speaker's portrait simply replaces the sprite.
            if (prevActor == m_CurrentActor) {
                m_PreviousImage.sprite = m_CurrentImage.sprite;
                m_CrossFading = true;
                m_PreviousImage.enabled = true;
                Color portraitColor = m_CurrentImage.color;
                portraitColor[3] = 0f;
                m_CurrentImage.color = portraitColor;
                portraitColor[3] = 1f;
                m_PreviousImage.color = portraitColor;
            }

            m_CurrentImage.sprite = StoryActors.instance.Portrait(m_CurrentActor, m_CurrentEntry.mood);
            m_Idle = false;
            StartCoroutine(AdvanceScroll());
        }
        IEnumerator AdvanceScroll () {
            float animationTime = 0f;
            float delay = scrollAnimationDelay;
            while (animationTime < delay) {
                animationTime += Time.deltaTime;
                if (m_CrossFading) {
                    Color c = m_CurrentImage.color;
                        // Lerp clamps its factor to 0..1. Example with a delay of 0.6: the new
                        // portrait reaches alpha 1 at 0.15 s and 2 at 0.3 s, while the old one
                        // falls to 1 by 0.15 s and to 0 at 0.3 s; the rest of the delay only
                        // waits.
                        c.a = Mathf.Lerp(0f, 2f, (animationTime * 2f) / delay);
                    m_CurrentImage.color = c;
                        c.a = Mathf.Lerp(2f, 0f, (animationTime * 2f) / delay);
                    m_PreviousImage.color = c;
                }
                yield return null;
            }
            // Idle again only after the full delay, not when the cross-fade ends.
            m_CrossFading = false;
            m_PreviousImage.enabled = false;
            m_Idle = true;
        }
        /// <summary>
        /// Applies the current entry's link changes, clears every slot, then shows a menu of the
        /// following entries, passes through a textless entry, or shows the entry's text in a
        /// speaker slot.
        /// </summary>
        void UpdateText () {
            // Make any appropriate new links
            for (int i = 0; i < m_CurrentEntry.additions.Count; i++) {
                // Entries are looked up by their from index in the active conversation; indices
                // with no entry are skipped.
                ConversationEntry entry = m_ActiveConversation.GetEntry(m_CurrentEntry.additions[i].from);
                if (entry != null) entry.link = m_CurrentEntry.additions[i].to;
            }
            // Remove any appropriate old links
            for (int i = 0; i < m_CurrentEntry.removals.Count; i++) {
                ConversationEntry entry = m_ActiveConversation.GetEntry(m_CurrentEntry.removals[i].from);
                if (entry != null) entry.deadLink = m_CurrentEntry.removals[i].to;
            }
            for (int i = 0; i < m_TextObjects.Length; i++) {
                Color clear = m_TextObjects[i].color;
                    clear.a = 0f;
                m_TextObjects[i].color = clear;
            }
            for (int i = 0; i < m_Options.Length; i++) {
                m_Options[i].enabled = false;
                Color clear = m_Options[i].text.color;
                    clear.a = 0f;
                m_Options[i].text.color = clear;
            }
            // Optional text - a menu
            if (m_NextEntries.Count > 1 || (m_NextEntries.Count == 1 && m_NextEntries[0].menuText != null)) {
                m_SelectingAnOption = true;
                Color opaque = m_TextObjects[_ActorName].color;
                    opaque.a = 1f;
                m_TextObjects[_ActorName].color = opaque;
                // Only the current speaker's name shows above a menu; its entry text does not.
                m_TextObjects[_ActorName].text = "~ " + m_CurrentEntry.speakerName;
                    
                for (int i = 0; i < m_NextEntries.Count; i++) {
                    // Entries beyond the number of buttons are not offered. Example: four
                    // followers and three buttons show options 1 to 3.
                    if (i == m_Options.Length)
                        break;
                    m_Options[i].text.text = (i+1).ToString() + " - " + m_NextEntries[i].menuText;
                    // Entries without menu text keep their button disabled and their label
                    // transparent.
                    if (m_NextEntries[i].menuText != null) {
                        m_Options[i].enabled = true;
                        m_Options[i].text.color = m_NextEntries[i].narrativeAdvancer ? m_NarrativeAdvancerColor : Color.black;
                        opaque = m_Options[i].text.color;
                            opaque.a = 1f;
                        m_Options[i].text.color = opaque;
                    }
                }
            } else if (m_CurrentEntry.entry == null) {
                // A textless entry with no menu moves straight to its first follower, reports it
                // and recurses until it reaches text or a menu.
                m_CurrentEntry = m_NextEntries[0];
                m_NextEntries = m_ActiveConversation.SortedEntries(m_CurrentEntry);

                if (OnAdvanceConversation != null)
                    OnAdvanceConversation(m_CurrentEntry);
                UpdateText();
            } else {
                // Clearing this lets keys advance again.
                m_SelectingAnOption = false;
                // The speaker number picks which name and text slot pair is used; numbers not
                // listed use the default actor slots.
                switch (m_CurrentEntry.speaker) {
                    case 7: {
                        Color c = m_TextObjects[_IbaName].color;
                            c.a = 1f;
                        m_TextObjects[_IbaName].color = c;
                        c = m_TextObjects[_IbaText].color;
                            c.a = 1f;
                        m_TextObjects[_IbaText].color = c;
                        m_TextObjects[_IbaText].text = m_CurrentEntry.entry;
                        break;
                    } case 37:
                      case 46: {
                        Color c = m_TextObjects[_MysticName].color;
                            c.a = 1f;
                        m_TextObjects[_MysticName].color = c;
                        c = m_TextObjects[_MysticText].color;
                            c.a = 1f;
                        m_TextObjects[_MysticText].color = c;
                        m_TextObjects[_MysticName].text = "~ " + m_CurrentEntry.speakerName;
                        m_TextObjects[_MysticText].text = m_CurrentEntry.entry;
                        break;
                    } case 9:
                      case 24: {
                        Color c = m_TextObjects[_TariqName].color;
                            c.a = 1f;
                        m_TextObjects[_TariqName].color = c;
                        c = m_TextObjects[_TariqText].color;
                            c.a = 1f;
                        m_TextObjects[_TariqText].color = c;
                        m_TextObjects[_TariqName].text = "~ " + m_CurrentEntry.speakerName;
                        m_TextObjects[_TariqText].text = m_CurrentEntry.entry;
                        break;
                    } default: {
                        Color c = m_TextObjects[_ActorName].color;
                            c.a = 1f;
                        m_TextObjects[_ActorName].color = c;
                        c = m_TextObjects[_ActorText].color;
                            c.a = 1f;
                        m_TextObjects[_ActorText].color = c;
                        m_TextObjects[_ActorName].text = "~ " + m_CurrentEntry.speakerName;
                        m_TextObjects[_ActorText].text = m_CurrentEntry.entry;
                        break;
                    }
                }
            }
        }
        #endregion
        #region Links
        /// <summary>
        /// Runs Setup first if nothing has been parsed. Only the first conversation with a matching
        /// index is changed, and no match changes nothing.
        /// </summary>
        public void AddConversationLink (int index, int from, int to) {
            if (m_Conversations == null)
                Setup();
            for (int i = 0; i < m_Conversations.Count; i++) {
                if (m_Conversations[i].index == index) {
                    m_Conversations[i].GetEntry(from).link = to;
                    return;
                }
            }
        }
        /// <summary>
        /// Uses the same lookup as AddConversationLink but sets the entry's dead link.
        /// </summary>
        public void RemoveConversationLink (int index, int from, int to) {
            if (m_Conversations == null)
                Setup();
            for (int i = 0; i < m_Conversations.Count; i++) {
                if (m_Conversations[i].index == index) {
                    m_Conversations[i].GetEntry(from).deadLink = to;
                    return;
                }
            }
        }
        #endregion
        #endregion
    }
}
