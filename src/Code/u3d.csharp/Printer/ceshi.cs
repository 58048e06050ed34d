/*
 * Sends the texture assigned in the Inspector to BlueToothPrintController.Show when Print is
 * called.
 */
using UnityEngine;

public class ceshi : MonoBehaviour {

    public Texture2D TEXTURE;

    public void Print()
    {
        BlueToothPrintController.Show(TEXTURE);
    }
}
