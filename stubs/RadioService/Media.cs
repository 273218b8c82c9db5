// Stands in for the radio web service's art images (blank PNG) and audio files (short silent WAV).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace RadioService
{
    public static partial class Server
    {
        private const int ArtSize = 100;

        /// <summary>Bytes per second of each quality the audio URL map offers (8-bit mono PCM).</summary>
        private static readonly Dictionary<string, int> AudioQualities = new Dictionary<string, int>
        {
            { "lowQuality", 8000 },
            { "mediumQuality", 16000 },
            { "highQuality", 22050 },
        };

        private static readonly byte[] BlankPng = MakePng(ArtSize, ArtSize);

        /// <summary>/audio/{track or ad token}/{quality}.wav: silence as long as the track or ad.</summary>
        private static Reply Audio(string path)
        {
            var parts = path.Split('/');
            int seconds = 0;
            lock (Sync)
            {
                if (parts.Length == 4 && Plays.TryGetValue(parts[2], out var play))
                {
                    seconds = play.Song != null ? play.Song.Seconds : play.Ad.Seconds;
                }
            }

            var quality = parts.Length == 4 ? Path.GetFileNameWithoutExtension(parts[3]) : null;
            if (seconds == 0 || quality == null || !AudioQualities.TryGetValue(quality, out var rate))
            {
                return new Reply(404, "text/plain", Encoding.UTF8.GetBytes("Not found"));
            }

            var data = seconds * rate;
            var wav = new MemoryStream();
            var writer = new BinaryWriter(wav);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write(36 + data);
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write((short)1);
            writer.Write(rate);
            writer.Write(rate);
            writer.Write((short)1);
            writer.Write((short)8);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write(data);
            for (var i = 0; i < data; i++)
            {
                // Every sample is 128, the zero level of unsigned 8-bit PCM, so the clip is
                // silence lasting as long as the track or ad, whereas the service's audio URLs
                // carry the recording itself.
                writer.Write((byte)128);
            }

            writer.Flush();
            return new Reply(200, "audio/wav", wav.ToArray());
        }

        /// <summary>A white RGB image of the given size.</summary>
        private static byte[] MakePng(int width, int height)
        {
            var raw = new byte[height * (width * 3 + 1)];
            for (var i = 0; i < raw.Length; i++)
            {
                raw[i] = (byte)(i % (width * 3 + 1) == 0 ? 0 : 255);
            }

            var packed = new MemoryStream();
            using (var zlib = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw, 0, raw.Length);
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            var chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xffffffff;
            for (var i = 4; i < data.Length + 8; i++)
            {
                crc ^= chunk[i];
                for (var k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xedb88320 ^ (crc >> 1) : crc >> 1;
                }
            }

            WriteBigEndian(chunk, data.Length + 8, (int)~crc);
            png.Write(chunk, 0, chunk.Length);
        }

        private static void WriteBigEndian(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
