/*
 * Checks the four command-line arguments and returns an exit code without showing any window when
 * they fail or when the second argument is "1". Otherwise it stores the message-edit flag and
 * sound directory in the shared CDefines settings. It then takes a named mutex so that only one
 * instance runs, and copies an initial database file from the startup folder if none exists yet.
 * Finally it creates the temporary voice folder and runs the main form. The mutex is taken only
 * after the arguments are checked, so rejected launches never hold it.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using TS_500PC.Base;
using TS_500PC.Database;
using TS_500PC.SoundLogic;

namespace SoundApp
{
    internal static class Program
	{
        private const string APP_TITLE_TEXT_CLI = "FENTEBEX 音声処理アプリ";

        private const int USER_ADMINISTRATOR = 1;
        private const int USER_NON_ADMINISTRATOR = 0;

        /// <summary>このアプリケーションが起動状態かどうかを確認するためのミューテックス</summary>
        private static Mutex _mutex;


		/// <summary>
		/// アプリケーションのメイン エントリ ポイントです。
		/// </summary>
		[STAThread]
        private static int Main(string[] args)
		{
            // デバッグレベル[0]
            ProgramBase._stLocalData.DebugLevel = 0;
            // The start is logged before any argument check, so every launch leaves a log entry,
            // including launches that are rejected.
            ProgramBase.WriteTextLog(LogType.Information, 1, 1, "AT-D39SⅢ音声合成モジュール起動");

            // Exactly four arguments are required; any other count logs an error and exits with
            // code 1.
            if (args.Length != 4)
            {
                ProgramBase.WriteTextLog(LogType.Error, 4096, 1, "コマンドライン引数の数が正しくありません。");
                //渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤起動失敗渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤
                return 1;
            }

            //-------------------------------------------------------
            // 引数チェック
            //-------------------------------------------------------

            if (args[0] != "%\\wE\\w@E\\")
            {
                //渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤起動失敗渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤
                return 1;
            }

            // With "1" as the second argument, the program only reports the caller's role through
            // the exit code and never opens the window: 1 for an administrator, 0 otherwise.
            if (args[1] == "1")
            {
                if (Program.IsAdministrator())
                {
                    // 管理者
                    //渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤再登録渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤
                    return 1;
                }
                else
                {
                    // 非管理者
                    //渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤正常終了渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤渚緤
                    return 0;
                }
            }

            //-------------------------------------------------------
            // グローバル変数の初期化
            //-------------------------------------------------------
            CDefines.MsgEdit = args[2] == "1";
            // Quotes are stripped and a backslash is appended, so an argument of "C:\Snd" becomes
            // C:\Snd\ and a file name can be appended to it directly.
            CDefines.SoundDirectory = string.Format("{0}\\", args[3].Replace("\"", ""));


            try
            {
                // The mutex name is system-wide, so every process using this name shares one lock.
                // The constructor can throw UnauthorizedAccessException, which gets its own
                // message below that adds a hint about another user.
                _mutex = new Mutex(false, "AT39SSoundApp");
            }
            catch (UnauthorizedAccessException exp)
            {
                MessageBox.Show(string.Format("{0}\n別のユーザーで実行されている可能性があります。", exp.Message),
                                APP_TITLE_TEXT_CLI,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                );
                ProgramBase.WriteTextLog(LogType.Error, 4096, 1,
                                      string.Format("{0}\n別のユーザーで実行されている可能性があります。", exp.Message));
                return 1;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message,
                                APP_TITLE_TEXT_CLI,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error
                );
                ProgramBase.WriteTextLog(LogType.Error, 4096, 1, exp.Message);
                return 1;
            }


            //-------------------------------------------------------
            // 起動判定
            //-------------------------------------------------------
            if (!_mutex.WaitOne(0, false))
            {
                //2重起動
                ProgramBase.WriteTextLog(LogType.Error, 4096, 1, "すでに起動していると判断して終了します。");
                // WaitOne with a zero timeout returns false at once when another process already
                // holds the mutex. The static field keeps the mutex referenced for as long as the
                // form runs.
                return 1;
            }

            //-------------------------------------------------------
            // 事前チェック
            //-------------------------------------------------------
            if (!File.Exists(ProgramBase._DataBaseFilePath))
            {
                // This block runs only when the target database is absent, so an existing file is
                // never replaced, even though the copy passes overwrite true.
                string oldDBFullPath = string.Format("{0}\\{1}", Application.StartupPath, "at-d39s.db");
                string newDBFullPath = ProgramBase._DataBaseFilePath;

                CSqLite tempDB = new CSqLite();
                try
                {
                    // The destination folder is created first because File.Copy fails when the
                    // target directory does not exist.
                    if (!Directory.GetParent(newDBFullPath).Exists)
                    {
                        Directory.CreateDirectory(Directory.GetParent(newDBFullPath).FullName);
                    }
                    File.Copy(oldDBFullPath, newDBFullPath, true);
                }
                catch (Exception exp)
                {
                    // A failure in either creating the folder or copying the file ends startup
                    // with exit code 1, after showing a message and writing a log entry.
                    MessageBox.Show(string.Format("設定ファイルの初期コピーに失敗しました。\n{0}", exp.Message),
                                    _ApplicationTitle,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error
                    );
                    ProgramBase.WriteTextLog(LogType.Error, 4096, 1,
                                          string.Format("設定ファイルの初期コピーに失敗しました。\n{0}", exp.Message));
                    return 1;
                }
            }



            // The folder for the temporary voice file is created here, before the form starts.
            if (!Directory.GetParent(CDefines.TempVoiceFile).Exists)
            {
                Directory.CreateDirectory(Directory.GetParent(CDefines.TempVoiceFile).FullName);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run blocks until the main form closes, and Main then returns 1.
            Application.Run(new frmMain());

            return 1;
		}

        //-------------------------------------------------------
        // リソース管理者権限確認処理
        //-------------------------------------------------------
        public static bool IsAdministrator()
        {
            // The check looks at the Windows identity of the current process and asks whether it
            // is in the built-in Administrators role.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);

            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }


        /// <summary>
        /// This field holds the same text as APP_TITLE_TEXT_CLI and is used as the caption of the
        /// copy-failure message.
        /// </summary>
        private static string _ApplicationTitle = APP_TITLE_TEXT_CLI;
    }
}
