// スタンドイン: 日本語音声合成エンジン VoiceText (別製品、入手できない)。
// CVoiceCreateLogic が呼ぶメンバーだけを持つ。ライセンス確認は有効なまま: VT_Load_JPN はどのキーも拒否する。
// その先の呼び出しは実際に動く: 文字ごとに短い音、<vtml_pause time="N"/> に N ミリ秒の無音を並べた
// 16bit モノラル PCM を作る(音声ではない)。
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace VoiceText
{
    public static class vt_jpn
    {
        public enum vt_jpn_error
        {
            VT_ERR_JPN_OK = 0,
            VT_SUCCESS_END = 1,
            VT_ERR_JPN_LICENSE = -1,
            VT_ERR_JPN_FORMAT = -2,
            VT_ERR_JPN_FILE = -3,
            VT_ERR_JPN_ALREADY_LOAD_USER_DICT = -10,
            VT_ERR_JPN_ALREADY_FREE_USER_DCIT = -11,
        }

        public enum vt_buffer_api_fmt
        {
            VT_BUFFER_API_FMT_PCM_8K_16bit_MONO = 0,
            VT_BUFFER_API_FMT_PCM_16K_16bit_MONO = 1,
        }

        public enum vt_file_api_fmt
        {
            VT_FILE_API_FMT_WAV_8K_MONO = 0,
            VT_FILE_API_FMT_WAV_16K_MONO = 1,
        }

        //! 1回に返すデータ(100ms 分)
        private const int CHUNK_MSEC = 100;
        //! 1文字の長さ(速度 100 のとき)
        private const int CHAR_MSEC = 120;

        private static readonly Encoding _Sjis = Encoding.GetEncoding("Shift_JIS");
        private static int _Pitch = 100, _Speed = 100, _Volume = 100;
        private static bool _UserDictLoaded;
        private static byte[] _Pcm = new byte[0];
        private static int _Position;

        /// <summary>
        /// エンジンの読み込み。ライセンスキーを確認できないため、常に拒否する
        /// </summary>
        public static int VT_Load_JPN(string name, int option, int speaker, byte[] dbPath, byte[] licence)
        {
            return (int)vt_jpn_error.VT_ERR_JPN_LICENSE;
        }

        public static void VT_UNLOADTTS_JPN(int speaker)
        {
        }

        public static int VT_SetPitchSpeedVolumePause_JPN(int pitch, int speed, int volume, int pause, int speaker)
        {
            _Pitch = pitch > 0 ? pitch : _Pitch;
            _Speed = speed > 0 ? speed : _Speed;
            _Volume = volume >= 0 ? volume : _Volume;
            return (int)vt_jpn_error.VT_ERR_JPN_OK;
        }

        public static int VT_LOAD_UserDict_JPN(int dictNo, byte[] path)
        {
            if (_UserDictLoaded)
            {
                return (int)vt_jpn_error.VT_ERR_JPN_ALREADY_LOAD_USER_DICT;
            }
            if (!File.Exists(_Sjis.GetString(path)))
            {
                return (int)vt_jpn_error.VT_ERR_JPN_FILE;
            }
            _UserDictLoaded = true;
            return (int)vt_jpn_error.VT_ERR_JPN_OK;
        }

        public static int VT_UNLOAD_UserDict_JPN(int dictNo)
        {
            if (!_UserDictLoaded)
            {
                return (int)vt_jpn_error.VT_ERR_JPN_ALREADY_FREE_USER_DCIT;
            }
            _UserDictLoaded = false;
            return (int)vt_jpn_error.VT_ERR_JPN_OK;
        }

        /// <summary>
        /// テキストを PCM にして少しずつ返す。text が null なら 1 回分のサイズだけを返す。
        /// データが残っている間は 0、最後の分で VT_SUCCESS_END を返す
        /// </summary>
        public static int VT_TextToBuffer_JPN(int fmt, byte[] text, byte[] buffer, out int size, int bBegin, int speaker, int speed, int pitchbase, int pitchfluc, int volume, int wordemf, int intonation, int tag)
        {
            size = 0;
            int rate = BufferRate(fmt);
            if (rate == 0)
            {
                return (int)vt_jpn_error.VT_ERR_JPN_FORMAT;
            }
            int chunk = rate * 2 * CHUNK_MSEC / 1000;
            if (text == null)
            {
                size = chunk;
                return (int)vt_jpn_error.VT_ERR_JPN_OK;
            }
            if (bBegin == 0)
            {
                _Pcm = Synthesize(_Sjis.GetString(text), rate);
                _Position = 0;
            }
            size = Math.Min(chunk, _Pcm.Length - _Position);
            Array.Copy(_Pcm, _Position, buffer, 0, size);
            _Position += size;
            return _Position < _Pcm.Length ? (int)vt_jpn_error.VT_ERR_JPN_OK : (int)vt_jpn_error.VT_SUCCESS_END;
        }

        /// <summary>
        /// テキストを WAV ファイルにする
        /// </summary>
        public static int VT_TextToFile_JPN(int fmt, byte[] text, byte[] file, int speaker, int speed, int pitchbase, int pitchfluc, int volume, int wordemf, int tag)
        {
            int rate = fmt == (int)vt_file_api_fmt.VT_FILE_API_FMT_WAV_8K_MONO ? 8000 : fmt == (int)vt_file_api_fmt.VT_FILE_API_FMT_WAV_16K_MONO ? 16000 : 0;
            if (rate == 0)
            {
                return (int)vt_jpn_error.VT_ERR_JPN_FORMAT;
            }
            byte[] pcm = Synthesize(_Sjis.GetString(text), rate);
            using (BinaryWriter bw = new BinaryWriter(File.Create(_Sjis.GetString(file))))
            {
                bw.Write(Encoding.ASCII.GetBytes("RIFF"));
                bw.Write(36 + pcm.Length);
                bw.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                bw.Write(16);
                bw.Write((short)1);
                bw.Write((short)1);
                bw.Write(rate);
                bw.Write(rate * 2);
                bw.Write((short)2);
                bw.Write((short)16);
                bw.Write(Encoding.ASCII.GetBytes("data"));
                bw.Write(pcm.Length);
                bw.Write(pcm);
            }
            return (int)vt_jpn_error.VT_SUCCESS_END;
        }

        private static int BufferRate(int fmt)
        {
            return fmt == (int)vt_buffer_api_fmt.VT_BUFFER_API_FMT_PCM_8K_16bit_MONO ? 8000 : fmt == (int)vt_buffer_api_fmt.VT_BUFFER_API_FMT_PCM_16K_16bit_MONO ? 16000 : 0;
        }

        /// <summary>
        /// 文字ごとに短い音、ポーズタグに無音を置く。ほかのタグは読まない
        /// </summary>
        private static byte[] Synthesize(string text, int rate)
        {
            List<byte> pcm = new List<byte>();
            foreach (Match m in Regex.Matches(text, "<vtml_pause time=\"(\\d+)\"\\s*/>|<[^>]*>|[\\s\\S]"))
            {
                if (m.Groups[1].Success)
                {
                    Tone(pcm, rate, int.Parse(m.Groups[1].Value), 0);
                }
                else if (m.Value.Length == 1 && !char.IsWhiteSpace(m.Value[0]))
                {
                    Tone(pcm, rate, CHAR_MSEC * 100 / _Speed, (300 + m.Value[0] % 40 * 10) * _Pitch / 100);
                }
            }
            return pcm.ToArray();
        }

        private static void Tone(List<byte> pcm, int rate, int msec, int hz)
        {
            int samples = rate * msec / 1000;
            for (int i = 0; i < samples; i++)
            {
                short v = hz == 0 ? (short)0 : (short)(Math.Sin(2 * Math.PI * hz * i / rate) * 8000 * _Volume / 100 * Math.Min(1.0, Math.Min(i, samples - i) / (rate / 200.0)));
                pcm.Add((byte)v);
                pcm.Add((byte)(v >> 8));
            }
        }
    }
}
