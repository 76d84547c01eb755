/*
 * Starts the updater's Windows Forms menu only when the process runs in the built-in
 * Administrators role and no other process holds the named mutex. Each failed check shows a dialog
 * titled APP_TITLE and returns from Main without opening a window.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Security.Principal;

namespace IVR_2430II_UPDATE
{
    enum OsVer { Win7 = 0, Win8 = 1, Win81 = 2, Win10 = 3, Unknown = 4, }
    enum RegRet { NOREG = 0, OK = 1, NG_ALREADY = 2, NG_NOTTGT = 3, }
    internal static class Program
    {
        #region Constants
        public const string APP_TITLE = "IVR-2430II データ入力ソフト アップデータ";

        private const int USER_ADMINISTRATOR = 1;
        private const int USER_NON_ADMINISTRATOR = 0;

        public const string MESSAGE_NO_ADMINISTRATOR = "管理者権限で実行してください。";
        public const string MESSAGE_MUTEX_ERROR = "{0}\n別のユーザーで実行されている可能性があります。";
        public const string MESSAGE_MULTI_ACTIVE_ERROR = "既に起動しています。";
        #endregion
        #region Variables
        static Mutex _mutex;
        #endregion
        #region EntryPoint
        [STAThread]
        static void Main()
        {

            if (IsAdministrator() == false)
            {
                MessageBox.Show(MESSAGE_NO_ADMINISTRATOR, APP_TITLE,
                MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            try
            {
                // Not owned on creation; ownership is taken by WaitOne below. An access-denied
                // error here is shown with the hint that another user may be running it.
                _mutex = new Mutex(false, "Ivr2430iiUpdater");
            }
            catch (UnauthorizedAccessException ex)
            {
                MessageBox.Show(string.Format(MESSAGE_MUTEX_ERROR, ex.Message), APP_TITLE,
                               MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, APP_TITLE,
                                           MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A zero timeout tests ownership without blocking, so a second copy gets false at once
            // and exits with a warning.
            if (_mutex.WaitOne(0, false) == false)
            {
                MessageBox.Show(MESSAGE_MULTI_ACTIVE_ERROR, APP_TITLE,
                    MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmUpdateMenu());
        }

        /// <summary>
        /// Checks the current Windows token; under UAC a non-elevated process normally gets false
        /// even for an administrator account.
        /// </summary>
        public static bool IsAdministrator()
		{
            WindowsIdentity win = WindowsIdentity.GetCurrent();
            WindowsPrincipal prin = new WindowsPrincipal(win);

            return prin.IsInRole(WindowsBuiltInRole.Administrator);

		}


		#endregion
	}
}
