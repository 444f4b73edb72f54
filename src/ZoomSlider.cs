using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The zoom slider, on the same object as its Slider, whose range is PanScript's minZoom to
/// maxZoom. The slider shows the drawing's zoom (PanScript.CurrentZoom) and moving it sets the
/// zoom. An EventTrigger calls PointerEnter and PointerExit; while the slider is hovered,
/// PanScript also zooms with the wheel and keypad keys.
/// </summary>
public class ZoomSlider : MonoBehaviour
{
    private Slider slider;
    private PanScript panner;
    public bool isHovering;

    void Start()
    {
        slider = GetComponent<Slider>();
        slider.onValueChanged.AddListener(SetZoom);
    }

    void Update()
    {
        // The panel's PanScript is looked up until it is found.
        if (panner == null)
        {
            panner = FindFirstObjectByType<PanScript>();
        }
        if (panner != null)
        {
            slider.SetValueWithoutNotify(panner.CurrentZoom);
        }
    }

    public void PointerEnter()
    {
        isHovering = true;
    }

    public void PointerExit()
    {
        isHovering = false;
    }

    private void SetZoom(float value)
    {
        if (panner == null)
        {
            panner = FindFirstObjectByType<PanScript>();
        }
        if (panner != null)
        {
            panner.SetZoom(value);
        }
    }
}
