/*
 * Relays each Button_Click call to the ButtonOnClick subscribers with the clicked Button; with no
 * subscribers the call does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClick : MonoBehaviour
{
  

    public delegate void ButtonClickEventHandler(Button Btn);
    public event ButtonClickEventHandler ButtonOnClick;


    public void Button_Click(Button Btn)
    {
        if (ButtonOnClick != null)
        {
            ButtonOnClick(Btn);
        }
    }
 
}
