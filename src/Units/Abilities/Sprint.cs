/*
 * Lets the player trade the unit's action for 2 extra movement and immunity to denial until the
 * next turn starts, then refund both by clicking again before moving. m_SprintStartingMovement is
 * 0 when the sprint is inactive. While it is active, it holds the movement total right after
 * sprinting, so it serves both as the on/off flag and as the check that the unit has not moved
 * since.
 */
using UnityEngine;
using Echoes.AI;

namespace Echoes.Units.Abilities
{
public class Sprint : MonoBehaviour, ISpecialAbility, ISpecialAction
{
    private const string _HelpKey = "Sprint";
    private const string _CancelKey = "Cancel Sprint";

    [SerializeField] private Sprite[] m_ButtonSprites;
    [SerializeField] private Color m_SprintColor = Color.green;

    private UnitManager m_Unit;

    private int m_SprintStartingMovement;

    #region Properties

    public Sprite[] buttonSprites { get { return m_ButtonSprites; } }

    /// <summary>
    /// Starting needs an action and an inactive sprint. Cancelling needs unchanged movement of at
    /// least 2. Example: 1 movement plus 2 stores 3, and cancelling is allowed while movement is
    /// still 3.
    /// </summary>
    public bool canSpecialAction { get { return (m_Unit.turn.hasAction && m_SprintStartingMovement == 0) || (m_Unit.turn.movement >= 2 && m_SprintStartingMovement == m_Unit.turn.movement); } }

    /// <summary>
    /// This returns the key itself, not a name looked up from it.
    /// </summary>
    public string hoverText { get { return m_SprintStartingMovement == 0 ? _HelpKey : _CancelKey; } }

    public string helpTextKey { get { return m_SprintStartingMovement == 0 ? _HelpKey : _CancelKey; } }

    public int willpowerCost { get { return 0; } }

    public UnitManager unit { get { return m_Unit; } set { m_Unit = value; m_Unit.specialAbility2 = this; } }

    #endregion //Properties

    private void Awake()
    {
        unit = GetComponent<UnitManager>();
    }

    public void ClickAction()
    {
        if (m_SprintStartingMovement == 0)
        {
            StartSprint();
        }
        else
        {
            CancelSprint();
        }
    }

    private void StartSprint()
    {
        m_Unit.turn.UseAction();
        m_Unit.turn.AddMovement(2);
        m_Unit.combat.CheckCanBeDenied += PreventDenial;
        m_Unit.combat.TryToBeDenied += PreventDenial;
        m_Unit.playerInteraction.GoToSelectMove();
        m_Unit.unitEffects.PowerUpAnimation(m_SprintColor);
        // The value is recorded after AddMovement, so it already includes the 2-point bonus.
        m_SprintStartingMovement = m_Unit.turn.movement;
        // Unless the sprint is cancelled first, the next turn start clears it through EndSprint.
        CombatManager.instance.OnStartTurn += EndSprint;
    }

    private void CancelSprint()
    {
        m_Unit.turn.AddActions(1);
        m_Unit.turn.RemoveMovement(2);
        // The combat options are refreshed here because the refunded action changes what is
        // available.
        PlayerActions.instance.ShowCombatOptions(m_Unit);
        // Cancelling also calls EndSprint, so the denial handlers and the turn-start subscription
        // are removed just as at turn start.
        EndSprint();
    }

    public void HoverAction(bool hover)
    {
        
    }

    /// <summary>
    /// This handler is subscribed to both denial checks and forces the answer to false.
    /// </summary>
    private void PreventDenial(ref bool canBeDenied) { canBeDenied = false; }

    private void EndSprint()
    {
        m_SprintStartingMovement = 0;
        m_Unit.combat.CheckCanBeDenied -= PreventDenial;
        m_Unit.combat.TryToBeDenied -= PreventDenial;
        CombatManager.instance.OnStartTurn -= EndSprint;
    }
}
}
