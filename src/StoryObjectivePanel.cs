/*
 * Keeps a single story objective panel alive and only lets it be toggled while it is active and
 * Tahira.instance has player control. A second copy removes itself in Awake, and the survivor runs
 * its own OnEnable and OnDisable when player control starts and ends.
 */
using UnityEngine;
using Echoes.Units;

namespace Echoes
{
    public class StoryObjectivePanel : ObjectivePanel
    {
        static StoryObjectivePanel _Instance = null;
        public static StoryObjectivePanel instance
        {
            get
            {
                return _Instance ?? (_Instance = FindObjectOfType<StoryObjectivePanel>());
            }
        }

        protected override bool canToggle
        {
            get
            {
                // All three conditions must hold; Tahira.instance missing makes toggling
                // impossible.
                return isActiveAndEnabled && Tahira.instance && Tahira.instance.playerControl;
            }
        }

        void Awake()
        {
            // Destroy(this) removes only this component from a duplicate, not its GameObject, and
            // returning skips setup and event wiring for it.
            if (_Instance == null)
            {
                _Instance = this;
            }
            else if (_Instance != this)
            {
                Destroy(this);
                return;
            }

            // Runs base-class setup once, guarded by m_Setup.
            if (!m_Setup)
                Setup();

            // Events are only hooked if Tahira.instance exists at Awake; nothing here unhooks
            // them.
            if (Tahira.instance)
            {
                Tahira.instance.OnPlayerControlStart += OnEnable;
                Tahira.instance.OnPlayerControlEnd += OnDisable;
            }
        }

        void OnDestroy()
        {
            if (_Instance == this)
            {
                _Instance = null;
            }
        }
    }
}
