/*
 * Computes MD5 as RFC 1321 defines it. ComputeDigest pads the message and runs the 64 steps on
 * each 64-byte block, then writes the four state words out as the digest. FingerPrint recomputes
 * the digest on each read and treats a null ValueAsByte as an empty message.
 */
using System;
using System.Text;

namespace BrirarelLib.Utils
{
    /// <summary>
    /// MD5 digest (RFC 1321) computed by the library itself, since Silverlight has no MD5 class.
    /// Set ValueAsByte, then read FingerPrint: the digest as lower-case hex.
    /// </summary>
    public class McMD5
    {
        /// <summary>
        /// Left rotation amounts for the 64 steps, in four groups of 16.
        /// </summary>
        private static readonly int[] Shifts =
        {
            7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22,
            5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
            4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23,
            6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21
        };

        /// <summary>
        /// Per-step additive constants: floor(|sin(i + 1)| * 2^32) for i from 0 to 63.
        /// </summary>
        private static readonly uint[] Sines = CreateSines();

        public byte[] ValueAsByte { get; set; }

        public string FingerPrint
        {
            get
            {
                var hex = new StringBuilder(32);
                foreach (var b in ComputeDigest(ValueAsByte ?? new byte[0]))
                    hex.Append(b.ToString("x2"));
                return hex.ToString();
            }
        }

        private static uint[] CreateSines()
        {
            var result = new uint[64];
            for (int i = 0; i < 64; i++)
                result[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
            return result;
        }

        private static byte[] ComputeDigest(byte[] message)
        {
            // Leaves room for the 0x80 byte and the 8 length bytes: 55 bytes pad to 64, but 56
            // bytes need 128.
            int paddedLength = ((message.Length + 8) / 64 + 1) * 64;
            var data = new byte[paddedLength];
            Array.Copy(message, data, message.Length);
            data[message.Length] = 0x80;
            // The message length in bits, stored in the last 8 bytes lowest byte first.
            ulong bitLength = (ulong)message.Length * 8;
            for (int i = 0; i < 8; i++)
                data[paddedLength - 8 + i] = (byte)(bitLength >> (8 * i));

            // The initial state words set by RFC 1321.
            uint a0 = 0x67452301, b0 = 0xefcdab89, c0 = 0x98badcfe, d0 = 0x10325476;
            var words = new uint[16];
            for (int chunk = 0; chunk < paddedLength; chunk += 64)
            {
                for (int i = 0; i < 16; i++)
                    words[i] = BitConverter.ToUInt32(data, chunk + i * 4);

                uint a = a0, b = b0, c = c0, d = d0;
                for (int i = 0; i < 64; i++)
                {
                    uint f;
                    int g;
                    // Each group of 16 steps uses its own mixing function and its own order of
                    // message words.
                    if (i < 16) { f = (b & c) | (~b & d); g = i; }
                    else if (i < 32) { f = (d & b) | (~d & c); g = (5 * i + 1) % 16; }
                    else if (i < 48) { f = b ^ c ^ d; g = (3 * i + 5) % 16; }
                    else { f = c ^ (b | ~d); g = (7 * i) % 16; }

                    // uint addition wraps modulo 2^32 as MD5 requires.
                    f = f + a + Sines[i] + words[g];
                    a = d;
                    d = c;
                    c = b;
                    // Rotates f left by the step's amount and adds it to b.
                    b = b + ((f << Shifts[i]) | (f >> (32 - Shifts[i])));
                }
                // Each block's result is added to the running state.
                a0 += a; b0 += b; c0 += c; d0 += d;
            }

            var digest = new byte[16];
            Array.Copy(BitConverter.GetBytes(a0), 0, digest, 0, 4);
            Array.Copy(BitConverter.GetBytes(b0), 0, digest, 4, 4);
            Array.Copy(BitConverter.GetBytes(c0), 0, digest, 8, 4);
            Array.Copy(BitConverter.GetBytes(d0), 0, digest, 12, 4);
            return digest;
        }
    }
}
