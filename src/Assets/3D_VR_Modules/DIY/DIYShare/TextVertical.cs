/*
 * Makes a UI Text read top to bottom by putting each character on its own line, applied once to
 * its own text at Start.
 */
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
        // For example, "ABC" becomes "A\nB\nC" with no trailing newline, and empty text stays
        // empty.
        for (int i = 0; i < text.Length; i++)
        {
            if (i != text.Length - 1)
                VerticalText += text.Substring(i, 1) + "\n";
            else
                VerticalText += text.Substring(i, 1);
        }
        gameObject.GetComponent<Text>().text = VerticalText;
    }
}
