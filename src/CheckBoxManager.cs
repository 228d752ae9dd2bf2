/*
 * Makes a row of buttons behave as a single-choice group. Each button reports its own index; the
 * clicked one gets the active sprites, its matching text is shown, and OnCheckBox is raised with
 * that index.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Echoes
{
  public class CheckBoxManager : MonoBehaviour
  {
    [SerializeField]
    private ScreenSpaceButton[] m_Checkboxes = new ScreenSpaceButton[0];
    [SerializeField]
    private GameObject[] m_Texts = new GameObject[0];
    [SerializeField]
    private Sprite[] m_InactiveSprites = new Sprite[3];
    [SerializeField]
    private Sprite[] m_ActiveSprites = new Sprite[3];
    public event Action<int> OnCheckBox;

    private void Awake()
    {
      for (int i = 0; i < m_Checkboxes.Length; ++i)
      {
        m_Checkboxes[i].SetClickInt(i);
        m_Checkboxes[i].OnClickInt += ClickCheckbox;
      }
    }

    private void ClickCheckbox(int clicked)
    {
      SetActiveCheckbox(clicked);
      if (OnCheckBox != null)
      {
        OnCheckBox(clicked);
      }
    }

    /// <summary>
    /// Sets the choice without raising OnCheckBox; an index outside the range leaves every box
    /// inactive and every text hidden.
    /// </summary>
    public void SetActiveCheckbox(int activeIndex)
    {
      for (int i = 0; i < m_Checkboxes.Length; ++i)
      {
        m_Checkboxes[i].SwitchActiveImages(i == activeIndex ? m_ActiveSprites : m_InactiveSprites);
        // m_Texts may be shorter than m_Checkboxes or have empty slots.
        if (i < m_Texts.Length && m_Texts[i])
        {
          m_Texts[i].SetActive(i == activeIndex);
        }
      }
    }
  }
}
