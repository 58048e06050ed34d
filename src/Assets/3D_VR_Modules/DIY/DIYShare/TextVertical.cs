using UnityEngine;
using UnityEngine.UI;

public class TextVertical : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
        SetVerticalText(gameObject.GetComponent<Text>().text);
    }

    //竖排文字
    public void SetVerticalText(string text)
    {
        string VerticalText = string.Empty;
        for (int i = 0; i < gameObject.GetComponent<Text>().text.Length; i++)
        {
            if (i != gameObject.GetComponent<Text>().text.Length - 1)
                VerticalText += gameObject.GetComponent<Text>().text.Substring(i, 1) + "\n";
            else
                VerticalText += gameObject.GetComponent<Text>().text.Substring(i, 1);
        }
        gameObject.GetComponent<Text>().text = VerticalText;
    }
}
