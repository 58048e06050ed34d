/*
 * Records speech from the first microphone as a 16 kHz clip, trims it to what was recorded,
 * converts it to 16-bit PCM and posts it with a signed request to a speech recognition service,
 * then writes the returned text into an InputField. Show creates the panel and sets the target
 * field. StartRecording and EndRecording drive the microphone, and Update ends a take on its own
 * after 10 seconds. EndRecording stores the sample position in Length, which GetRecordData and
 * SaveRecordData use to cut the looping buffer, so they must run after it. The WAV helpers write a
 * 44-byte RIFF header before the PCM data.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System;
using System.IO;
using System.Security.Cryptography;
using UnityEngine.Networking;

public class ASRController : MonoBehaviour
{
    //阿里云授权信息
    public string AccessKeyID = string.Empty;
    /// <summary>
    /// Used only as the HMAC-SHA1 key in UploadAli, while AccessKeyID is sent as plain text inside
    /// the Authorization header.
    /// </summary>
    public string AccessKeySecret = string.Empty;

    //语音设备
    public string MicrophoneDevices = string.Empty;

    //POSTURL
    public string Url = "https://nlsapi.aliyun.com/recognize?model=chat&version=2.0";

    /// <summary>
    /// Start slides this panel to y 0 and Close slides it to y -100, both over 0.3 s.
    /// </summary>
    public RectTransform Box;
    public Text TimeText;

    /// <summary>
    /// Samples per channel captured when recording ends; 0 means nothing was recorded, and
    /// EndRecording then skips the upload.
    /// </summary>
    private int Length = 0;
    /// <summary>
    /// Looping 11-second buffer from Microphone.Start; only its first Length samples belong to the
    /// current take.
    /// </summary>
    private AudioClip m_clip;
    private bool isRecording = false;
    //录音时间
    private float audioTime = 0;

    //功能按钮
    public Button ListenBtn;

    //语音对象是谁
    private InputField ResultInputField;//输入框


    /// <summary>
    /// Each call creates a new panel instance; the field is written only after a successful,
    /// non-empty recognition.
    /// </summary>
    public static void Show(InputField Field)
    {
        GameObject Temp = Instantiate(Resources.Load("ASRCanvas")) as GameObject;
        Temp.GetComponent<ASRController>().ResultInputField = Field;
    }

    void Start()
    {
        Box.DOAnchorPosY(0, 0.3f); ;
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Runs only on resume (pauseStatus false): the UI is reset and any recording left running
        // is stopped without being uploaded.
        if(!pauseStatus)
        {
            TimeText.text = string.Empty;
            audioTime = 0;
            ListenBtn.transform.Find("Text").GetComponent<Text>().text = "按下说话";
            if (Microphone.devices.Length > 0 && Microphone.IsRecording(MicrophoneDevices))
            {
                //设置录音状态，设置录音时间，结束录音
                isRecording = false;
                Microphone.End(MicrophoneDevices);
            }
        }
    }

    /// <summary>
    /// Does nothing when no microphone exists; otherwise it always takes the first device.
    /// </summary>
    public void StartRecording()
    {
        if (Microphone.devices.Length > 0)
        {
            MicrophoneDevices = Microphone.devices[0];
            // The clip is 11 seconds long at 16000 Hz, one second more than the 10-second limit in
            // Update, so the loop does not wrap before the take ends; the rate matches the
            // samplerate sent in UploadAli.
            TimeText.text = "0S";
            //开始录音
            m_clip = Microphone.Start(MicrophoneDevices, true, 11, 16000);

            //设置录音状态，设置录音时间
            isRecording = true;
            audioTime = 0;
            ListenBtn.transform.Find("Text").GetComponent<Text>().text = "录音中...";
        }
    }

    public void EndRecording()
    {
        if (Microphone.devices.Length > 0 && Microphone.IsRecording(MicrophoneDevices))
        {
            //设置录音状态，设置录音时间，结束录音
            isRecording = false;
            // The position is read before the device is stopped; for example, 3.5 s at 16000 Hz
            // gives Length 56000.
            Length = Microphone.GetPosition(MicrophoneDevices);
            Microphone.End(MicrophoneDevices);
            // A press released straight away leaves Length at 0, so the label returns to idle and
            // nothing is sent.
            ListenBtn.transform.Find("Text").GetComponent<Text>().text = Length > 0 ? "识别中..." : "按下说话";
            if (Length > 0)
                StartCoroutine(UploadAli(GetRecordData(m_clip)));
        }
    }

    private void Update()
    {
        if (isRecording)
        {
            audioTime += Time.deltaTime;
            TimeText.text = audioTime.ToString("0.0") + "S";
            // Once the timer passes 10 s, for example at 10.02 s, the take is ended and uploaded
            // as if the button had been released.
            if (audioTime > 10)
            {
                isRecording = false;
                EndRecording();
            }
        }
    }

    //把录音数据，转成字节流（配置自己需要的录音要求）
    private byte[] GetRecordData(AudioClip beforeclip)
    {
        byte[] bits = GetClipData(beforeclip);

        // The whole 11-second buffer is read first, because GetData fills the array from the
        // clip's start.
        float[] abeforclip = new float[beforeclip.samples * beforeclip.channels];
        beforeclip.GetData(abeforclip, 0);

        //microphone length
        float[] clipdata = new float[Length * beforeclip.channels];
        // Example: Length 56000 on a mono clip copies 56000 of the 176000 floats in the buffer.
        for (int i = 0; i < clipdata.Length; i++)
        {
            clipdata[i] = abeforclip[i];
        }
        // The new clip is exactly Length samples long, so GetClipData emits only recorded audio,
        // e.g. 56000 samples → 112000 bytes of headerless PCM.
        AudioClip aclip = AudioClip.Create(beforeclip.name, Length, beforeclip.channels, beforeclip.frequency, false);
        aclip.SetData(clipdata, 0);

        return GetClipData(aclip);
    }

    /// <summary>
    /// Does the same trim as GetRecordData, but writes a WAV file named ASR.wav in
    /// persistentDataPath instead of returning bytes; it relies on Length from the last
    /// EndRecording.
    /// </summary>
    public void SaveRecordData(AudioClip beforeclip)
    {
        byte[] bits = GetClipData(beforeclip);

        float[] abeforclip = new float[beforeclip.samples * beforeclip.channels];
        beforeclip.GetData(abeforclip, 0);

        //microphone length
        float[] clipdata = new float[Length * beforeclip.channels];
        for (int i = 0; i < clipdata.Length; i++)
        {
            clipdata[i] = abeforclip[i];
        }
        AudioClip aclip = AudioClip.Create(beforeclip.name, Length, beforeclip.channels, beforeclip.frequency, false);
        aclip.SetData(clipdata, 0);

        // FileMode.Create replaces an existing file. The data must be written before the header,
        // because the header takes the RIFF size from the final stream length.
        using (var fileStream = CreateEmpty(Application.persistentDataPath + "/ASR.wav"))
        {
            ConvertAndWrite(fileStream, aclip);

            WriteHeader(fileStream, aclip);
        }
    }
    //wav必需的信息头
    private void WriteHeader(FileStream stream, AudioClip clip)
    {
        // Seeks back over the 44 placeholder bytes at offset 0 and overwrites them field by field;
        // the field widths 4+4+4+4+4+2+2+4+4+2+2+4+4 add up to exactly 44.
        int hz = clip.frequency;
        int channels = clip.channels;
        int samples = clip.samples;  //每个通道的采样值

        stream.Seek(0, SeekOrigin.Begin);

        Byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
        stream.Write(riff, 0, 4);

        // Example: 112000 data bytes make the stream 112044 bytes long, so the RIFF size is
        // 112036. GetBytes(long) yields 8 bytes, of which the first 4 are written.
        Byte[] chunkSize = BitConverter.GetBytes(stream.Length - 8);
        stream.Write(chunkSize, 0, 4);

        Byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
        stream.Write(wave, 0, 4);

        Byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
        stream.Write(fmt, 0, 4);

        Byte[] subChunk1 = BitConverter.GetBytes(16);
        stream.Write(subChunk1, 0, 4);

        UInt16 pcm = 1;
        Byte[] audioFormat = BitConverter.GetBytes(pcm);
        stream.Write(audioFormat, 0, 2);

        // channels is an int, so GetBytes yields 4 bytes and only the first 2 go into the 2-byte
        // field.
        Byte[] numChannels = BitConverter.GetBytes(channels);
        stream.Write(numChannels, 0, 2);

        Byte[] sampleRate = BitConverter.GetBytes(hz);
        stream.Write(sampleRate, 0, 4);

        // Example: 16000 Hz mono gives 32000 bytes per second.
        Byte[] byteRate = BitConverter.GetBytes(hz * channels * 2); // sampleRate * bytesPerSample*number of channels
        stream.Write(byteRate, 0, 4);

        UInt16 blockAlign = (ushort)(channels * 2);
        stream.Write(BitConverter.GetBytes(blockAlign), 0, 2);

        UInt16 bps = 16;
        Byte[] bitsPerSample = BitConverter.GetBytes(bps);
        stream.Write(bitsPerSample, 0, 2);

        Byte[] datastring = System.Text.Encoding.UTF8.GetBytes("data");
        stream.Write(datastring, 0, 4);

        // Data size in bytes: 56000 mono samples × 2 = 112000.
        Byte[] subChunk2 = BitConverter.GetBytes(samples * channels * 2);
        stream.Write(subChunk2, 0, 4);
    }

    /// <summary>
    /// Reserves 44 zero bytes so the PCM data starts at offset 44; the caller must dispose the
    /// returned stream.
    /// </summary>
    private FileStream CreateEmpty(string filepath)
    {
        var fileStream = new FileStream(filepath, FileMode.Create);
        byte emptyByte = new byte();

        for (int i = 0; i < 44; i++) //preparing the header
        {
            fileStream.WriteByte(emptyByte);
        }
        return fileStream;
    }

    private void ConvertAndWrite(FileStream fileStream, AudioClip clip)
    {
        // Reads clip.samples floats, one per sample frame of the clip.
        var samples = new float[clip.samples];

        clip.GetData(samples, 0);

        Int16[] intData = new Int16[samples.Length];
        //converting in 2 float[] steps to Int16[], //then Int16[] to Byte[]

        Byte[] bytesData = new Byte[samples.Length * 2];
        //bytesData array is twice the size of
        //dataSource array because a float converted in Int16 is 2 bytes.
        int rescaleFactor = 32767; //to convert float to Int16

        for (int i = 0; i < samples.Length; i++)
        {
            // Example: 1.0 becomes 32767, and -0.5 becomes -16383 because the cast truncates
            // -16383.5 toward zero.
            intData[i] = (short)(samples[i] * rescaleFactor);
            Byte[] byteArr = BitConverter.GetBytes(intData[i]);
            byteArr.CopyTo(bytesData, i * 2);
        }

        fileStream.Write(bytesData, 0, bytesData.Length);
    }


    /// <summary>
    /// Converts each float sample to a 16-bit value and stores it as 2 bytes in BitConverter order,
    /// so the output is twice clip.samples bytes long.
    /// </summary>
    public static byte[] GetClipData(AudioClip clip)
    {
        if (clip == null)
        {
            return null;
        }
        float[] samples = new float[clip.samples];
        clip.GetData(samples, 0);
        Byte[] byteData = new Byte[samples.Length * 2];
        int rescaleFactor = 32767;
        for (int i = 0; i < samples.Length; i++)
        {
            short temshort = (short)(samples[i] * rescaleFactor);
            Byte[] temdata = System.BitConverter.GetBytes(temshort);
            byteData[i * 2] = temdata[0];
            byteData[i * 2 + 1] = temdata[1];
        }
        // A clip with zero samples produces an empty array, which is turned into null here, as a
        // null clip is above.
        if (byteData == null || byteData.Length <= 0)
        {
            return null;
        }

        return byteData;
    }

    /// <summary>
    /// Builds the same 44-byte header as WriteHeader, but in memory around GetClipData's bytes, and
    /// returns the complete file.
    /// </summary>
    public static byte[] EncodeToWAV(AudioClip clip)
    {
        byte[] bytes = null;
        using (var memoryStream = new MemoryStream())
        {
            memoryStream.Write(new byte[44], 0, 44);

            byte[] clipdata = GetClipData(clip);
            memoryStream.Write(clipdata, 0, clipdata.Length);
            //注意要都是小写（除开RIFF和WAVE）
            memoryStream.Seek(0, SeekOrigin.Begin);
            Byte[] riff = Encoding.UTF8.GetBytes("RIFF");
            memoryStream.Write(riff, 0, 4);

            // The data is already in the stream, so Length - 8 counts the data and the rest of the
            // header.
            Byte[] chunkSize = BitConverter.GetBytes(memoryStream.Length - 8);

            memoryStream.Write(chunkSize, 0, 4);
            Byte[] wave = Encoding.UTF8.GetBytes("WAVE");
            memoryStream.Write(wave, 0, 4);
            Byte[] fmt = Encoding.UTF8.GetBytes("fmt ");
            memoryStream.Write(fmt, 0, 4);
            Byte[] subChunk1 = BitConverter.GetBytes(16);
            memoryStream.Write(subChunk1, 0, 4);
            UInt16 pcm = 1;
            Byte[] audioFormat = BitConverter.GetBytes(pcm);
            memoryStream.Write(audioFormat, 0, 2);
            Byte[] numChannels = BitConverter.GetBytes(clip.channels);
            memoryStream.Write(numChannels, 0, 2);
            Byte[] sampleRate = BitConverter.GetBytes(clip.frequency);
            memoryStream.Write(sampleRate, 0, 4);
            //字节速率BitRate，就是每秒播放的有效字节（等于采样率*2byte*声道数）
            Byte[] byteRate = BitConverter.GetBytes(clip.frequency * clip.channels * 2);
            memoryStream.Write(byteRate, 0, 4);
            //块的大小=声道数*每个采样的字节数
            UInt16 blockAlign = (ushort)(clip.channels * 2);
            memoryStream.Write(BitConverter.GetBytes(blockAlign), 0, 2);
            UInt16 bps = 16;
            Byte[] bitsPerSample = BitConverter.GetBytes(bps);
            memoryStream.Write(bitsPerSample, 0, 2);
            Byte[] datastring = Encoding.UTF8.GetBytes("data");
            //“数据块大小”是指data后面那一伦音频流的真实数据长度：pcm字节数
            memoryStream.Write(datastring, 0, 4);
            Byte[] subChunk2 = BitConverter.GetBytes(clip.samples * clip.channels * 2);
            memoryStream.Write(subChunk2, 0, 4);

            // ToArray copies the whole buffer whatever the current position, so rewinding to write
            // the header does not cut off the data.
            bytes = memoryStream.ToArray();
        }

        return bytes;
    }


    IEnumerator UploadAli(byte[] body)
    {
        ListenBtn.interactable = false;
        TimeText.text = "识别中...";

        // The date is formatted once as an RFC 1123 string ("r"); the same string is signed and
        // sent in the date header, so the two always match.
        string date = DateTime.Now.ToUniversalTime().ToString("r");
        int Lenght = body.Length;
        Debug.Log(body.Length);

        string method = "POST";
        string accept = "application/json";
        string content_type = "audio/wav;samplerate=16000";

        string bodyMd5 = MD5Base64(body);
        // The body's MD5 is Base64-encoded, and that Base64 text is hashed and Base64-encoded a
        // second time for the signed string.
        string md52 = MD5Base64(Encoding.UTF8.GetBytes(bodyMd5));

        // Layout: "POST\napplication/json\n<md5>\naudio/wav;samplerate=16000\n<date>", five lines
        // with no trailing newline.
        string feature = method + "\n" + accept + "\n" + md52 + "\n" + content_type + "\n" + date;
        string stringToSign = HMACSha1(feature, AccessKeySecret);

        WWWForm message = new WWWForm();
        Dictionary<string, string> headers = new Dictionary<string, string>();
        
        // The value has the form "Dataplus <id>:<Base64 HMAC>".
        headers.Add("Authorization", "Dataplus " + AccessKeyID + ":" + stringToSign);
        headers.Add("accept", accept);
        headers.Add("content-type", content_type);
        headers.Add("date", date);
        headers.Add("Content-Lenght", Lenght.ToString());

        WWW post = new WWW(Url, body, headers);
        yield return post;
        // Only transport or HTTP errors reach the else branch; a reply that carries an error_code
        // is logged but shows the user nothing.
        if (string.IsNullOrEmpty(post.error))
        {
            ASRResult Result = JsonUtility.FromJson<ASRResult>(post.text);
            if (string.IsNullOrEmpty(Result.error_code))
            {
                if (ResultInputField != null)
                {
                    if (Result.result != string.Empty)
                    {
                        ResultInputField.text = Result.result;
                        // Invoking onEndEdit lets the field's listeners react as if the user had
                        // typed the text.
                        if (ResultInputField.onEndEdit != null)
                            ResultInputField.onEndEdit.Invoke(Result.result);
                    }
                    else
                        UguiNoticeBox.Show("很抱歉，我听不到你在说什么");
                }
            }
            Debug.Log(post.text);
        }
        else
        {
            UguiMessageBox.Show("提示", "识别失败，请重试");
        }

        // Runs on every path, so the button is enabled again after both success and failure.
        TimeText.text = string.Empty;
        ListenBtn.transform.Find("Text").GetComponent<Text>().text = "按下说话";
        ListenBtn.interactable = true;

    }


    /// <summary>
    /// Sends the body as Base64 inside a JSON string to a different speech endpoint and only logs
    /// the reply or the error; it does not touch the UI.
    /// </summary>
    IEnumerator BaiduAI(byte[] body)
    {
        string speech = Convert.ToBase64String(body);

        string json = "{\"format\":\"pcm\",\"rate\":16000,\"dev_pid\":1536,\"channel\":1,\"token\":YOUR_BAIDU_TOKEN,\"cuid\":" + GlobalClass.GetDeviceId() + ",\"len\":" + body.Length + ",\"speech\":" + speech + ", }";

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("content-type", "application/json");
        

        WWW post = new WWW("https://vop.baidu.com/server_api", Encoding.UTF8.GetBytes(json), headers);
        
        yield return post;
        if (string.IsNullOrEmpty(post.error))
        {
            Debug.Log(post.text);
        }
        else
        {
            Debug.Log(post.error);
        }
    }

    #region 阿里云签名计算
    /// <summary>
    /// Returns Base64 of the 16-byte MD5 digest, which is always 24 characters.
    /// </summary>
    public static string MD5Base64(byte[] EncryptByte)
    {
        //首先Byte转换成为Md5
        MD5 md5 = new MD5CryptoServiceProvider();
        return Convert.ToBase64String(md5.ComputeHash(EncryptByte));
    }

    /// <summary>
    /// Both key and data are UTF-8 encoded; the 20-byte digest becomes 28 Base64 characters.
    /// </summary>
    public static string HMACSha1(string data, string key)
    {
        HMACSHA1 hmacsha1 = new HMACSHA1(Encoding.UTF8.GetBytes(key));
        byte[] BinaryData = Encoding.UTF8.GetBytes(data);
        byte[] HashBinaryData = hmacsha1.ComputeHash(BinaryData);
        return Convert.ToBase64String(HashBinaryData);
    }
    #endregion

    /// <summary>
    /// Destroys the panel only when the slide-out tween completes.
    /// </summary>
    public void Close()
    {
        Box.DOAnchorPosY(-100, 0.3f).OnComplete(() =>
        {
            Destroy(gameObject);
        }); ;

    }

}

/// <summary>
/// JsonUtility fills these fields by matching names, so they must keep the service's JSON key
/// names.
/// </summary>
public class ASRResult
{
    public string request_id;
    public string result;
    public string status;
    public string error_code;
    public string error_message;
}
