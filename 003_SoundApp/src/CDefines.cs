/*
 * Extends the shared sound-logic definitions with this application's talker number, the user
 * dictionary CSV and saved-sentence XML paths under the application data folder, and the product
 * and channel codes written into wave headers. The two paths are static fields, built once when
 * the class is initialized, so a later change to ProgramBase._AppDataPath is not seen.
 */
using System.IO;
using TS_500PC.Base;
using TS_500PC.SoundLogic;

namespace SoundApp
{
    /// <summary>
    /// SoundApp の共通定義。MsgEdit、SoundDirectory、TempVoiceFile、FORMAT_INFO は torrifen の CDefines と共有する
    /// </summary>
    public class CDefines : TS_500PC.SoundLogic.CDefines
    {
        //! 話者(VoiceText の話者番号)
        public enum Talker
        {
            /// <summary>
            /// The only talker defined; the enum value itself is the number that is passed on.
            /// </summary>
            RISA = 0,
        }

        //! ユーザー辞書
        public static string DictionaryFile = Path.Combine(ProgramBase._AppDataPath, "UserDic.csv");

        //! 保存した文章(VoiceCreateSentence)
        public static string SentenceFile = Path.Combine(ProgramBase._AppDataPath, "VoiceCreateSentence.xml");

        //! 音声ファイルヘッダの製品名
        public const int PRODACT_NAME = (int)CWaveHeader.ProdactName.TALVAZA;

        //! 音声ファイルヘッダのチャンネル種別
        public const int CHANNEL_TYPE = (int)CWaveHeader.ChannelType.MONO;
    }
}
