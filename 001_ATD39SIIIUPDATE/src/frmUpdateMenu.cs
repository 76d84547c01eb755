/*
 * Runs a one-shot updater form that replaces an installed program's files with copies bundled
 * beside this executable. On load it checks that the bundled executable and one driver installer
 * exist, then reads the OS version. Clicking the update button compares file versions, overwrites
 * five files in the Program Files install folder and rewrites DisplayVersion in the matching
 * Uninstall registry entry. Only if that registry write succeeds does it run a driver installer
 * chosen by OS bitness and version. Path fields are built once at construction, and _OsVer, set in
 * the Load handler, is what DriverInstall later reads to pick its installer.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.Windows.Forms;
using Microsoft.Win32;

namespace AT_D39SIII_UPDATE
{
    public partial class frmUpdateMenu : Form
    {
        /// <summary>
        /// CORPORATE_NAME and UPDATE_PRODUCT_NAME form the install folder under Program Files;
        /// UPDATE_PRODUCT_NAME_APP names the folder under the user's application data, and
        /// UPDATE_PRODUCT_NAME also fills the placeholder in MESSAGE_NO_INSTALL.
        /// </summary>
        private const string CORPORATE_NAME = "FENTEBEX";
        /// <summary>
        /// PRODUCT_NAME is both the window title set in InitializeComponent and the caption of
        /// every message box shown here.
        /// </summary>
        private const string PRODUCT_NAME = "AT-D39SⅢデータ入力ソフト アップデータ";
        private const string UPDATE_PRODUCT_NAME = "AT-D39SIII";
        private const string UPDATE_PRODUCT_NAME_APP = "AT-D39SIIIPC";

        // リリース時対象ファイル名
        private const string APPLICATION_NAME = "AT-D39SIIIPC.exe";
        /// <summary>
        /// Each file name is joined both to the App folder beside this program (source) and to the
        /// install folder (destination), so every source and its target share the same name.
        /// </summary>
        private const string SOUND_APP_NAME = "SoundApp.exe";
        private const string TORRIFEN_DLL_NAME = "torrifen.dll";
        private const string SOUND_DLL_NAME = "Sound.dll";
        private const string MASTER_DB_NAME = "Master.dat";
        private const string HELPFILE_NAME = "Help.pdf";

        // 公開時Folder名
        private const string WORK_REG_FOLDER = @"Reg";
        private const string APPLICATION_FOLDER = @"App";
        private const string APPLICATION_NTT_FOLDER = @"Application";
        private const string HELP_FOLDER = @"Help";

        // ドライバ格納先
        private const string CWA_DRIVER_NAME_WIN781X32 = @"drivers\win8.1\x86\dp_x86.exe";
        private const string CWA_DRIVER_NAME_WIN781X64 = @"drivers\win8.1\amd64\dp_amd64.exe";
        private const string CWA_DRIVER_NAME_WIN10X32 = @"drivers\win10\x86\dp_x86.exe";
        private const string CWA_DRIVER_NAME_WIN10X64 = @"drivers\win10\amd64\dp_amd64.exe";

        /// <summary>
        /// Return codes of CheckAppVer: CODE_SUCCESS for equal file versions, CODE_VERSION for
        /// differing ones, CODE_NO_INSTALL when the installed executable is absent.
        /// </summary>
        public const int CODE_SUCCESS = 0;
        public const int CODE_VERSION = 1;
        public const int CODE_NO_INSTALL = 2;
        public const int CODE_ERROR = -1;

        // 検索レジストリ情報
        private const string REGIST_SEARCH_BASE_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string REGIST_SEARCH_DISPLAY_NAME = "DisplayName";
        private const string REGIST_SEARCH_DISPLAY_VERSION = "DisplayVersion";
        private const string REGIST_TARGET_APP_NAME = "AT-D39SⅢﾃﾞｰﾀ入力ｿﾌﾄ";
        /// <summary>
        /// Written as-is into DisplayVersion; it is a fixed string and is not derived from the
        /// version info of the bundled executable.
        /// </summary>
        private const string REGIST_UPDATE_VERSION = "3.03";

        public const string MESSAGE_UPDATE_SUCCESS = "AT-D39SⅢﾃﾞｰﾀ入力ｿﾌﾄのアップデートを完了しました。";
        public const string MESSAGE_NO_UPDATE_APP_ERROR = "アップデート用アプリケーションが見つかりませんでした。";
        /// <summary>
        /// This message and MESSAGE_ERROR contain a {0} placeholder that is filled through
        /// string.Format, with the product name and the exception message respectively.
        /// </summary>
        public const string MESSAGE_NO_INSTALL = "{0}がインストールされていません。";
        public const string MESSAGE_NEW_APP = "同じバージョンがインストールされています。";
        public const string MESSAGE_DRIVER_UPDATE_ERROR = "ドライバの更新に失敗しました。";
        public const string MESSAGE_REGIST_UPDATE_ERROR = "レジストリの更新に失敗しました。";
        public const string MESSAGE_ERROR = "アップデートに失敗しました。（{0}）";

        // OSバージョン
        private OsVer _OsVer = OsVer.Unknown;

        // 現在インストール済みのフォルダを取得
        private string _InstallPath = string.Format(@"{0}\{1}\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), CORPORATE_NAME, UPDATE_PRODUCT_NAME);
        private string _InstallMasterDatPath = string.Format(@"{0}\{1}\{2}", System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), CORPORATE_NAME, UPDATE_PRODUCT_NAME);
        /// <summary>
        /// Per-user path, e.g. "&lt;ApplicationData&gt;\&lt;corporate&gt;\&lt;product app&gt;\Reg".
        /// </summary>
        private string _InstallWorkMasterDatPath = string.Format(@"{0}\{1}\{2}\{3}", System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), CORPORATE_NAME, UPDATE_PRODUCT_NAME_APP, WORK_REG_FOLDER);

        // アップデートファイルのフォルダを取得
        private string _UpdateApp = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, APPLICATION_NAME);
        private string _UpdateSoundApp = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, SOUND_APP_NAME);
        private string _UpdateTorrifenDll = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, TORRIFEN_DLL_NAME);
        private string _UpdateSoundDll = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, SOUND_DLL_NAME);
        private string _UpdateMasterDat = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, MASTER_DB_NAME);

        private string _InstallHelpPath = string.Format(@"{0}\{1}\{2}\{3}", System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), CORPORATE_NAME, UPDATE_PRODUCT_NAME, HELP_FOLDER);
        /// <summary>
        /// The help file source sits one level deeper, in App\Help, and is copied into the Help
        /// subfolder of the install path.
        /// </summary>
        private string _UpdateHelp = string.Format(@"{0}\{1}\{2}\{3}", Application.StartupPath, APPLICATION_FOLDER, HELP_FOLDER, HELPFILE_NAME);

        /// <summary>
        /// The driver constants already carry their subfolders, giving e.g.
        /// "&lt;startup&gt;\App\drivers\win10\amd64\dp_amd64.exe".
        /// </summary>
        private string _UpdateDriverWin781x32 = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_NAME_WIN781X32);
        private string _UpdateDriverWin781x64 = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_NAME_WIN781X64);
        private string _UpdateDriverWin10x32 = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_NAME_WIN10X32);
        private string _UpdateDriverWin10x64 = string.Format(@"{0}\{1}\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_NAME_WIN10X64);

        public frmUpdateMenu()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Checks that the bundled executable exists, then checks the win8.1 driver installer
        /// matching the OS bitness; if either is missing the form shows an error and closes.
        /// GetOsVersion runs only after both checks pass.
        /// </summary>
        private void frmUpdateMenu_Load(object sender, EventArgs e)
        {
            if (!Microsoft.VisualBasic.FileIO.FileSystem.FileExists(_UpdateApp))
            {
                MessageBox.Show(this, MESSAGE_NO_UPDATE_APP_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning right after Close keeps the remaining checks and the WMI query from
                // running for a form that is closing.
                this.Close();
                return;
            }

            // OS別ドライバの有無をチェック
            if (System.Environment.Is64BitOperatingSystem)
            {
                if (!Microsoft.VisualBasic.FileIO.FileSystem.FileExists(_UpdateDriverWin781x64))
                {
                    MessageBox.Show(this, MESSAGE_NO_UPDATE_APP_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    this.Close();
                    return;
                }
            }
            else
            {
                if (!Microsoft.VisualBasic.FileIO.FileSystem.FileExists(_UpdateDriverWin781x32))
                {
                    MessageBox.Show(this, MESSAGE_NO_UPDATE_APP_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error); 
                    this.Close();
                    return;
                }
            }

            // OSのチェック
            _OsVer = GetOsVersion();
        }

        /// <summary>
        /// Builds the destination paths, asks CheckAppVer whether to proceed, and if so copies the
        /// files, updates the registry and then installs the driver, each later step running only
        /// after the earlier one succeeded. An exception thrown while copying skips the remaining
        /// copies, the registry and the driver, and ends in the catch below.
        /// </summary>
        private void btnUp_Click(object sender, EventArgs e)
        {
            int result = 0;
            string installApp = string.Format(@"{0}\{1}", _InstallPath, APPLICATION_NAME);
            string installSoundApp = string.Format(@"{0}\{1}", _InstallPath, SOUND_APP_NAME);
            string installTorrifenDll = string.Format(@"{0}\{1}", _InstallPath, TORRIFEN_DLL_NAME);
            string installSoundDll = string.Format(@"{0}\{1}", _InstallPath, SOUND_DLL_NAME);
            string installMasterDat = string.Format(@"{0}\{1}", _InstallMasterDatPath, MASTER_DB_NAME);

            string installWorkMasterDat = string.Format(@"{0}\{1}", _InstallWorkMasterDatPath, MASTER_DB_NAME);
            string installHelp = string.Format(@"{0}\{1}", _InstallHelpPath, HELPFILE_NAME);

            try
            {
                // インストールされているソフトと今回アップデートの実行ファイルのバージョンチェック
                result = CheckAppVer(_UpdateApp, installApp);
                // Equal versions (CODE_SUCCESS) also proceed, so the same version is copied over
                // again; only CODE_NO_INSTALL stops the update with a message.
                if (result == CODE_SUCCESS || result == CODE_VERSION)
                {
                    // CheckAppVer has already tested this path; if the file is gone by now nothing
                    // is copied and no message is shown.
                    if (Microsoft.VisualBasic.FileIO.FileSystem.FileExists(installApp))
                    {
                        // The third argument true overwrites existing files; copies run in this
                        // order, so a failure partway leaves earlier files replaced and later ones
                        // untouched.
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(_UpdateApp, installApp, true);
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(_UpdateSoundApp, installSoundApp, true);
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(_UpdateTorrifenDll, installTorrifenDll, true);
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(_UpdateSoundDll, installSoundDll, true);
                        Microsoft.VisualBasic.FileIO.FileSystem.CopyFile(_UpdateHelp, installHelp, true);

                        // レジストリのバージョン記載を変更
                        if (ChangeRegVer())
                        {
                            // Runs only after the registry was updated. A driver that could not be
                            // installed is reported instead of the success message.
                            if (DriverInstall())
                            {
                                System.Windows.Forms.MessageBox.Show(this, MESSAGE_UPDATE_SUCCESS, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show(this, MESSAGE_DRIVER_UPDATE_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show(this, MESSAGE_REGIST_UPDATE_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                }
                else if (result == CODE_NO_INSTALL)
                {
                    // ソフトが導入されていません。
                    System.Windows.Forms.MessageBox.Show(this, string.Format(MESSAGE_NO_INSTALL, UPDATE_PRODUCT_NAME), PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (System.Exception ex)
            {
                // ChangeRegVer and DriverInstall catch their own exceptions and report through
                // their bool results, so this handler mostly sees failures from the version check
                // and the file copies.
                System.Windows.Forms.MessageBox.Show(this, string.Format(MESSAGE_ERROR, ex.Message), PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The finally block runs after every outcome, success or error alike, turning the
                // form into a finish screen: the instruction labels are hidden and the update
                // button disappears, so the update cannot be started twice.
                lblDescription1.Visible = false;
                label2.Visible = false;
                label3.Visible = false;
                label4.Visible = false;

                label1.Text = "    終了するには「終了」をクリックしてください。";
                this.lblTitle2.Text = "アップデートの終了";

                this.btnUp.Visible = false;
                this.btnCancel.Text = "終了";
                
            }
        }

        /// <summary>
        /// Closing is the only action of this button, both before the update and after it has been
        /// relabelled as the finish button.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// アプリケーションのバージョンチェック
        /// </summary>
        /// <param name="UpdateApp">アップデートするアプリケーションのパス</param>
        /// <param name="CheckApp">インストールされているアプリケーションのパス</param>
        /// <returns>チェック結果</returns>
        private int CheckAppVer(string UpdateApp, string CheckApp)
        {
            int result = CODE_SUCCESS;

            if (Microsoft.VisualBasic.FileIO.FileSystem.FileExists(UpdateApp))
            {
                System.Diagnostics.FileVersionInfo NewAppInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(UpdateApp);
                // パスにアプリケーションがインストールされているかチェック
                if (Microsoft.VisualBasic.FileIO.FileSystem.FileExists(CheckApp))
                {
                    // インストール実行ファイルのバージョンチェック
                    System.Diagnostics.FileVersionInfo CurrentAppInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(CheckApp);
                    if (NewAppInfo.FileVersion != CurrentAppInfo.FileVersion)
                    {
                        result = CODE_VERSION;
                    }
                }
                else
                {
                    // アプリケーション未導入
                    result = CODE_NO_INSTALL;
                }
            }

            return result;
        }

        /// <summary>
        /// OS別ドライバのインストール
        /// </summary>
        /// <returns></returns>
        private bool DriverInstall()
        {
            bool result = true;

            string installer = string.Empty;

            try
            {
                if (System.Environment.Is64BitOperatingSystem)
                {
                    if (_OsVer == OsVer.Win10)
                    {
                        installer = _UpdateDriverWin10x64;
                    }
                    else
                    {
                        installer = _UpdateDriverWin781x64;
                    }
                }
                else
                {
                    if (_OsVer == OsVer.Win10)
                    {
                        installer = _UpdateDriverWin10x32;
                    }
                    else
                    {
                        installer = _UpdateDriverWin781x32;
                    }
                }

                // WaitForExit blocks the UI thread, so the form does not respond until the
                // installer process ends.
                using (Process p = System.Diagnostics.Process.Start(installer))
                {
                    p.WaitForExit();
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// インストールされているソフトのバージョン情報をレジストリに記載
        /// </summary>
        /// <returns></returns>
        private bool ChangeRegVer()
        {
            bool result = false;

            try
            {
                using (RegistryKey localMachine = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
                {
                    using (RegistryKey uninstall = localMachine.OpenSubKey(REGIST_SEARCH_BASE_PATH, true))
                    {
                        foreach (string key in uninstall.GetSubKeyNames())
                        {
                            // Each subkey is reopened by its full path with write access; the null
                            // check skips any subkey that can no longer be opened.
                            using (var searchKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(string.Format(@"{0}\{1}", REGIST_SEARCH_BASE_PATH, key), true))
                            {
                                if (null != searchKey)
                                {
                                    // AT-D39SⅢデータ入力ソフト = @"AT-D39SⅢﾃﾞｰﾀ入力ｿﾌﾄ" :Unicode
                                    // 半角カタカナが混ざってた!
                                    if ((string)searchKey.GetValue(REGIST_SEARCH_DISPLAY_NAME, null) == REGIST_TARGET_APP_NAME)
                                    {
                                        searchKey.SetValue(REGIST_SEARCH_DISPLAY_VERSION, REGIST_UPDATE_VERSION, Microsoft.Win32.RegistryValueKind.String);
                                        result = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Only Win10 is compared against elsewhere; every other value, Unknown included, leads to
        /// the win8.1 driver installers.
        /// </summary>
        public enum OsVer
        {
            Unknown = 0,
            Win7,
            Win8,
            Win81,
            Win10
        }

        /// <summary>
        /// WMI(Windows Management Instrumentation)からOSバージョンを取得
        /// </summary>
        /// <returns>OSVersion</returns>
        private OsVer GetOsVersion()
        {
            OsVer osVer = OsVer.Unknown;

            string[] splitos = new string[0];
            using (ManagementClass results = new ManagementClass("Win32_OperatingSystem"))
            {
                using (ManagementObjectCollection instances = results.GetInstances())
                {
                    foreach (ManagementBaseObject wmiInstance in instances)
                    {
                        splitos = ((ManagementObject)wmiInstance)["Version"].ToString().Split(new char[]
                        {
                            '.'
                        });

                    }
                }
            }

            // Example: "10.0.19045" splits into "10", "0", "19045", fails this test and matches
            // the Win10 branch below; "6.3.9600" gives Win81.
            if (splitos[0] == "6")
            {
                if (splitos[1] == "1")
                {
                    osVer = OsVer.Win7;
                }
                else if (splitos[1] == "2")
                {
                    osVer = OsVer.Win8;
                }
                else if (splitos[1] == "3")
                {
                    osVer = OsVer.Win81;
                }
            }
            else if (splitos[0] == "10" && splitos[1] == "0")
            {
                osVer = OsVer.Win10;
            }

            return osVer;
        }
    }
}
