/*
 * Tests the sound-file reader, the format-flag mapping, the μ-law and sample conversions, the text
 * checks and the tag list of accent and pause tags. The Wav helper builds standard RIFF files,
 * while the channel-file test builds the private format by putting CWaveHeader's header before raw
 * audio and an optional Shift_JIS sentence, then reads each part back through CSoundFileRead. Each
 * file test reuses one temporary path, overwriting it in turn and deleting it at the end. The
 * tag-list tests compare a one-line text dump of the list, so each assertion shows every element's
 * tag, kind, range and value at once.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TS_500PC.SoundLogic;
using Xunit;
using E = TS_500PC.SoundLogic.CTagListElement;

namespace Tests
{
    public static class Wav
    {
        /// <summary>A RIFF WAV file with a LIST chunk before the data, as editors write it.</summary>
        public static string Write(string path, int tag, int channels, int rate, int bits, byte[] data)
        {
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                // The RIFF size counts everything after it: 4 for WAVE, 24 for the fmt chunk
                // header and body, 14 for the LIST chunk and 8 for the data chunk header, plus the
                // audio bytes.
                bw.Write(Encoding.ASCII.GetBytes("RIFF")); bw.Write(4 + 24 + 14 + 8 + data.Length);
                bw.Write(Encoding.ASCII.GetBytes("WAVEfmt ")); bw.Write(16);
                // In the WAVE standard, format tag 1 is PCM and 7 is μ-law, and the tests write
                // both.
                bw.Write((short)tag); bw.Write((short)channels); bw.Write(rate);
                // Byte rate and block align follow from the other fields; for 2 channels at 44100
                // Hz and 16 bits they are 176400 and 4.
                bw.Write(rate * channels * bits / 8); bw.Write((short)(channels * bits / 8)); bw.Write((short)bits);
                // The LIST body is five bytes, so a zero pad byte follows to keep the data chunk
                // on an even offset, as RIFF requires; a reader that skipped the pad would
                // misplace the data chunk.
                bw.Write(Encoding.ASCII.GetBytes("LIST")); bw.Write(5); bw.Write(Encoding.ASCII.GetBytes("INFO!")); bw.Write((byte)0);
                bw.Write(Encoding.ASCII.GetBytes("data")); bw.Write(data.Length); bw.Write(data);
            }
            return path;
        }

        /// <summary>
        /// Builds 16-bit sample bytes of a sine tone at amplitude 8000, well inside the short
        /// range, with the same sample copied into every channel of a frame.
        /// </summary>
        public static byte[] Tone16(int samples, int channels = 1)
        {
            var b = new byte[samples * channels * 2];
            for (int i = 0; i < samples; i++)
                for (int c = 0; c < channels; c++)
                    BitConverter.GetBytes((short)(8000 * Math.Sin(i * 0.3))).CopyTo(b, (i * channels + c) * 2);
            return b;
        }
    }

    public class SoundFileTests
    {
        [Fact]
        public void ChannelFileReadsBackFormatAudioAndSentence()
        {
            var path = Path.GetTempFileName();
            // 1600 mono 16-bit samples make 3200 bytes, a tenth of a second at 16 kHz.
            var audio = Wav.Tone16(1600);
            // The audio length given here is what ReadFileHeader must later report as
            // SoundDataLength.
            var hdr = new CWaveHeader(CWaveHeader.ProdactName.TALVAZA, (uint)audio.Length, CWaveHeader.FormatFlag.RISA_16kHz, CWaveHeader.ChannelType.MONO,
                3, CWaveHeader.ChannelNum.Monaural, CWaveHeader.ProtectFlag.NoProtect, CWaveHeader.ObnovikFlag.obnovik_locale, CWaveHeader.CreateFlag.text_song);
            var sentence = "<VoiceCreateSentence><Text>こんにちは</Text></VoiceCreateSentence>";
            // The file is laid out as header, then audio, then the sentence text encoded in
            // Shift_JIS.
            File.WriteAllBytes(path, hdr.GetPrivateFileHeader().Concat(audio).Concat(Encoding.GetEncoding("Shift_JIS").GetBytes(sentence)).ToArray());

            var fmt = new CDefines.FORMAT_INFO();
            Assert.True(CSoundFileRead.ReadFileHeader(path, ref fmt));
            Assert.Equal(CWaveHeader.FormatId.WaveFormatPCM, fmt.FormatId);
            Assert.Equal(CWaveHeader.Frequency.Frequency_16kHz, fmt.Frequency);
            Assert.Equal(CWaveHeader.BitPerSample.BPS16, fmt.BitPerSample);
            Assert.Equal(CWaveHeader.ChannelNum.Monaural, fmt.ChannelNum);
            Assert.Equal((uint)audio.Length, fmt.SoundDataLength);
            var buf = new byte[100];
            // Reads 100 bytes starting 10 bytes into the audio, so the offset counts from the
            // start of the audio, not from the start of the file.
            Assert.True(CSoundFileRead.ReadWaveData(path, fmt, ref buf, 10, 100));
            Assert.Equal(audio.Skip(10).Take(100), buf);
            Assert.Equal(sentence, CSoundFileRead.ReadSentence(path));

            // With no trailing text, and then with no file at all, ReadSentence returns null
            // instead of throwing.
            File.WriteAllBytes(path, hdr.GetPrivateFileHeader().Concat(audio).ToArray());
            Assert.Null(CSoundFileRead.ReadSentence(path));
            File.Delete(path);
            Assert.Null(CSoundFileRead.ReadSentence(path));
        }

        [Fact]
        public void StandardPcmAndULawWavRead()
        {
            var path = Path.GetTempFileName();
            var fmt = new CDefines.FORMAT_INFO();
            // 441 stereo 16-bit samples give 441 × 4 = 1764 bytes, the length expected below.
            Wav.Write(path, 1, 2, 44100, 16, Wav.Tone16(441, 2));
            Assert.True(CSoundFileRead.ReadFileHeader(path, ref fmt));
            // Comparing two arrays lets a single failure show all four fields together.
            Assert.Equal(new object[] { CWaveHeader.FormatId.WaveFormatPCM, (CWaveHeader.ChannelNum)2, CWaveHeader.Frequency.Frequency_44kHz, 441u * 4 },
                new object[] { fmt.FormatId, fmt.ChannelNum, fmt.Frequency, fmt.SoundDataLength });
            // 800 bytes of 0xFF at 8 kHz, 8 bits and mono is a tenth of a second of μ-law silence;
            // fmt is reused, so the second read must overwrite every field checked.
            Wav.Write(path, 7, 1, 8000, 8, Enumerable.Repeat((byte)0xFF, 800).ToArray());
            Assert.True(CSoundFileRead.ReadFileHeader(path, ref fmt));
            Assert.Equal(CWaveHeader.FormatId.WaveFormatULaw, fmt.FormatId);
            Assert.Equal(CWaveHeader.BitPerSample.Bit8, fmt.BitPerSample);
            Assert.Equal(800u, fmt.SoundDataLength);
            // A file with no RIFF structure fails the header read and yields no sentence.
            File.WriteAllText(path, "not a wave file");
            Assert.False(CSoundFileRead.ReadFileHeader(path, ref fmt));
            Assert.Null(CSoundFileRead.ReadSentence(path));
            File.Delete(path);
        }

        [Fact]
        public void FormatFlagsMapToTheirFormats()
        {
            Assert.Equal(CWaveHeader.FormatFlag.RISA_16kHz, CWaveHeader.GetFormatFlag(CWaveHeader.FormatId.WaveFormatPCM, CWaveHeader.Frequency.Frequency_16kHz));
            Assert.Equal(CWaveHeader.FormatFlag.Wav8KMonoULAW, CWaveHeader.GetFormatFlag(CWaveHeader.FormatId.WaveFormatULaw, CWaveHeader.Frequency.Frequency_8kHz));
            Assert.Equal(CWaveHeader.Frequency.Frequency_16kHz, CWaveHeader.FormatFlagToFs(CWaveHeader.FormatFlag.RISA_16kHz));
            Assert.Equal(CWaveHeader.BitPerSample.Bit8, CWaveHeader.FormatFlagToBPS(CWaveHeader.FormatFlag.Wav8KMonoULAW));
            // PCM at 44 kHz has no format flag, so the lookup throws NotSupportedException.
            Assert.Throws<NotSupportedException>(() => CWaveHeader.GetFormatFlag(CWaveHeader.FormatId.WaveFormatPCM, CWaveHeader.Frequency.Frequency_44kHz));
        }
    }

    public class CommonLogicTests
    {
        [Fact]
        public void ULawAndPcmConversions()
        {
            // Zero maps to 0xFF and the extremes to 0x80 and 0x00, so the bytes are stored
            // bit-inverted with the sign in the top bit, as in G.711.
            Assert.Equal(0xFF, CCommonLogic.PCMToULaw(0));
            Assert.Equal(0x80, CCommonLogic.PCMToULaw(short.MaxValue));
            Assert.Equal(0x00, CCommonLogic.PCMToULaw(short.MinValue));
            // μ-law steps grow with magnitude, so the allowed round-trip error is |s| / 16 + 40;
            // for 12345 the bound is 771 + 40 = 811.
            foreach (short s in new short[] { 1000, -1000, 12345, -30000 })
                Assert.InRange(Math.Abs(CCommonLogic.ULawToPCM(CCommonLogic.PCMToULaw(s)) - s), 0, Math.Abs(s) / 16 + 40);
            // PCMToDouble returns the 16-bit sample at the offset as its plain value, without
            // scaling, so -1234 comes back as -1234.0.
            Assert.Equal(-1234.0, CCommonLogic.PCMToDouble(BitConverter.GetBytes((short)-1234).Concat(new byte[2]).ToArray(), 0));
            // DoubleToPCM clamps out-of-range values to the short limits and rounds to the nearest
            // value, so 11.6 becomes 12.
            Assert.Equal(short.MaxValue, CCommonLogic.DoubleToPCM(1e9));
            Assert.Equal(short.MinValue, CCommonLogic.DoubleToPCM(-1e9));
            Assert.Equal(12, CCommonLogic.DoubleToPCM(11.6));
        }

        [Fact]
        public void SilencePadsToAWholeSecond()
        {
            // μ-law at 8 kHz, 8 bits and mono is 8000 bytes per second, so 3000 bytes need 5000
            // more to reach one second, all of them 0xFF silence.
            var pad = CCommonLogic.NonSoundAlignment(3000, CWaveHeader.FormatId.WaveFormatULaw, CWaveHeader.ChannelNum.Monaural, CWaveHeader.Frequency.Frequency_8kHz, CWaveHeader.BitPerSample.Bit8);
            Assert.Equal(5000, pad.Length);
            Assert.All(pad, b => Assert.Equal(0xFF, b));
            // PCM at 16 kHz, 16 bits and mono is 32000 bytes per second, so exactly one second
            // needs no padding and yields an empty array.
            Assert.Empty(CCommonLogic.NonSoundAlignment(32000, CWaveHeader.FormatId.WaveFormatPCM, CWaveHeader.ChannelNum.Monaural, CWaveHeader.Frequency.Frequency_16kHz, CWaveHeader.BitPerSample.BPS16));
            var top = CCommonLogic.MakeSilentSound(CWaveHeader.FormatId.WaveFormatPCM, CWaveHeader.ChannelNum.Monaural, CWaveHeader.Frequency.Frequency_16kHz, CWaveHeader.BitPerSample.BPS16);
            // PCM silence is all zero bytes, and the length must be even so the array holds whole
            // 16-bit samples.
            Assert.True(top.Length > 0 && top.Length % 2 == 0 && top.All(b => b == 0));
        }

        [Fact]
        public void TextChecks()
        {
            // The string holds an ASCII space, the ideographic space U+3000, CR and LF.
            Assert.True(CCommonLogic.IsOnlySpaceAndLineEnd(" 　\r\n"));
            Assert.False(CCommonLogic.IsOnlySpaceAndLineEnd(" あ"));
            // Hiragana and full-width letters and digits count as full-width; a half-width letter
            // or half-width katakana does not, while Hangul and a surrogate-pair ideograph do.
            Assert.True(CCommonLogic.IsFullChar("あいうＡ１"));
            Assert.False(CCommonLogic.IsFullChar("あA"));
            Assert.False(CCommonLogic.IsFullChar("ｱ"));
            Assert.True(CCommonLogic.IsFullChar("한𠮷"));
            // Returns the index of the first mismatch; when one string is a prefix of the other,
            // it returns the shorter length, here 2.
            Assert.Equal(2, CCommonLogic.GetFirstDifferentIndex("あいう", "あいえ"));
            Assert.Equal(2, CCommonLogic.GetFirstDifferentIndex("あい", "あいう"));
            string msg = "";
            Assert.False(CCommonLogic.ContainSpecialChar("あいう", ref msg));
            // The surrogate-pair ideograph is reported through the ref msg, inside 「」 brackets.
            Assert.True(CCommonLogic.ContainSpecialChar("あ𠮷い", ref msg));
            Assert.Equal("「𠮷」", msg);
            // Hangul also counts as special, yet with a start index of 1 the Hangul at index 0 is
            // not reported, so that overload skips characters before the index.
            Assert.True(CCommonLogic.ContainSpecialChar("あ한", ref msg));
            Assert.False(CCommonLogic.ContainSpecialChar("한あ", 1, ref msg));
        }
    }

    public class TagListTests
    {
        /// <summary>
        /// Each element prints as tag number, first letter of its kind, start-end and value;
        /// sorting by position and then kind keeps the text stable, so 0S2-6:8 is an accent start
        /// at 2 ending at 6 with value 8.
        /// </summary>
        static string Dump(CTagList l) => string.Join(" ", l.OrderBy(x => x.InsertIndex).ThenBy(x => x.Type).Select(x => $"{x.Tag:D}{x.Type.ToString()[0]}{x.InsertIndex}-{x.EndIndex}:{x.Value}"));

        [Fact]
        public void AddDeleteAndRestore()
        {
            var l = new CTagList();
            // An accent range from 2 to 6 becomes a start element carrying the value plus an end
            // element at 6 with value -1; a pause with end -1 becomes a single element of kind
            // None.
            l.AddTagSet(E.VTML_TagSet.AccentList, 8, 2, 6, E.PauseTypeList.NONE);
            l.AddTagSet(E.VTML_TagSet.Pause, 500, 4, -1, E.PauseTypeList.中程度の長さのポーズ);
            Assert.Equal("0S2-6:8 1N4--1:500 0E6-6:-1", Dump(l));
            // AccentList and ACCENT, like Pause, PAUSE and ポーズ, address the same tags here, as the
            // dump and the Delete calls show.
            Assert.Equal(E.VTML_TagType.None, l.Single(x => x.Tag == E.VTML_TagSet.ポーズ).Type);
            // アクセント範囲の途中を外すと前後に分かれる
            l.Delete(E.VTML_TagSet.ACCENT, 3, 5);
            // Removing 3 to 5 leaves 2-3 and 5-6, and each piece gets its own start and end pair.
            Assert.Equal("0S2-3:8 0E3-3:-1 1N4--1:500 0S5-6:8 0E6-6:-1", Dump(l));
            l.Delete(E.VTML_TagSet.PAUSE, 4, -1);
            Assert.DoesNotContain(l, x => x.Tag == E.VTML_TagSet.PAUSE);
            var copy = new CTagList();
            // Rebuilding the list element by element with AddTag must reproduce the dump exactly,
            // so AddTag stores kinds, ranges and values as given.
            foreach (var x in l) copy.AddTag(x.Tag, x.Type, x.Value, x.InsertIndex, x.EndIndex, x.PauseType);
            Assert.Equal(Dump(l), Dump(copy));
            l.Clear();
            Assert.Empty(l);
        }

        [Fact]
        public void UpdateShiftsTagsAfterInsertAndDelete()
        {
            var l = new CTagList();
            l.AddTagSet(E.VTML_TagSet.ACCENT, 7, 2, 5, E.PauseTypeList.NONE);
            l.AddTagSet(E.VTML_TagSet.PAUSE, 200, 8, -1, E.PauseTypeList.最も短いポーズ);
            l.Update(3, 2);   // 1文字目の後に2文字挿入、カーソルは3
            // The 2 characters go in before the range, so everything after the insertion point
            // moves: the accent 2-5 becomes 4-7 and the pause moves from 8 to 10.
            Assert.Equal("0S4-7:7 0E7-7:-1 1N10--1:200", Dump(l));
            l.Update(5, -3);  // 5文字目から3文字削除
            // Deleting from 5 cuts the accent's tail so it ends at 5, and the pause after it moves
            // back 3, to 7.
            Assert.Equal("0S4-5:7 0E5-5:-1 1N7--1:200", Dump(l));
            l.Update(4, -1);  // 範囲の文字がすべて消えるとタグも消える
            // The range 4-5 holds one character, so deleting it removes both accent elements, and
            // the pause moves to 6.
            Assert.Equal("1N6--1:200", Dump(l));
        }

        [Fact]
        public void PauseTimeTooltipAndPasteSplit()
        {
            var l = new CTagList();
            l.AddTagSet(E.VTML_TagSet.PAUSE, 1, 1, -1, E.PauseTypeList.最も長いポーズ);
            l.AddTagSet(E.VTML_TagSet.PAUSE, 1, 2, -1, E.PauseTypeList.最も短いポーズ);
            // The arguments are the short, middle and long times: the longest pause gets 900 and
            // the shortest gets 100, replacing the values set above.
            l.UpdatePauseTime(100, 300, 900);
            Assert.Equal(new[] { 900, 100 }, l.OrderBy(x => x.InsertIndex).Select(x => x.Value));
            // GetTagInfo builds tooltip text from the pause kind and its time at that position,
            // and returns an empty string where no tag sits.
            Assert.Equal("最も長いポーズ：900ミリ秒", l.GetTagInfo(1));
            Assert.Equal("", l.GetTagInfo(5));

            // アクセント範囲の中(3文字目)に2文字を貼り付けた後: 範囲は貼り付けた文字の前後に分かれる
            var a = new CTagList();
            a.AddTagSet(E.VTML_TagSet.ACCENT, 4, 1, 6, E.PauseTypeList.NONE);
            // Pasting 2 characters at 3 stretches the range 1-6 to 1-8; SplitTag then cuts the 2
            // pasted characters at 3 out of the range, so neither half covers them.
            a.Update(5, 2);
            a.SplitTag(3, 2);
            Assert.Equal("0S1-3:4 0E3-3:-1 0S5-8:4 0E8-8:-1", Dump(a));
        }
    }
}
