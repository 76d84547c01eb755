/*
 * Base form for the sound screens. It builds a menu of screen types, reads the channel table
 * through CChannelLogic, and shows it either in one grid or, when there are more than 12 channels,
 * split across two tabbed grids of 12 rows each. Each row position in the visible grid maps back
 * to a MesTbl index, with 12 added on the second tab; SelectedChannelId, the combo helpers and the
 * overwrite prompt all rely on this mapping. Choosing another screen from the menu stores its type
 * in NextScreen and closes the form, leaving the caller to open that screen. The CChannelGrid
 * subclass raises one selection event per mouse click and none while the form is being disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using TS_500PC.Database;
using TS_500PC.SoundLogic;

namespace SoundApp
{
    /// <summary>
    /// チャンネル一覧の列
    /// </summary>
    public enum DgvChannelIndex
    {
        /// <summary>
        /// These values are cell indexes, so their order must match the column order added in
        /// NewChannelGrid: CH, name, type, recorded, length.
        /// </summary>
        Channel = 0,
        Name,
        //! 種別
        Type,
        Record,
        Length,
    }

    /// <summary>
    /// 音声画面の基底フォーム。画面切替メニュー(SoundMenu)とチャンネル一覧を持つ。
    /// チャンネルが TAB_CHANNEL_NUM を超えるときは一覧を2つのタブに分けて表示する。
    /// </summary>
    public class CSoundBaseForm : Form
    {
        //! 1つのタブ(一覧)に表示するチャンネル数
        public const int TAB_CHANNEL_NUM = 12;

        //! メニューの画面
        private static readonly KeyValuePair<string, Type>[] _Screens =
        {
            new KeyValuePair<string, Type>("割付削除", typeof(frmSubChannelDelete)),
            new KeyValuePair<string, Type>("音声合成", typeof(frmSubVoiceCreate)),
        };

        /// <summary>
        /// Holds MesTbl, the channel rows in display order, which every grid and index mapping here
        /// reads from.
        /// </summary>
        public CChannelLogic ChLogic;
        /// <summary>
        /// Set only in the constructor from the channel count; UpdateMessageTbl rereads the
        /// channels but does not change this.
        /// </summary>
        protected bool _ChannelListTabVisible;

        //! 音声のフォーマット
        public CWaveHeader.FormatFlag Format { get; set; }

        //! メニューで選ばれた次の画面
        public Type NextScreen { get; private set; }

        public CSoundBaseForm()
        {
            InitializeComponent();
            foreach (var screen in _Screens)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(screen.Key);
                item.Tag = screen.Value;
                // GetType() returns the runtime subclass, so the menu entry for the screen being
                // built is the one shown checked.
                item.Checked = screen.Value == GetType();
                item.Click += new EventHandler(this.SoundMenu_Click);
                SoundMenu.Items.Add(item);
            }

            // チャンネル一覧の読み込み
            ChLogic = new CChannelLogic();
            // If the read fails, an error is shown and construction continues, building the list
            // from MesTbl as it stands.
            if (!ChLogic.ReadChannel())
            {
                MessageBox.Show(string.Format("チャンネル情報の読み込みに失敗しました。\n{0}", ChLogic.ErrorMessage), "FENTEBEX 音声処理アプリ", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            // Example: 20 channels is more than 12, so the tabbed pair is shown; with 12 or fewer
            // channels the single grid is used.
            _ChannelListTabVisible = ChLogic.MesTbl.Count > TAB_CHANNEL_NUM;
            dgvChannel.Visible = !_ChannelListTabVisible;
            tabChannelList.Visible = _ChannelListTabVisible;
            ShowListView();
        }

        public bool ChannelListTabVisible
        {
            get { return _ChannelListTabVisible; }
        }

        //! 一覧の先頭に表示するチャンネル(行)
        public int ShowTopChannelIndex { get; set; }

        /// <summary>
        /// 選択中のチャンネル番号
        /// </summary>
        public int SelectedChannelId
        {
            // Reads the row under the selection and maps it to MesTbl; with no selection and no
            // current row this falls back to row 0.
            get { return ChLogic.MesTbl[GetChannelIndex(GetSelectedIndex())].MessageChannelId; }
        }

        /// <summary>
        /// 表示中の一覧
        /// </summary>
        public DataGridView GetSelectedDataGridView()
        {
            if (!_ChannelListTabVisible)
            {
                return dgvChannel;
            }
            // Tab 0 holds MesTbl rows 0-11 and tab 1 holds the rows after them.
            return tabChannelList.SelectedIndex == 0 ? dgvChannelTab1 : dgvChannelTab2;
        }

        /// <summary>
        /// 表示中の一覧の行番号から MesTbl の位置を求める
        /// </summary>
        public int GetChannelIndex(int rowIndex)
        {
            // Example: row 3 on the second tab is MesTbl index 3 + 12 = 15.
            if (_ChannelListTabVisible && tabChannelList.SelectedIndex == 1)
            {
                return rowIndex + TAB_CHANNEL_NUM;
            }
            return rowIndex;
        }

        /// <summary>
        /// 表示中の一覧で選択されている行
        /// </summary>
        public int GetSelectedIndex()
        {
            DataGridView dgv = GetSelectedDataGridView();
            // An explicitly selected row is preferred; the current row comes next, then 0, which
            // is also what an empty grid gives.
            if (dgv.SelectedRows.Count > 0)
            {
                return dgv.SelectedRows[0].Index;
            }
            return dgv.CurrentRow != null ? dgv.CurrentRow.Index : 0;
        }

        /// <summary>
        /// チャンネルのコンボボックスに表示中の一覧のチャンネルを入れる
        /// </summary>
        public void ShowChannelCmb(ComboBox cmb)
        {
            // Each combo index equals a row index in the visible grid, which ShowChannelSelect
            // relies on.
            cmb.Items.Clear();
            foreach (DataGridViewRow row in GetSelectedDataGridView().Rows)
            {
                // The CH cell already holds a zero-padded text, so an entry reads like "CH05
                // name".
                cmb.Items.Add(string.Format("CH{0} {1}", row.Cells[(int)DgvChannelIndex.Channel].Value, row.Cells[(int)DgvChannelIndex.Name].Value));
            }
        }

        /// <summary>
        /// コンボボックスの位置の行を選択する
        /// </summary>
        public void ShowChannelSelect(int comboIndex)
        {
            DataGridView dgv = GetSelectedDataGridView();
            // Out-of-range indexes are ignored, for example -1 when the combo has nothing
            // selected.
            if (comboIndex < 0 || comboIndex >= dgv.Rows.Count)
            {
                return;
            }
            dgv.ClearSelection();
            dgv.Rows[comboIndex].Selected = true;
        }

        /// <summary>
        /// 割り当て確認ダイアログ
        /// </summary>
        public DialogResult ShowDialogChannelOverwrite()
        {
            int ch = SelectedChannelId;
            // A GetExistFlag of 1 means the channel already has audio, so the prompt warns of an
            // overwrite; any other value asks to assign. {0:00} pads the number, so 7 becomes
            // CH07.
            string text = ChLogic.GetExistFlag(ch) == 1
                ? string.Format("CH{0:00} の音声を上書きします。\nよろしいですか？", ch)
                : string.Format("CH{0:00} に音声を割り付けます。\nよろしいですか？", ch);
            return MessageBox.Show(text, this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
        }

        /// <summary>
        /// メッセージテーブルを保存して読み直す
        /// </summary>
        public void UpdateMessageTbl()
        {
            CDbTable_Message db = new CDbTable_Message();
            // The reread on the next line runs whether or not the write succeeded; the grid is not
            // refreshed here, so ShowListView must be called afterwards.
            if (!db.WriteMessageTbl(ChLogic.MesTbl))
            {
                MessageBox.Show(string.Format("チャンネル情報の保存に失敗しました。\n{0}", db.ErrorMessage), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            ChLogic.ReadChannel();
        }

        /// <summary>
        /// チャンネル一覧を表示する(選択行は保つ)
        /// </summary>
        public void ShowListView()
        {
            // In tab mode both tab grids are filled; otherwise only the single grid is.
            DataGridView[] grids = _ChannelListTabVisible ? new[] { dgvChannelTab1, dgvChannelTab2 } : new[] { dgvChannel };
            for (int g = 0; g < grids.Length; g++)
            {
                // The selected row indexes are captured before any rebuild clears them.
                var selected = grids[g].SelectedRows.Cast<DataGridViewRow>().Select(x => x.Index).ToList();
                // In tab mode, grid g gets MesTbl rows g*12 through g*12+11; in single mode
                // Take(Count) takes every row. Example: with 20 channels, tab 1 gets rows 0-11 and
                // tab 2 gets rows 12-19 (8 rows); two tabs hold at most 24 rows.
                var rows = ChLogic.MesTbl.Skip(g * TAB_CHANNEL_NUM).Take(_ChannelListTabVisible ? TAB_CHANNEL_NUM : ChLogic.MesTbl.Count).ToList();
                // Rows are recreated only when the count differs; otherwise the cells are updated
                // in place, so selection and scroll position stay as they were.
                bool rebuild = grids[g].Rows.Count != rows.Count;
                if (rebuild)
                {
                    grids[g].Rows.Clear();
                    // Rows.Add(count) needs a count of at least 1, hence the guard.
                    if (rows.Count > 0) grids[g].Rows.Add(rows.Count);
                }
                for (int i = 0; i < rows.Count; i++)
                {
                    var m = rows[i];
                    bool exist = ChLogic.GetExistFlag(m.MessageChannelId) == 1;
                    SetCell(grids[g].Rows[i], DgvChannelIndex.Channel, m.MessageChannelId.ToString("00"));
                    SetCell(grids[g].Rows[i], DgvChannelIndex.Name, m.MessageChannelName);
                    // The type is empty when there is no audio, "音声合成" when ObnovikFlag equals
                    // obnovik_locale, and "録音" otherwise.
                    SetCell(grids[g].Rows[i], DgvChannelIndex.Type, !exist ? "" : m.ObnovikFlag == (int)CWaveHeader.ObnovikFlag.obnovik_locale ? "音声合成" : "録音");
                    SetCell(grids[g].Rows[i], DgvChannelIndex.Record, exist ? "○" : "");
                    SetCell(grids[g].Rows[i], DgvChannelIndex.Length, exist ? LengthText(m.RecordLength, m.Format) : "");
                }
                // 行を作り直したときだけ選択を戻す
                if (rebuild && selected.Count > 0 && selected.All(x => x < rows.Count))
                {
                    grids[g].ClearSelection();
                    foreach (int i in selected) grids[g].Rows[i].Selected = true;
                }
            }
            // Scrolling applies only to the single grid; 0 is already the top, and an index past
            // the last row is ignored.
            if (!_ChannelListTabVisible && ShowTopChannelIndex > 0 && ShowTopChannelIndex < dgvChannel.Rows.Count)
            {
                dgvChannel.FirstDisplayedScrollingRowIndex = ShowTopChannelIndex;
            }
        }

        private static void SetCell(DataGridViewRow row, DgvChannelIndex column, string value)
        {
            // 値が変わったときだけ書き込む(CellValueChanged は変更時にだけ起きる)
            if (!Equals(row.Cells[(int)column].Value, value))
            {
                row.Cells[(int)column].Value = value;
            }
        }

        /// <summary>
        /// 音声の長さ(バイト数とフォーマットから)
        /// </summary>
        private static string LengthText(int length, int format)
        {
            try
            {
                CWaveHeader.FormatFlag flag = (CWaveHeader.FormatFlag)format;
                // Bytes per second is the sample rate times bits per sample divided by 8, with no
                // channel-count factor. Example: 16000 × 16 / 8 = 32000, so a recording of 48000
                // bytes shows 1.5秒; formats the helpers reject with NotSupportedException show an
                // empty cell.
                int bytesPerSec = (int)CWaveHeader.FormatFlagToFs(flag) * (int)CWaveHeader.FormatFlagToBPS(flag) / 8;
                return string.Format("{0:0.0}秒", (double)length / bytesPerSec);
            }
            catch (NotSupportedException)
            {
                return "";
            }
        }

        private void SoundMenu_Click(object sender, EventArgs e)
        {
            // Tag holds the screen Type stored when the constructor built the menu.
            Type screen = (Type)((ToolStripItem)sender).Tag;
            // Choosing the screen that is already open does nothing.
            if (screen != GetType())
            {
                OnScreenSelected(screen);
            }
        }

        /// <summary>
        /// メニューで画面が選ばれた。この画面を閉じ、メイン画面が次の画面を開く
        /// </summary>
        protected virtual void OnScreenSelected(Type screen)
        {
            // NextScreen must be set before Close so that the caller can read it after the form
            // has closed; overrides can change this step.
            NextScreen = screen;
            Close();
        }

        /// <summary>
        /// These controls are protected so that derived screens can use the menu and the grids
        /// directly.
        /// </summary>
        protected System.Windows.Forms.MenuStrip SoundMenu;
        protected System.Windows.Forms.DataGridView dgvChannel;
        protected System.Windows.Forms.TabControl tabChannelList;
        protected System.Windows.Forms.DataGridView dgvChannelTab1;
        protected System.Windows.Forms.DataGridView dgvChannelTab2;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;

        /// <summary>
        /// dgvChannel and tabChannelList share the same bounds, and the constructor makes exactly
        /// one of them visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.SoundMenu = new System.Windows.Forms.MenuStrip();
            this.dgvChannel = NewChannelGrid("dgvChannel");
            this.tabChannelList = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.dgvChannelTab1 = NewChannelGrid("dgvChannelTab1");
            this.dgvChannelTab2 = NewChannelGrid("dgvChannelTab2");
            this.tabChannelList.SuspendLayout();
            this.SuspendLayout();
            // 
            // SoundMenu
            // 
            this.SoundMenu.Location = new System.Drawing.Point(0, 0);
            this.SoundMenu.Name = "SoundMenu";
            this.SoundMenu.Size = new System.Drawing.Size(770, 26);
            this.SoundMenu.TabIndex = 0;
            // 
            // dgvChannel
            // 
            this.dgvChannel.Location = new System.Drawing.Point(12, 40);
            this.dgvChannel.Size = new System.Drawing.Size(360, 590);
            this.dgvChannel.TabIndex = 1;
            // 
            // tabChannelList
            // 
            this.tabPage1.Controls.Add(this.dgvChannelTab1);
            this.tabPage1.Text = "CH1～";
            this.tabPage2.Controls.Add(this.dgvChannelTab2);
            this.tabPage2.Text = "CH13～";
            this.dgvChannelTab1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvChannelTab2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabChannelList.Controls.Add(this.tabPage1);
            this.tabChannelList.Controls.Add(this.tabPage2);
            this.tabChannelList.Location = new System.Drawing.Point(12, 40);
            this.tabChannelList.Name = "tabChannelList";
            this.tabChannelList.SelectedIndex = 0;
            this.tabChannelList.Size = new System.Drawing.Size(360, 590);
            this.tabChannelList.TabIndex = 2;
            // 
            // CSoundBaseForm
            // 
            this.ClientSize = new System.Drawing.Size(770, 649);
            this.Controls.Add(this.tabChannelList);
            this.Controls.Add(this.dgvChannel);
            this.Controls.Add(this.SoundMenu);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MainMenuStrip = this.SoundMenu;
            this.MaximizeBox = false;
            this.Name = "CSoundBaseForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.tabChannelList.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// チャンネル一覧の DataGridView。クリック1回の選択変更は、処理の終わりに1回だけ通知する
        /// (Mono はクリックの途中で何度も通知する)。画面を閉じている間は通知しない。
        /// </summary>
        private class CChannelGrid : DataGridView
        {
            //! true の間は選択変更を通知しない
            public bool Closing;
            /// <summary>
            /// True only while the base OnMouseDown is running.
            /// </summary>
            private bool _InMouseDown;
            /// <summary>
            /// Records that at least one selection change was absorbed during the current click.
            /// </summary>
            private bool _Changed;

            protected override void OnMouseDown(MouseEventArgs e)
            {
                _InMouseDown = true;
                _Changed = false;
                try
                {
                    // The base handling may raise SelectionChanged several times; each one only
                    // sets _Changed.
                    base.OnMouseDown(e);
                }
                finally
                {
                    // Cleared in finally, so that an exception in the base handling cannot leave
                    // every later selection event swallowed.
                    _InMouseDown = false;
                }
                if (_Changed)
                {
                    // This goes back through the override; with _InMouseDown now false, the event
                    // is forwarded unless Closing is set.
                    OnSelectionChanged(EventArgs.Empty);
                }
            }

            protected override void OnSelectionChanged(EventArgs e)
            {
                if (_InMouseDown)
                {
                    _Changed = true;
                }
                else if (!Closing)
                {
                    base.OnSelectionChanged(e);
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The cast holds because NewChannelGrid creates all three grids as CChannelGrid.
            // Closing is set before base.Dispose so that tearing down the grids fires no selection
            // handlers.
            foreach (DataGridView dgv in new[] { dgvChannel, dgvChannelTab1, dgvChannelTab2 })
            {
                ((CChannelGrid)dgv).Closing = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// チャンネル一覧(CH、名前、種別、録音、時間)
        /// </summary>
        private static DataGridView NewChannelGrid(string name)
        {
            // Must stay a CChannelGrid, or the cast in Dispose fails.
            DataGridView dgv = new CChannelGrid();
            dgv.Name = name;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AllowUserToResizeRows = false;
            dgv.ReadOnly = true;
            // With single selection and FullRowSelect, SelectedRows has at most one row, and
            // clicking any cell selects that whole row.
            dgv.MultiSelect = false;
            dgv.RowHeadersVisible = false;
            dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgv.Columns.Add("colChannel", "CH");
            dgv.Columns.Add("colName", "名前");
            dgv.Columns.Add("colType", "種別");
            dgv.Columns.Add("colRecord", "録音");
            dgv.Columns.Add("colLength", "時間");
            // The column widths add up to 350, which fits the 360-wide grids.
            dgv.Columns[0].Width = 40;
            dgv.Columns[1].Width = 140;
            dgv.Columns[2].Width = 70;
            dgv.Columns[3].Width = 40;
            dgv.Columns[4].Width = 60;
            return dgv;
        }
    }
}
