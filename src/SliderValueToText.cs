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
        // display shows 0.124. The float is read as its shortest decimal, so 0.7 stays 0.7.
        return ((float)(System.Math.Truncate((decimal)sliderUI.value * 1000m) / 1000m)); //keep to 3 decimal places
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
