using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Xunit;

// The tests share the program's singletons (logger, database, caches), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Builds the sample files that the tests read.
    /// </summary>
    static class Samples
    {
        /// <summary>
        /// A new folder whose name holds no digit, since the plug-in reads a tempo from digits in the path.
        /// </summary>
        public static readonly string Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(),
            "upf-tests-" + new string(Guid.NewGuid().ToString("N").Select(c => (char)('a' + c % 16)).ToArray()))).FullName;

        public static string Write(string name, params byte[][] parts)
        {
            string path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, Concat(parts));
            return path;
        }

        /// <summary>
        /// Runs the action under a culture whose dates read 05.03.2020 and whose decimals take a comma.
        /// </summary>
        public static void InGermanCulture(Action action)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        public static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(part => part).ToArray();
        }

        public static byte[] Ascii(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        /// <summary>
        /// Little-endian bytes of ints, shorts, longs, floats and single bytes.
        /// </summary>
        public static byte[] Le(params object[] values)
        {
            return values.SelectMany(v => v is byte ? new[] { (byte)v } : v is short ? BitConverter.GetBytes((short)v)
                : v is long ? BitConverter.GetBytes((long)v) : v is float ? BitConverter.GetBytes((float)v) : BitConverter.GetBytes((int)v)).ToArray();
        }

        public static byte[] Be(params object[] values)
        {
            return values.SelectMany(v => Le(v).Reverse()).ToArray();
        }

        public static byte[] Chunk(string id, bool bigEndian, params byte[][] data)
        {
            byte[] body = Concat(data);
            return Concat(Ascii(id), bigEndian ? Be(body.Length) : Le(body.Length), body, new byte[body.Length % 2]);
        }

        public static byte[] Riff(params byte[][] chunks)
        {
            byte[] body = Concat(Ascii("WAVE"), Concat(chunks));
            return Concat(Ascii("RIFF"), Le(body.Length), body);
        }

        public static byte[] Form(params byte[][] chunks)
        {
            byte[] body = Concat(Ascii("AIFF"), Concat(chunks));
            return Concat(Ascii("FORM"), Be(body.Length), body);
        }

        public static byte[] Fmt(short channels, int rate, short bits)
        {
            return Chunk("fmt ", false, Le((short)1, channels, rate, rate * channels * bits / 8, (short)(channels * bits / 8), bits));
        }

        public static byte[] Acid(int beats, short denominator, short numerator, float tempo)
        {
            return Chunk("acid", false, Le(0, (short)0, (short)0, 0f, beats, denominator, numerator, tempo));
        }

        /// <summary>
        /// An AIFF COMM chunk; 22050.5 Hz as an 80-bit big-endian real is 400D AC45 0000 0000 0000.
        /// </summary>
        public static byte[] Comm(short channels, int frames, short bits)
        {
            return Chunk("COMM", true, Be(channels, frames, bits), new byte[] { 0x40, 0x0D, 0xAC, 0x45, 0, 0, 0, 0, 0, 0 });
        }

        public static byte[] Rex2(params byte[][] chunks)
        {
            byte[] body = Concat(Ascii("REX2"), Concat(chunks));
            return Concat(Ascii("CAT "), Be(body.Length), body);
        }

        /// <summary>
        /// GLOB: bars, beats, numerator and denominator at bytes 5 to 8, the tempo times 1000 at 16.
        /// </summary>
        public static byte[] Glob(byte bars, byte beats, byte numerator, byte denominator, int tempo)
        {
            return Chunk("GLOB", true, new byte[5], new[] { bars, beats, numerator, denominator }, new byte[7], Be(tempo), new byte[2]);
        }
    }
}
