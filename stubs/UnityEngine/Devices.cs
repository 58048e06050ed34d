// Stand-in for the Unity engine: the camera (WebCamTexture: frames from the image file named by CAMERA_IMAGE; the frame loop
// waits up to 3 s of the wall clock after it starts, for readers on other threads), the
// microphone (samples from the 16-bit PCM WAV file named by MICROPHONE_WAV, else silence), AudioClip and JsonUtility
// (through System.Text.Json). Own code, written from the callers in src/.
using System;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public struct WebCamDevice
    {
        public string name { get; internal set; }
        public bool isFrontFacing { get; internal set; }
    }

    /// <summary>A camera whose picture is a still image: the file named by CAMERA_IMAGE, at its own size.</summary>
    public class WebCamTexture : Texture
    {
        Texture2D frame;

        static string ImageFile
        {
            get
            {
                string file = Environment.GetEnvironmentVariable("CAMERA_IMAGE");
                return !string.IsNullOrEmpty(file) && File.Exists(file) ? file : null;
            }
        }

        /// <summary>One back camera while CAMERA_IMAGE names an existing file, else none.</summary>
        public static WebCamDevice[] devices
        {
            get { return ImageFile == null ? new WebCamDevice[0] : new[] { new WebCamDevice { name = "Camera", isFrontFacing = false } }; }
        }

        /// <summary>The frames come at the image's own size, whatever size is asked for.</summary>
        public WebCamTexture(int requestedWidth, int requestedHeight) { }

        public float requestedFPS { get; set; }
        public bool isPlaying { get; private set; }
        /// <summary>A still image: a new frame every frame while playing, once it is loaded.</summary>
        public bool didUpdateThisFrame { get { return isPlaying && frame != null; } }
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }

        // 16 x 16 until the first frame, like a camera that is still starting.
        public override int width { get { return frame != null ? frame.width : 16; } set { throw new NotSupportedException("WebCamTexture.width is read-only"); } }
        public override int height { get { return frame != null ? frame.height : 16; } set { throw new NotSupportedException("WebCamTexture.height is read-only"); } }

        public void Play()
        {
            if (isPlaying) return;
            string file = ImageFile;
            if (file == null) { Debug.LogError("WebCamTexture.Play: no camera device (CAMERA_IMAGE is unset or missing)"); return; }
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(File.ReadAllBytes(file))) { Debug.LogError("WebCamTexture.Play: cannot decode " + file); return; }
            frame = tex;
            isPlaying = true;
            started = DateTime.UtcNow;
            if (!cameras.Contains(this)) cameras.Add(this);
            if (!registered)
            {
                // a camera works in real time: the frame loop waits a moment of the wall clock for what looks at its picture
                registered = true;
                StandIn.PendingWork.Add(() =>
                {
                    cameras.RemoveAll(c => !c.isPlaying || (DateTime.UtcNow - c.started).TotalSeconds > LookTime);
                    if (cameras.Count == 0) return false;
                    System.Threading.Thread.Sleep(2);
                    return true;
                });
            }
        }

        public void Stop() { isPlaying = false; }

        // seconds of the wall clock that the frame loop waits after a camera starts
        const double LookTime = 3;
        static readonly System.Collections.Generic.List<WebCamTexture> cameras = new System.Collections.Generic.List<WebCamTexture>();
        static bool registered;
        DateTime started;

        /// <summary>The frame's pixels, bottom row first; blank before the first frame.</summary>
        public Color32[] GetPixels32()
        {
            return frame != null ? frame.GetPixels32() : new Color32[width * height];
        }
    }

    public class AudioClip : Object
    {
        internal float[] data = new float[0]; // interleaved channels
        internal Action sync;                 // the microphone brings its recording up to date

        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException("AudioClip.Create: length, channels and frequency must be positive");
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };
        }

        /// <summary>Reads data.Length values from sample offsetSamples on, wrapping round to the clip's start.</summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0) return false;
            sync?.Invoke();
            int start = ((offsetSamples * channels) % this.data.Length + this.data.Length) % this.data.Length;
            for (int i = 0; i < data.Length; i++) data[i] = this.data[(start + i) % this.data.Length];
            return true;
        }

        /// <summary>Writes data from sample offsetSamples on, wrapping round to the clip's start.</summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null || this.data.Length == 0) return false;
            sync?.Invoke();
            int start = ((offsetSamples * channels) % this.data.Length + this.data.Length) % this.data.Length;
            for (int i = 0; i < data.Length && i < this.data.Length; i++) this.data[(start + i) % this.data.Length] = data[i];
            return true;
        }
    }

    /// <summary>
    /// One device, "Microphone". Recording runs on game time (Time.time, so it advances as frames run): after t seconds
    /// t * frequency samples are in the mono clip, wrapping round when loop is true, else recording stops at the clip's end.
    /// The samples are MICROPHONE_WAV's (16-bit PCM; channels averaged to mono; resampled to the clip's frequency by taking
    /// the nearest earlier sample), silence once the file ends or when it is unset, missing or not such a WAV.
    /// </summary>
    public static class Microphone
    {
        const string Device = "Microphone";

        static AudioClip clip;
        static bool recording, looping;
        static int startedAt;   // the frame it started in: counted in frames, so a recording is as long however long the loop has run
        static long written;   // samples recorded since Start
        static float[] source; // the WAV's mono samples
        static int sourceRate;

        public static string[] devices { get { return new[] { Device }; } }

        static bool Known(string deviceName) { return string.IsNullOrEmpty(deviceName) || deviceName == Device; }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (!Known(deviceName)) { Debug.LogError("Microphone.Start: no device named " + deviceName); return null; }
            if (lengthSec <= 0 || frequency <= 0) { Debug.LogError("Microphone.Start: length and frequency must be positive"); return null; }
            if (recording) End(deviceName);
            source = ReadWav(Environment.GetEnvironmentVariable("MICROPHONE_WAV"), out sourceRate);
            clip = AudioClip.Create(Device, lengthSec * frequency, 1, frequency, false);
            clip.sync = Record;
            looping = loop;
            startedAt = Time.frameCount;
            written = 0;
            recording = true;
            return clip;
        }

        public static void End(string deviceName)
        {
            if (!Known(deviceName) || !recording) return;
            Record();
            recording = false;
            clip.sync = null;
        }

        public static bool IsRecording(string deviceName)
        {
            if (!Known(deviceName)) return false;
            Record();
            return recording;
        }

        /// <summary>The sample the recording has reached in its clip; 0 when not recording.</summary>
        public static int GetPosition(string deviceName)
        {
            if (!Known(deviceName)) return 0;
            Record();
            return recording ? (int)(written % clip.samples) : 0;
        }

        // Brings the clip up to Time.time.
        static void Record()
        {
            if (!recording) return;
            long due = (long)Math.Round((Time.frameCount - startedAt) * (double)StandIn.FrameTime * clip.frequency);
            if (!looping && due >= clip.samples) due = clip.samples;
            for (long k = Math.Max(written, due - clip.samples); k < due; k++)
            {
                long i = source == null ? -1 : k * sourceRate / clip.frequency;
                clip.data[k % clip.samples] = i >= 0 && i < source.Length ? source[i] : 0f;
            }
            written = Math.Max(written, due);
            if (!looping && written >= clip.samples) { recording = false; clip.sync = null; }
        }

        static float[] ReadWav(string file, out int rate)
        {
            rate = 0;
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) return null;
            try
            {
                byte[] b = File.ReadAllBytes(file);
                if (b.Length < 12 || System.Text.Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || System.Text.Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
                    throw new InvalidDataException("not a RIFF WAVE file");
                int channels = 0, bits = 0, format = 0;
                for (int p = 12; p + 8 <= b.Length;)
                {
                    string id = System.Text.Encoding.ASCII.GetString(b, p, 4);
                    int size = BitConverter.ToInt32(b, p + 4), body = p + 8;
                    if (id == "fmt ")
                    {
                        format = BitConverter.ToInt16(b, body); channels = BitConverter.ToInt16(b, body + 2);
                        rate = BitConverter.ToInt32(b, body + 4); bits = BitConverter.ToInt16(b, body + 14);
                    }
                    else if (id == "data")
                    {
                        if (format != 1 || bits != 16 || channels <= 0 || rate <= 0) throw new InvalidDataException("not 16-bit PCM");
                        int frames = Math.Min(size, b.Length - body) / (2 * channels);
                        var mono = new float[frames];
                        for (int f = 0; f < frames; f++)
                        {
                            float sum = 0;
                            for (int c = 0; c < channels; c++) sum += BitConverter.ToInt16(b, body + (f * channels + c) * 2) / 32768f;
                            mono[f] = sum / channels;
                        }
                        return mono;
                    }
                    p = body + size + (size & 1);
                }
                throw new InvalidDataException("no data chunk");
            }
            catch (Exception e)
            {
                Debug.LogWarning("Microphone: " + file + ": " + e.Message + "; recording silence");
                rate = 0;
                return null;
            }
        }
    }

    /// <summary>Public fields (not [NonSerialized] ones, no properties), like Unity's; hands on to System.Text.Json.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, // text as it is, like Unity's
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object) return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
                if (!(info.Properties[i].AttributeProvider is FieldInfo f) || f.IsDefined(typeof(NonSerializedAttribute), false)) info.Properties.RemoveAt(i);
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            try { return JsonSerializer.Deserialize<T>(json, options); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        public static string ToJson(object obj)
        {
            return obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), options);
        }
    }
}
