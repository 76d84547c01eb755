/*
 * Updates an installed application from the files that ship beside this updater. When the form
 * loads, it checks that the new main executable and all four driver installers exist, then detects
 * the Windows version through WMI. Clicking the update button runs the steps in a fixed order.
 * First it searches the uninstall registry keys for the target, which also records its install
 * folder. Then it runs the driver installer for this OS and bitness and copies the driver files.
 * Next it overwrites the executables, libraries and data file in that folder, and last it writes
 * the new version string back into the registry.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using FileIO = Microsoft.VisualBasic.FileIO;
using Microsoft.Win32;

namespace IVR_2430II_UPDATE
{
    public partial class frmUpdateMenu : Form
    {
        #region *** Define (Public) ***
        private const string CORPORATE_NAME = "FENTEBEX";

        // アップデータタイトルバー用アプリケーション名称定義
        private const string PRODUCT_NAME = "IVR-2430II データ入力ソフト アップデータ";

        // 更新対象となるオリジナルアプリ名称定義
        private const string UPDATE_PRODUCT_NAME = "IVR-2430II";

        // 更新対象となるオリジナルアプリ・DLL名称定義
        private const string APPLICATION_NAME = "IVR-2430IIPC.exe";
        /// <summary>
        /// These files are copied from the App folder into the install folder under the same names,
        /// next to the main executable.
        /// </summary>
        private const string SOUND_APP_NAME = "SoundApp.exe";
        private const string SYUKEI_APP_NAME = "IVR-2430IIAuto.exe";
        private const string CWA_DLL_NAME = "CWAC2430II.DLL";
        private const string SOUND_DLL_NAME = "Sound.dll";
        private const string TORRIFEN_DLL_NAME = "torrifen.dll";
        private const string REGIST_DB_NAME = "Regist.dat";

        // ドライバインストール
        private const string CWA_DRIVER_CAT_X32_NAME = "itflib.cat";
        /// <summary>
        /// Names the driver files get inside the install folder's drivers subfolder; the X64 set is
        /// used on a 64-bit OS and the X32 set otherwise.
        /// </summary>
        private const string CWA_DRIVER_INF_X32_NAME = "itflib.inf";
        private const string CWA_DRIVER_SYS_X32_NAME = "itflib.sys";
        private const string CWA_DRIVER_CAT_X64_NAME = "itflib64.cat";
        private const string CWA_DRIVER_INF_X64_NAME = "itflib64.inf";
        private const string CWA_DRIVER_SYS_X64_NAME = "itflib64.sys";

        // フォルダ名称定義
        private const string APPLICATION_FOLDER = "App";
        private const string CWA_DRIVER_FOLDER = "drivers";

        // ファイルパス
        private const string CWA_DRIVER_EXE_WIN781X32 = "drivers\\win8.1\\x86\\dp_x86.exe";
        /// <summary>
        /// Paths relative to the App folder. DriverInstall picks the win10 set only when the OS was
        /// detected as Win10; every other result, Unknown included, uses the win8.1 set.
        /// </summary>
        private const string CWA_DRIVER_CAT_WIN781X32 = "drivers\\win8.1\\x86\\itflib.cat";
        private const string CWA_DRIVER_INF_WIN781X32 = "drivers\\win8.1\\x86\\itflib.inf";
        private const string CWA_DRIVER_SYS_WIN781X32 = "drivers\\win8.1\\x86\\itflib.sys";
        private const string CWA_DRIVER_EXE_WIN781X64 = "drivers\\win8.1\\amd64\\dp_amd64.exe";
        private const string CWA_DRIVER_CAT_WIN781X64 = "drivers\\win8.1\\amd64\\itflib64.cat";
        private const string CWA_DRIVER_INF_WIN781X64 = "drivers\\win8.1\\amd64\\itflib64.inf";
        private const string CWA_DRIVER_SYS_WIN781X64 = "drivers\\win8.1\\amd64\\itflib64.sys";
        private const string CWA_DRIVER_EXE_WIN10X32 = "drivers\\win10\\x86\\dp_x86.exe";
        private const string CWA_DRIVER_CAT_WIN10X32 = "drivers\\win10\\x86\\itflib.cat";
        private const string CWA_DRIVER_INF_WIN10X32 = "drivers\\win10\\x86\\itflib.inf";
        private const string CWA_DRIVER_SYS_WIN10X32 = "drivers\\win10\\x86\\itflib.sys";
        private const string CWA_DRIVER_EXE_WIN10X64 = "drivers\\win10\\amd64\\dp_amd64.exe";
        private const string CWA_DRIVER_CAT_WIN10X64 = "drivers\\win10\\amd64\\itflib64.cat";
        private const string CWA_DRIVER_INF_WIN10X64 = "drivers\\win10\\amd64\\itflib64.inf";
        private const string CWA_DRIVER_SYS_WIN10X64 = "drivers\\win10\\amd64\\itflib64.sys";

        // 終了コード
        public const int CODE_SUCCESS = 0;
        /// <summary>
        /// Results returned by CheckAppVer: 0 when the versions match or the update file is absent,
        /// 1 when the file versions differ, 2 when the file to check does not exist.
        /// </summary>
        public const int CODE_VERSION = 1;
        public const int CODE_NO_INSTALL = 2;
        public const int CODE_ERROR = -1;

        #endregion


        #region *** Define (Private) ***
        // レジストリ検索条件
        private const string REGIST_SEARCH_BASE_PATH = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall";
        /// <summary>
        /// Value names read under each uninstall subkey. InstallLocation is used as a prefix with
        /// no separator added, so it has to end with a backslash.
        /// </summary>
        private const string REGIST_SEARCH_DISPLAY_NAME = "DisplayName";
        private const string REGIST_SEARCH_DISPLAY_VERSION = "DisplayVersion";
        private const string REGIST_SEARCH_INSTALLLOCATION = "InstallLocation";

        // レジストリ検索対象
        private const string REGIST_TARGET_APP_NAME = "IVR-2430II データ入力ソフト";

        // レジストリ登録用署名
        private string REGIST_UPDATE_VERSION = string.Empty;

        #endregion


        #region *** Define (Other) ***
        /// <summary>
        /// Mode argument for RWRegVer. Both modes search the same way, and only REG_WRITE stores
        /// the new DisplayVersion.
        /// </summary>
        public const int REG_READ = 0;
        public const int REG_WRITE = 1;
        #endregion


        #region *** MESSAGE ***
        public const string MESSAGE_UPDATE_SUCCESS = "IVR-2430II データ入力ソフトのアップデートを完了しました。";
        public const string MESSAGE_NO_UPDATE_APP_ERROR = "アップデート用アプリケーションが見つかりませんでした。";
        public const string MESSAGE_NO_INSTALL = "IVR-2430II データ入力ソフトがインストールされていません。";
        public const string MESSAGE_NEW_APP = "同じバージョンがインストールされています。";
        public const string MESSAGE_REGIST_UPDATE_ERROR = "レジストリの更新に失敗しました。";
        public const string MESSAGE_DRIVER_UPDATE_ERROR = "ドライバの更新に失敗しました。";
        /// <summary>
        /// The {0} placeholder receives the exception message caught in btnUp_Click.
        /// </summary>
        public const string MESSAGE_ERROR = "アップデートに失敗しました。（{0}）";
        #endregion




        #region *** Private 変数定義 ***
        // 実行OS
        private OsVer _OsVer = OsVer.Unknown;

        // アップデートによってインストールされたアプリケーションパス
        private string _InstallPath;

        // アップデートアプリケーションパス
        private string _UpdateApp = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, APPLICATION_NAME);
        /// <summary>
        /// Each source path is StartupPath\App\name; with a StartupPath of C:\Upd, this one is
        /// C:\Upd\App\SoundApp.exe.
        /// </summary>
        private string _UpdateSoundApp = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, SOUND_APP_NAME);
        private string _UpdateSyukeiApp = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, SYUKEI_APP_NAME);

        // アップデートライブラリパス
        private string _UpdateCwaDll = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DLL_NAME);
        private string _UpdateSoundDll = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, SOUND_DLL_NAME);
        private string _UpdateTorrifenDll = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, TORRIFEN_DLL_NAME);
        private string _UpdateRegistDB = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, REGIST_DB_NAME);

        // アップデートドライバインストールパス
        private string _UpdateDriver_Exe_Win781x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_EXE_WIN781X32);
        /// <summary>
        /// One EXE/CAT/INF/SYS group of these is chosen in DriverInstall. Load checks only that the
        /// four EXE paths exist.
        /// </summary>
        private string _UpdateDriver_Cat_Win781x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_CAT_WIN781X32);
        private string _UpdateDriver_Inf_Win781x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_INF_WIN781X32);
        private string _UpdateDriver_Sys_Win781x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_SYS_WIN781X32);
        private string _UpdateDriver_Exe_Win781x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_EXE_WIN781X64);
        private string _UpdateDriver_Cat_Win781x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_CAT_WIN781X64);
        private string _UpdateDriver_Inf_Win781x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_INF_WIN781X64);
        private string _UpdateDriver_Sys_Win781x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_SYS_WIN781X64);
        private string _UpdateDriver_Exe_Win10x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_EXE_WIN10X32);
        private string _UpdateDriver_Cat_Win10x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_CAT_WIN10X32);
        private string _UpdateDriver_Inf_Win10x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_INF_WIN10X32);
        private string _UpdateDriver_Sys_Win10x32 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_SYS_WIN10X32);
        private string _UpdateDriver_Exe_Win10x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_EXE_WIN10X64);
        private string _UpdateDriver_Cat_Win10x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_CAT_WIN10X64);
        private string _UpdateDriver_Inf_Win10x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_INF_WIN10X64);
        private string _UpdateDriver_Sys_Win10x64 = String.Format("{0}\\{1}\\{2}", Application.StartupPath, APPLICATION_FOLDER, CWA_DRIVER_SYS_WIN10X64);
        #endregion


        /// <summary>
        /// 画面の初期表示
        /// </summary>
        public frmUpdateMenu()
        {
            // The controls have to exist before lblDescVersion is given its text below.
            InitializeComponent();
            Version ver = Assembly.GetExecutingAssembly().GetName().Version;
            REGIST_UPDATE_VERSION = string.Format("{0}.{1}{2}", ver.Major, ver.Minor, ver.Build);
            lblDescVersion.Text = string.Format(UPDATE_PRODUCT_NAME + " データ入力ソフトをVer.{0}へアップデートします。", REGIST_UPDATE_VERSION);
        }

        /// <summary>
        /// 画面初期化処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmUpdateMenu_Load(object sender, EventArgs e)
        {
            // アップデートインストールするエグゼが無ければメッセージ出して終了
            if (!FileIO.FileSystem.FileExists(_UpdateApp))
            {
                // Closing from Load ends the form before the user can press update.
                MessageBox.Show(this, MESSAGE_NO_UPDATE_APP_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            // ドライバインストールするエグゼが無ければメッセージ出して終了
            if (!FileIO.FileSystem.FileExists(_UpdateDriver_Exe_Win10x64) || !FileIO.FileSystem.FileExists(_UpdateDriver_Exe_Win10x32) || !FileIO.FileSystem.FileExists(_UpdateDriver_Exe_Win781x64) || !FileIO.FileSystem.FileExists(_UpdateDriver_Exe_Win781x32))
            {
                // All four installers must be present whatever the OS is, because the check
                // happens before the OS version is known.
                MessageBox.Show(this, MESSAGE_NO_UPDATE_APP_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.Close();
                return;
            }

            // Reached only when both file checks pass. DriverInstall relies on this value to
            // choose the win10 or win8.1 package.
            _OsVer = GetOsVersion();
        }

        /// <summary>
        /// 更新ボタンを押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUp_Click(object sender, EventArgs e)
        {
            // Stays NOREG if the read below throws before it is assigned.
            RegRet ret = RegRet.NOREG;

            try
            {
                // A read that finds an older version also sets _InstallPath. The driver copy and
                // the file copies below both build their targets from it, so this call must come
                // first.
                ret = RWRegVer(REG_READ);

                // RWRegVer returns NG_ALREADY when the matching key already holds this updater's
                // version string.
                if (ret == RegRet.NG_ALREADY)
                {
                    MessageBox.Show(this, MESSAGE_NEW_APP, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                else if (ret == RegRet.NOREG)
                {
                    // NOREG also covers any exception raised while the registry was being
                    // searched.
                    MessageBox.Show(this, MESSAGE_NO_INSTALL, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // ドライバインストール。失敗したらアプリケーションとレジストリは更新しない
                if (!DriverInstall())
                {
                    // Returning here leaves the application files and the registry version as they
                    // were.
                    MessageBox.Show(this, MESSAGE_DRIVER_UPDATE_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                string UpdatePath;

                // 更新対象インストールパスにアプリケーションと各ライブラリをコピー
                UpdatePath = String.Format("{0}{1}", _InstallPath, APPLICATION_NAME);
                // The target path is InstallLocation with the file name appended, so C:\Tool\ plus
                // the name gives a file inside C:\Tool. Each copy overwrites an existing file.
                FileIO.FileSystem.CopyFile(_UpdateApp, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}", _InstallPath, SOUND_APP_NAME);
                FileIO.FileSystem.CopyFile(_UpdateSoundApp, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}", _InstallPath, SYUKEI_APP_NAME);
                FileIO.FileSystem.CopyFile(_UpdateSyukeiApp, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}", _InstallPath, CWA_DLL_NAME);
                FileIO.FileSystem.CopyFile(_UpdateCwaDll, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}", _InstallPath, SOUND_DLL_NAME);
                FileIO.FileSystem.CopyFile(_UpdateSoundDll, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}", _InstallPath, TORRIFEN_DLL_NAME);
                FileIO.FileSystem.CopyFile(_UpdateTorrifenDll, UpdatePath, true);


                // Regist.datはコピーする前に属性を変更
                UpdatePath = String.Format("{0}{1}", _InstallPath, REGIST_DB_NAME);
                FileInfo fi = new FileInfo(UpdatePath);
                // A read-only target is reset to Normal first, so the overwrite that follows is
                // not refused.
                if (fi.Exists && (File.GetAttributes(fi.FullName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    File.SetAttributes(fi.FullName, FileAttributes.Normal);
                }
                // Regist.dat is copied last among the files. It is replaced whether or not the
                // copy in the install folder had been read-only.
                FileIO.FileSystem.CopyFile(_UpdateRegistDB, UpdatePath, true);


                // 成功したらレジストリのバージョンも更新する
                ret = RWRegVer(REG_WRITE);
                // The write pass searches the keys again; the key still holds the old version, so
                // it is updated and OK comes back. If the write fails, the copied files stay in
                // place.
                if (ret == RegRet.OK)
                {
                    MessageBox.Show(this, MESSAGE_UPDATE_SUCCESS, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
                else
                {
                    MessageBox.Show(this, MESSAGE_REGIST_UPDATE_ERROR, PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception ex)
            {
                // An exception from any copy stops the remaining steps, so some files may already
                // have been replaced.
                MessageBox.Show(this, String.Format(MESSAGE_ERROR, ex.Message), PRODUCT_NAME, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // The finally block also runs after the early returns above, so any click on
                // update, whatever its outcome, leaves the form showing the finished state with
                // only the renamed close button.
                lblDescription1.Visible = false;
                lblDescription2.Visible = false;
                lblDescription3.Visible = false;
                lblDescription4.Visible = false;
                lblDescVersion.Text = "    終了するには「終了」をクリックしてください。";
                lblTitle2.Text = "アップデートの終了";
                btnUp.Visible = false;
                btnCancel.Text = "終了";
            }
        }

        /// <summary>
        /// キャンセルボタンを押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Closing the form ends the updater, whether nothing was done or the update has
            // finished.
            this.Close();
        }

        /// <summary>
        /// 更新アプリケーションバージョンチェック
        /// </summary>
        /// <param name="UpdateApp"></param>
        /// <param name="CheckApp"></param>
        /// <returns></returns>
        private int CheckAppVer(string UpdateApp, string CheckApp)
        {
            // Starts at CODE_SUCCESS, so a missing UpdateApp returns success without any
            // comparison being made.
            int ret = CODE_SUCCESS;

            if (FileIO.FileSystem.FileExists(UpdateApp))
            {

                // The FileVersion strings are compared for equality, so any difference, older or
                // newer, gives CODE_VERSION.
                FileVersionInfo UpdateAppInfo = FileVersionInfo.GetVersionInfo(UpdateApp);

                if (FileIO.FileSystem.FileExists(CheckApp))
                {
                    FileVersionInfo CheckAppInfo = FileVersionInfo.GetVersionInfo(CheckApp);

                    // ファイルのバージョンを比較
                    if (UpdateAppInfo.FileVersion != CheckAppInfo.FileVersion)
                    {
                        ret = CODE_VERSION;
                    }
                }
                else
                {
                    ret = CODE_NO_INSTALL;
                }
            }
            return ret;
        }

        /// <summary>
        /// ドライバインストール
        /// </summary>
        /// <returns></returns>
        private bool DriverInstall()
        {
            bool ret = true;

            string DriveExe = string.Empty;
            string UpdatePath = string.Empty;
            string UpdateFilePath = string.Empty;

            string UpdateCat = string.Empty;
            string UpdateInf = string.Empty;
            string UpdateSys = string.Empty;
            string UpdateDriveCat = string.Empty;
            string UpdateDriveInf = string.Empty;
            string UpdateDriveSys = string.Empty;

            try
            {
                // The OS bitness chooses between the amd64 and x86 packages, and _OsVer chooses
                // between the win10 and win8.1 folders.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (_OsVer == OsVer.Win10)
                    {
                        DriveExe = _UpdateDriver_Exe_Win10x64;
                        UpdateCat = _UpdateDriver_Cat_Win10x64;
                        UpdateInf = _UpdateDriver_Inf_Win10x64;
                        UpdateSys = _UpdateDriver_Sys_Win10x64;
                    }
                    else
                    {
                        DriveExe = _UpdateDriver_Exe_Win781x64;
                        UpdateCat = _UpdateDriver_Cat_Win781x64;
                        UpdateInf = _UpdateDriver_Inf_Win781x64;
                        UpdateSys = _UpdateDriver_Sys_Win781x64;
                    }

                    UpdateDriveCat = CWA_DRIVER_CAT_X64_NAME;
                    UpdateDriveInf = CWA_DRIVER_INF_X64_NAME;
                    UpdateDriveSys = CWA_DRIVER_SYS_X64_NAME;
                }
                else
                {
                    if (_OsVer == OsVer.Win10)
                    {
                        DriveExe = _UpdateDriver_Exe_Win10x32;
                        UpdateCat = _UpdateDriver_Cat_Win10x32;
                        UpdateInf = _UpdateDriver_Inf_Win10x32;
                        UpdateSys = _UpdateDriver_Sys_Win10x32;
                    }
                    else
                    {
                        DriveExe = _UpdateDriver_Exe_Win781x32;
                        UpdateCat = _UpdateDriver_Cat_Win781x32;
                        UpdateInf = _UpdateDriver_Inf_Win781x32;
                        UpdateSys = _UpdateDriver_Sys_Win781x32;
                    }

                    UpdateDriveCat = CWA_DRIVER_CAT_X32_NAME;
                    UpdateDriveInf = CWA_DRIVER_INF_X32_NAME;
                    UpdateDriveSys = CWA_DRIVER_SYS_X32_NAME;
                }

                // ドライバインストール
                using (Process Driver = Process.Start(DriveExe))
                {
                    // The driver files are copied only after the installer process has exited. Its
                    // exit code is not read, so only a failure to start the installer or to copy a
                    // file makes this method return false.
                    Driver.WaitForExit();
                }

                // ドライバファイルコピー
                UpdatePath = String.Format("{0}{1}\\{2}", _InstallPath, CWA_DRIVER_FOLDER, UpdateDriveCat);
                // The destination is InstallLocation + "drivers\" + the file name, for example
                // C:\Tool\drivers\itflib64.cat on a 64-bit OS.
                FileIO.FileSystem.CopyFile(UpdateCat, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}\\{2}", _InstallPath, CWA_DRIVER_FOLDER, UpdateDriveInf);
                FileIO.FileSystem.CopyFile(UpdateInf, UpdatePath, true);

                UpdatePath = String.Format("{0}{1}\\{2}", _InstallPath, CWA_DRIVER_FOLDER, UpdateDriveSys);
                FileIO.FileSystem.CopyFile(UpdateSys, UpdatePath, true);
            }
            catch (Exception)
            {
                // Any failure while starting the installer or copying is folded into false, and
                // the caller reports it as a failed driver update.
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// レジストリの読み取り
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private RegRet RWRegVer(int type)
        {
            // The result stays NOREG when no subkey has a DisplayName equal to the target name.
            RegRet ret = RegRet.NOREG;

            try
            {
                // The default registry view is used, and the uninstall key is opened with write
                // access even in read mode.
                using (RegistryKey regkey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
                using (RegistryKey basekey = regkey.OpenSubKey(REGIST_SEARCH_BASE_PATH, true))
                {
                    // The loop does not stop at a match, so when several subkeys match, the last
                    // one examined sets the result and _InstallPath.
                    foreach (var appkeyname in basekey.GetSubKeyNames())
                    {
                        // Each subkey is reopened by its full path under Registry.LocalMachine,
                        // and a subkey that cannot be opened is skipped.
                        using (RegistryKey appkey = Registry.LocalMachine.OpenSubKey(String.Format("{0}\\{1}", REGIST_SEARCH_BASE_PATH, appkeyname), true))
                        {
                            if (appkey != null)
                            {
                                // This is an exact string comparison; a key with no DisplayName
                                // reads as null and never matches.
                                if ((string)appkey.GetValue(REGIST_SEARCH_DISPLAY_NAME, null) == REGIST_TARGET_APP_NAME)
                                {
                                    // Compared with the version string built in the constructor,
                                    // for example "1.23".
                                    if ((string)appkey.GetValue(REGIST_SEARCH_DISPLAY_VERSION, null) == REGIST_UPDATE_VERSION)
                                    {
                                        ret = RegRet.NG_ALREADY;
                                    }
                                    else
                                    {
                                        // Set in both modes, so the read pass is what supplies the
                                        // install folder for the copies.
                                        _InstallPath = (string)appkey.GetValue(REGIST_SEARCH_INSTALLLOCATION, null);
                                        if (type == REG_WRITE)
                                        {
                                            // Stored as a registry string, so the next run's read
                                            // pass returns NG_ALREADY.
                                            appkey.SetValue(REGIST_SEARCH_DISPLAY_VERSION, REGIST_UPDATE_VERSION, RegistryValueKind.String);
                                        }
                                        ret = RegRet.OK;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Every failure, such as a missing uninstall key or denied write access, is
                // reported as NOREG and shown to the user as not installed.
                ret = RegRet.NOREG;
            }
            return ret;
        }

        #region *** GetOSInfo ***
        /// <summary>
        /// Reads the Version property of Win32_OperatingSystem through WMI and splits it on dots.
        /// </summary>
        private OsVer GetOsVersion()
        {
            OsVer ret = OsVer.Unknown;
            String[] version = { };

            using (ManagementClass mc = new ManagementClass("Win32_OperatingSystem"))
            using (ManagementObjectCollection moc = mc.GetInstances())
            {
                foreach (System.Management.ManagementObject mo in moc)
                {
                    // If WMI returns more than one instance, the last one's version is kept.
                    version = mo["Version"].ToString().Split('.');
                }
            }

            // Major and minor map as 6.1 to Win7, 6.2 to Win8, 6.3 to Win81 and 10.0 to Win10; any
            // other pair stays Unknown.
            if (version[0] == "6")
            {
                if (version[1] == "1")
                {
                    // Win7,2008R2
                    ret = OsVer.Win7;
                }
                else if (version[1] == "2")
                {
                    // Win8
                    ret = OsVer.Win8;
                }
                else if (version[1] == "3")
                {
                    // Win8.1
                    ret = OsVer.Win81;
                }
            }
            else if (version[0] == "10" && version[1] == "0")
            {
                // Win10
                ret = OsVer.Win10;
            }

            // Only Win10 changes the driver package choice; every other value leads to the win8.1
            // files.
            return ret;
        }
        #endregion
    }
}
