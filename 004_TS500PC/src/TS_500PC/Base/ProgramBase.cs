/*
 * Holds shared application state and the data, database, registration and log paths, all built
 * under the user's application-data folder. WriteTextLog appends one comma-separated line per call
 * and reports success as a bool rather than throwing.
 */
using System;
using System.IO;

namespace TS_500PC.Base
{
    /// <summary>
    /// アプリケーション共通の状態とパス、テキストログ
    /// </summary>
    public static class ProgramBase
    {
        public static stLocalData _stLocalData;

        //! アプリケーションデータのフォルダ
        public static string _AppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FENTEBEX", "AT-D39SIIIPC");

        //! 設定データベース
        public static string _DataBaseFilePath = Path.Combine(_AppDataPath, "at-d39s.db");

        //! Regist.dat のフォルダ
        public static string _RegPath = Path.Combine(_AppDataPath, "Reg");

        //! テキストログ
        public static string _LogFilePath = Path.Combine(_AppDataPath, "Log", "SoundApp.log");

        /// <summary>
        /// テキストログに1行追記する
        /// </summary>
        public static bool WriteTextLog(LogType type, int code, int disp, string message)
        {
            try
            {
                // Creates the Log folder if needed, so the first write works on a new install.
                Directory.CreateDirectory(Path.GetDirectoryName(_LogFilePath));
                // Columns are the timestamp, type, code, disp and message. Line breaks in the
                // message are replaced with spaces so each entry stays on one line.
                File.AppendAllText(_LogFilePath, string.Format("{0:yyyy/MM/dd HH:mm:ss},{1},{2},{3},{4}{5}",
                    DateTime.Now, type, code, disp, message.Replace("\n", " "), Environment.NewLine));
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a null message, returns false instead of throwing.
                return false;
            }
        }
    }
}
