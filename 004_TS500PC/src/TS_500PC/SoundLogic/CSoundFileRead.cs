/*
 * Reads RIFF/WAVE files by walking their chunks. A private scan finds the fmt and data chunks,
 * fills FORMAT_INFO and reports where the sound bytes start and how many are really present. The
 * public methods reuse that scan to return the format alone, a slice of the sound bytes, or the
 * Shift_JIS text stored after the data chunk. Each call opens the file itself, so every call reads
 * the headers again from the start.
 */
using System;
using System.IO;
using System.Text;

namespace TS_500PC.SoundLogic
{
    /// <summary>
    /// 音声ファイル(RIFF/WAVE、およびヘッダ・音声・文章からなるチャンネルファイル)の読み込み
    /// </summary>
    public static class CSoundFileRead
    {
        /// <summary>
        /// ヘッダからフォーマットを読み込む
        /// </summary>
        public static bool ReadFileHeader(string file, ref CDefines.FORMAT_INFO format)
        {
            long dataOffset;
            uint dataLength;
            return ReadChunks(file, ref format, out dataOffset, out dataLength);
        }

        /// <summary>
        /// 音声データ部の offset バイト目から length バイトを buffer の先頭に読み込む
        /// </summary>
        public static bool ReadWaveData(string file, CDefines.FORMAT_INFO format, ref byte[] buffer, uint offset, int length)
        {
            long dataOffset;
            uint dataLength;
            // format is passed by value, so the scan updates only this method's copy, never the
            // caller's.
            if (!ReadChunks(file, ref format, out dataOffset, out dataLength))
            {
                return false;
            }
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                // offset counts from the start of the data chunk, not from the start of the file.
                fs.Seek(dataOffset + offset, SeekOrigin.Begin);
                int read = 0;
                // Loops because Read may return fewer bytes than asked; the end of the file stops
                // the loop and makes the result false. buffer must have room for length bytes.
                while (read < length)
                {
                    int n = fs.Read(buffer, read, length - read);
                    if (n == 0) break;
                    read += n;
                }
                // offset and length are not checked against the data length, so a read may
                // continue into the text stored after the sound.
                return read == length;
            }
        }

        /// <summary>
        /// 音声データの後ろに記録された文章(XML)を返す。ファイルまたは文章が無ければ null
        /// </summary>
        public static string ReadSentence(string path)
        {
            CDefines.FORMAT_INFO format = new CDefines.FORMAT_INFO();
            long dataOffset;
            uint dataLength;
            if (!File.Exists(path) || !ReadChunks(path, ref format, out dataOffset, out dataLength))
            {
                return null;
            }
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                // 音声の後ろだけを読む
                fs.Seek(dataOffset + dataLength, SeekOrigin.Begin);
                // Takes everything from the end of the data chunk to the end of the file as text.
                byte[] sentence = new BinaryReader(fs).ReadBytes((int)(fs.Length - fs.Position));
                // An empty tail gives null, the same as a missing file.
                return sentence.Length == 0 ? null : Encoding.GetEncoding("Shift_JIS").GetString(sentence);
            }
        }

        /// <summary>
        /// チャンクをたどって fmt と data を探す。data の長さはファイルに実在する分までとする
        /// </summary>
        private static bool ReadChunks(string file, ref CDefines.FORMAT_INFO format, out long dataOffset, out uint dataLength)
        {
            dataOffset = 0;
            dataLength = 0;
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            using (BinaryReader br = new BinaryReader(fs))
            {
                // Needs at least the 12-byte RIFF header: "RIFF", a size, then "WAVE".
                if (fs.Length < 12 || Encoding.ASCII.GetString(br.ReadBytes(4)) != "RIFF")
                {
                    return false;
                }
                // The RIFF size is skipped; the real file length bounds the scan instead.
                br.ReadUInt32();
                if (Encoding.ASCII.GetString(br.ReadBytes(4)) != "WAVE")
                {
                    return false;
                }
                bool fmtFound = false;
                // Each chunk header is 8 bytes: a 4-byte id and a 4-byte little-endian size.
                while (fs.Position + 8 <= fs.Length)
                {
                    string id = Encoding.ASCII.GetString(br.ReadBytes(4));
                    uint size = br.ReadUInt32();
                    // Chunks are padded to an even length, so a size of 17 skips 18 bytes.
                    long next = fs.Position + size + (size & 1);
                    if (id == "fmt ")
                    {
                        // fmt fields in order: format tag, channels, sample rate, byte rate and
                        // block align (both skipped), and bits per sample.
                        format.FormatId = (CWaveHeader.FormatId)br.ReadUInt16();
                        format.ChannelNum = (CWaveHeader.ChannelNum)br.ReadUInt16();
                        format.Frequency = (CWaveHeader.Frequency)br.ReadUInt32();
                        br.ReadUInt32();
                        br.ReadUInt16();
                        format.BitPerSample = (CWaveHeader.BitPerSample)br.ReadUInt16();
                        fmtFound = true;
                    }
                    else if (id == "data")
                    {
                        dataOffset = fs.Position;
                        // Clipped to the bytes actually present: a data size of 100000 with only
                        // 60000 bytes after the header gives 60000.
                        dataLength = (uint)Math.Min(size, fs.Length - dataOffset);
                        format.SoundDataLength = dataLength;
                        // Stops at the first data chunk, so a fmt chunk that comes only after data
                        // makes the scan fail.
                        return fmtFound;
                    }
                    fs.Position = next;
                }
            }
            // Reached when there is no data chunk.
            return false;
        }
    }
}
