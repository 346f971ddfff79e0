// Stand-in for UnityEngine.AudioClip (Unity engine): length, samples and data kept in memory, nothing is heard. WAV and Ogg Vorbis headers give the length of downloaded clips.
using System;
using System.Text;

namespace UnityEngine
{
    public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

    public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        int m_Samples;
        int m_Channels = 1;
        int m_Frequency = 44100;
        float[] m_Data;
        AudioDataLoadState m_LoadState = AudioDataLoadState.Loaded;

        // A blank placeholder: no samples, length 0.
        private AudioClip() { }

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
        public int samples { get { return m_Samples; } }
        public int channels { get { return m_Channels; } }
        public int frequency { get { return m_Frequency; } }
        public AudioDataLoadState loadState { get { return m_LoadState; } }
        /// <summary>
        /// These four values are fixed in this stub, whereas Unity reports the clip's import
        /// settings.
        /// </summary>
        public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
        public bool preloadAudioData { get { return true; } }
        public bool loadInBackground { get { return false; } }
        public bool ambisonic { get { return false; } }
        [Obsolete("Use AudioClip.loadState instead to get more detailed information about the loading process.")]
        public bool isReadyToPlay { get { return m_LoadState == AudioDataLoadState.Loaded; } }

        public bool LoadAudioData() { m_LoadState = AudioDataLoadState.Loaded; return true; }
        public bool UnloadAudioData() { m_LoadState = AudioDataLoadState.Unloaded; return true; }

        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            for (int i = 0; i < data.Length; i++)
            {
                int j = offsetSamples * m_Channels + i;
                data[i] = m_Data != null && j >= 0 && j < m_Data.Length ? m_Data[j] : 0f;
            }
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            if (m_Data == null) m_Data = new float[m_Samples * m_Channels];
            for (int i = 0; i < data.Length; i++)
            {
                int j = offsetSamples * m_Channels + i;
                if (j >= 0 && j < m_Data.Length) m_Data[j] = data[i];
            }
            return true;
        }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (channels <= 0) throw new ArgumentException("Number of channels in created clip must be greater than 0.");
            if (frequency <= 0) throw new ArgumentException("Frequency in created clip must be greater than 0.");
            var clip = new AudioClip();
            clip.name = name;
            // A negative length becomes 0 in this stub, whereas Unity throws when the length is
            // not greater than 0.
            clip.m_Samples = Math.Max(0, lengthSamples);
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }

        // Builds a clip from downloaded file bytes; the length comes from a WAV or Ogg Vorbis header
        // (0 for anything else).
        internal static AudioClip FromBytes(string name, byte[] bytes)
        {
            var clip = new AudioClip();
            clip.name = name ?? "";
            if (bytes == null) return clip;
            if (!ReadWav(clip, bytes)) ReadOgg(clip, bytes);
            return clip;
        }

        static bool ReadWav(AudioClip clip, byte[] b)
        {
            if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE") return false;
            int pos = 12, channels = 0, rate = 0, bits = 0;
            while (pos + 8 <= b.Length)
            {
                string id = Encoding.ASCII.GetString(b, pos, 4);
                int size = BitConverter.ToInt32(b, pos + 4);
                int body = pos + 8;
                if (id == "fmt " && body + 16 <= b.Length)
                {
                    channels = BitConverter.ToInt16(b, body + 2);
                    rate = BitConverter.ToInt32(b, body + 4);
                    bits = BitConverter.ToInt16(b, body + 14);
                }
                else if (id == "data" && channels > 0 && rate > 0 && bits > 0)
                {
                    int dataSize = Math.Min(size, b.Length - body);
                    clip.m_Channels = channels;
                    clip.m_Frequency = rate;
                    clip.m_Samples = dataSize / (channels * (bits / 8));
                    return true;
                }
                if (size < 0) break;
                pos = body + size + (size & 1);
            }
            return false;
        }

        static bool ReadOgg(AudioClip clip, byte[] b)
        {
            if (b.Length < 58 || Encoding.ASCII.GetString(b, 0, 4) != "OggS") return false;
            // First page: the Vorbis identification header after the segment table.
            int segments = b[26];
            int packet = 27 + segments;
            if (packet + 16 > b.Length || b[packet] != 1 || Encoding.ASCII.GetString(b, packet + 1, 6) != "vorbis") return false;
            int channels = b[packet + 11];
            int rate = BitConverter.ToInt32(b, packet + 12);
            // Last page: its granule position is the total number of samples.
            long granule = 0;
            for (int i = b.Length - 27; i >= 0; i--)
            {
                if (b[i] == 'O' && b[i + 1] == 'g' && b[i + 2] == 'g' && b[i + 3] == 'S')
                {
                    granule = BitConverter.ToInt64(b, i + 6);
                    break;
                }
            }
            if (channels <= 0 || rate <= 0) return false;
            clip.m_Channels = channels;
            clip.m_Frequency = rate;
            clip.m_Samples = (int)Math.Max(0, Math.Min(int.MaxValue, granule));
            return true;
        }
    }
}
