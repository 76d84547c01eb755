/*
 * Main window that hides itself while it runs a chain of modal screens, one after another. Each
 * screen names the next one through NextScreen. When the chain ends, the channels are read again
 * and the list view is refreshed before the main window is shown.
 */
using System;
using System.Windows.Forms;

namespace SoundApp
{
    /// <summary>
    /// メイン画面。チャンネル一覧を表示し、メニューで選ばれた画面を開く
    /// </summary>
    public class frmMain : CSoundBaseForm
    {
        public frmMain()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 選ばれた画面を開く。その画面がメニューで別の画面を選んで閉じたら、続けてその画面を開く
        /// </summary>
        protected override void OnScreenSelected(Type screen)
        {
            Hide();
            // A screen that closes with NextScreen set to null ends the loop; otherwise the named
            // type is created and shown next.
            while (screen != null)
            {
                // The type must derive from CSoundBaseForm and have a parameterless constructor;
                // using disposes each screen before the next one opens.
                using (CSoundBaseForm form = (CSoundBaseForm)Activator.CreateInstance(screen))
                {
                    form.ShowDialog();
                    screen = form.NextScreen;
                }
            }
            // Channel data is read again because the screens may have changed it while the main
            // window was hidden.
            ChLogic.ReadChannel();
            ShowListView();
            Show();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmMain
            // 
            this.ClientSize = new System.Drawing.Size(770, 649);
            this.Icon = global::SoundApp.Properties.Resources.TS500アイコン;
            this.Name = "frmMain";
            this.Text = "FENTEBEX 音声処理アプリ";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
