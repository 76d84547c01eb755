/*
 * Edits six voice-synthesis settings held in the caller's SetTbl list. On load, each stored value
 * is parsed and clamped into its input's range. On OK, the values are written back as integer
 * strings and the owner form saves them. Owner must be a frmSubVoiceCreate, and SetTbl must
 * contain every key in _Inputs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TS_500PC.Entities;

namespace SoundApp
{
    /// <summary>
    /// 音声合成の詳細設定ダイアログ(速度、音量、高さ、ポーズの長さ)。
    /// OK で SetTbl を書き換え、親画面(frmSubVoiceCreate)の VoiceCreateSettingWrite で保存する。
    /// </summary>
    public class frmDlgVoiceCreateSetting : Form
    {
        //! 設定のキーと入力欄
        private readonly Dictionary<string, NumericUpDown> _Inputs;

        public List<T_SETTING> SetTbl { get; set; }

        //! 設定を更新したか
        public bool Updated { get; private set; }

        public frmDlgVoiceCreateSetting()
        {
            InitializeComponent();
            // The keys must match the KeyName entries in SetTbl, because Load and OK look each one
            // up with First, which throws if a key is missing.
            _Inputs = new Dictionary<string, NumericUpDown>
            {
                { "Speed", nudSpeed }, { "Volume", nudVolume }, { "Pitch", nudPitch },
                { "PouseLong", nudPouseLong }, { "PouseMiddle", nudPouseMiddle }, { "PouseShort", nudPouseShort },
            };
        }

        private void frmDlgVoiceCreateSetting_Load(object sender, EventArgs e)
        {
            foreach (var input in _Inputs)
            {
                // Parses the stored string and clamps it to the input's range. For example, a
                // stored Speed of "250" is shown as 200, and a stored pause of "-10" is shown as
                // 0.
                input.Value.Value = Math.Max(input.Value.Minimum, Math.Min(input.Value.Maximum, decimal.Parse(SetTbl.First(x => x.KeyName == input.Key).KeyValue)));
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            foreach (var input in _Inputs)
            {
                // The value is cast to int before it is stored; the inputs have no decimal places
                // set, so they already hold whole numbers.
                SetTbl.First(x => x.KeyName == input.Key).KeyValue = ((int)input.Value.Value).ToString();
            }
            ((frmSubVoiceCreate)Owner).VoiceCreateSettingWrite();
            // Updated is set only on this path; Cancel closes the dialog without changing SetTbl.
            Updated = true;
            DialogResult = DialogResult.OK;
            Close();
        }

        private System.Windows.Forms.NumericUpDown nudSpeed;
        private System.Windows.Forms.NumericUpDown nudVolume;
        private System.Windows.Forms.NumericUpDown nudPitch;
        private System.Windows.Forms.NumericUpDown nudPouseLong;
        private System.Windows.Forms.NumericUpDown nudPouseMiddle;
        private System.Windows.Forms.NumericUpDown nudPouseShort;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        private void InitializeComponent()
        {
            this.nudSpeed = new System.Windows.Forms.NumericUpDown();
            this.nudVolume = new System.Windows.Forms.NumericUpDown();
            this.nudPitch = new System.Windows.Forms.NumericUpDown();
            this.nudPouseLong = new System.Windows.Forms.NumericUpDown();
            this.nudPouseMiddle = new System.Windows.Forms.NumericUpDown();
            this.nudPouseShort = new System.Windows.Forms.NumericUpDown();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // 入力欄(ラベル、範囲)
            // 
            string[] labels = { "速度(%)", "音量(%)", "高さ(%)", "ポーズ 大(ミリ秒)", "ポーズ 中(ミリ秒)", "ポーズ 小(ミリ秒)" };
            NumericUpDown[] inputs = { this.nudSpeed, this.nudVolume, this.nudPitch, this.nudPouseLong, this.nudPouseMiddle, this.nudPouseShort };
            for (int i = 0; i < inputs.Length; i++)
            {
                System.Windows.Forms.Label label = new System.Windows.Forms.Label();
                label.Location = new System.Drawing.Point(12, 16 + i * 28);
                label.Size = new System.Drawing.Size(120, 16);
                label.Text = labels[i];
                inputs[i].Location = new System.Drawing.Point(140, 12 + i * 28);
                inputs[i].Size = new System.Drawing.Size(80, 19);
                inputs[i].Minimum = i < 3 ? 50 : 0;
                inputs[i].Maximum = i < 3 ? 200 : 5000;
                inputs[i].Increment = i < 3 ? 10 : 100;
                inputs[i].TabIndex = i;
                this.Controls.Add(label);
                this.Controls.Add(inputs[i]);
            }
            this.nudSpeed.Name = "nudSpeed";
            this.nudVolume.Name = "nudVolume";
            this.nudPitch.Name = "nudPitch";
            this.nudPouseLong.Name = "nudPouseLong";
            this.nudPouseMiddle.Name = "nudPouseMiddle";
            this.nudPouseShort.Name = "nudPouseShort";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(64, 186);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(145, 186);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "キャンセル";
            // 
            // frmDlgVoiceCreateSetting
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(234, 221);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmDlgVoiceCreateSetting";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "詳細設定";
            this.Load += new System.EventHandler(this.frmDlgVoiceCreateSetting_Load);
            this.ResumeLayout(false);
        }
    }
}
