/*
 * A dialog for editing the user dictionary. On Load it reads the CSV into CDictionaryLogic if the
 * file exists, then lists the entries in a ListView in WordList order. Add, update and delete
 * change only the in-memory list. Only Save writes the file; on success it sets Updated and closes
 * with OK, while Cancel closes a modal dialog with Cancel and writes nothing.
 */
using System;
using System.Windows.Forms;
using SoundApp.SoundLogic;
using TS_500PC.SoundLogic;

namespace SoundApp
{
    /// <summary>
    /// ユーザー辞書ダイアログ(単語、読み、品詞の一覧と追加・変更・削除)。保存するとユーザー辞書ファイルを書き換える
    /// </summary>
    public class frmDlgDictionary : Form
    {
        /// <summary>
        /// Holds the word list. Item i in lvwWord is always WordList[i], and the selection handlers
        /// rely on this to index by SelectedIndices.
        /// </summary>
        private readonly CDictionaryLogic _DicLogic = new CDictionaryLogic();

        //! 辞書ファイルを保存したか
        public bool Updated { get; private set; }

        public frmDlgDictionary(CVoiceCreateLogic logic, CDefines.Talker talker, CWaveHeader.FormatFlag format)
        {
            InitializeComponent();
        }

        private void frmDlgDictionary_Load(object sender, EventArgs e)
        {
            // When the file does not exist no read is attempted and no error is shown.
            if (System.IO.File.Exists(CDefines.DictionaryFile) && !_DicLogic.ReadDictionaryFile(CDefines.DictionaryFile))
            {
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_DictionaryFileReadError, _DicLogic.ErrorMessage, this.Text);
            }
            ShowWordList();
        }

        private void ShowWordList()
        {
            // The list is rebuilt in full after every change, which keeps ListView indexes aligned
            // with WordList.
            lvwWord.Items.Clear();
            foreach (CDictionaryElement el in _DicLogic.WordList)
            {
                lvwWord.Items.Add(new ListViewItem(new[] { el.Word, el.Pronunciation, el.Part }));
            }
        }

        private void lvwWord_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only a single selection fills the inputs; clearing the selection leaves the text
            // boxes as they were.
            if (lvwWord.SelectedIndices.Count == 1)
            {
                CDictionaryElement el = _DicLogic.WordList[lvwWord.SelectedIndices[0]];
                txtWord.Text = el.Word;
                txtPronunciation.Text = el.Pronunciation;
                cmbPart.Text = el.Part;
            }
        }

        private bool InputIsEmpty()
        {
            // All three fields are required; any character, including a space, counts as input.
            if (txtWord.Text.Length == 0 || txtPronunciation.Text.Length == 0 || cmbPart.Text.Length == 0)
            {
                MessageBox.Show("単語、読み、品詞を入力してください。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return true;
            }
            return false;
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            if (InputIsEmpty())
            {
                return;
            }
            // Duplicates are checked on the word alone, before anything is added.
            if (_DicLogic.ExsitSameWord(txtWord.Text))
            {
                MessageBox.Show("同じ単語が登録されています。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            _DicLogic.AddWord(txtWord.Text, txtPronunciation.Text, cmbPart.Text);
            ShowWordList();
        }

        private void btnUpdate_Click(object sender, EventArgs e)
        {
            // Update needs exactly one selected entry and all three fields filled in.
            if (lvwWord.SelectedIndices.Count != 1 || InputIsEmpty())
            {
                return;
            }
            _DicLogic.UpdateWord(lvwWord.SelectedIndices[0], txtWord.Text, txtPronunciation.Text, cmbPart.Text);
            ShowWordList();
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (lvwWord.SelectedIndices.Count == 1)
            {
                _DicLogic.DeleteWord(lvwWord.SelectedIndices[0]);
                ShowWordList();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // On failure the dictionary-file error is shown with the details, and the dialog stays
            // open so the user can retry or cancel.
            if (!_DicLogic.WriteDictionaryFile(CDefines.DictionaryFile))
            {
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_DictionaryFileReadError, _DicLogic.ErrorMessage, this.Text);
                return;
            }
            // Tells the caller that the dictionary file on disk has changed.
            Updated = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private System.Windows.Forms.ListView lvwWord;
        private System.Windows.Forms.TextBox txtWord;
        private System.Windows.Forms.TextBox txtPronunciation;
        private System.Windows.Forms.ComboBox cmbPart;
        private System.Windows.Forms.Button btnAdd;
        private System.Windows.Forms.Button btnUpdate;
        private System.Windows.Forms.Button btnDelete;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// The buttons sit in one row 77 px apart from x=12, so Save at index 3 is at x=243; their
        /// tab indexes 4-8 follow the three input fields.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvwWord = new System.Windows.Forms.ListView();
            this.txtWord = new System.Windows.Forms.TextBox();
            this.txtPronunciation = new System.Windows.Forms.TextBox();
            this.cmbPart = new System.Windows.Forms.ComboBox();
            this.btnAdd = new System.Windows.Forms.Button();
            this.btnUpdate = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvwWord
            // 
            this.lvwWord.Columns.Add("単語", 140);
            this.lvwWord.Columns.Add("読み", 140);
            this.lvwWord.Columns.Add("品詞", 80);
            this.lvwWord.FullRowSelect = true;
            this.lvwWord.HideSelection = false;
            this.lvwWord.Location = new System.Drawing.Point(12, 12);
            this.lvwWord.MultiSelect = false;
            this.lvwWord.Name = "lvwWord";
            this.lvwWord.Size = new System.Drawing.Size(380, 220);
            this.lvwWord.TabIndex = 0;
            this.lvwWord.View = System.Windows.Forms.View.Details;
            this.lvwWord.SelectedIndexChanged += new System.EventHandler(this.lvwWord_SelectedIndexChanged);
            // 
            // txtWord, txtPronunciation, cmbPart
            // 
            this.txtWord.Location = new System.Drawing.Point(12, 244);
            this.txtWord.Name = "txtWord";
            this.txtWord.Size = new System.Drawing.Size(140, 19);
            this.txtWord.TabIndex = 1;
            this.txtPronunciation.Location = new System.Drawing.Point(158, 244);
            this.txtPronunciation.Name = "txtPronunciation";
            this.txtPronunciation.Size = new System.Drawing.Size(140, 19);
            this.txtPronunciation.TabIndex = 2;
            this.cmbPart.Items.AddRange(new object[] { "名詞", "固有名詞", "人名", "地名", "動詞", "形容詞", "副詞" });
            this.cmbPart.Location = new System.Drawing.Point(304, 244);
            this.cmbPart.Name = "cmbPart";
            this.cmbPart.Size = new System.Drawing.Size(88, 20);
            this.cmbPart.TabIndex = 3;
            // 
            // buttons
            // 
            Button[] buttons = { this.btnAdd, this.btnUpdate, this.btnDelete, this.btnSave, this.btnCancel };
            string[] texts = { "追加", "変更", "削除", "保存", "キャンセル" };
            for (int i = 0; i < buttons.Length; i++)
            {
                buttons[i].Location = new System.Drawing.Point(12 + i * 77, 276);
                buttons[i].Size = new System.Drawing.Size(72, 23);
                buttons[i].TabIndex = 4 + i;
                buttons[i].Text = texts[i];
                this.Controls.Add(buttons[i]);
            }
            this.btnAdd.Name = "btnAdd";
            this.btnUpdate.Name = "btnUpdate";
            this.btnDelete.Name = "btnDelete";
            this.btnSave.Name = "btnSave";
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            this.btnUpdate.Click += new System.EventHandler(this.btnUpdate_Click);
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // frmDlgDictionary
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(404, 311);
            this.Controls.Add(this.lvwWord);
            this.Controls.Add(this.txtWord);
            this.Controls.Add(this.txtPronunciation);
            this.Controls.Add(this.cmbPart);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDlgDictionary";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ユーザー辞書";
            this.Load += new System.EventHandler(this.frmDlgDictionary_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
