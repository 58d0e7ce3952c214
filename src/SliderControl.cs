/*
 * Keeps a Slider and a Scrollbar in step: each FixedUpdate copies the value from whichever control
 * was clicked last to the other, and until either is clicked the scrollbar drives the slider.
 */
using UnityEngine;
using UnityEngine.UI;

public class SliderControl : MonoBehaviour
{
    [SerializeField] private Slider slider;
    [SerializeField] private Scrollbar scrollbar;
    private bool isOnclick;

    private void FixedUpdate()
    {
        if (isOnclick)
            SliderToScrollBar();
        else
            ScrollBarToSlider();
    }

    private void SliderToScrollBar()
    {
        scrollbar.value = slider.value;
    }

    private void ScrollBarToSlider()
    {
        slider.value = scrollbar.value;
    }

    public void OnClick_Slider()
    {
        isOnclick = true;
    }

    public void OnClick_ScrollBar()
    {
        isOnclick = false;
    }
}
