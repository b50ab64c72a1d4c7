/*
 * Reads the picture size from an H.264 sequence parameter set. ExtractSpsPayload finds the SPS and
 * removes the emulation prevention bytes. Parse then reads the fields in bitstream order with
 * Exp-Golomb reads until it reaches the size and the cropping. Read is the entry point and throws
 * ArgumentException when no SPS is found or the data runs out.
 */
using System;
using System.Collections.Generic;

namespace BrirarelLib.Utils
{
    /// <summary>
    /// Reads the picture size from an H.264 sequence parameter set (NAL unit type 7), given as a
    /// frame in Annex B form (start code, then NAL units) or as the bare NAL unit.
    /// </summary>
    public class H264SpsHelper
    {
        /// <summary>
        /// Profile values whose SPS carries the chroma format, bit depth and scaling matrix fields.
        /// </summary>
        private static readonly int[] HighProfiles = { 100, 110, 122, 244, 44, 83, 86, 118, 128, 138, 139, 134, 135 };

        private readonly byte[] _rbsp;
        /// <summary>
        /// Bit cursor into _rbsp; bits are read most significant first.
        /// </summary>
        private int _bit;

        public int Width { get; private set; }
        public int Height { get; private set; }

        private H264SpsHelper(byte[] rbsp)
        {
            _rbsp = rbsp;
        }

        public static H264SpsHelper Read(byte[] bytes)
        {
            var helper = new H264SpsHelper(ExtractSpsPayload(bytes));
            helper.Parse();
            return helper;
        }

        /// <summary>
        /// Finds the SPS NAL unit and gives its payload after the header byte, with the emulation
        /// prevention bytes (00 00 03) taken out.
        /// </summary>
        private static byte[] ExtractSpsPayload(byte[] bytes)
        {
            int start = -1;
            for (int i = 0; i + 3 < bytes.Length; i++)
            {
                // Looks for the three-byte start code; a four-byte 00 00 00 01 matches one byte
                // later. The low five bits of the NAL header give the unit type.
                if (bytes[i] == 0 && bytes[i + 1] == 0 && bytes[i + 2] == 1 && (bytes[i + 3] & 0x1F) == 7)
                {
                    start = i + 4;
                    break;
                }
            }
            if (start < 0)
            {
                // With no start code present, the data must begin with the SPS header byte itself.
                if (bytes.Length == 0 || (bytes[0] & 0x1F) != 7)
                    throw new ArgumentException("No sequence parameter set in the data");
                start = 1;
            }

            var result = new List<byte>();
            int zeros = 0;
            for (int i = start; i < bytes.Length; i++)
            {
                // A following 00 00 01 starts the next NAL unit and ends this one.
                if (zeros >= 2 && bytes[i] == 1) break;
                // The 03 in 00 00 03 is dropped and the zero count restarts, so 00 00 03 01
                // becomes 00 00 01.
                if (zeros >= 2 && bytes[i] == 3)
                {
                    zeros = 0;
                    continue;
                }
                zeros = bytes[i] == 0 ? zeros + 1 : 0;
                result.Add(bytes[i]);
            }
            return result.ToArray();
        }

        private void Parse()
        {
            int profile = ReadBits(8);
            ReadBits(16); // constraint flags and level
            ReadUe(); // seq_parameter_set_id
            int chromaFormat = 1;
            bool separateColourPlane = false;
            if (Array.IndexOf(HighProfiles, profile) >= 0)
            {
                chromaFormat = ReadUe();
                if (chromaFormat == 3) separateColourPlane = ReadBits(1) == 1;
                ReadUe(); // bit_depth_luma_minus8
                ReadUe(); // bit_depth_chroma_minus8
                ReadBits(1); // qpprime_y_zero_transform_bypass_flag
                if (ReadBits(1) == 1)
                {
                    // There are 8 lists, or 12 for 4:4:4 chroma; the first 6 are 4x4 with 16
                    // entries and the rest are 8x8 with 64.
                    for (int i = 0; i < (chromaFormat == 3 ? 12 : 8); i++)
                    {
                        if (ReadBits(1) == 1) SkipScalingList(i < 6 ? 16 : 64);
                    }
                }
            }
            ReadUe(); // log2_max_frame_num_minus4
            int pocType = ReadUe();
            // POC type 0 has one more field, type 1 has a flag, two offsets and a counted list of
            // offsets, and type 2 has nothing.
            if (pocType == 0)
            {
                ReadUe();
            }
            else if (pocType == 1)
            {
                ReadBits(1);
                ReadSe();
                ReadSe();
                int cycle = ReadUe();
                for (int i = 0; i < cycle; i++) ReadSe();
            }
            ReadUe(); // max_num_ref_frames
            ReadBits(1); // gaps_in_frame_num_value_allowed_flag
            int widthInMbs = ReadUe() + 1;
            int heightInMapUnits = ReadUe() + 1;
            int frameMbsOnly = ReadBits(1);
            if (frameMbsOnly == 0) ReadBits(1); // mb_adaptive_frame_field_flag
            ReadBits(1); // direct_8x8_inference_flag

            Width = widthInMbs * 16;
            // When frameMbsOnly is 0 the map units are field pairs, so the height doubles. For
            // example, widthInMbs 120 gives 1920, and 68 map units with frameMbsOnly 1 give 1088.
            Height = (2 - frameMbsOnly) * heightInMapUnits * 16;
            if (ReadBits(1) == 1)
            {
                int left = ReadUe(), right = ReadUe(), top = ReadUe(), bottom = ReadUe();
                bool noChroma = chromaFormat == 0 || separateColourPlane;
                // Crop offsets count in chroma sample units. For 4:2:0 frames cropY is 2, so a
                // bottom crop of 4 turns 1088 into 1080.
                int cropX = noChroma || chromaFormat == 3 ? 1 : 2;
                int cropY = (noChroma || chromaFormat != 1 ? 1 : 2) * (2 - frameMbsOnly);
                Width -= cropX * (left + right);
                Height -= cropY * (top + bottom);
            }
        }

        private void SkipScalingList(int size)
        {
            int last = 8, next = 8;
            for (int j = 0; j < size && next != 0; j++)
            {
                // Each entry is a signed delta kept in 0..255; a result of 0 ends the list early.
                next = (last + ReadSe() + 256) % 256;
                if (next != 0) last = next;
            }
        }

        private int ReadBits(int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++, _bit++)
            {
                // Running past the end of the payload means the SPS is cut short.
                if (_bit / 8 >= _rbsp.Length) throw new ArgumentException("Sequence parameter set is cut short");
                value = (value << 1) | ((_rbsp[_bit / 8] >> (7 - _bit % 8)) & 1);
            }
            return value;
        }

        private int ReadUe()
        {
            int zeros = 0;
            while (ReadBits(1) == 0) zeros++;
            // Exp-Golomb code: n zero bits, then a one, then n bits. For example, 00101 has 2
            // zeros and the bits 01, giving 3 + 1 = 4.
            return (1 << zeros) - 1 + ReadBits(zeros);
        }

        private int ReadSe()
        {
            int code = ReadUe();
            // Maps the codes 1, 2, 3, 4 to 1, -1, 2, -2.
            return (code & 1) == 1 ? (code + 1) / 2 : -(code / 2);
        }
    }
}
