/*
 * Shows a list that the player scrolls with a slider and that hides itself on right-click or
 * Escape. The slider value, clamped to 0 to 1, moves the list's local y between the two ends of
 * m_DropDownRange.
 */
using Echoes;
using UnityEngine;

public class DropdownMenu : MonoBehaviour
{
    [SerializeField]
    private ScreenSpaceSlider m_Slider;

    [SerializeField]
    private RectTransform m_DropdownList;

    [SerializeField]
    private Vector2 m_DropDownRange = Vector2.zero;

    private void Awake()
    {
        m_Slider.OnSlide += MoveDropDownList;
        m_Slider.SetValue(0f);

        if(gameObject.activeInHierarchy)
            gameObject.SetActive(false);
    }

    public void SetPosition(float range)
    {
        MoveDropDownList(range);
        m_Slider.SetValue(range);
    }

    private void MoveDropDownList(float range)
    {
        range = Mathf.Clamp01(range);

        Vector3 position = m_DropdownList.localPosition;
        // For a range of (0, 200), a value of 0.25 puts the list at y 50, and 1.5 clamps to 1 and
        // gives 200.
        position.y = m_DropDownRange.x + (m_DropDownRange.y - m_DropDownRange.x) * range;
        m_DropdownList.localPosition = position;
    }

    private void Update()
    {
        if (Inputs.KeyUp(Inputs.Key.RightClick) || Inputs.KeyUp(Inputs.Key.Escape))
            gameObject.SetActive(false);
    }
}
