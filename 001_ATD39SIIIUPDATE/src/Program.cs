/*
 * Starts the Windows Forms application on an STA thread, with visual styles on and compatible text
 * rendering off, and runs frmUpdateMenu as the main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace AT_D39SIII_UPDATE
{
    internal static class Program
    {
        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new frmUpdateMenu());
        }
    }
}
