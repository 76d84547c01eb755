/*
 * A fixed-size progress dialog with a message line, a progress bar and one button whose role
 * changes with the phase of the work. SetControlProcessing resets the bar and shows the button as
 * Cancel. SetControlFinish relabels it Close and gives it DialogResult.OK, so a click then closes
 * a modal dialog with OK.
 */
using System.Windows.Forms;

namespace SoundApp
{
    /// <summary>
    /// 処理の進捗を表示するダイアログ(メッセージ、進捗バー、キャンセル/閉じるボタン)
    /// </summary>
    public class CProgressDialog : Form
    {
        public CProgressDialog()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return lblMessage.Text; }
            set { lblMessage.Text = value; }
        }

        //! 進捗(0～100)
        public int Progress
        {
            get { return pgbProgress.Value; }
            // The ProgressBar keeps its default range of 0 to 100, and a value outside
            // Minimum..Maximum throws ArgumentOutOfRangeException.
            set { pgbProgress.Value = value; }
        }

        /// <summary>
        /// 処理中の表示にする
        /// </summary>
        public void SetControlProcessing()
        {
            pgbProgress.Value = 0;
            btnCancel.Text = "キャンセル";
            btnCancel.Enabled = true;
        }

        /// <summary>
        /// 終了表示に切り替える
        /// </summary>
        public void SetControlFinish()
        {
            // Esc still clicks this button, because it is the form's CancelButton.
            btnCancel.Text = "閉じる";
            btnCancel.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Protected so that derived dialogs can hook the button's Click while the work is running.
        /// </summary>
        protected System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.ProgressBar pgbProgress;

        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pgbProgress = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(260, 24);
            this.lblMessage.TabIndex = 0;
            // 
            // pgbProgress
            // 
            this.pgbProgress.Location = new System.Drawing.Point(12, 38);
            this.pgbProgress.Name = "pgbProgress";
            this.pgbProgress.Size = new System.Drawing.Size(260, 20);
            this.pgbProgress.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(197, 72);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 25);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // CProgressDialog
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 112);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pgbProgress);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CProgressDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
