/*
 * A camera QR scanner overlay. After the window slides in, Launch opens a WebCamTexture, waits for
 * the first updated frame, sets ScanQRState and starts a worker thread running DecodeQR. While
 * ScanQRState is true, Update copies the camera pixels into Picturecolor on the main thread, and
 * the worker decodes them repeatedly with ZXing using W and H. When the worker writes a non-empty
 * CameraResultText, Update clears ScanQRState and schedules QROK one second later; QROK hands the
 * text to the callback and closes. Picturecolor, W, H, ScanQRState and CameraResultText are shared
 * between the main thread and the worker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using DG.Tweening;
using System.Threading;
using ZXing;
public class QRViewer : MonoBehaviour
{
    public RectTransform Windows;
    [System.NonSerialized]
    public bool ScanQRState;
    WebCamTexture CameraTexture;
    [System.NonSerialized]
    public string CameraResultText = string.Empty;
    [System.NonSerialized]
    public string InputResultText = string.Empty;
    Thread qrThread;
    public RawImage DisplayPicture;
    Color32[] Picturecolor;
    sbyte[] picData;
    int W, H;
    [System.NonSerialized]
    public Quaternion baseRotation;
    BarcodeReader QR;
    [System.NonSerialized]
    public bool StartInput;
    /// <summary>
    /// Ends Launch's wait for a first frame when StopScanQR runs.
    /// </summary>
    bool Stop = false;
    string inputTemp = string.Empty;
    UnityAction<string> CallBack;
    bool IsWrite;
    float FrameTime;
    public static void Show(UnityAction<string> _callback)
    {
        GameObject Canvas = Instantiate(Resources.Load("QRViewerCanvas")) as GameObject;
        Canvas.name = "QRViewerCanvas";
        Canvas.GetComponent<QRViewer>().CallBack = _callback;
    }

    void Start()
    {
        // Captured once, so the rotation in Update is applied on top of the original and does not
        // accumulate.
        baseRotation = DisplayPicture.GetComponent<RectTransform>().rotation;
        StartCoroutine(IStart());
    }
    IEnumerator IStart()
    {
        yield return null;
        Windows.DOAnchorPosY(0, 0.3f).OnComplete(() =>
         {
             StartScanQR();
         });
    }
    public void StartScanQR()
    {
        if (DisplayPicture != null)
        {
            StartCoroutine(Launch());
        }
    }
    //扫描二维码并识别
    IEnumerator Launch()
    {
        Stop = false;
        WebCamDevice[] devices = WebCamTexture.devices;
        if (devices.Length > 0)
        {//找到了就打开并识别
            if (CameraTexture == null)
            {
                // 600 x 600 at 30 fps is only requested; the real size is read from the texture
                // once frames arrive. The texture is created once and reused if Launch runs again.
                CameraTexture = new WebCamTexture(600, 600);
                CameraTexture.requestedFPS = 30;
            }
            CameraTexture.Play();
            // Flips the display vertically when the feed reports it is mirrored.
            float verticallyMirrored = CameraTexture.videoVerticallyMirrored ? -1f : 1f;
            DisplayPicture.GetComponent<RectTransform>().localScale = new Vector3(1, verticallyMirrored, 1);
            while (!Stop)
            {
                // Width and height are read only after a frame has arrived, and only if no scan is
                // already running.
                if (CameraTexture.didUpdateThisFrame && !ScanQRState)
                {
                    W = CameraTexture.width;
                    H = CameraTexture.height;
                    //开启线程识别
                    ScanQRState = true;
                    if (DisplayPicture.texture == null)
                    {
                        DisplayPicture.texture = CameraTexture;
                    }
                    qrThread = new Thread(DecodeQR);
                    qrThread.Start();
                    // Launch ends once the worker starts; from then on Update drives the frames.
                    break;
                }
                yield return null;
            }
        }
    }
    void DecodeQR()
    {
        // Loops until Update or StopScanQR clears ScanQRState, or until a non-empty result is
        // found.
        while (ScanQRState)
        {
            if (Picturecolor != null)
            {
                try
                {
                    if (QR == null)
                    {
                        QR = new BarcodeReader();
                        // The reader is created lazily on the worker thread, with auto-rotation
                        // and TryHarder turned off.
                        QR.AutoRotate = false;
                        QR.Options.TryHarder = false;
                    }
                    // When no code is found, Decode returns null, and reading .Text throws; the
                    // empty catch then lets the loop retry with the next copied frame.
                    CameraResultText = QR.Decode(Picturecolor, W, H).Text;
                    if (!string.IsNullOrEmpty(CameraResultText))
                    {
                        break;
                    }
                }
                catch
                {
                }
            }
        }
    }
    void Update()
    {
        if (ScanQRState)
        {
            // Reads the current frame on the main thread, because WebCamTexture cannot be read
            // from the worker.
            Picturecolor = CameraTexture.GetPixels32();
            DisplayPicture.GetComponent<RectTransform>().rotation = baseRotation * Quaternion.AngleAxis(CameraTexture.videoRotationAngle, Vector3.forward);
            if (!string.IsNullOrEmpty(CameraResultText))
            {
                // Clearing ScanQRState makes this block run once. QROK runs one second later
                // through Invoke by method name.
                Invoke("QROK", 1f);
                ScanQRState = false;
            }
        }
    }
    void QROK()
    {
        if (CallBack != null)
        {
            CallBack(CameraResultText);
        }
        // Close clears CameraResultText, but only after the callback has received it.
        Close();
    }

    void StopScanQR()
    {
        Stop = true;
        StartInput = false;
        // Clearing this also ends the worker's decode loop.
        ScanQRState = false;
        CameraResultText = string.Empty;
        InputResultText = string.Empty;
        if (CameraTexture != null)
        {
            CameraTexture.Stop();
        }
        CameraTexture = null;
        DisplayPicture.texture = null;
        Picturecolor = null;
        Resources.UnloadUnusedAssets();
    }
    public void Close()
    {
        StopScanQR();
        StartCoroutine(IClose());
    }

    IEnumerator IClose()
    {
        yield return null;
        Windows.DOAnchorPosY(700, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        });
    }
}
