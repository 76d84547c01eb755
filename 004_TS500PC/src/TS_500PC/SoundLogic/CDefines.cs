namespace TS_500PC.SoundLogic
{
    /// <summary>
    /// torrifen が参照する共通定義。SoundApp.CDefines はこのクラスを継承し、
    /// 起動時に設定した値をそのまま torrifen に渡す。
    /// </summary>
    public class CDefines
    {
        /// <summary>true: 音声フォルダの Work.dat、false: _RegPath の Regist.dat を使う</summary>
        public static bool MsgEdit;

        /// <summary>音声フォルダ（末尾は \）</summary>
        public static string SoundDirectory = string.Empty;

        /// <summary>合成した音声の一時ファイル(再生コントロールが文章モードで再生する)</summary>
        public static string TempVoiceFile = System.IO.Path.Combine(TS_500PC.Base.ProgramBase._AppDataPath, "Temp", "TempVoice.raw");

        /// <summary>
        /// 音声ファイルのフォーマット情報
        /// </summary>
        public struct FORMAT_INFO
        {
            public CWaveHeader.FormatId FormatId;
            public CWaveHeader.ChannelNum ChannelNum;
            public CWaveHeader.Frequency Frequency;
            public CWaveHeader.BitPerSample BitPerSample;
            //! 音声データ部のバイト数
            public uint SoundDataLength;
        }
    }
}
