// Stand-in for the Aliyun speech service (nlsapi.aliyun.com/recognize, the old "Dataplus" REST API): hands the posted audio to Debian's pocketsphinx, with a grammar of spoken digits (product and scene numbers), and answers the digits it hears.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Server
{
    static class SpeechService
    {
        const int Rate = 16000;       // what pocketsphinx's en-us model takes: 16 kHz mono 16-bit
        const int MaxSeconds = 60;    // one sentence, like the real service
        /// <summary>
        /// Only these ten English words can be heard, so the result is a string of the digits 0 to
        /// 9 or empty, where a general speech recogniser returns free text.
        /// </summary>
        const string Grammar = "#JSGF V1.0;\ngrammar digits;\npublic <number> = <digit>+;\n" +
                               "<digit> = zero | one | two | three | four | five | six | seven | eight | nine;\n";
        static readonly string[] Digits = { "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine" };
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>Recognises the body (a WAV file, or raw 16-bit mono PCM at the content type's samplerate, as the app sends it).
        /// Returns the HTTP status and the JSON reply; log gets what the request log says.</summary>
        public static int Recognize(byte[] body, string contentType, out string reply, out string log)
        {
            string id = Guid.NewGuid().ToString("N");
            string code = "", message = "", result = "";
            int http = 200;
            string dir = null;
            try
            {
                dir = Directory.CreateTempSubdirectory("stubserver-asr-").FullName;
                byte[] pcm = Pcm(body ?? Array.Empty<byte>(), contentType ?? "", dir);
                if (pcm.Length / 2 > MaxSeconds * Rate) throw new Failure(400, "AUDIO_TOO_LONG", "audio longer than " + MaxSeconds + " s");
                if (pcm.Length >= 2) result = Run(pcm, dir);
            }
            catch (Failure f) { http = f.Http; code = f.Code; message = f.Message; }
            finally { try { if (dir != null) Directory.Delete(dir, true); } catch (Exception) { } }

            reply = JsonSerializer.Serialize(new Dictionary<string, string>
            {
                ["request_id"] = id, ["result"] = result, ["status"] = http == 200 ? "200000" : http + "000",
                ["error_code"] = code, ["error_message"] = message,
            }, Json);
            log = code.Length == 0 ? "\"" + result + "\"" : http + " " + code + ": " + message;
            return http;
        }

        // The 16 kHz mono 16-bit samples of the body, converted with sox when it is another rate or layout.
        static byte[] Pcm(byte[] body, string contentType, string dir)
        {
            if (body.Length == 0) throw new Failure(400, "AUDIO_FORMAT_ERROR", "empty body: no audio");
            int format, channels, rate, bits;
            byte[] data;
            if (IsRiff(body))
            {
                if (!ReadWav(body, out format, out channels, out rate, out bits, out data))
                    throw new Failure(400, "AUDIO_FORMAT_ERROR", "broken WAV file: no fmt or data chunk");
            }
            else
            {
                // the app sends headerless PCM although its content type says wav
                string type = contentType.Split(';')[0].Trim().ToLowerInvariant();
                if (!type.StartsWith("audio/", StringComparison.Ordinal))
                    throw new Failure(400, "AUDIO_FORMAT_ERROR", "not audio: content type '" + contentType + "' and no WAV header");
                rate = Rate;
                foreach (string part in contentType.Split(';'))
                {
                    string[] kv = part.Split('=', 2);
                    if (kv.Length == 2 && kv[0].Trim().Equals("samplerate", StringComparison.OrdinalIgnoreCase) &&
                        (!int.TryParse(kv[1].Trim(), out rate) || rate < 1000 || rate > 192000))
                        throw new Failure(400, "AUDIO_FORMAT_ERROR", "bad samplerate '" + kv[1].Trim() + "'");
                }
                format = 1; channels = 1; bits = 16;
                data = body.AsSpan(0, body.Length & ~1).ToArray();
            }
            if (format == 1 && channels == 1 && rate == Rate && bits == 16) return data;

            if (Which("sox") == null)
                throw new Failure(503, "ASR_ENGINE_MISSING", "sox is not installed: cannot convert " + rate + " Hz " + channels + "-channel " + bits + "-bit audio to 16 kHz mono 16-bit");
            string input = Path.Combine(dir, "input.wav"), output = Path.Combine(dir, "converted.wav");
            File.WriteAllBytes(input, IsRiff(body) ? body : Wav(data, rate));
            Exec("sox", new[] { input, "-r", Rate.ToString(), "-c", "1", "-b", "16", "-e", "signed-integer", output }, out _, out string err);
            if (!File.Exists(output) || !ReadWav(File.ReadAllBytes(output), out format, out channels, out rate, out bits, out data) ||
                format != 1 || channels != 1 || rate != Rate || bits != 16)
                throw new Failure(400, "AUDIO_FORMAT_ERROR", "sox could not read the audio: " + LastLine(err));
            return data;
        }

        // pocketsphinx_continuous over the samples with the digit grammar; its words as digits ("three six zero one" -> "3601").
        static string Run(byte[] pcm, string dir)
        {
            if (Which("pocketsphinx_continuous") == null)
                throw new Failure(503, "ASR_ENGINE_MISSING", "pocketsphinx is not installed (no pocketsphinx_continuous on PATH): install the Debian packages pocketsphinx and pocketsphinx-en-us");
            string wav = Path.Combine(dir, "audio.wav"), gram = Path.Combine(dir, "digits.gram"), logFile = Path.Combine(dir, "pocketsphinx.log");
            File.WriteAllBytes(wav, Wav(pcm, Rate));
            File.WriteAllText(gram, Grammar, Encoding.ASCII);
            // -wip 0.1 (word insertion penalty, default 0.65): fewer stray short digits ("eight") after the last word
            int rc = Exec("pocketsphinx_continuous", new[] { "-infile", wav, "-jsgf", gram, "-wip", "0.1", "-logfn", logFile }, out string text, out string err);
            if (rc != 0)
            {
                string why = File.Exists(logFile) ? LastLine(File.ReadAllText(logFile), "ERROR") : "";
                if (why.Contains("acoustic model") || why.Contains(".dict"))
                    throw new Failure(503, "ASR_ENGINE_MISSING", "pocketsphinx's English model is missing: install the Debian package pocketsphinx-en-us (" + why + ")");
                throw new Failure(500, "ASR_ENGINE_ERROR", "pocketsphinx failed (exit " + rc + ")" + (why.Length > 0 ? ": " + why : err.Trim().Length > 0 ? ": " + LastLine(err) : ""));
            }
            var sb = new StringBuilder();
            foreach (string word in text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))
            {
                int k = Array.IndexOf(Digits, word.Split('(')[0].ToLowerInvariant()); // one(2): a second pronunciation
                if (k >= 0) sb.Append((char)('0' + k));
            }
            return sb.ToString();
        }

        static bool IsRiff(byte[] b) =>
            b.Length >= 12 && Encoding.ASCII.GetString(b, 0, 4) == "RIFF" && Encoding.ASCII.GetString(b, 8, 4) == "WAVE";

        static bool ReadWav(byte[] b, out int format, out int channels, out int rate, out int bits, out byte[] data)
        {
            format = channels = rate = bits = 0;
            data = null;
            bool fmt = false;
            for (int p = 12; p + 8 <= b.Length;)
            {
                string id = Encoding.ASCII.GetString(b, p, 4);
                long size = BitConverter.ToUInt32(b, p + 4);
                int at = p + 8;
                if (id == "fmt " && size >= 16 && at + 16 <= b.Length)
                {
                    format = BitConverter.ToUInt16(b, at); channels = BitConverter.ToUInt16(b, at + 2);
                    rate = BitConverter.ToInt32(b, at + 4); bits = BitConverter.ToUInt16(b, at + 14);
                    if (format == 0xFFFE && size >= 40 && at + 26 <= b.Length) format = BitConverter.ToUInt16(b, at + 24); // WAVE_FORMAT_EXTENSIBLE
                    fmt = true;
                }
                else if (id == "data" && fmt)
                {
                    int n = (int)Math.Min(size, b.Length - at); // streams write 0 or -1 as the size
                    if (size == 0 || size == uint.MaxValue) n = b.Length - at;
                    data = b.AsSpan(at, format == 1 && bits == 16 ? n & ~1 : n).ToArray();
                    return channels > 0 && rate > 0;
                }
                p = (int)Math.Min(int.MaxValue, at + size + (size & 1));
            }
            return false;
        }

        // A plain 44-byte-header mono 16-bit WAV, the only layout pocketsphinx_continuous -infile reads.
        static byte[] Wav(byte[] pcm, int rate)
        {
            var ms = new MemoryStream(44 + pcm.Length);
            var w = new BinaryWriter(ms);
            w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + pcm.Length); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
            w.Write(Encoding.ASCII.GetBytes("data")); w.Write(pcm.Length); w.Write(pcm);
            w.Flush();
            return ms.ToArray();
        }

        static string Which(string command)
        {
            foreach (string d in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
                if (File.Exists(Path.Combine(d, command))) return Path.Combine(d, command);
            return null;
        }

        static int Exec(string command, string[] args, out string stdout, out string stderr)
        {
            var psi = new ProcessStartInfo(Which(command)) { RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (string a in args) psi.ArgumentList.Add(a);
            using var p = Process.Start(psi);
            var err = p.StandardError.ReadToEndAsync();
            var outp = p.StandardOutput.ReadToEndAsync();
            if (!p.WaitForExit(60000))
            {
                try { p.Kill(true); } catch (Exception) { }
                throw new Failure(500, "ASR_ENGINE_ERROR", command + " took longer than 60 s");
            }
            stdout = outp.Result;
            stderr = err.Result;
            return p.ExitCode;
        }

        static string LastLine(string text, string mark = null)
        {
            string last = "";
            foreach (string line in (text ?? "").Split('\n'))
                if (line.Trim().Length > 0 && (mark == null || line.Contains(mark))) last = line.Trim();
            return last;
        }

        sealed class Failure : Exception
        {
            public readonly int Http;
            public readonly string Code;
            public Failure(int http, string code, string message) : base(message) { Http = http; Code = code; }
        }
    }
}
