using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace SoundApp
{
    /// <summary>
    /// Form for clearing the recorded sound of the selected message channels. The channels are
    /// listed in dgvChannel or in the two tab grids (dgvChannelTab1 and dgvChannelTab2), and a
    /// player component previews a single channel.
    /// </summary>
    public class frmSubChannelDelete : SoundApp.CSoundBaseForm
    {
        /// <summary>
        /// C:Y"
        /// </summary>
        public frmSubChannelDelete()
        {
            InitializeComponent();

            // All three grids share one handler, so the Delete button and the player follow
            // whichever grid the user is working in.
            this.dgvChannel.SelectionChanged += this.dgvChannel_SelectionChanged;
            this.dgvChannelTab1.SelectionChanged += this.dgvChannel_SelectionChanged;
            this.dgvChannelTab2.SelectionChanged += this.dgvChannel_SelectionChanged;
        }

        /// <summary>
        /// (CCh;eC:Y"
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmChannelDelete_Load(object sender, EventArgs e)
        {
            // Multi-selection lets several channels be cleared in one click, while playback needs
            // exactly one selected row.
            this.dgvChannel.MultiSelect = true;
            this.dgvChannelTab1.MultiSelect = true;
            this.dgvChannelTab2.MultiSelect = true;
        }

        /// <summary>
        /// ʎWDs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmChannelDelete_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Playback is stopped on close so the sound does not keep playing after the form is
            // gone.
            if (SoundPlayCmp.Playing == true)
            {
                SoundPlayCmp.StopPlaying();
            }
        }

        /// <summary>
        /// IttlN
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDelete_Click(object sender, EventArgs e)
        {
            int chid = 0;
            // With nothing selected, a message is shown and no further checks are made.
            if (GetSelectedDataGridView().SelectedRows.Count == 0)
            {
                //I
                SoundLogic.CMessageDialog.ShowMessageDialog(
                    SoundLogic.CMessageDialog.DialogMessage.DeleteChannel_NotSelected,
                    this.Text);
                return;
            }
            else
            {
                // existflag becomes true if at least one selected channel has an exist flag of 1.
                var existflag = false;
                DataGridView dgv = GetSelectedDataGridView();
                foreach (DataGridViewRow r in dgv.SelectedRows)
                {
                    var ch = ChLogic.MesTbl[GetChannelIndex(r.Index)];
                    if (ChLogic.GetExistFlag(ch.MessageChannelId) == 1)
                    {
                        existflag = true;
                    }
                }

                //t@C݃`FbN
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.No;
                // result starts as No, so the deletion loop runs only when some channel has sound
                // and the user answers Yes to the confirmation.
                if (existflag)
                {
                    result = SoundLogic.CMessageDialog.ShowMessageDialog(
                        SoundLogic.CMessageDialog.DialogMessage.DeleteChannel_SoundFileExist,
                        this.Text);
                }

                if (result == System.Windows.Forms.DialogResult.Yes)
                {
                    foreach (DataGridViewRow row in dgv.SelectedRows)
                    {
                        // GetChannelIndex converts the grid row index into the matching MesTbl
                        // index.
                        chid = ChLogic.MesTbl[GetChannelIndex(row.Index)].MessageChannelId;  //`lԂ擾
                        // Selected channels without sound are skipped.
                        if (ChLogic.GetExistFlag(chid) == 1)
                        {
                            ChLogic.DeleteChannelList(chid); //XgR[h폜

                            // After its list record is deleted, the channel is written back with
                            // its default message name.
                            ChLogic.WriteChannel(chid, ChLogic.GetDefaultMsgName(chid));
                        }
                    }

                    // The message table and the grid are reloaded, and the selection handler then
                    // runs again to reset the Delete and Play state.
                    UpdateMessageTbl();

                    ShowListView();     //ēǍ
                    this.dgvChannel_SelectionChanged(dgv, e);
                }
            }
        }

        private void SoundPlayCmp_PlayClick(object sender, TS_500PC.Control.PlayEventArgs e)
        {
            // Controls are locked for as long as a sound plays.
            SetControlNonActive();
        }

        private void SoundPlayCmp_SoundStop(object sender, EventArgs e)
        {
            SetControlActive();
        }

        /// <summary>
        /// dgvChannelZCXύX
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgvChannel_SelectionChanged(object sender, EventArgs e)
        {
            // The non-short-circuit | operators yield true only when the grid on display has
            // exactly one selected row. For example, with tabs shown, SelectedIndex 1 and two rows
            // selected in dgvChannelTab2, the condition is false and Play is disabled.
            if ((!_ChannelListTabVisible &&
                dgvChannel.SelectedRows.Count == 1) |
                ((_ChannelListTabVisible &&
                  tabChannelList.SelectedIndex == 0 &&
                  dgvChannelTab1.SelectedRows.Count == 1) |
                 (_ChannelListTabVisible &&
                  tabChannelList.SelectedIndex == 1 &&
                  dgvChannelTab2.SelectedRows.Count == 1)))
            {
                // Only the other branch sets PlayButtonEnable explicitly.
                SoundPlayCmp.MessageChannel = SelectedChannelId;
            }
            else
            {
                SoundPlayCmp.PlayButtonEnable = false;
            }

            // Delete is enabled when any selected row has sound, so an empty selection disables it
            // because Any returns false.
            if (GetSelectedDataGridView().SelectedRows.Cast<DataGridViewRow>().Any<DataGridViewRow>( x => ChLogic.GetExistFlag(ChLogic.MesTbl[GetChannelIndex(x.Index)].MessageChannelId) == 1))
            {
                this.btnDelete.Enabled = true;
            }
            else
            {
                this.btnDelete.Enabled = false;
            }
        }

        /// <summary>
        /// ĐSʽăA^Cn
        /// </summary>
        private void SetControlNonActive()
        {
            // Lock the menu, grids and delete button while a sound plays; SoundStop re-enables
            // them.
            this.SoundMenu.Enabled = false;

            dgvChannel.Enabled = false;
            tabChannelList.Enabled = false;
            btnDelete.Enabled = false;
        }

        /// <summary>
        /// ĐSʽA^Cn
        /// </summary>
        private void SetControlActive()
        {
            // The Delete button is not re-enabled here, because the selection handler below
            // decides its state.
            SoundMenu.Enabled = true;

            dgvChannel.Enabled = true;
            tabChannelList.Enabled = true;
            // 削除ボタンと再生ボタンは選択中のチャンネルに合わせる
            this.dgvChannel_SelectionChanged(this, EventArgs.Empty);
        }

        #region "Windows Form "
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The player is set up for 8-bit mono μ-law audio at 8 kHz in message-channel mode. Each
        /// SetChildIndex(…, 0) call moves a control to the front, so SoundPlayCmp ends up
        /// frontmost.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSubChannelDelete));
            this.btnDelete = new System.Windows.Forms.Button();
            this.SoundPlayCmp = new TS_500PC.Control.CSoundPlayCmp();
            this.SuspendLayout();
            // 
            // btnDelete
            // 
            this.btnDelete.Location = new System.Drawing.Point(530, 196);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(75, 23);
            this.btnDelete.TabIndex = 4;
            this.btnDelete.Text = "削除";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // SoundPlayCmp
            // 
            this.SoundPlayCmp.BitPerSample = TS_500PC.SoundLogic.CWaveHeader.BitPerSample.Bit8;
            this.SoundPlayCmp.ChannelNum = TS_500PC.SoundLogic.CWaveHeader.ChannelNum.Monaural;
            this.SoundPlayCmp.FormatId = TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatULaw;
            this.SoundPlayCmp.Freaquency = TS_500PC.SoundLogic.CWaveHeader.Frequency.Frequency_8kHz;
            this.SoundPlayCmp.Location = new System.Drawing.Point(395, 80);
            this.SoundPlayCmp.MessageChannel = 1;
            this.SoundPlayCmp.Name = "SoundPlayCmp";
            this.SoundPlayCmp.PlayButtonEnable = true;
            this.SoundPlayCmp.PlayMode = TS_500PC.Control.CSoundPlayCmp.PLAY_MODE.MESSAGE_CHANNEL;
            this.SoundPlayCmp.Size = new System.Drawing.Size(350, 110);
            this.SoundPlayCmp.TabIndex = 3;
            this.SoundPlayCmp.PlayClick += new System.EventHandler<TS_500PC.Control.PlayEventArgs>(this.SoundPlayCmp_PlayClick);
            this.SoundPlayCmp.SoundStop += new System.EventHandler<System.EventArgs>(this.SoundPlayCmp_SoundStop);
            // 
            // frmSubChannelDelete
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 649);
            this.Controls.Add(this.SoundPlayCmp);
            this.Controls.Add(this.btnDelete);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmSubChannelDelete";
            this.ShowTopChannelIndex = 0;
            this.Text = "音声";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmChannelDelete_FormClosing);
            this.Load += new System.EventHandler(this.frmChannelDelete_Load);
            this.Controls.SetChildIndex(this.SoundMenu, 0);
            this.Controls.SetChildIndex(this.tabChannelList, 0);
            this.Controls.SetChildIndex(this.btnDelete, 0);
            this.Controls.SetChildIndex(this.SoundPlayCmp, 0);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Container for designer components, which Dispose releases.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button btnDelete;
        private TS_500PC.Control.CSoundPlayCmp SoundPlayCmp;
        #endregion
    }
}
