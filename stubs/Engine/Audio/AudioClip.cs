// Stand-in of UnityEngine.AudioClip and AudioType: interleaved PCM samples in memory, decoded from a .wav file
// (PCM 8/16/24/32-bit, float 32/64-bit) or an .ogg file (NVorbis), told apart by their content, or made by
// Create and SetData.
using System;
using System.Buffers.Binary;
using System.IO;
using NVorbis;

namespace UnityEngine
{
    /// <summary>
    /// Only some of Unity's AudioType members are defined here; Unity also has others, such as MOD
    /// and XM.
    /// </summary>
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, MPEG = 13, OGGVORBIS = 14, WAV = 20 }

    public sealed class AudioClip : Object
    {
        float[] data;

        AudioClip(int samples, int channels, int frequency, float[] data)
        {
            this.samples = samples;
            this.channels = channels;
            this.frequency = frequency;
            this.data = data;
        }

        /// <summary>Length in frames (samples per channel), as Unity counts it.</summary>
        public int samples { get; }
        public int channels { get; }
        public int frequency { get; }
        public float length => (float)samples / frequency;
        internal float[] Data => data;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (lengthSamples <= 0 || channels <= 0 || frequency <= 0)
                throw new ArgumentException($"AudioClip.Create: bad length {lengthSamples}, channels {channels} or frequency {frequency}");
            return new AudioClip(lengthSamples, channels, frequency, new float[(long)lengthSamples * channels]) { name = name };
        }

        /// <summary>Fills data from the frame offsetSamples on; like Unity, a read past the end wraps to the start.</summary>
        public bool GetData(float[] data, int offsetSamples) => Copy(data, offsetSamples, false);

        public bool SetData(float[] data, int offsetSamples) => Copy(data, offsetSamples, true);

        bool Copy(float[] buffer, int offsetSamples, bool write)
        {
            if (buffer == null || data.Length == 0) return false;
            long pos = ((long)offsetSamples % samples + samples) % samples * channels;
            for (int done = 0; done < buffer.Length;)
            {
                int n = (int)Math.Min(buffer.Length - done, data.Length - pos);
                if (write) Array.Copy(buffer, done, data, pos, n);
                else Array.Copy(data, pos, buffer, done, n);
                done += n;
                pos = (pos + n) % data.Length;
            }
            return true;
        }

        /// <summary>Decodes a WAV or Ogg Vorbis file (AssetLoader, DownloadHandlerAudioClip).</summary>
        internal static AudioClip FromFile(string path)
        {
            var bytes = File.ReadAllBytes(path);
            AudioClip clip;
            if (bytes.Length >= 12 && Tag(bytes, 0) == "RIFF" && Tag(bytes, 8) == "WAVE") clip = FromWav(bytes, path);
            else if (bytes.Length >= 4 && Tag(bytes, 0) == "OggS") clip = FromOgg(bytes, path);
            else throw new InvalidDataException($"{path}: not a WAV or Ogg Vorbis file");
            clip.name = Path.GetFileNameWithoutExtension(path);
            return clip;
        }

        static string Tag(byte[] b, int at) => System.Text.Encoding.ASCII.GetString(b, at, 4);

        static AudioClip FromWav(byte[] b, string path)
        {
            int format = 0, ch = 0, rate = 0, bits = 0, start = -1, size = 0;
            for (long p = 12; p + 8 <= b.Length;)
            {
                uint len = BinaryPrimitives.ReadUInt32LittleEndian(b.AsSpan((int)p + 4));
                var id = Tag(b, (int)p);
                if (id == "fmt " && len >= 16 && p + 8 + len <= b.Length)
                {
                    var f = b.AsSpan((int)p + 8);
                    format = BinaryPrimitives.ReadUInt16LittleEndian(f);
                    ch = BinaryPrimitives.ReadUInt16LittleEndian(f.Slice(2));
                    rate = BinaryPrimitives.ReadInt32LittleEndian(f.Slice(4));
                    bits = BinaryPrimitives.ReadUInt16LittleEndian(f.Slice(14));
                    if (format == 0xFFFE && len >= 26) format = BinaryPrimitives.ReadUInt16LittleEndian(f.Slice(24));
                }
                else if (id == "data")
                {
                    start = (int)p + 8;
                    size = (int)Math.Min(len, b.Length - start);
                }
                p += 8 + (long)len + (len & 1);
            }
            bool pcm = format == 1 && bits % 8 == 0 && bits >= 8 && bits <= 32, flt = format == 3 && (bits == 32 || bits == 64);
            if (start < 0 || ch <= 0 || rate <= 0 || !pcm && !flt)
                throw new InvalidDataException($"{path}: unsupported WAV (format {format}, {bits} bits, {ch} channels)");
            int width = bits / 8, frames = size / width / ch;
            var data = new float[(long)frames * ch];
            var s = b.AsSpan(start);
            for (int i = 0; i < data.Length; i++)
            {
                var x = s.Slice(i * width, width);
                data[i] = flt ? (bits == 32 ? BinaryPrimitives.ReadSingleLittleEndian(x) : (float)BinaryPrimitives.ReadDoubleLittleEndian(x))
                    : width == 1 ? (x[0] - 128) / 128f
                    : width == 2 ? BinaryPrimitives.ReadInt16LittleEndian(x) / 32768f
                    : width == 3 ? ((x[0] << 8 | x[1] << 16 | x[2] << 24) >> 8) / 8388608f
                    : BinaryPrimitives.ReadInt32LittleEndian(x) / 2147483648f;
            }
            return new AudioClip(frames, ch, rate, data);
        }

        static AudioClip FromOgg(byte[] b, string path)
        {
            using var reader = new VorbisReader(new MemoryStream(b), true);
            int ch = reader.Channels;
            var data = new float[Math.Max(reader.TotalSamples, 1) * ch];
            int total = 0, read;
            while ((read = reader.ReadSamples(data, total, Math.Min(data.Length - total, 4096 * ch))) > 0)
            {
                total += read;
                if (total == data.Length) Array.Resize(ref data, data.Length * 2);
            }
            int frames = total / ch;
            Array.Resize(ref data, frames * ch);
            return new AudioClip(frames, ch, reader.SampleRate, data);
        }
    }
}
