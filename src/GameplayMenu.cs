/*
 * Backs the in-game gameplay options: edge scrolling and its sensitivity, the tutorial, turn,
 * dialogue, tooltip and dead-body checkboxes, and the difficulty selector. UpdateValues loads
 * every control from the stored settings and difficulty and reattaches its handler. It runs in
 * Awake and again whenever a profile loads or the options menu opens. Each checkbox and slider
 * handler stores its value in GlobalVariableManager.settings. A difficulty change applies at once
 * on the startup menu; elsewhere it goes through a warning panel, and confirming it during combat
 * reloads the level at the combat checkpoint.
 */
using Echoes;
using Echoes.GameManagement;
using UnityEngine;

public class GameplayMenu : MonoBehaviour
{
    private const string _EdgeScroll = "EdgeScroll";
    private const string _Difficulty = "Difficulty";
    private const string _Sensitivity = "EdgeSensitivity";
    private const string _SkipTutes = "SkipTutorials";
    private const string _AutoEnd = "AutoEndTurn";
    private const string _FadeBodies = "FadeBodies";
    private const string _FastDialogue = "FastDialogue";
    private const string _EnvTooltips = "EnvironmentTooltips";
    private const string _ActionTooltips = "PlayerActionTooltips";

    [SerializeField]
    private CheckBox m_EdgeScroll;
    [SerializeField]
    private CheckBox m_SkipTutes;
    [SerializeField]
    private CheckBox m_FastDialogue;
    [SerializeField]
    private CheckBox m_AutoEnd;
    [SerializeField]
    private CheckBox m_FadeDead;
    [SerializeField]
    private CheckBox m_EnvironmentTooltips;
    [SerializeField]
    private CheckBox m_UnitActionTooltips;
    [SerializeField]
    private CheckBoxManager m_Difficulty;

    [SerializeField]
    private ScreenSpaceSlider m_EdgeSensitivity;

    [SerializeField]
    private GameObject m_ChangeDifficultyWarning;
    [SerializeField]
    private TransparencyButton m_ConfirmDifficultyChange;
    [SerializeField]
    private TransparencyButton m_CancelDifficultyChange;

    /// <summary>
    /// Holds a difficulty picked outside the startup menu until the warning is confirmed; it is -1
    /// until the first such pick.
    /// </summary>
    private int m_StoredDifficulty = -1;

    private void Awake()
    {
        // Values are loaded before the event subscriptions, so the controls are correct even if
        // neither event fires before the menu is first shown.
        UpdateValues();

        SaveGameManager.OnLoadProfile += UpdateValues;
        OptionsMenu.OnOpenMenu += UpdateValues;

    }

    private void OnDestroy()
    {
        SaveGameManager.OnLoadProfile -= UpdateValues;
        OptionsMenu.OnOpenMenu -= UpdateValues;
    }

    private void UpdateValues()
    {
        // Each handler is removed before it is added, so a control keeps a single subscription
        // however often the menu opens or a profile loads.
        m_EdgeScroll.SetValue(GlobalVariableManager.settings.GetBoolean(_EdgeScroll, true));
        m_EdgeScroll.OnToggle -= ToggleEdgeScroll;
        m_EdgeScroll.OnToggle += ToggleEdgeScroll;

        // The difficulty checkbox mirrors SaveGameManager.difficulty rather than a settings key,
        // so a profile load also refreshes it.
        m_Difficulty.SetActiveCheckbox(SaveGameManager.difficulty);
        m_Difficulty.OnCheckBox -= ToggleDifficulty;
        m_Difficulty.OnCheckBox += ToggleDifficulty;

        // Edge sensitivity defaults to 0.5 when nothing is stored.
        m_EdgeSensitivity.SetValue(GlobalVariableManager.settings.GetFloat(_Sensitivity, 0.5f));
        m_EdgeSensitivity.OnSlide -= SetSensitivity;
        m_EdgeSensitivity.OnSlide += SetSensitivity;

        m_SkipTutes.SetValue(GlobalVariableManager.settings.GetBoolean(_SkipTutes, false));
        m_SkipTutes.OnToggle -= ToggleSkipTutes;
        m_SkipTutes.OnToggle += ToggleSkipTutes;

        m_AutoEnd.SetValue(GlobalVariableManager.settings.GetBoolean(_AutoEnd, true));
        m_AutoEnd.OnToggle -= ToggleAutoEndTurns;
        m_AutoEnd.OnToggle += ToggleAutoEndTurns;

        m_FadeDead.SetValue(GlobalVariableManager.settings.GetBoolean(_FadeBodies, false));
        m_FadeDead.OnToggle -= ToggleFadeDead;
        m_FadeDead.OnToggle += ToggleFadeDead;

        m_FastDialogue.SetValue(GlobalVariableManager.settings.GetBoolean(_FastDialogue, true));
        m_FastDialogue.OnToggle -= ToggleFastDialog;
        m_FastDialogue.OnToggle += ToggleFastDialog;

        m_EnvironmentTooltips.SetValue(GlobalVariableManager.settings.GetBoolean(_EnvTooltips, true));
        m_EnvironmentTooltips.OnToggle -= ToggleEnvironmentTooltips;
        m_EnvironmentTooltips.OnToggle += ToggleEnvironmentTooltips;

        m_UnitActionTooltips.SetValue(GlobalVariableManager.settings.GetBoolean(_ActionTooltips, true));
        m_UnitActionTooltips.OnToggle -= TogglePlayerTooltips;
        m_UnitActionTooltips.OnToggle += TogglePlayerTooltips;

        m_ConfirmDifficultyChange.OnClick -= ConfirmChangeDifficulty;
        m_ConfirmDifficultyChange.OnClick += ConfirmChangeDifficulty;
        m_CancelDifficultyChange.OnClick -= CancelChangeDifficulty;
        m_CancelDifficultyChange.OnClick += CancelChangeDifficulty;
    }

    private void ToggleEdgeScroll(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_EdgeScroll, value);
        SaveGameManager.instance.WriteSettings();
    }

    private void ToggleDifficulty(int value)
    {
        // On the startup menu the new difficulty is applied directly; anywhere else it is held,
        // and the warning panel asks for confirmation first.
        if (StartupMenu.instance && StartupMenu.instance.menuActive)
            SaveGameManager.instance.SetDifficulty(value, false);
        else
        {
            m_StoredDifficulty = value;
            m_ChangeDifficultyWarning.SetActive(true);
        }
    }

    private void ConfirmChangeDifficulty()
    {
        SaveGameManager.instance.SetDifficulty(m_StoredDifficulty, false);
        m_ChangeDifficultyWarning.SetActive(false);

        // Outside combat the stored difficulty takes effect with no reload. In combat all menus
        // close and the level reloads with the checkpoint moved to this combat's index, the same
        // steps DefeatScreenController.RestartCombat takes, so reloading starts at the combat.
        if (SceneTriggerManager.instance && SceneTriggerManager.instance.inCombat)
        {
            InGameMenu.instance.CloseAllMenus();
            OptionsMenu.instance.ForceHideMenu();

            SaveGameManager.instance.ClearSuspendState();
            SaveGameManager.instance.UpdateCheckpoint(SceneSettings.combatIndex);
            LevelLoader.instance.AdvanceToLevel(SaveGameManager.instance.currentLevel);
        }
    }

    private void CancelChangeDifficulty()
    {
        // Puts the checkbox back on the stored difficulty, undoing the unconfirmed click.
        // m_StoredDifficulty is left as it is, but it is only read after a new pick sets it.
        m_Difficulty.SetActiveCheckbox(SaveGameManager.difficulty);
        m_ChangeDifficultyWarning.SetActive(false);
    }

    private void SetSensitivity(float value)
    {
        GlobalVariableManager.settings.SetFloat(_Sensitivity, value);
        // Sensitivity is saved on every OnSlide call, so dragging the slider writes the settings
        // through SaveGameManager for each change.
        SaveGameManager.instance.WriteSettings();
    }

    private void ToggleSkipTutes(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_SkipTutes, value);
    }

    private void ToggleFadeDead(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_FadeBodies, value);
    }

    private void ToggleAutoEndTurns(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_AutoEnd, value);
        SaveGameManager.instance.WriteSettings();
    }

    private void ToggleFastDialog(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_FastDialogue, value);
        SaveGameManager.instance.WriteSettings();
    }

    private void ToggleEnvironmentTooltips(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_EnvTooltips, value);
        SaveGameManager.instance.WriteSettings();
    }

    private void TogglePlayerTooltips(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_ActionTooltips, value);
        SaveGameManager.instance.WriteSettings();
    }
}
