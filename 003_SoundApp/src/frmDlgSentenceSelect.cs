/*
 * Lets the user pick a saved user sentence or a template from the sentence file, or, when built
 * with a pending title, text and tags, pick the saved sentence to overwrite with them. The Load
 * handler reads Mode, opens the file (creating a new one if opening fails) and calls
 * ShowSentenceList. The list's row positions index _Sentences and are passed on to the file logic.
 * OK either returns the chosen text and tags through the public properties or overwrites and
 * saves; Delete removes, renumbers, saves and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SoundApp.SoundLogic;
using TS_500PC.SoundLogic;

namespace SoundApp
{
    /// <summary>
    /// 保存した文章(文章一覧)またはテンプレートを選ぶダイアログ。
    /// 文章の保存数が上限のときは、入力中の文章で上書きする文章を選ぶ。
    /// </summary>
    public class frmDlgSentenceSelect : Form
    {
        /// <summary>
        /// Chooses which list is read and whether the Delete button is shown.
        /// </summary>
        public enum ViewMode
        {
            //! 文章一覧
            Select,
            //! テンプレート
            Template,
        }

        /// <summary>
        /// Read only in the Load handler, so it must be set before the dialog is shown.
        /// </summary>
        public ViewMode Mode { get; set; }
        /// <summary>
        /// Set only when OK is pressed outside pending mode; otherwise it stays null.
        /// </summary>
        public string SelectedSentenceText { get; private set; }
        public CTagList SelectedSentenceTag { get; private set; }

        private readonly CSentenceFileLogic _SentenceLogic = new CSentenceFileLogic();
        /// <summary>
        /// Row i of lstSentence shows entry i of this list, so SelectedIndex can index it directly.
        /// </summary>
        private List<CSentenceFileLogic.VoiceSentence> _Sentences = new List<CSentenceFileLogic.VoiceSentence>();

        //! 上書きを待っている文章(上限のとき)
        private readonly bool _Pending;
        /// <summary>
        /// Set only by the pending constructor; when it is used, OK overwrites instead of returning
        /// a selection.
        /// </summary>
        private readonly string _PendingTitle;
        private readonly string _PendingText;
        private readonly CTagList _PendingTag;

        public frmDlgSentenceSelect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 保存数が上限のとき: 選んだ文章を入力中の文章で上書きする
        /// </summary>
        public frmDlgSentenceSelect(string title, string text, CTagList tags)
            : this()
        {
            _Pending = true;
            _PendingTitle = title;
            _PendingText = text;
            _PendingTag = tags;
            Mode = ViewMode.Select;
        }

        private void frmDlgSentenceSelect_Load(object sender, EventArgs e)
        {
            // The Delete button is shown only in Select mode, so templates cannot be deleted here.
            Text = Mode == ViewMode.Template ? "テンプレート" : "文章一覧";
            btnOK.Text = _Pending ? "上書き" : "選択";
            btnDelete.Visible = Mode == ViewMode.Select;
            // If opening fails, the error is shown and a new file is created at the same path, and
            // the list is still built.
            if (!_SentenceLogic.OpenSentenceFile(CDefines.SentenceFile))
            {
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.SentenceSelect_SentenceFileReadError, _SentenceLogic.ErrorMessage, this.Text);
                _SentenceLogic.CreateNewFile(CDefines.SentenceFile);
            }
            ShowSentenceList();
        }

        /// <summary>
        /// 文章の一覧を表示する
        /// </summary>
        private void ShowSentenceList()
        {
            // 読み込み側は番号の位置に入れるので、一覧は上限の数だけ用意しておく
            int max = Mode == ViewMode.Template ? _SentenceLogic.TemplateSentenceNum : 100;
            // Fills the list with max placeholder entries so the read call has a slot for every
            // position it writes.
            _Sentences = Enumerable.Repeat(new CSentenceFileLogic.VoiceSentence(), max).ToList();
            // Both read calls fill _Sentences through ref; a failure is reported, but the list is
            // still shown.
            bool ret = Mode == ViewMode.Template ? _SentenceLogic.ReadTemplateText(ref _Sentences) : _SentenceLogic.ReadUserSentenceText(ref _Sentences);
            if (!ret)
            {
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.SentenceSelect_SentenceFileReadError, _SentenceLogic.ErrorMessage, this.Text);
            }
            // Keeps entries only up to the first one with a null title. For example, if slots 0 to
            // 2 are filled and slot 3 is empty, three rows are kept, and any filled slot after
            // that gap is dropped.
            _Sentences = _Sentences.TakeWhile(x => x.Title != null).ToList();
            lstSentence.Items.Clear();
            for (int i = 0; i < _Sentences.Count; i++)
            {
                // The number is right-aligned in three characters, so row 7 shows as "  7"
                // followed by its title.
                lstSentence.Items.Add(string.Format("{0,3} {1}", i + 1, _Sentences[i].Title));
            }
            // After a refill nothing is selected, so the preview is cleared and both buttons stay
            // disabled until a row is picked.
            txtPreview.Text = "";
            btnOK.Enabled = false;
            btnDelete.Enabled = false;
        }

        private void lstSentence_SelectedIndexChanged(object sender, EventArgs e)
        {
            int index = lstSentence.SelectedIndex;
            // Converts line breaks for the TextBox: "a\nb" becomes "a\r\nb", and "a\r\nb" first
            // becomes "a\r\r\nb" and is then brought back to "a\r\nb".
            txtPreview.Text = index < 0 ? "" : _Sentences[index].Text.Replace("\n", "\r\n").Replace("\r\r", "\r");
            btnOK.Enabled = index >= 0;
            btnDelete.Enabled = index >= 0;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            int index = lstSentence.SelectedIndex;
            // Pending mode writes the pending title, text and tags into the selected position.
            if (_Pending)
            {
                // 選んだ文章を入力中の文章で上書きする
                if (!_SentenceLogic.OverWriteUserSentence(index, _PendingTitle, _PendingText, _PendingTag))
                {
                    // On failure the dialog stays open, so the user can choose another row or
                    // cancel.
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.SentenceSelect_SentenceFileReadError, _SentenceLogic.ErrorMessage, this.Text);
                    return;
                }
                // The file is written only after the overwrite succeeds, then the save message is
                // shown.
                _SentenceLogic.SaveFile(CDefines.SentenceFile);
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_SentenceSave, this.Text);
            }
            else
            {
                CTagList tag = new CTagList();
                // Tags are read by the same index as the selected row, from the list that matches
                // Mode.
                bool ret = Mode == ViewMode.Template ? _SentenceLogic.ReadTemplateTag(index, ref tag) : _SentenceLogic.ReadUserSentenceTag(index, ref tag);
                if (!ret)
                {
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.SentenceSelect_SentenceFileReadError, _SentenceLogic.ErrorMessage, this.Text);
                    return;
                }
                // Returns the stored text, not the line-break-adjusted preview text.
                SelectedSentenceText = _Sentences[index].Text;
                SelectedSentenceTag = tag;
            }
            // btnOK has no DialogResult of its own, so it is set here only on success.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            // 文章を削除して番号を詰め、保存する
            if (_SentenceLogic.DeleteUserSentence(lstSentence.SelectedIndex + 1) && _SentenceLogic.UpdateUserSentenceIndex())
            {
                // The file is saved only when both the delete and the renumbering succeed.
                _SentenceLogic.SaveFile(CDefines.SentenceFile);
            }
            // The list is rebuilt in every case, which also clears the selection and the preview.
            ShowSentenceList();
        }

        private System.Windows.Forms.ListBox lstSentence;
        private System.Windows.Forms.TextBox txtPreview;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.lstSentence = new System.Windows.Forms.ListBox();
            this.txtPreview = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstSentence
            // 
            this.lstSentence.ItemHeight = 12;
            this.lstSentence.Location = new System.Drawing.Point(12, 12);
            this.lstSentence.Name = "lstSentence";
            this.lstSentence.Size = new System.Drawing.Size(220, 256);
            this.lstSentence.TabIndex = 0;
            this.lstSentence.SelectedIndexChanged += new System.EventHandler(this.lstSentence_SelectedIndexChanged);
            // 
            // txtPreview
            // 
            this.txtPreview.Location = new System.Drawing.Point(244, 12);
            this.txtPreview.Multiline = true;
            this.txtPreview.Name = "txtPreview";
            this.txtPreview.ReadOnly = true;
            this.txtPreview.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtPreview.Size = new System.Drawing.Size(260, 256);
            this.txtPreview.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(267, 280);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "選択";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(348, 280);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 3;
            this.btnDelete.Text = "削除";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(429, 280);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "キャンセル";
            // 
            // frmDlgSentenceSelect
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(516, 315);
            this.Controls.Add(this.lstSentence);
            this.Controls.Add(this.txtPreview);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnDelete);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDlgSentenceSelect";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.frmDlgSentenceSelect_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
