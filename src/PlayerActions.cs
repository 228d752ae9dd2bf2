/*
 * Shows a five-slot action menu beside the unit the player is commanding and routes each slot's
 * hover and click to that unit's commands. ShowCombatOptions(unit) makes the menu visible and
 * fills the basic page (move, attack, special-actions entry, wait or end stealth). ShowSpecialMenu
 * swaps the same slots to guard boost, the unit's two special abilities and a back button. Both
 * pages write per-slot text, help key, click delegate and hover delegate into parallel arrays,
 * which HoverButton and ClickButton read by slot index. Special tiles registered from outside add
 * a fifth context button when the unit stands on one, and Hide or a combat reset fades everything
 * out and stops input.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Echoes.AudioTools;
using Echoes.Units;
using Echoes.Stealth;
using UnityEngine.UI;
using Echoes.Units.Abilities;

namespace Echoes
{
    public class PlayerActions : MonoBehaviour
    {
        /// <summary>
        /// Reference orthographic size for the follow offset: the offset is scaled by (size / 5.4 +
        /// 1) / 2, so size 5.4 gives 1 and size 10.8 gives 1.5, meaning the menu drifts out half as
        /// fast as the camera zooms out.
        /// </summary>
        const float _BaseCameraSize = 5.4f;

        [SerializeField] Sprite m_BlankRed;

        [SerializeField] Text m_Text;

        [SerializeField] AudioSource2D m_AttackSound;

        [SerializeField] AudioSource2D m_CouterSound;

        [SerializeField] AudioSource2D m_SpecAttackSound;

        [SerializeField] Sprite[] m_Move;

        const string _SpecialActions = "Special Actions Menu";

        [SerializeField] Sprite[] m_Attack;
        const string _BasicActions = "Basic Actions Menu";
        const string _SpecSuffix = " Special";
        const string _AttackSuffix = " Attack";

        [SerializeField] Sprite[] m_GuardBoost;
        const string _Move = "Move";

        [SerializeField] Sprite[] m_SpecOptions;
        const string _Attack = "Attack";

        [SerializeField] Sprite[] m_Sleep;
        const string _Wait = "Wait";

        [SerializeField] Sprite[] m_EndStealth;
        const string _EndStealth = "End Stealth Turn";

        [SerializeField] Sprite[] m_Back;
        const string _CounterAttack = "Counter-Attack";

        UnitManager m_CurrentUnit;
        const string _GuardBoost = "Guard Boost";

        /// <summary>
        /// Must hold exactly _Buttons entries, because the text, key and action arrays are sized the same
        /// and indexed by the same slot numbers.
        /// </summary>
        [SerializeField] TransparencyButton[] m_Buttons = new TransparencyButton[_Buttons];
        const string _BasicOptions = "Basic Actions";

        [SerializeField] Graphic[] m_Graphics = new Graphic[0];
        const string _SpecOptions = "Special Actions";

        /// <summary>
        /// Tiles registered through AddSpecialAction; nothing stops a tile being added twice, and
        /// both lookups below return the first match in insertion order.
        /// </summary>
        List<ISpecialTile> m_SpecialActions = new List<ISpecialTile>();

        /// <summary>
        /// True only while the special page is showing; Update uses it to allow right-click back,
        /// and ShowCombatOptions uses it to refresh the hover on the bottom slot.
        /// </summary>
        bool m_InSpecialMenu;

        /// <summary>
        /// Per-slot label text; a null entry makes HoverButton leave the label untouched for that
        /// slot.
        /// </summary>
        string[] m_Texts = new string[_Buttons];

        /// <summary>
        /// Per-slot help-box key, null when a slot has nothing to explain.
        /// </summary>
        string[] m_Keys = new string[_Buttons];

        /// <summary>
        /// Per-slot hover callbacks, called with true on enter and false on exit.
        /// </summary>
        System.Action<bool>[] HoverActions = new System.Action<bool>[_Buttons];

        /// <summary>
        /// Slot indices shared by m_Buttons, m_Texts, m_Keys, HoverActions and ClickActions;
        /// _Buttons is the array size.
        /// </summary>
        const int _Top = 0;
        const int _Left = 1;
        const int _Right = 2;
        const int _Bottom = 3;
        const int _Context = 4;
        const int _Buttons = 5;

        /// <summary>
        /// Gates Update: false while hidden, so there is no right-click handling and no
        /// repositioning.
        /// </summary>
        bool m_Interactable = false;

        /// <summary>
        /// Slots currently hovered that set the label; the label is hidden only when this empties,
        /// so leaving one slot does not blank text another slot has just written.
        /// </summary>
        List<int> m_ActiveTexts = new List<int>();

        System.Action[] ClickActions = new System.Action[_Buttons];

        static PlayerActions _Instance = null;
        public static PlayerActions instance
        {
            get
            {
                // Falls back to a scene search when Awake has not run yet; Awake overwrites the
                // cache with this component.
                return _Instance ?? (_Instance = FindObjectOfType<PlayerActions>());
            }
        }

        public bool canSpecialAction
        {
            get
            {
                // Looks at every registered tile, not just the one under the unit, so any
                // reachable tile whose canSpecialAction is true counts.
                return CombatManager.instance.activeUnit && AvailableSpecialAction() != null;
            }
        }

        public bool canAnySpecialAction
        {
            get
            {
                // && binds tighter than ||, so guard regen only counts when the unit still has its
                // action; the tile check needs no active unit here, unlike canSpecialAction.
                return m_CurrentUnit && (AvailableSpecialAction() != null || m_CurrentUnit.canSpecialAction || m_CurrentUnit.stats.canGuardRegen && m_CurrentUnit.turn.hasAction);
            }
        }

        Camera m_Camera;

        void Awake()
        {
            _Instance = this;

            m_Camera = Camera.main;

            // Each button is told its slot number so its int-carrying events arrive at HoverButton
            // and ClickButton with the right index.
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                m_Buttons[i].SetClickInt(i);
                m_Buttons[i].OnHoverChangeInt += HoverButton;
                m_Buttons[i].OnClickInt += ClickButton;
            }

            for (int i = 0; i < m_Graphics.Length; i++)
            {
                Color c = m_Graphics[i].color;
                c.a = 0f;
                m_Graphics[i].color = c;
            }
            // Relies on CombatManager.instance already being available when this Awake runs.
            CombatManager.instance.OnResetCombat += Reset;
        }

        void OnDestroy()
        {
            _Instance = null;
        }

        void Update()
        {
            if (!m_Interactable)
                return;

            if (m_InSpecialMenu && Inputs.KeyUp(Inputs.Key.RightClick))
            {
                ReturnToCombatOptions();
                Inputs.EatKeys();
            }

            if (m_CurrentUnit != null)
            {
                // Same placement as in ShowCombatOptions, repeated every frame so the menu tracks
                // both unit movement and camera zoom.
                transform.position = (Vector2)m_CurrentUnit.transform.position + m_CurrentUnit.optionsOffset * (m_Camera.orthographicSize / _BaseCameraSize + 1) / 2;
            }
        }

        /// <summary>
        /// Fades graphics and drops the unit but leaves slot delegates in place; they are cleared
        /// at the next ShowCombatOptions or Hide.
        /// </summary>
        void Reset()
        {
            for (int i = 0; i < m_Graphics.Length; i++)
            {
                Color c = m_Graphics[i].color;
                c.a = 0f;
                m_Graphics[i].color = c;
            }
            m_CurrentUnit = null;
            m_InSpecialMenu = false;
            m_Interactable = false;
        }

        public void AddSpecialAction(ISpecialTile action)
        {
            m_SpecialActions.Add(action);
        }

        public void RemoveSpecialAction(ISpecialTile action)
        {
            m_SpecialActions.Remove(action);
        }

        /// <summary>
        /// Entry point for a new selection; positions the menu immediately so the first frame is
        /// correct before Update moves it.
        /// </summary>
        public void ShowCombatOptions(UnitManager unit)
        {
            m_CurrentUnit = unit;

            for (int i = 0; i < m_Graphics.Length; i++)
            {
                Color c = m_Graphics[i].color;
                c.a = 1f;
                m_Graphics[i].color = c;
            }

            m_Interactable = true;

            transform.position = (Vector2)m_CurrentUnit.transform.position + m_CurrentUnit.optionsOffset * (m_Camera.orthographicSize / _BaseCameraSize + 1) / 2;

            ShowCombatOptions();
        }

        /// <summary>
        /// Rebuilds the basic page; ClearAllActions runs first so any hovered slot gets its exit
        /// callback while the old hover delegate still exists.
        /// </summary>
        void ShowCombatOptions()
        {
            ClearAllActions();

            HelpBoxController.instance.HideAll();

            m_Texts[_Top] = _Move;
            m_Keys[_Top] = _Move;
            m_Buttons[_Top].SwitchActiveImages(m_Move);
            // SetCanClick is called only when the state actually changes; move is clickable while
            // the unit has any movement left.
            if (m_Buttons[_Top].canClick != (m_CurrentUnit.turn.movement > 0 && m_CurrentUnit.turn.movement > 0))
                m_Buttons[_Top].SetCanClick(m_CurrentUnit.turn.movement > 0 && m_CurrentUnit.turn.movement > 0);
            // Multicast delegates run in the order added, so the move selection starts before the
            // menu hides.
            ClickActions[_Top] = m_CurrentUnit.playerInteraction.GoToSelectMove;
            ClickActions[_Top] += Hide;
            HoverActions[_Top] = ToggleMovement;

            m_Buttons[_Left].enabled = true;
            m_Texts[_Left] = _Attack;
            // The help key is the class name plus " Attack", for example a class printing as
            // Archer gives "Archer Attack".
            m_Keys[_Left] = m_CurrentUnit.stats.characterClass.ToString() + _AttackSuffix;
            m_Buttons[_Left].SwitchActiveImages(m_Attack);
            if (m_Buttons[_Left].canClick != m_CurrentUnit.turn.canAttack)
                m_Buttons[_Left].SetCanClick(m_CurrentUnit.turn.canAttack);
            ClickActions[_Left] = m_CurrentUnit.playerInteraction.GoToSelectAttack;
            ClickActions[_Left] += Hide;
            ClickActions[_Left] += m_AttackSound.Play;
            HoverActions[_Left] = ToggleAttacks;

            m_Buttons[_Right].enabled = true;
            m_Texts[_Right] = _SpecOptions;
            m_Keys[_Right] = _SpecialActions;
            m_Buttons[_Right].SwitchActiveImages(m_SpecOptions);
            if (!m_Buttons[_Right].canClick) m_Buttons[_Right].SetCanClick(true);
            ClickActions[_Right] = ShowSpecialMenu;
            HoverActions[_Right] = null;

            m_Buttons[_Bottom].enabled = true;
            // In stealth the bottom slot ends the stealth turn; outside stealth it is Wait, and
            // only then is the counter sound added to the click.
            m_Texts[_Bottom] = StealthManager.instance.inStealth ? _EndStealth : _Wait;
            m_Keys[_Bottom] = StealthManager.instance.inStealth ? _EndStealth : _Wait;
            m_Buttons[_Bottom].SwitchActiveImages(StealthManager.instance.inStealth ? m_EndStealth : m_Sleep);
            if (!m_Buttons[_Bottom].canClick) m_Buttons[_Bottom].SetCanClick(true);
            ClickActions[_Bottom] = m_CurrentUnit.playerInteraction.Wait;
            ClickActions[_Bottom] += Hide;
            ClickActions[_Bottom] += m_CurrentUnit.playerInteraction.DisableUnit;
            if (!StealthManager.instance.inStealth)
                ClickActions[_Bottom] += m_CouterSound.Play;
            HoverActions[_Bottom] = null;

            ShowEnvironmentAction();

            // Coming back from the special page the pointer usually still sits on the bottom slot
            // (the back button), so the hover is replayed to show the new Wait or End Stealth
            // text.
            if (m_InSpecialMenu)
            {
                HoverButton(true, _Bottom);
                m_InSpecialMenu = false;
            }
        }

        /// <summary>
        /// Special page: top is guard boost, right is specialAbility1, left is specialAbility2,
        /// bottom returns to the basic page.
        /// </summary>
        public void ShowSpecialMenu()
        {
            ClearAllActions();

            HelpBoxController.instance.HideAll();

            m_InSpecialMenu = true;

            m_Texts[_Top] = _GuardBoost;
            m_Keys[_Top] = _GuardBoost;
            m_Buttons[_Top].SwitchActiveImages(m_GuardBoost);
            // Guard boost is clickable only when the unit has its action and can regenerate guard;
            // the menu hides before the boost runs.
            if (m_Buttons[_Top].canClick != (m_CurrentUnit.turn.hasAction && m_CurrentUnit.stats.canGuardRegen))
                m_Buttons[_Top].SetCanClick(m_CurrentUnit.turn.hasAction && m_CurrentUnit.stats.canGuardRegen);
            ClickActions[_Top] = Hide;
            ClickActions[_Top] += m_CurrentUnit.playerInteraction.GuardBoost;
            HoverActions[_Top] = null;

            if (m_CurrentUnit.specialAbility1 != null)
            {
                m_Buttons[_Right].enabled = true;
                m_Buttons[_Right].SwitchActiveImages(m_CurrentUnit.specialAbility1.buttonSprites);
                m_Texts[_Right] = m_CurrentUnit.specialAbility1.hoverText;
                m_Keys[_Right] = m_CurrentUnit.specialAbility1.helpTextKey;
                // An ability that cannot act now keeps its icon and text but is made unclickable;
                // its delegates were already nulled by ClearAllActions at the top.
                if (m_CurrentUnit.specialAbility1.canSpecialAction)
                {
                    if (!m_Buttons[_Right].canClick) m_Buttons[_Right].SetCanClick(true);
                    ClickActions[_Right] = Hide;
                    ClickActions[_Right] += m_CurrentUnit.specialAbility1.ClickAction;
                    HoverActions[_Right] = m_CurrentUnit.specialAbility1.HoverAction;
                    if (m_CurrentUnit.specialAbility1 is ISpecialAttack)
                        ClickActions[_Right] += m_SpecAttackSound.Play;
                }
                else if (m_Buttons[_Right].canClick)
                {
                    m_Buttons[_Right].SetCanClick(false);
                    ClickActions[_Right] = null;
                    HoverActions[_Right] = null;
                }
            }
            else
            {
                // With no ability in this slot the button component is disabled, its text and key
                // become null so hovering shows nothing, and its graphic is set to the blank
                // sprite; the cast throws if the graphic is not an Image.
                if (!m_Buttons[_Right].canClick) m_Buttons[_Right].SetCanClick(true);
                m_Buttons[_Right].enabled = false;
                ClickActions[_Right] = null;
                HoverActions[_Right] = null;
                m_Keys[_Right] = null;
                m_Texts[_Right] = null;
                ((Image)m_Buttons[_Right].graphic).sprite = m_BlankRed;
            }

            if (m_CurrentUnit.specialAbility2 != null)
            {
                m_Buttons[_Left].enabled = true;
                m_Buttons[_Left].SwitchActiveImages(m_CurrentUnit.specialAbility2.buttonSprites);
                m_Texts[_Left] = m_CurrentUnit.specialAbility2.hoverText;
                m_Keys[_Left] = m_CurrentUnit.specialAbility2.helpTextKey;
                if (m_CurrentUnit.specialAbility2.canSpecialAction)
                {
                    if (!m_Buttons[_Left].canClick) m_Buttons[_Left].SetCanClick(true);
                    ClickActions[_Left] = Hide;
                    ClickActions[_Left] += m_CurrentUnit.specialAbility2.ClickAction;
                    HoverActions[_Left] = m_CurrentUnit.specialAbility2.HoverAction;
                    if (m_CurrentUnit.specialAbility2 is ISpecialAttack)
                        ClickActions[_Left] += m_SpecAttackSound.Play;
                }
                else if (m_Buttons[_Left].canClick)
                {
                    m_Buttons[_Left].SetCanClick(false);
                    ClickActions[_Left] = null;
                    HoverActions[_Left] = null;
                }
            }
            else
            {
                if (!m_Buttons[_Left].canClick) m_Buttons[_Left].SetCanClick(true);
                m_Buttons[_Left].enabled = false;
                ClickActions[_Left] = null;
                HoverActions[_Left] = null;
                m_Keys[_Left] = null;
                m_Texts[_Left] = null;
                ((Image)m_Buttons[_Left].graphic).sprite = m_BlankRed;
            }

            m_Buttons[_Bottom].enabled = true;
            m_Texts[_Bottom] = _BasicOptions;
            m_Keys[_Bottom] = _BasicActions;
            m_Buttons[_Bottom].SwitchActiveImages(m_Back);
            if (!m_Buttons[_Bottom].canClick) m_Buttons[_Bottom].SetCanClick(true);
            ClickActions[_Bottom] = ShowCombatOptions;
            HoverActions[_Bottom] = null;

            ShowEnvironmentAction();

            // Replays a hover on the right slot so its label and help text appear without the
            // pointer moving.
            HoverButton(true, _Right);
        }

        /// <summary>
        /// Shows the context button only if a registered tile sits at the unit's grid position and
        /// can be seen; it is placed on the unit, clickable per the tile's canSpecialAction, and
        /// unlike other slots does not hide the menu on click.
        /// </summary>
        void ShowEnvironmentAction()
        {
            ISpecialTile special = TileSpecialAction();
            if (special != null && special.canBeSeen)
            {
                m_Buttons[_Context].gameObject.SetActive(true);
                m_Buttons[_Context].SetCanClick(special.canSpecialAction);
                m_Buttons[_Context].SwitchActiveImages(special.buttonSprites);
                ClickActions[_Context] = special.ClickAction;
                HoverActions[_Context] = special.HoverAction;
                m_Buttons[_Context].transform.position = m_CurrentUnit.transform.position;
            }
            else
                m_Buttons[_Context].gameObject.SetActive(false);
        }

        void ReturnToCombatOptions()
        {
            ShowCombatOptions(m_CurrentUnit);
        }

        /// <summary>
        /// First registered tile whose position equals the unit's current grid position, or null.
        /// </summary>
        ISpecialTile TileSpecialAction()
        {
            for (int i = 0; i < m_SpecialActions.Count; i++)
            {
                if(m_SpecialActions[i].position == m_CurrentUnit.movement.position)
                {
                    return m_SpecialActions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// First registered tile that can act right now, wherever it is, or null.
        /// </summary>
        public ISpecialTile AvailableSpecialAction()
        {
            for (int i = 0; i < m_SpecialActions.Count; i++)
            {
                if (m_SpecialActions[i].canSpecialAction)
                {
                    return m_SpecialActions[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Hover preview for the move slot: shows reachable cells on enter and clears them on exit.
        /// </summary>
        void ToggleMovement(bool hover)
        {
            if (m_CurrentUnit == null)
                return;

            if (hover)
                GridUI.instance.ShowMoves(m_CurrentUnit, m_CurrentUnit.turn.hasAction);
            else
                GridUI.instance.HideMoves();
        }

        /// <summary>
        /// Hover preview for the attack slot; exit uses the same HideMoves call as the move
        /// preview.
        /// </summary>
        void ToggleAttacks(bool hover)
        {
            if (m_CurrentUnit == null)
                return;

            if (hover)
                GridUI.instance.ShowAttacks(m_CurrentUnit);
            else
                GridUI.instance.HideMoves();
        }

        /// <summary>
        /// Keeps m_CurrentUnit, so a later ShowCombatOptions() from the same menu still has a unit;
        /// clearing m_Interactable stops Update from moving the hidden menu.
        /// </summary>
        public void Hide()
        {
            m_InSpecialMenu = false;
            for (int i = 0; i < m_Graphics.Length; i++)
            {
                Color c = m_Graphics[i].color;
                c.a = 0f;
                m_Graphics[i].color = c;
            }

            ClearAllActions();

            m_Interactable = false;
        }

        /// <summary>
        /// Shared handler for every slot's hover change; the slot's text and help key are read at
        /// the moment of hover, so they must be filled before a replayed hover.
        /// </summary>
        void HoverButton(bool hover, int button)
        {
            if(hover)
            {
                if(m_Texts[button] != null)
                {
                    m_Text.enabled = true;
                    m_Text.text = m_Texts[button];
                    if (!m_ActiveTexts.Contains(button))
                        m_ActiveTexts.Add(button);
                }
                if(m_Keys[button] != null)
                {
                    HelpBoxController.instance.ShowText(m_Keys[button], HelpBoxController.HelpContext.PlayerAction, m_CurrentUnit);
                }
            }
            else
            {
                // Removing a slot that was never added is harmless; the help box is hidden on
                // every exit regardless.
                m_ActiveTexts.Remove(button);
                if (m_ActiveTexts.Count == 0)
                    m_Text.enabled = false;

                HelpBoxController.instance.HideAll();
            }

            // Runs after the text handling, on both enter and exit, so previews like
            // ToggleMovement can clean up.
            if (HoverActions[button] != null)
                HoverActions[button](hover);
        }

        void ClickButton(int button)
        {
            if (ClickActions[button] != null)
                ClickActions[button]();
        }

        /// <summary>
        /// Sends a hover-exit to every hovered slot before nulling its delegates; doing it in the
        /// other order would skip the exit callback and leave previews such as move highlights on
        /// screen.
        /// </summary>
        void ClearAllActions()
        {
            for (int i = 0; i < m_Buttons.Length; i++)
            {
                if (m_Buttons[i].hovering)
                    HoverButton(false, i);
                ClickActions[i] = null;
                HoverActions[i] = null;
            }
        }
    }
}
