// Stand-in for Unity's assets: Texture, Texture2D, AudioClip, Font (see README).
using System;
using System.IO;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        // Width and height from the PNG's IHDR chunk; null if the data is no PNG.
        public static Texture2D FromPng(byte[] data)
        {
            byte[] sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return null;
            for (int i = 0; i < 8; i++) if (data[i] != sig[i]) return null;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return null;
            return new Texture2D(BigEndian(data, 16), BigEndian(data, 20));
        }

        static int BigEndian(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
    }

    public class AudioClip : Object
    {
        public float length;

        // Decodes the MP3 (NLayer) for its length in seconds; null for data it can't decode.
        public static AudioClip FromMp3(byte[] data)
        {
            // An MP3 starts with an ID3 tag or a frame's sync bits.
            if (data == null || data.Length < 4) return null;
            if (!(data[0] == 'I' && data[1] == 'D' && data[2] == '3') && !(data[0] == 0xFF && (data[1] & 0xE0) == 0xE0)) return null;
            try
            {
                using (var mp3 = new NLayer.MpegFile(new MemoryStream(data, false)))
                {
                    if (mp3.SampleRate <= 0 || mp3.Channels <= 0) return null;
                    // Decode the first frames to be sure it is MP3; the length is from the stream's frames
                    // (Duration), or else from decoding it all.
                    var buf = new float[4096 * mp3.Channels];
                    long samples = mp3.ReadSamples(buf, 0, buf.Length);
                    if (samples == 0) return null;
                    double seconds = mp3.Duration.TotalSeconds;
                    if (seconds <= 0)
                    {
                        int n;
                        while ((n = mp3.ReadSamples(buf, 0, buf.Length)) > 0) samples += n;
                        seconds = (double)samples / mp3.Channels / mp3.SampleRate;
                    }
                    return new AudioClip { length = (float)seconds };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// No members here; Unity's Font carries its material and glyph data.
    /// </summary>
    public class Font : Object
    {
    }
}
