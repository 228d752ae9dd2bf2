/*
 * Drives the screen shown when the player loses a combat. Other code calls SetDefeatText and
 * SetDefeatScreen through the lazily found instance. SetDefeatScreen shows the easy or standard
 * button set, switches to defeat music and suspends combat. The buttons restart the combat, reload
 * from the last checkpoint, quit to the main menu, skip the combat, or open a difficulty picker
 * whose confirmation sets the new difficulty and restarts. Each path that loads a level also stops
 * the defeat music and hides the screen.
 */
using Echoes;
using Echoes.GameManagement;
using Echoes.AudioTools;
using UnityEngine;
using UnityEngine.UI;

public class DefeatScreenController : MonoBehaviour
{
    private static DefeatScreenController _Instance = null;
    public static DefeatScreenController instance
    {
        get
        {
            // The first lookup searches the scene and caches the result; OnDestroy resets the
            // cache so a later scene's screen is looked up afresh.
            return _Instance ?? (_Instance = FindObjectOfType<DefeatScreenController>());
        }
    }


    [SerializeField]
    private ScreenSpaceButton m_RestartCombatButton;

    [SerializeField]
    private ScreenSpaceButton m_ChangeDifficultyButton;

    [SerializeField]
    private ScreenSpaceButton m_ReloadCombatButton;

    [SerializeField]
    private ScreenSpaceButton m_QuitToMainMenuButton;

    [SerializeField]
    private ScreenSpaceButton m_RestartCombatButtonEasy;

    [SerializeField]
    private ScreenSpaceButton m_ChangeDifficultyButtonEasy;

    [SerializeField]
    private ScreenSpaceButton m_ReloadCombatButtonEasy;

    [SerializeField]
    private ScreenSpaceButton m_QuitToMainMenuButtonEasy;

    [SerializeField]
    private ScreenSpaceButton m_SkipCombatButton;

    [SerializeField]
    private ScreenSpaceButton m_ConfirmNewDifficulty;

    [SerializeField]
    private ScreenSpaceButton m_CancelNewDifficulty;

    [SerializeField]
    private GameObject m_BaseObject;

    [SerializeField]
    private GameObject m_StandardMenuObject;

    [SerializeField]
    private GameObject m_EasyMenuObject;

    [SerializeField]
    private GameObject[] m_DifficultyTexts = new GameObject[4];

    [SerializeField]
    private GameObject m_ConfirmDifficultyObject;

    [SerializeField]
    private Text m_Text;

    [SerializeField]
    private CheckBoxManager m_NewDifficultyCheckbox;

    [SerializeField]
    MusicSource m_DefeatMusic;

    private int m_NewDifficulty;

    private void Awake()
    {
        // Plain assignment here replaces anything already on OnClick, while the other buttons add
        // their handler with +=.
        m_RestartCombatButton.OnClick = RestartCombat;
        m_RestartCombatButtonEasy.OnClick = RestartCombat;

        m_ReloadCombatButton.OnClick += RestartFromCheckpoint;
        m_ReloadCombatButtonEasy.OnClick += RestartFromCheckpoint;

        m_ChangeDifficultyButton.OnClick += ActivateDifficultyMenu;
        m_ChangeDifficultyButtonEasy.OnClick += ActivateDifficultyMenu;

        m_QuitToMainMenuButton.OnClick += QuitToMainMenu;
        m_QuitToMainMenuButtonEasy.OnClick += QuitToMainMenu;

        m_SkipCombatButton.OnClick += SkipCombat;
        m_ConfirmNewDifficulty.OnClick += ConfirmNewDifficulty;
        m_CancelNewDifficulty.OnClick += CancelNewDifficulty;
        m_NewDifficultyCheckbox.OnCheckBox += SetNewDifficulty;

        SceneTriggerManager.OnHitCheckpoint += SetRestartAtCheckpointState;
    }

    private void OnDestroy()
    {
        SceneTriggerManager.OnHitCheckpoint -= SetRestartAtCheckpointState;
        _Instance = null;
    }

    private void SetRestartAtCheckpointState(int newCheckpoint)
    {
        // The reload button stays usable only when the checkpoint reached differs from this
        // combat's index; for example, hitting checkpoint 3 when combatIndex is 3 disables it.
        m_ReloadCombatButton.enabled = (newCheckpoint != SceneSettings.combatIndex);
    }

    public void SetDefeatText(string defeatText)
    {
        m_Text.text = defeatText;
    }

    public void SetDefeatScreen()
    {
        m_BaseObject.SetActive(true);

        // Difficulty 0 gets the easy button set and any other value the standard one, so exactly
        // one of the two is active.
        m_EasyMenuObject.SetActive(SaveGameManager.difficulty == 0);
        m_StandardMenuObject.SetActive(SaveGameManager.difficulty != 0);

        if (MusicSource.ForceStopAll != null)
            MusicSource.ForceStopAll();

        m_DefeatMusic.Play();

        if (CombatManager.instance != null)
            CombatManager.instance.SuspendCombat();
    }

    private void RestartFromCheckpoint()
    {
        SaveGameManager.instance.ClearSuspendState();
        LevelLoader.instance.AdvanceToLevel(SaveGameManager.instance.currentLevel);

        m_DefeatMusic.Stop();
        m_BaseObject.SetActive(false);
        m_ConfirmDifficultyObject.SetActive(false);
    }

    private void RestartCombat()
    {
        SaveGameManager.instance.ClearSuspendState();
        // Moving the checkpoint to the combat's own index before reloading the current level makes
        // this restart at the combat. RestartFromCheckpoint skips this step and reloads from
        // whatever checkpoint is stored.
        SaveGameManager.instance.UpdateCheckpoint(SceneSettings.combatIndex);
        LevelLoader.instance.AdvanceToLevel(SaveGameManager.instance.currentLevel);

        m_DefeatMusic.Stop();
        m_BaseObject.SetActive(false);
        m_ConfirmDifficultyObject.SetActive(false);
    }

    private void QuitToMainMenu()
    {
        LevelLoader.instance.AdvanceToLevel(0);

        m_DefeatMusic.Stop();
        m_BaseObject.SetActive(false);
        m_ConfirmDifficultyObject.SetActive(false);
    }

    private void ActivateDifficultyMenu()
    {
        // Seeds the picker with the current difficulty so the highlighted option and its text
        // match before the player chooses.
        SetNewDifficulty(SaveGameManager.difficulty);
        m_NewDifficultyCheckbox.SetActiveCheckbox(m_NewDifficulty);

        m_ConfirmDifficultyObject.SetActive(true);
    }

    private void SetNewDifficulty(int difficulty)
    {
        m_NewDifficulty = difficulty;
        // Shows only the text whose index equals the choice; with the four default slots, a value
        // outside 0 to 3 shows none.
        for (int i = 0; i < m_DifficultyTexts.Length; i++)
            m_DifficultyTexts[i].SetActive(m_NewDifficulty == i);
    }

    private void ConfirmNewDifficulty()
    {
        // The difficulty is stored first, so it is already set when RestartCombat reloads the
        // level.
        SaveGameManager.instance.SetDifficulty(m_NewDifficulty, false);
        RestartCombat();
    }

    private void SkipCombat()
    {
        SceneTriggerManager.ExitCurrentTrigger();
        m_BaseObject.SetActive(false);
    }

    private void CancelNewDifficulty()
    {
        m_ConfirmDifficultyObject.SetActive(false);
    }
}
