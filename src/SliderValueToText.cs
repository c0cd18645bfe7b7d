using UnityEngine;
using UnityEngine.UI;


public class SliderValueToText : MonoBehaviour
{
    public Slider sliderUI;
    public string title;
    Text textSliderValue;
    public float value;

    // Use this for initialization
    void Start()
    {
        textSliderValue = GetComponent<Text>();
        ShowSliderValue();
    }

    public void ShowSliderValue()
    {
        string sliderMessage = title + " " + sliderUI.value.ToString("0.000");
        if (textSliderValue != null)
        {
            textSliderValue.text = sliderMessage;
        }
    }

    public float GetValue()
	{
        // Truncates toward zero instead of rounding: 0.12399 gives 0.123, while the "0.000"
        // display shows 0.124.
        return ((float)(System.Math.Truncate(sliderUI.value * 1000d) / 1000d)); //keep to 3 decimal places
	}

	public void SetValue(float v)
	{
        string sliderMessage = title + " " + v.ToString("0.000");
        textSliderValue.text = sliderMessage;

		// The slider clamps v to its range and fires onValueChanged, but the text shows v as
		// passed.
		sliderUI.value = v;
	}
}
