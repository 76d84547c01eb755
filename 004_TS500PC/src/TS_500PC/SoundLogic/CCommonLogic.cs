/*
 * Helpers for sound data and for text checked before speech synthesis. On the sound side, it
 * builds silence padding in the fill byte that suits the format and converts between 16-bit PCM
 * samples, doubles and G.711 μ-law bytes. On the text side, it tests a string for blank content or
 * full-width-only characters, finds the first position where two versions of the text differ, and
 * lists characters that cannot go through Shift_JIS.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace TS_500PC.SoundLogic
{
    /// <summary>
    /// 音声データと入力文字列の共通処理
    /// </summary>
    public static class CCommonLogic
    {
        //! 先頭に付ける無音の長さ(ms)
        private const int SILENT_SOUND_MSEC = 200;

        //! 音声合成エンジンに渡す文字コード
        private static readonly Encoding _Sjis = Encoding.GetEncoding("Shift_JIS");

        /// <summary>
        /// length と合わせて1秒単位になるまでの無音データ
        /// </summary>
        public static byte[] NonSoundAlignment(uint length, CWaveHeader.FormatId id, CWaveHeader.ChannelNum channels, CWaveHeader.Frequency fs, CWaveHeader.BitPerSample bps)
        {
            // The enum values are used directly as numbers to get bytes per second; for example,
            // 8000 Hz × 1 channel × 16 bits / 8 = 16000.
            int second = (int)fs * (int)channels * (int)bps / 8;
            // Pads up to the next whole second: with 16000 bytes/s and a length of 40000, rest is
            // 8000 and 8000 bytes are added; an exact multiple adds nothing.
            int rest = (int)(length % (uint)second);
            return Silence(id, bps, rest == 0 ? 0 : second - rest);
        }

        /// <summary>
        /// 音声の前に置く無音データ
        /// </summary>
        public static byte[] MakeSilentSound(CWaveHeader.FormatId id, CWaveHeader.ChannelNum channels, CWaveHeader.Frequency fs, CWaveHeader.BitPerSample bps)
        {
            int frame = (int)channels * (int)bps / 8;
            // Counts whole frames first: 8000 Hz × 200 / 1000 = 1600 frames, × 2 bytes per 16-bit
            // mono frame = 3200 bytes.
            return Silence(id, bps, (int)fs * SILENT_SOUND_MSEC / 1000 * frame);
        }

        private static byte[] Silence(CWaveHeader.FormatId id, CWaveHeader.BitPerSample bps, int length)
        {
            byte[] data = new byte[length];
            // μ-law の無音は 0xFF、8bit PCM の無音は 0x80、16bit PCM は 0
            byte fill = id == CWaveHeader.FormatId.WaveFormatULaw ? (byte)0xFF : bps == CWaveHeader.BitPerSample.Bit8 ? (byte)0x80 : (byte)0;
            for (int i = 0; i < length; i++)
            {
                data[i] = fill;
            }
            return data;
        }

        /// <summary>
        /// 16bit PCM の1サンプルを数値にする
        /// </summary>
        public static double PCMToDouble(byte[] buffer, int offset)
        {
            // Reads two bytes at offset in the machine's byte order; offset must leave at least
            // two bytes in buffer.
            return BitConverter.ToInt16(buffer, offset);
        }

        /// <summary>
        /// 数値を 16bit PCM の1サンプルにする(範囲外は丸める)
        /// </summary>
        public static short DoubleToPCM(double value)
        {
            // Clamps before casting so there is no wraparound: 40000.4 gives 32767 and -40000
            // gives -32768; Math.Round rounds halves to even, so 12.5 gives 12.
            return (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(value)));
        }

        /// <summary>
        /// 16bit PCM を G.711 μ-law に変換する
        /// </summary>
        public static byte PCMToULaw(short pcm)
        {
            const int BIAS = 0x84;
            const int CLIP = 32635;
            // Takes the sign bit from the top byte: 0x80 for negative samples and 0 otherwise.
            int sign = (pcm >> 8) & 0x80;
            // Negating -32768 gives 32768 in int, which the clip below brings down to 32635.
            int sample = sign != 0 ? -pcm : pcm;
            if (sample > CLIP) sample = CLIP;
            // After clip and bias the largest value is 32767, which fits 15 bits, so the search
            // starts at mask 0x4000.
            sample += BIAS;
            int exponent = 7;
            // The exponent is the position of the highest set bit above bit 7. For example, pcm
            // 1000 plus bias is 1132 (0x46C), whose top bit is 0x400, so the exponent is 3 and the
            // mantissa is (1132 >> 6) & 0x0F = 1.
            for (int mask = 0x4000; (sample & mask) == 0 && exponent > 0; mask >>= 1)
            {
                exponent--;
            }
            int mantissa = (sample >> (exponent + 3)) & 0x0F;
            // G.711 stores the code inverted; 1000 encodes as ~0x31 = 0xCE, and pcm 0 (132 after
            // bias, exponent 0, mantissa 0) encodes as 0xFF, the same byte Silence uses.
            return (byte)~(sign | (exponent << 4) | mantissa);
        }

        /// <summary>
        /// G.711 μ-law を 16bit PCM に変換する
        /// </summary>
        public static short ULawToPCM(byte ulaw)
        {
            int u = ~ulaw & 0xFF;
            // Undoes the inversion and rebuilds (mantissa·8 + bias) shifted by the exponent. For
            // 0xCE, u = 0x31 gives (8 + 132) << 3 = 1120, and removing the bias leaves 988, close
            // to the 1000 that was encoded.
            int sample = (((u & 0x0F) << 3) + 0x84) << ((u & 0x70) >> 4);
            return (short)((u & 0x80) != 0 ? 0x84 - sample : sample - 0x84);
        }

        /// <summary>
        /// 空白と改行だけの文字列か
        /// </summary>
        public static bool IsOnlySpaceAndLineEnd(string text)
        {
            foreach (char c in text)
            {
                // The full-width space U+3000 also counts as blank, but tab does not; an empty
                // string returns true.
                if (c != ' ' && c != '　' && c != '\r' && c != '\n')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// すべて全角文字か(半角英数記号と半角カナを含まない)
        /// </summary>
        public static bool IsFullChar(string text)
        {
            foreach (char c in text)
            {
                // Rejects U+0000–U+00FF and the half-width katakana U+FF61–U+FF9F; every other
                // character counts, including surrogates, and an empty string returns true.
                if (c <= '\u00FF' || ('\uFF61' <= c && c <= '\uFF9F'))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 2つの文字列が最初に異なる位置(一方が他方の先頭部分なら短い方の長さ)
        /// </summary>
        public static int GetFirstDifferentIndex(string previous, string current)
        {
            // For example, "abc" and "abd" give 2, and "ab" and "abc" also give 2.
            int length = Math.Min(previous.Length, current.Length);
            for (int i = 0; i < length; i++)
            {
                if (previous[i] != current[i])
                {
                    return i;
                }
            }
            return length;
        }

        /// <summary>
        /// 音声合成に使えない文字(サロゲートペア、Shift_JIS にない文字)を含むか。msg には見つかった文字を入れる
        /// </summary>
        public static bool ContainSpecialChar(string text, ref string msg)
        {
            return ContainSpecialChar(text, 0, ref msg);
        }

        public static bool ContainSpecialChar(string text, int startIndex, ref string msg)
        {
            List<string> found = new List<string>();
            for (int i = Math.Max(0, startIndex); i < text.Length; i++)
            {
                // A high surrogate followed by another char is taken as a pair so the character is
                // reported whole; a lone surrogate at the end stays one char.
                string c = text.Substring(i, char.IsHighSurrogate(text[i]) && i + 1 < text.Length ? 2 : 1);
                // Surrogates always count as special; any other character must survive a Shift_JIS
                // round trip.
                if (char.IsSurrogate(text[i]) || !IsSjisChar(c))
                {
                    // Each character is listed once, in the order first found.
                    if (!found.Contains(c)) found.Add(c);
                }
                // Steps over the low half of a pair.
                i += c.Length - 1;
            }
            if (found.Count == 0)
            {
                return false;
            }
            // For example, 「a」「b」; msg is left untouched when nothing is found.
            msg = "「" + string.Join("」「", found) + "」";
            return true;
        }

        /// <summary>
        /// Shift_JIS で表せる文字か
        /// </summary>
        private static bool IsSjisChar(string c)
        {
            // Unmappable characters are replaced during encoding, so the decoded text no longer
            // equals c.
            return _Sjis.GetString(_Sjis.GetBytes(c)) == c;
        }
    }
}
