/*
 * Drives the combat HUD. It covers the queue portraits, the active-group indicator, the active
 * unit's large portrait and stats panel, the tutorial overlay and the stat-shield toggle. Awake
 * caches the starting active portrait sprite. It then subscribes to CombatManager, its queue and
 * the four screen buttons, and fills the queue portraits once. CombatManager's events then drive
 * the display, and Reset returns it to the default portrait, an empty stats panel and no lit group
 * indicator. Other code can read shieldsUp or listen to OnStatShieldButtonClick to follow the
 * shield toggle.
 */
#region
using System;
using System.Collections.Generic;
using Echoes.GameManagement;
using UnityEngine;
using UnityEngine.UI;
using Echoes.Units;
#endregion

namespace Echoes
{
    public class CombatOverlay : MonoBehaviour
    {
        /// <summary>
        /// Inspector entry pairing a unit class with its sprites; UpdateQueueImages matches queue
        /// groups against characterClass and uses portrait.
        /// </summary>
        [Serializable]
        private class ClassPortraits
        {
            public Sprite portrait;
            public Sprite greyedPortrait;
            public UnitStats.Class characterClass;
        }

        /// <summary>
        /// Number of queue slots. UpdateQueueImages writes m_Portraits[0] to m_Portraits[7], so
        /// that inspector array needs at least this many entries.
        /// </summary>
        private const int _MaxPortraits = 8;

        public static CombatOverlay instance
        {
            get
            {
                // Looked up lazily: the first access, and the first after OnDestroy clears the
                // cache, searches the scene, and the result is null if no overlay exists.
                if (_Instance == null)
                {
                    _Instance = FindObjectOfType<CombatOverlay>();
                }

                return _Instance;
            }
        }

        public bool shieldsUp
        {
            get { return m_ShieldsUp; }
        }

        #region Events
        public event Action<bool> OnStatShieldButtonClick;
        #endregion

        #region Inspector Fields
        [SerializeField] private ClassPortraits[] m_PortraitLookup = new ClassPortraits[0];
        [SerializeField] private Image[] m_Portraits = new Image[_MaxPortraits];

        [SerializeField] private Image[] m_ActiveGroupIndicators = new Image[_MaxPortraits];

        [SerializeField] private Image m_ActivePortrait;

        [SerializeField] private Sprite m_DefaultQueueImage;

        [SerializeField] private GameObject m_TutorialOverlay;

        [SerializeField] private UnitStatTracker m_FullStats;

        [SerializeField] private ScreenSpaceButton m_HelpButton;

        [SerializeField] private ScreenSpaceButton m_HealthButton;

        [SerializeField] private ScreenSpaceButton m_OptionsButton;

        [SerializeField] private ScreenSpaceButton m_ActiveUnitPortrait;

        [SerializeField] private ButtonImageSwitcher m_HelpSwitcher;
        #endregion

        #region Private Fields
        private static CombatOverlay _Instance = null;

        /// <summary>
        /// Index of the lit entry in m_ActiveGroupIndicators, or -1 when none is lit.
        /// UpdateActiveGroup and Reset use it to switch the previous indicator off.
        /// </summary>
        private int m_CurrentActiveGroup = -1;

        private bool m_ShieldsUp;

        private Sprite m_DefaultActiveUnitImage;
        #endregion

        #region Unity Callbacks
        private void Awake()
        {
            // Keep the scene's starting sprite so Reset and UpdateUnitInfo can fall back to it
            // when there is no active unit.
            m_DefaultActiveUnitImage = m_ActivePortrait.sprite;

            CombatManager.instance.OnActiveUnitChange += UpdateUnitInfo;
            CombatManager.instance.queue.OnAddUnitGroup += UpdateQueueImages;
            CombatManager.instance.queue.OnActiveGroupChange += UpdateActiveGroup;
            CombatManager.instance.OnResetCombat += Reset;

            m_HelpButton.OnClick += ToggleTutorial;
            m_HealthButton.OnClick += StatShieldClick;
            m_ActiveUnitPortrait.OnClick += ClickActiveUnitPortrait;
            m_OptionsButton.OnClick += OpenMenu;

            // Fill the slots now so they match groups already queued; later changes arrive through
            // OnAddUnitGroup.
            UpdateQueueImages();
        }

        private void OnDestroy()
        {
            // Drop the cached reference so the next instance access searches the scene again.
            _Instance = null;
        }
        #endregion

        #region Public Methods
        private void OpenMenu()
        {
            InGameMenu.instance.OpenCombatMenu();
        }

        private void Reset()
        {
            m_ActivePortrait.sprite = m_DefaultActiveUnitImage;
            m_FullStats.SetUnit(null);

            // Skip the -1 "none lit" value, which is not a valid index.
            if (m_CurrentActiveGroup >= 0)
            {
                m_ActiveGroupIndicators[m_CurrentActiveGroup].gameObject.SetActive(false);
            }
            m_CurrentActiveGroup = -1;

        }

        private void Update()
        {
            // Ignore input while a layer above the tutorial layer blocks interaction.
            if (TransparencyButton.highestBlockedLayer > TransparencyButton.Layer.TutorialLayer)
            {
                return;
            }
            if (m_TutorialOverlay.activeInHierarchy)
            {
                // While the tutorial is shown, releasing either mouse button closes it. The help
                // button's image switcher is flipped as well, so its sprite stays in step with the
                // overlay.
                if (Inputs.KeyUp(Inputs.Key.LeftClick) || Inputs.KeyUp(Inputs.Key.RightClick))
                {
                    Inputs.EatKeys();

                    ToggleTutorial();
                    m_HelpSwitcher.SwitchSprites();
                }
            }
        }
        #endregion

        #region Event Handling
        private void UpdateQueueImages()
        {
            // A null list leaves every slot as it was.
            List<UnitStats.Class> classes = CombatManager.instance.queue.GetAllUnitGroups();
            if (classes == null)
            {
                return;
            }
            // Slot i shows the first lookup portrait whose class matches group i, and slots past
            // the group count show the default image. With three groups, slots 0 to 2 get class
            // portraits and slots 3 to 7 get m_DefaultQueueImage. A group with no matching lookup
            // entry keeps the slot's previous sprite.
            for (int i = 0; i < _MaxPortraits; ++i)
            {
                if (i < classes.Count)
                {
                    for (int j = 0; j < m_PortraitLookup.Length; ++j)
                    {
                        if (m_PortraitLookup[j].characterClass == classes[i])
                        {
                            m_Portraits[i].sprite = m_PortraitLookup[j].portrait;
                            break;
                        }
                    }
                }
                else
                {
                    m_Portraits[i].sprite = m_DefaultQueueImage;
                }
            }
        }

        private void UpdateActiveGroup(int groupIndex)
        {
            // An index at or past the indicator count is logged and ignored, leaving the current
            // indicator lit.
            if (groupIndex >= m_ActiveGroupIndicators.Length)
            {
                Debug.LogError("Index larger than number of groups.");
                return;
            }
            // Switch off the old indicator first so only one is lit at a time.
            if (m_CurrentActiveGroup >= 0)
            {
                m_ActiveGroupIndicators[m_CurrentActiveGroup].gameObject.SetActive(false);
            }
            m_CurrentActiveGroup = groupIndex;
            m_ActiveGroupIndicators[m_CurrentActiveGroup].gameObject.SetActive(true);
        }

        private void UpdateUnitInfo(UnitManager target)
        {
            UnitManager activeUnit = target;
            // A null target falls back to CombatManager's active unit. If that is also null, the
            // default sprite is shown and the stats panel gets null.
            if (activeUnit == null)
            {
                activeUnit = CombatManager.instance.activeUnit;
            }
            m_ActivePortrait.sprite = activeUnit ? activeUnit.largePortrait : m_DefaultActiveUnitImage;
            m_FullStats.SetUnit(activeUnit);
        }

        private void ClickActiveUnitPortrait()
        {
            PlayerTurnManager.instance.PanToUnit();
        }

        private void ToggleTutorial()
        {
            m_TutorialOverlay.SetActive(!m_TutorialOverlay.activeSelf);
        }

        private void StatShieldClick()
        {
            // Flip and broadcast the new state; shieldsUp returns the same value afterwards.
            m_ShieldsUp = !m_ShieldsUp;
            if (OnStatShieldButtonClick != null)
            {
                OnStatShieldButtonClick(m_ShieldsUp);
            }
        }
        #endregion
    }
}
