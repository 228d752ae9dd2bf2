/*
 * Runs the new-game difficulty dialog, where the player picks one of the difficulty buttons and
 * sets the gameplay checkboxes. ShowConfirmDifficulty fades the dialog in and records the
 * profile's current and lowest difficulty. It then loads the checkboxes from the stored settings
 * and preselects a difficulty. Clicking a button applies that difficulty to SaveGameManager at
 * once, and hovering previews its description. Each checkbox writes its setting and saves the
 * settings straight away. HideConfirmDifficulty fades out slowly and keeps the choice, while
 * FastHideConfirmDifficulty fades out quickly and restores the recorded difficulties.
 */
using Echoes;
using Echoes.GameManagement;
using Echoes.AudioTools;
using UnityEngine;

public class DifficultySelect : MonoBehaviour
{
    private const string _FadeBodies = "FadeBodies";
    private const string _SkipTutorials = "SkipTutorials";
    private const string _AutoEnd = "AutoEndTurn";
    private const string _FastDialogue = "FastDialogue";
    private const string _EnvTooltips = "EnvironmentTooltips";
    private const string _ActionTooltips = "PlayerActionTooltips";

    /// <summary>
    /// Seconds for the quick fade in or out of the dialog, and for the slower fade used by
    /// HideConfirmDifficulty.
    /// </summary>
    private const float _FadeInTime = 0.15f;
    private const float _FadeToWildsTime = 1.5f;

    /// <summary>
    /// m_DifficultyButtons and m_TextObjects are paired by index and must be the same length, since
    /// the loops index one array by the other's length.
    /// </summary>
    [SerializeField]
    private TransparencyButton[] m_DifficultyButtons = new TransparencyButton[4];

    [SerializeField]
    private GameObject[] m_TextObjects = new GameObject[4];

    [SerializeField]
    private CheckBox m_SkipTutes;
    [SerializeField]
    private CheckBox m_FastDialogue;
    [SerializeField]
    private CheckBox m_EnvironmentHelp;
    [SerializeField]
    private CheckBox m_AutoEndTurns;
    [SerializeField]
    private CheckBox m_FadeDead;
    [SerializeField]
    private CheckBox m_ActionHelp;

    [SerializeField]
    private FadeImageGroup m_Fade;

    /// <summary>The profile's difficulty and lowest difficulty as the dialog opened, put back on cancel.</summary>
    private int m_SavedDifficulty, m_SavedLowest;

    private void Start()
    {
        for(int i = 0; i < m_DifficultyButtons.Length; i++)
        {
            // Each button reports its own index when clicked or hovered, so SetDifficulty and
            // ShowDifficultyText receive the difficulty number directly.
            m_DifficultyButtons[i].SetClickInt(i);

            m_DifficultyButtons[i].OnClickInt += SetDifficulty;
            m_DifficultyButtons[i].OnHoverChangeInt += ShowDifficultyText;
        }

        m_SkipTutes.OnToggle += ToggleSkipTutes;
        m_FastDialogue.OnToggle += ToggleFastDialog;
        m_EnvironmentHelp.OnToggle += ToggleEnvironmentTooltips;
        m_AutoEndTurns.OnToggle += ToggleAutoEndTurns;
        m_FadeDead.OnToggle += ToggleFadeDead;
        m_ActionHelp.OnToggle += TogglePlayerTooltips;
    }

    private void UpdateValues()
    {
        m_SkipTutes.SetValue(GlobalVariableManager.settings.GetBoolean(_SkipTutorials, false));
        m_FastDialogue.SetValue(GlobalVariableManager.settings.GetBoolean(_FastDialogue, true));
        m_EnvironmentHelp.SetValue(GlobalVariableManager.settings.GetBoolean(_EnvTooltips, true));
        m_AutoEndTurns.SetValue(GlobalVariableManager.settings.GetBoolean(_AutoEnd, true));
        m_FadeDead.SetValue(GlobalVariableManager.settings.GetBoolean(_FadeBodies, false));
        m_ActionHelp.SetValue(GlobalVariableManager.settings.GetBoolean(_ActionTooltips, true));
    }

    public void ShowConfirmDifficulty()
    {
        m_Fade.Fade(_FadeInTime, true);
        m_SavedDifficulty = SaveGameManager.difficulty;
        m_SavedLowest = SaveGameManager.lowestDifficulty;

        UpdateValues();
        // Without a save the dialog starts on difficulty 1; with one it starts on the profile's
        // current difficulty.
        SetDifficulty(SaveGameManager.instance.saveExists ? SaveGameManager.difficulty : 1);
    }

    public void HideConfirmDifficulty()
    {
        m_Fade.Fade(_FadeToWildsTime, false);
    }

    public void FastHideConfirmDifficulty()
    {
        m_Fade.Fade(_FadeInTime, false);
        // The lowest difficulty is restored first with the two-argument call, then the current
        // difficulty with the one-argument overload.
        SaveGameManager.instance.SetDifficulty(m_SavedLowest, true);
        SaveGameManager.instance.SetDifficulty(m_SavedDifficulty);
    }

    private void SetDifficulty(int index)
    {
        // Only a fresh save takes the choice as its lowest difficulty; over an existing save
        // NewGame applies it to the new profile, and cancelling puts the old one's back.
        SaveGameManager.instance.SetDifficulty(index, !SaveGameManager.instance.saveExists);

        for (int i = 0; i < m_DifficultyButtons.Length; i++)
        {
            // Reads the difficulty back from SaveGameManager rather than using index, so the
            // selected button is disabled and its text shown for whatever value was actually
            // stored.
            m_DifficultyButtons[i].enabled = (i != SaveGameManager.difficulty);
            m_TextObjects[i].SetActive(i == SaveGameManager.difficulty);
        }
    }

    private void ShowDifficultyText(bool hovering, int index)
    {
        if(hovering)
        {
            // While hovering, the hovered option's text replaces the selected one; on leaving, the
            // text of the stored difficulty returns.
            for (int i = 0; i < m_DifficultyButtons.Length; i++)
                m_TextObjects[i].SetActive(i == index);
        }
        else
        {
            for (int i = 0; i < m_TextObjects.Length; i++)
                m_TextObjects[i].SetActive(i == SaveGameManager.difficulty);
        }
    }

    private void ToggleSkipTutes(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_SkipTutorials, value);
        SaveGameManager.instance.WriteSettings();
    }

    private void ToggleFadeDead(bool value)
    {
        GlobalVariableManager.settings.SetBoolean(_FadeBodies, value);
        SaveGameManager.instance.WriteSettings();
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
