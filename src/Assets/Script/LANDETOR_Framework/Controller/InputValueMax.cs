/*
 * Limits an input box to 0..10000 each frame and steps it by 100 with its buttons, disabling a
 * button at its bound.
 */
using UnityEngine;
using UnityEngine.UI;

public class InputValueMax : MonoBehaviour {

	public Button AddButton,MinusButton;
	private InputField TextBox;

    void Start() {
        TextBox = GetComponent<InputField>();
    }

	// 限制输入框不会有超出范围的数值
    void Update()
    {
        // Both buttons are re-enabled every frame, so one stays disabled only while the value sits
        // at or past its bound; text that is not a number is left alone.
        AddButton.interactable = MinusButton.interactable = true;
        double Value;
        if (double.TryParse(TextBox.text, out Value))
        {
            if (Value >= 10000)
            {
                TextBox.text = "10000";
                AddButton.interactable = false;
            }
            if (Value <= 0)
            {
                TextBox.text = "0";
                MinusButton.interactable = false;
            }
        }
    }

	public void AddSum(){
        if (TextBox.text == string.Empty)
        {
            TextBox.text = "100";
        }
        else
        {
            TextBox.text = ((int.Parse(TextBox.text)) + 100).ToString();
        }
	}

	public void MinusSum(){
        if (TextBox.text == string.Empty)
        {
            TextBox.text = "100";
        }
        else
        {
            TextBox.text = ((int.Parse(TextBox.text)) - 100).ToString();
        }
	}
}
