/*
 * Builds the header that goes in front of the audio data of a channel file, and maps a format flag
 * to the WAVE format tag, sample rate and bit depth it stands for. The constructor resolves the
 * flag through FindFormat against _FormatTable and fills WaveOutHeader with MakeWaveFormat.
 * GetPrivateFileHeader then writes a RIFF header, an 18-byte fmt chunk, a 24-byte prvt chunk of
 * six ints, and the header of the data chunk. It writes no audio, so the caller must append
 * exactly _DataLength bytes for the sizes in the header to hold. A flag or tag/rate pair with no
 * table row throws NotSupportedException.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace TS_500PC.SoundLogic
{
    /// <summary>
    /// 音声ファイルのヘッダ。RIFF/WAVE の fmt チャンク、独自情報チャンク(prvt)、data チャンクの順に並ぶ。
    /// 同じリーダー(CSoundFileRead)で取込用の WAV とチャンネルファイルの両方を読める。
    /// </summary>
    public class CWaveHeader
    {
        /// <summary>
        /// Only five flags have a row in _FormatTable: Wav8KMonoPCM, Raw8KMonoPCM, Wav8KMonoULAW,
        /// Wav8KMonoALAW and RISA_16kHz. The other six make the constructor and every FormatFlagTo
        /// method throw NotSupportedException.
        /// </summary>
        public enum FormatFlag
        {
            Wav8KMonoPCM,
            Raw8KMonoPCM,
            Wav8KMonoULAW,
            Wav8KMonoALAW,
            Wav8KMonoADPCM,
            //! 音声合成(16kHz 16bit PCM)
            RISA_16kHz,
            ASRPC8KNPCM,
            ASRPC8KN,
            ASRPC8KCPCM,
            ASRPC8KC,
            AD48_16,
        }

        //! WAVE フォーマットタグ
        public enum FormatId
        {
            WaveFormatPCM = 1,
            WaveFormatALaw = 6,
            WaveFormatULaw = 7,
        }

        //! チャンネル数
        public enum ChannelNum
        {
            Monaural = 1,
        }

        //! サンプリング周波数(Hz)
        public enum Frequency
        {
            Frequency_8kHz = 8000,
            Frequency_16kHz = 16000,
            Frequency_22kHz = 22050,
            Frequency_44kHz = 44100,
        }

        //! 量子化ビット数
        public enum BitPerSample
        {
            Bit8 = 8,
            BPS16 = 16,
        }

        public enum ChannelType
        {
            MONO = 1,
        }

        public enum ProdactName
        {
            TALVAZA = 1,
            DR_HRIa = 2,
        }

        public enum ProtectFlag
        {
            NoProtect = 0,
        }

        public enum ObnovikFlag
        {
            NotObnovik = 0,
            obnovik_locale = 1,
        }

        public enum CreateFlag
        {
            Other = 0,
            text_song = 1,
            ThreeTwentyEx = 2,
        }

        /// <summary>
        /// ネイティブの WAVEFORMATEX と同じ並び
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WAVEFORMATEX
        {
            /// <summary>
            /// With Pack = 1 the seven fields take 2+2+4+4+2+2+2 = 18 bytes. This matches the fmt
            /// chunk size that GetPrivateFileHeader writes.
            /// </summary>
            public ushort wFormatTag;
            public ushort nChannels;
            public uint nSamplesPerSec;
            public uint nAvgBytesPerSec;
            public ushort nBlockAlign;
            public ushort wBitsPerSample;
            /// <summary>
            /// MakeWaveFormat leaves cbSize at 0, and GetPrivateFileHeader writes a literal 0 in
            /// its place instead of reading this field.
            /// </summary>
            public ushort cbSize;
        }

        //! フォーマットフラグとフォーマットの対応
        private static readonly Tuple<FormatFlag, FormatId, Frequency, BitPerSample>[] _FormatTable =
        {
            Tuple.Create(FormatFlag.Wav8KMonoPCM, FormatId.WaveFormatPCM, Frequency.Frequency_8kHz, BitPerSample.BPS16),
            Tuple.Create(FormatFlag.Raw8KMonoPCM, FormatId.WaveFormatPCM, Frequency.Frequency_8kHz, BitPerSample.BPS16),
            Tuple.Create(FormatFlag.Wav8KMonoULAW, FormatId.WaveFormatULaw, Frequency.Frequency_8kHz, BitPerSample.Bit8),
            Tuple.Create(FormatFlag.Wav8KMonoALAW, FormatId.WaveFormatALaw, Frequency.Frequency_8kHz, BitPerSample.Bit8),
            Tuple.Create(FormatFlag.RISA_16kHz, FormatId.WaveFormatPCM, Frequency.Frequency_16kHz, BitPerSample.BPS16),
        };

        //! 独自情報チャンクのID
        public const string PRIVATE_CHUNK_ID = "prvt";

        /// <summary>
        /// This field is public and mutable, and GetPrivateFileHeader reads it at call time, so a
        /// change made after construction shows up in the written header.
        /// </summary>
        public WAVEFORMATEX WaveOutHeader;
        private readonly ProdactName _ProdactName;
        /// <summary>
        /// The byte count of the audio that follows the header. It is written both into the RIFF
        /// size and as the data chunk size.
        /// </summary>
        private readonly uint _DataLength;
        private readonly ChannelType _ChannelType;
        private readonly int _Channel;
        private readonly ProtectFlag _ProtectFlag;
        private readonly ObnovikFlag _ObnovikFlag;
        private readonly CreateFlag _CreateFlag;

        /// <summary>
        /// The format flag is resolved by three separate table lookups, while channelNum goes into
        /// the header unchecked. For example, Wav8KMonoULAW with Monaural gives tag 7, 8000 Hz, 8
        /// bits, block align 1 and 8000 bytes per second.
        /// </summary>
        public CWaveHeader(ProdactName name, uint dataLength, FormatFlag format, ChannelType channelType, int channel, ChannelNum channelNum, ProtectFlag protect, ObnovikFlag obnovik, CreateFlag create)
        {
            _ProdactName = name;
            _DataLength = dataLength;
            _ChannelType = channelType;
            _Channel = channel;
            _ProtectFlag = protect;
            _ObnovikFlag = obnovik;
            _CreateFlag = create;
            WaveOutHeader = MakeWaveFormat(FormatFlagToFormatId(format), channelNum, FormatFlagToFs(format), FormatFlagToBPS(format));
        }

        /// <summary>
        /// The block align is channels × bits / 8, and the byte rate is rate × block align. For
        /// example, mono 16-bit at 16 kHz gives 2 and 32000, and mono 8-bit at 8 kHz gives 1 and
        /// 8000.
        /// </summary>
        public static WAVEFORMATEX MakeWaveFormat(FormatId id, ChannelNum channels, Frequency fs, BitPerSample bps)
        {
            WAVEFORMATEX wf = new WAVEFORMATEX();
            wf.wFormatTag = (ushort)id;
            wf.nChannels = (ushort)channels;
            wf.nSamplesPerSec = (uint)fs;
            wf.wBitsPerSample = (ushort)bps;
            wf.nBlockAlign = (ushort)((int)channels * (int)bps / 8);
            wf.nAvgBytesPerSec = wf.nSamplesPerSec * wf.nBlockAlign;
            return wf;
        }

        /// <summary>
        /// ファイル先頭に書くヘッダ(RIFF、fmt、prvt、data チャンクのヘッダまで)
        /// </summary>
        public byte[] GetPrivateFileHeader()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            bw.Write(Encoding.ASCII.GetBytes("RIFF"));
            // The RIFF size counts everything after this field: "WAVE" 4 + fmt header 8 + fmt body
            // 18 + prvt header 8 + prvt body 24 + data header 8 = 70, plus the audio. With 16000
            // audio bytes it is 16070, and the returned header is 78 bytes long.
            bw.Write((uint)(4 + 8 + 18 + 8 + 24 + 8) + _DataLength);
            // One 8-byte write covers both the RIFF form type and the id of the fmt chunk.
            bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            // The literal 18 is an int, so this writes the 4-byte chunk size field.
            bw.Write(18);
            bw.Write(WaveOutHeader.wFormatTag);
            bw.Write(WaveOutHeader.nChannels);
            bw.Write(WaveOutHeader.nSamplesPerSec);
            bw.Write(WaveOutHeader.nAvgBytesPerSec);
            bw.Write(WaveOutHeader.nBlockAlign);
            bw.Write(WaveOutHeader.wBitsPerSample);
            // The cbSize value is written as a ushort, so it takes 2 bytes and completes the
            // 18-byte fmt body.
            bw.Write((ushort)0);
            bw.Write(Encoding.ASCII.GetBytes(PRIVATE_CHUNK_ID));
            // The prvt size is 24 because it holds six 4-byte ints.
            bw.Write(24);
            // The six values are written as 32-bit little-endian ints in this fixed order.
            // Reordering them changes the file layout that readers expect.
            foreach (int v in new int[] { (int)_ProdactName, (int)_ChannelType, _Channel, (int)_ProtectFlag, (int)_ObnovikFlag, (int)_CreateFlag })
            {
                bw.Write(v);
            }
            bw.Write(Encoding.ASCII.GetBytes("data"));
            // Only the size is written here. The audio bytes themselves are appended by the caller
            // after the returned array.
            bw.Write(_DataLength);
            bw.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// The first row that matches both the tag and the rate wins, and bit depth is not
        /// compared. PCM at 8 kHz matches both Wav8KMonoPCM and Raw8KMonoPCM, and yields
        /// Wav8KMonoPCM because that row comes first.
        /// </summary>
        public static FormatFlag GetFormatFlag(FormatId id, Frequency fs)
        {
            return FindFormat(x => x.Item2 == id && x.Item3 == fs).Item1;
        }

        public static FormatId FormatFlagToFormatId(FormatFlag flag)
        {
            return FindFormat(x => x.Item1 == flag).Item2;
        }

        public static Frequency FormatFlagToFs(FormatFlag flag)
        {
            return FindFormat(x => x.Item1 == flag).Item3;
        }

        public static BitPerSample FormatFlagToBPS(FormatFlag flag)
        {
            return FindFormat(x => x.Item1 == flag).Item4;
        }

        private static Tuple<FormatFlag, FormatId, Frequency, BitPerSample> FindFormat(Func<Tuple<FormatFlag, FormatId, Frequency, BitPerSample>, bool> match)
        {
            // FirstOrDefault gives null for the reference-type Tuple when no row matches, and that
            // null is turned into NotSupportedException instead of being returned.
            var found = _FormatTable.FirstOrDefault(match);
            if (found == null)
            {
                throw new NotSupportedException("対応していない音声フォーマットです。");
            }
            return found;
        }
    }
}
