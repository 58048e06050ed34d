/*
 * Publishes the component as the static UserMode in Awake and gives three preview cameras their
 * own render textures sized to the screen. Texture sizes scale with screen height against a
 * 768-pixel baseline, and antialiasing rises from 2 to 4 samples on taller screens.
 */
using UnityEngine;
using UnityEngine.UI;

public class PublicModeClass : MonoBehaviour 
{
	public Transform CombinationCamera;
	public Transform ZhuanjiaoCamera;
	public Transform BodaxianCamera;
	public Transform ConventionCamera;
    public Transform IrregularCamera;
    public Transform PinhuaObject;
    public Camera PinhuaCamera;
    /// <summary>
    /// Assigned in Awake, so the last instance to wake wins.
    /// </summary>
    public static PublicModeClass UserMode;

    private void Awake()
    {
        UserMode = this;

        // At 1080 pixels high the scale is 1.40625, giving 140x140, 562x421 and 492x492 textures
        // after flooring.
        float ScreenScale = Screen.height / 768.0f;
        int AA = 2;
        if (ScreenScale > 1)
        {
            AA = 4;
        }
        ZhuanjiaoCamera.GetComponent<Camera>().targetTexture = new RenderTexture(Mathf.FloorToInt(100 * ScreenScale), Mathf.FloorToInt(100 * ScreenScale), 24, RenderTextureFormat.ARGB32);
        ZhuanjiaoCamera.GetComponent<Camera>().targetTexture.antiAliasing = AA;
        ZhuanjiaoCamera.GetComponent<Camera>().targetTexture.filterMode = FilterMode.Trilinear;
        BodaxianCamera.GetComponent<Camera>().targetTexture = new RenderTexture(Mathf.FloorToInt(400 * ScreenScale), Mathf.FloorToInt(300 * ScreenScale), 24, RenderTextureFormat.ARGB32);
        BodaxianCamera.GetComponent<Camera>().targetTexture.antiAliasing = AA;
        BodaxianCamera.GetComponent<Camera>().targetTexture.filterMode = FilterMode.Trilinear;
        PinhuaCamera.targetTexture = new RenderTexture(Mathf.FloorToInt(350 * ScreenScale), Mathf.FloorToInt(350 * ScreenScale), 24, RenderTextureFormat.ARGB32);
        PinhuaCamera.targetTexture.antiAliasing = AA;
        PinhuaCamera.targetTexture.filterMode = FilterMode.Trilinear;
    }
}
