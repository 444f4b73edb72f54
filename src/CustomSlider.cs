/*
 * Snaps a Slider's value first to decimalPlaces decimals, then to a multiple of interval, and
 * mirrors it into a child TMP_InputField. For RightToLeft sliders the text shows maxValue − value.
 * With decimalPlaces 1 and interval 0.5, 2.37 becomes 2.4, then 4.8 steps, which rounds to 5 and
 * gives 2.5.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class CustomSlider : Slider
{
    public int decimalPlaces = 1;
    public float interval = 0.1f;

    protected override void Awake()
    {
        base.Awake();
        onValueChanged.AddListener(OnSliderValueChanged);
        // The text is filled in Awake so it matches the starting value before any change event.
        UpdateText(direction == Direction.RightToLeft ? maxValue - value : value);
    }

    private void OnSliderValueChanged(float value)
    {
        value = Mathf.Round(Mathf.Round(value * Mathf.Pow(10, decimalPlaces)) / Mathf.Pow(10, decimalPlaces) / interval) * interval;
        // Set with a callback re-raises onValueChanged only if snapping moved the value. The
        // nested call snaps to the same value, so the chain stops there.
        Set(value, true);
        UpdateText(direction == Direction.RightToLeft ? maxValue - value : value);
    }

    private void UpdateText(float displayValue)
    {
        if (this.gameObject.GetComponentInChildren<TMP_InputField>() != null)
        {
            // "F" plus decimalPlaces formats the text: 1 gives one decimal, as in "2.5".
            this.gameObject.GetComponentInChildren<TMP_InputField>().text = displayValue.ToString("F" + decimalPlaces);
        }
    }

    public void OnInputFieldEndEdit(bool useInvertedValue = false)
    {
        TMP_InputField inputField = this.gameObject.GetComponentInChildren<TMP_InputField>();
        if (inputField != null)
        {
            float inputValue;
            // Parsing uses the current culture. Text that fails to parse leaves the value
            // unchanged and only logs.
            if (float.TryParse(inputField.text, out inputValue))
            {
                // Set useInvertedValue when the field shows maxValue − value. The typed text is
                // then converted back to the stored value before snapping.
                float newValue = useInvertedValue ? maxValue - inputValue : inputValue;
                newValue = Mathf.Round(Mathf.Round(newValue * Mathf.Pow(10, decimalPlaces)) / Mathf.Pow(10, decimalPlaces) / interval) * interval;
                value = newValue;
                Set(value, true);
                UpdateText(direction == Direction.RightToLeft ? maxValue - value : value);
            }
            else
            {
                Debug.LogError("Invalid input value");
            }
        }
        else
        {
            Debug.LogError("No TMP_InputField found in children.");
        }
    }

    public void SetValueAndUpdateText(float value, bool useInvertedValue = false)
    {
        float newValue = Mathf.Round(Mathf.Round(value * Mathf.Pow(10, decimalPlaces)) / Mathf.Pow(10, decimalPlaces) / interval) * interval;
        // No onValueChanged listeners run. The text is inverted only when the caller asks, not
        // from the slider direction.
        SetValueWithoutNotify(newValue);
        UpdateText(useInvertedValue ? maxValue - newValue : newValue);
    }

    public void SetSliderWithoutNotify(CustomSlider slider)
    {
        // Copies another slider's raw value, snapped to this slider's settings, with uninverted
        // text.
        SetValueAndUpdateText(slider.value, false);
    }
}
