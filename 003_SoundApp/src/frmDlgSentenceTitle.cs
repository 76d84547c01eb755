/*
 * Asks for a title before a sentence is saved. OK is disabled until the title contains a non-blank
 * character, and the caller reads SentenceTitle after the dialog closes with OK.
 */
using System;
using System.Windows.Forms;

namespace SoundApp
{
    /// <summary>
    /// 保存する文章のタイトルを入力するダイアログ
    /// </summary>
    public class frmDlgSentenceTitle : Form
    {
        public frmDlgSentenceTitle()
        {
            InitializeComponent();
        }

        public string SentenceTitle
        {
            // Returns the text as typed, untrimmed, so leading and trailing spaces are kept;
            // MaxLength limits it to 30 characters.
            get { return txtTitle.Text; }
        }

        private void txtTitle_TextChanged(object sender, EventArgs e)
        {
            // タイトルが空なら保存できない
            btnOK.Enabled = txtTitle.Text.Trim().Length > 0;
        }

        private System.Windows.Forms.Label labTitle;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.labTitle = new System.Windows.Forms.Label();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labTitle
            // 
            this.labTitle.Location = new System.Drawing.Point(12, 12);
            this.labTitle.Name = "labTitle";
            this.labTitle.Size = new System.Drawing.Size(260, 16);
            this.labTitle.Text = "保存する文章のタイトルを入力してください。";
            // 
            // txtTitle
            // 
            this.txtTitle.Location = new System.Drawing.Point(12, 34);
            this.txtTitle.MaxLength = 30;
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(260, 19);
            this.txtTitle.TabIndex = 0;
            this.txtTitle.TextChanged += new System.EventHandler(this.txtTitle_TextChanged);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Enabled = false;
            this.btnOK.Location = new System.Drawing.Point(116, 66);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "保存";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(197, 66);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "キャンセル";
            // 
            // frmDlgSentenceTitle
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(284, 101);
            this.Controls.Add(this.labTitle);
            this.Controls.Add(this.txtTitle);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDlgSentenceTitle";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "文章保存";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
