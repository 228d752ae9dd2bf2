/*
 * Turns a button into a two-state checkbox showing m_CheckedImage or m_UncheckedImage. Clicks call
 * Toggle, which flips the value and raises OnToggle, while SetValue changes the value without
 * raising it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

namespace Echoes
{
  public class CheckBox : MonoBehaviour
  {
    private TransparencyButton m_Button;
    private bool m_CurrentValue;
    [SerializeField]
    private Sprite m_UncheckedImage;
    [SerializeField]
    private Sprite m_CheckedImage;
    private Sprite[] m_UncheckedImages;
    private Sprite[] m_CheckedImages;
    public event Action<bool> OnToggle;

    private void Awake()
    {
      // Already set up, which happens when Toggle or SetValue called Awake before Unity did;
      // returning here keeps Toggle from being subscribed to the click twice.
      if (m_Button)
      {
        return;
      }
      m_Button = GetComponent<TransparencyButton>();
      if (!m_Button)
      {
        Debug.LogError(name + " is a checkbox with no button.");
      }
      // Only the first of the three sprite slots is filled; the other two stay null.
      m_UncheckedImages = new Sprite[3];
      m_UncheckedImages[0] = m_UncheckedImage;
      m_CheckedImages = new Sprite[3];
      m_CheckedImages[0] = m_CheckedImage;
      m_Button.SwitchActiveImages(m_UncheckedImages);
      m_Button.OnClick += Toggle;
    }

    public void Toggle()
    {
      if (!m_Button)
      {
        Awake();
      }
      m_CurrentValue = !m_CurrentValue;
      m_Button.SwitchActiveImages(m_CurrentValue ? m_CheckedImages : m_UncheckedImages);
      if (OnToggle != null)
      {
        OnToggle(m_CurrentValue);
      }
    }

    public void SetValue(bool newValue)
    {
      if (!m_Button)
      {
        Awake();
      }
      if (m_CurrentValue != newValue)
      {
        m_CurrentValue = !m_CurrentValue;
        m_Button.SwitchActiveImages(m_CurrentValue ? m_CheckedImages : m_UncheckedImages);
      }
    }
  }
}
