/*
 * Implements a multi-row entry control for speech text. The whole text, including its "\r\n"
 * breaks, lives in _SpeechText, and SetViewText splits it over LineNum single-line TextBoxes of
 * CharNumByLine characters each. A PictureBox band sits above each row, and DrawTagPicture draws
 * accent underlines and pause images there. Keyboard, mouse and context-menu handlers change
 * _SpeechText first, then call SetViewText, SetCursor and SetUndrag in that order, and raise
 * SpeechTextInputEH. The caret is a row and column pair in SelectLine/Select and the other
 * selection end is DragLine/DragSelect; CharNumInLine and HasLineEnd, filled by SetViewText, turn
 * these pairs into offsets in _SpeechText. Setting LineNum, CharSize or CharNumByLine rebuilds
 * every row and empties the text, so SpeechText has to be set after them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TS_500PC.SoundLogic;
using SoundApp.SoundLogic;
using System.Drawing;
using SoundApp.Control;
using System.Threading;
using Microsoft.VisualBasic;
using SoundApp.Properties;

namespace SoundApp.Control
{
    /// <summary>
    /// A UserControl whose rows are created at run time by SetTextBox. InitializeComponent only
    /// supplies the scrolling panel and the Cut/Copy/Paste/Delete context menu, which SetTextBox
    /// attaches to every row box.
    /// </summary>
    public class CTextBoxForObnovikCmp : System.Windows.Forms.UserControl
    {
        /////////////////////////////////////////////////////////////////////////////

        public const int DEFAULT_PEN_SIZE = 3;

        /// <summary>
        /// CharOffset sent with SpeechTextInputEH after a successful Enter; it equals the length of
        /// the "\r\n" pair that Enter inserts.
        /// </summary>
        private const int ENTER_INPUT_CHAR_OFFSET = 2;
        /// <summary>
        /// CharOffset sent with SpeechTextInputEH after every other edit.
        /// </summary>
        private const int DEFAULT_INPUT_CHAR_OFFSET = 0;

        /// <summary>
        /// Created once in the constructor and reused. Each raise mutates the same instance, so a
        /// handler that keeps a reference sees later values.
        /// </summary>
        private TextInputEventArgs SpeechTextInputEventArgs;
        private TextCopyEventArgs SpeechTextCopyEventArgs;
        private TextPasteEventArgs SpeechTextPasteEventArgs;
        /// <summary>
        /// PictureBoxList holds LineNum + 1 bands, one above each text row plus one below the last;
        /// TextBoxList holds LineNum boxes. Index i in either list is also the number at the end of
        /// the control's Name.
        /// </summary>
        private List<PictureBox> PictureBoxList;
        private List<TextBox> TextBoxList;

        /// <summary>
        /// Offset in _SpeechText under the last right-click on a picture band. picSpeech_MouseDown
        /// sets it just before raising SpeechPictureRightClick, so handlers of that event read it
        /// here.
        /// </summary>
        public int RightClickCharIndex;

        /// <summary>
        /// Whole text with its "\r\n" breaks. The row boxes only show slices of it, so an edit
        /// changes this string first and SetViewText then refreshes the boxes.
        /// </summary>
        private string _SpeechText;
        /// <summary>
        /// Text last cut or copied from this control. SpeechTextPaste raises SpeechTextPasteEH only
        /// when the clipboard still equals it.
        /// </summary>
        private string CopySpeechText;
        /// <summary>
        /// Snapshot taken by SpeechTextInput so that a rejected keystroke can restore the text.
        /// </summary>
        private string PreSpeechText;
        /// <summary>
        /// Caret as a row (SelectLine) and a column (Select) inside that row's box. The column can
        /// equal CharNumByLine, which means after the last character of a full row.
        /// </summary>
        private int SelectLine;
        private int Select;
        /// <summary>
        /// Other end of a mouse selection. When it equals SelectLine/Select there is no selection,
        /// and that is the state SetUndrag sets.
        /// </summary>
        private int DragLine;
        private int DragSelect;
        /// <summary>
        /// True from a left press on a row or band until the next mouse-up, or a move without the
        /// left button.
        /// </summary>
        private bool _Draging;
        /// <summary>
        /// Text box whose mouse capture is released on each drag move, so that move events reach
        /// the box or band under the pointer.
        /// </summary>
        private object MouseDownSender;

        private int _LineNum;
        private int _CharSize;
        private float _CharSizePt;
        private int _CharNumByLine;
        /// <summary>
        /// Characters of _SpeechText used by each row, counting 2 for a trailing "\r\n". Summing
        /// the entries before a row gives that row's start offset, as GetCharNum does.
        /// </summary>
        private int[] CharNumInLine;
        /// <summary>
        /// True where a row ends with "\r\n" in _SpeechText instead of wrapping at CharNumByLine.
        /// </summary>
        private bool[] HasLineEnd;
        private bool _EditEnable;

        /// <summary>
        /// Row text seen by the previous SpeechTextInput call. The new text is compared with it so
        /// the special-character warning is not repeated for characters already reported.
        /// </summary>
        private string PreKeyInputText;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Panel pnlMainArea;
        private System.Windows.Forms.ContextMenuStrip cmsTextBox;
        private System.Windows.Forms.ToolStripMenuItem tsmCut;
        private System.Windows.Forms.ToolStripMenuItem tsmCopy;
        private System.Windows.Forms.ToolStripMenuItem tsmPaste;
        private System.Windows.Forms.ToolStripMenuItem tsmDelete;

        #region イベント

        /// <summary>
        /// Raised after edits to _SpeechText; CharOffset is 2 after Enter and 0 otherwise.
        /// </summary>
        public event EventHandler <TextInputEventArgs> SpeechTextInputEH;

        /// <summary>
        /// Raised on cut and copy, with the start offset and the character count taken from
        /// _SpeechText.
        /// </summary>
        public event EventHandler <TextCopyEventArgs> SpeechTextCopyEH;

        /// <summary>
        /// Raised after a paste whose clipboard text equals the text last cut or copied here, with
        /// the insert offset and length.
        /// </summary>
        public event EventHandler <TextPasteEventArgs> SpeechTextPasteEH;

        /// <summary>
        /// Raised on a right-click on a picture band while editing is enabled; the position is in
        /// RightClickCharIndex.
        /// </summary>
        public event EventHandler <EventArgs> SpeechPictureRightClick;

        /// <summary>
        /// Raised on each drag move that updates the selection.
        /// </summary>
        public event EventHandler <EventArgs> SelectionChangedSpeechText;

        #endregion

        #region プロパティ

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("入力行数")]
        public int LineNum {
            get { return _LineNum;}
            // Reallocates both per-row arrays for the new count, then rebuilds the row controls.
            // SetTextBox also empties _SpeechText, so any text must be set again afterwards.
            set {
                this._LineNum = value;
                this.CharNumInLine = new int[this._LineNum];
                this.HasLineEnd = new bool[this._LineNum];
                for (int i = 0; i < this._LineNum; i++) {
                    this.CharNumInLine[i] = 0;
                    this.HasLineEnd[i] = false;
                }
                SetTextBox();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("文字サイズ")]
        public int CharSize {
            get { return _CharSize; }
            set {
                // Pixel size of one character cell. Each row and band is CharNumByLine cells wide
                // and one cell high, and the mouse handlers divide X by this value to find a
                // column.
                this._CharSize = value;
                // Converts pixels to points at 0.75 points per pixel for the row font; for
                // example, 16 px gives 12 pt.
                this._CharSizePt = this._CharSize * 0.75f;
                // Control width is CharNumByLine cells plus 28 pixels; for example, 20 characters
                // of 16 px give 348. The panel is then fitted inside the panel's left and right
                // margins.
                this.Width = _CharNumByLine * CharSize + 28;
                this.pnlMainArea.Width = this.Width - pnlMainArea.Margin.Right - pnlMainArea.Margin.Left;
                // Rebuilding discards the current text, as it does for LineNum.
                SetTextBox();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("文字数")]
        public int CharNumByLine {
            get { return _CharNumByLine; }
            set {
                // Changes the wrap width. The same width formula as CharSize is applied and the
                // rows are rebuilt, which discards the text.
                this._CharNumByLine = value;
                this.Width = _CharNumByLine * CharSize + 28;
                this.pnlMainArea.Width = this.Width - pnlMainArea.Margin.Right - pnlMainArea.Margin.Left;
                SetTextBox();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("発音文章")]
        public string SpeechText {
            get { return _SpeechText; }
            set {
                // Replaces the whole text, spreads it over the rows and puts the caret after its
                // last character. With CharNumByLine 10, a 12-character text without breaks leaves
                // the caret on row 1 at column 2. No row-count check is made here, and SetViewText
                // shows nothing beyond the last row.
                this._SpeechText = value;
                SetViewText();
                int line = 0;
                int index = 0;
                GetCursorPosition(_SpeechText.Length, ref line, ref index);
                SetCursor(line, index);
                SetUndrag();
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("先頭からカーソル位置またはドラッグの先頭までの文字数（改行コードも含む）")]
        public int CursorIndex {
            // Offset of the selection's top end in _SpeechText: the characters of all rows above
            // it plus its column. For example, CharNumInLine {10, 5} with the top at row 1, column
            // 3 gives 13. With no selection this is the caret offset.
            get {return (GetCharNum(GetDragTopLine()) + GetDragTopIndex());}
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("ドラッグ中の文字数（改行コードも含む）")]
        public int SelectionLength
        {
            get
            {
                // Counts from the upper end to the end of its row, then the whole rows in between,
                // then the lower end's column. With the drag end at row 0, column 7, the caret at
                // row 2, column 3 and 10 characters per row, the result is (10 - 7) + 10 + 3 = 16.
                // Because CharNumInLine includes breaks, a selection across a row ending in "\r\n"
                // counts both characters.
                int sellen = 0;
                if (DragLine < SelectLine)
                {
                    sellen = sellen + (this.CharNumInLine[DragLine] - this.DragSelect);
                    for (int i = DragLine+1; i < SelectLine ; i++) {sellen = sellen + this.CharNumInLine[i];}
                    sellen = sellen + Select;
                }
                else if (DragLine == SelectLine) {sellen = Math.Abs(this.DragSelect - this.Select);}
                else
                {
                    sellen = sellen + (this.CharNumInLine[SelectLine] - Select);
                    for (int i = SelectLine+1; i < DragLine; i++) {sellen = sellen + this.CharNumInLine[i];}
                    sellen = sellen + this.DragSelect;
                }
                return (sellen);
            }
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("ドラッグ中を示すフラグ")]
        public bool Draging {
            get { return _Draging; }
            set { this._Draging = value;}
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("文章の編集を許可するかどうかのフラグ")]
        public bool EditEnable {
            get { return _EditEnable;}
            // Setting true re-enables rows according to the current text; setting false disables
            // every row.
            set {
                _EditEnable = value;
                if (_EditEnable) {SetEditEnable();}
                else {SetEditUnenable();}
            }
        }

        #endregion

        #region 色の変数定義

        /// <summary>
        /// Pen colours for each kind of tag, returned by SetPenColor.
        /// </summary>
        private System.Drawing.Color AccentColor = System.Drawing.Color.FromArgb(230, 0, 18);
        private System.Drawing.Color PhonemeColor = System.Drawing.Color.Blue;
        private System.Drawing.Color PitchColor = System.Drawing.Color.Orange;
        private System.Drawing.Color SayasColor = System.Drawing.Color.Green;
        private System.Drawing.Color SpeedColor = System.Drawing.Color.Yellow;
        private System.Drawing.Color SubColor = System.Drawing.Color.Pink;
        private System.Drawing.Color VolumeColor = System.Drawing.Color.Violet;
        private System.Drawing.Color PauseColor = System.Drawing.Color.SkyBlue;
        
        #endregion

        /// <summary>
        /// 発音文章入力用コントロールのコンストラクタです。
        /// </summary>
        public CTextBoxForObnovikCmp()
        {
            // After InitializeComponent only the panel and the menu exist. No row boxes are
            // created until LineNum, CharSize or CharNumByLine is set, and the methods that index
            // TextBoxList need that first.
            InitializeComponent();
            // Fits the panel inside the control's area, less the panel's own margins.
            pnlMainArea.Width = this.Width - pnlMainArea.Margin.Right - pnlMainArea.Margin.Left;
            pnlMainArea.Height = this.Height - pnlMainArea.Margin.Top - pnlMainArea.Margin.Bottom;
            SpeechTextInputEventArgs = new TextInputEventArgs();
            SpeechTextCopyEventArgs = new TextCopyEventArgs();
            SpeechTextPasteEventArgs = new TextPasteEventArgs();
            // Both strings start empty, so the Equals comparisons in paste and input have a value
            // to compare on their first use.
            CopySpeechText = "";
            PreKeyInputText = "";
        }

        #region イベントメソッド

        /// <summary>
        /// 発音文章が入力された際に発生するイベントを呼び出すメソッドです。
        /// </summary>
        /// <param name="e"></param>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("発音文章が入力された際に発生するイベント")]
        protected virtual void OnSpeechTextInput(EventArgs e) {
            // Raises with the shared SpeechTextInputEventArgs field whatever e is; callers set
            // CharOffset on that field before calling.
            if (SpeechTextInputEH != null) {
                SpeechTextInputEH(this, SpeechTextInputEventArgs);
            }
        }

        /// <summary>
        /// 発音文章がコピー、切り取りされた際に発生するイベントを呼び出すメソッドです。
        /// </summary>
        /// <param name="e"></param>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("発音文章がコピー、切り取りされた際に発生するイベント")]
        protected virtual void OnSpeechTextCopy(EventArgs e) {
            // Passes the shared SpeechTextCopyEventArgs, whose StartIndex and CopyCharNum the
            // caller has just set.
            if (SpeechTextCopyEH != null) {
                SpeechTextCopyEH(this, SpeechTextCopyEventArgs);
            }
        }

        /// <summary>
        /// 発音文章が貼付された際に発生するイベントを呼び出すメソッドです。
        /// </summary>
        /// <param name="e"></param>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("発音文章が貼付された際に発生するイベント")]
        protected virtual void OnSpeechTextPaste(EventArgs e)
        {
            // Passes the shared SpeechTextPasteEventArgs, whose InsertIndex and InsertCharNum
            // SpeechTextPaste has just set.
            if (SpeechTextPasteEH != null) {
                SpeechTextPasteEH(this, SpeechTextPasteEventArgs);
            }
        }

        /// <summary>
        /// ピクチャーボックスを右クリックした際に発生するイベントを呼び出すメソッドです。
        /// </summary>
        /// <param name="e"></param>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("ピクチャーボックスを右クリックした際に発生するイベント")]
        protected virtual void OnSpeechPictureRightClick(EventArgs e) {
            if (SpeechPictureRightClick != null) {
                SpeechPictureRightClick(this, e);
            }
        }

        /// <summary>
        /// 文章が選択された際に発生するイベントを呼び出すメソッドです。
        /// </summary>
        /// <param name="e"></param>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("文章が選択（ドラッグ）された際に発生するイベント")]
        protected virtual void OnSelectionChangedSpeechText(EventArgs e) {
            if (SelectionChangedSpeechText != null) {
                SelectionChangedSpeechText(this, e);
            }
        }

        #endregion

        #region コントロールのイベント

        /// <summary>
        /// テキストボックスが編集されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textSpeech_TextChanged(object sender, EventArgs e) {
            // Runs for every text change in a row box, including changes made by SetViewText.
            // Modified separates the user's typing, which becomes a change to _SpeechText, from
            // the control's own updates.
            try {
                // 発音文章の一部の文字列（文章の最後に）追加する
                if (((TextBox)sender).Modified) {
                    // Mono では Text を設定しても Modified が戻らないため、入力を受けたここで戻す
                    ((TextBox)sender).Modified = false;
                    // The row's text without breaks must pass CCommonLogic.IsFullChar; otherwise
                    // the else branch drops the typed character.
                    if (CCommonLogic.IsFullChar(((TextBox)sender).Text.Replace("\r\n", ""))) {
                        // Typing over a selection: the selected parts are cut out of each box from
                        // the bottom row up, and the break flags of all but the lowest selected
                        // row are cleared. The same range is then removed from _SpeechText, and
                        // the caret goes to the top end before the new character is merged.
                        if (SelectionLength > 0) {
                            // ドラッグ中の文字列を削除
                            for (int i = GetDragEndLine(); i >= GetDragTopLine(); i--) { // 文字列を削除
                                if (TextBoxList[i].SelectionLength != 0) {TextBoxList[i].Text = TextBoxList[i].Text.Remove(TextBoxList[i].SelectionStart, TextBoxList[i].SelectionLength);}
                                if (i != GetDragEndLine()) {HasLineEnd[i] = false;}
                            }
                            _SpeechText = _SpeechText.Remove(CursorIndex, SelectionLength);
                            SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                            OnSpeechTextInput(SpeechTextInputEventArgs);
                            SetCursor(GetDragTopLine(), GetDragTopIndex());
                        }
                        // Remove(0, 10) strips the "textSpeech" prefix from the Name, leaving the
                        // row index that SetTextBox appended.
                        SpeechTextInput(((TextBox)sender).Text, int.Parse(((TextBox)sender).Name.Remove(0, 10)));
                    }
                    else {
                        // Rejected input: SetViewText rewrites the row from _SpeechText, which
                        // still lacks the typed character, and the caret goes one column before
                        // where the box left it.
                        int sel = ((TextBox)sender).SelectionStart;
                        int lin = int.Parse(((TextBox)sender).Name.Remove(0, 10));
                        SetViewText();
                        SetCursor(lin, sel - 1);
                        SetUndrag();
                    }
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// テキストボックスでマウスのボタンが押されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textSpeech_MouseDown(object sender, MouseEventArgs e) {
            try {
                // A left press starts a new selection: the caret goes where the box put it, the
                // drag end collapses onto it and dragging begins.
                if (e.Button == MouseButtons.Left) {
                    int line = int.Parse(((TextBox)sender).Name.Remove(0, 10));
                    SetCursor(line, ((TextBox)sender).SelectionStart);
                    SetUndrag();
                    this._Draging = true;
                    MouseDownSender = sender;

                    // ピクチャーボックスからドラッグされた際に、複数の選択範囲が存在しないように
                    for (int i = 0; i < TextBoxList.Count; i++) {
                        TextBoxList[i].SelectionStart = 0;
                        TextBoxList[i].SelectionLength = 0;
                    }
                    // Restores the caret in its own box after the loop above cleared every box's
                    // selection start.
                    TextBoxList[SelectLine].SelectionStart = Select;
                }
                else if (e.Button == MouseButtons.Right) {
                    ((TextBox)sender).Capture = false;
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// 枠内のTextBox, PictureBoxではない部分でマウスのボタンが押されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pnlMainArea_MouseDown(object sender, MouseEventArgs e) {
            try {
                // A press on the panel outside the rows and bands puts the caret at the end of the
                // last row that holds text. If that row ends with "\r\n", the caret goes to the
                // start of the next row instead.
                int lin = GetLastLine();
                if (HasLineEnd[lin]) {
                    lin++;
                }
                // If that next row would be LineNum, the index is out of range; the exception is
                // caught and the caret stays where it was.
                SetCursor(lin, TextBoxList[lin].TextLength);
                SetUndrag();
            }
            catch (Exception) {}
        }

        /// <summary>
        /// テキストボックスでマウスが動いたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textSpeech_MouseMove(object sender, MouseEventArgs e) {
            try {
                // A move counts as a drag only while the left button is held after a press started
                // one; any other move ends dragging.
                if (_Draging && e.Button == MouseButtons.Left) {
                    ((TextBox)MouseDownSender).Capture = false;
                    // Blocks the UI thread for 100 ms on each move event that qualifies.
                    Thread.Sleep(100);
                    // The box under the pointer becomes the drag end's row.
                    DragLine = int.Parse(((TextBox)sender).Name.Remove(0, 10));
                    // Column from X with a one-third-cell offset, so the boundary falls two thirds
                    // into a character. With 16 px cells, X = 42 gives (42 + 5) / 16 = 2 and X =
                    // 43 gives 3.
                    DragSelect = (e.X + _CharSize / 3) / _CharSize;
                    // Clamped to the row's visible length.
                    if (DragSelect > TextBoxList[DragLine].Text.Length){DragSelect = TextBoxList[DragLine].Text.Length;}
                    // Brings the band above the previous row into view, and the next row's box
                    // when a used row follows, so the panel scrolls as the drag nears an edge.
                    if (DragLine != 0) {
                        pnlMainArea.ScrollControlIntoView(PictureBoxList[DragLine - 1]);
                    }
                    if (DragLine != LineNum - 1 && DragLine < GetLastLine()) {
                        pnlMainArea.ScrollControlIntoView(TextBoxList[DragLine + 1]);
                    }
                    // Paints the new range in the boxes, then reports it.
                    SetSentenceDrag();
                    OnSelectionChangedSpeechText(EventArgs.Empty);
                }
                else {
                    _Draging = false;
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// ピクチャーボックスでマウスが動いたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picSpeech_MouseMove(object sender, MouseEventArgs e) {
            try {
                if (_Draging && e.Button == MouseButtons.Left) {
                    // Remove(0, 9) strips "picSpeech", leaving the band index. The extra band with
                    // index LineNum is clamped to the last row below.
                    int line = int.Parse(((PictureBox)sender).Name.Remove(0, 9));
                    // Bands below the last row that holds text are ignored.
                    if (line <= GetLastLine()) {
                        ((TextBox)MouseDownSender).Capture = false;
                        Thread.Sleep(100);
                        DragLine = line;
                        if (DragLine > LineNum - 1) {
                            DragLine = LineNum - 1;
                        }
                        DragSelect = (e.X + _CharSize / 3) / _CharSize;
                        if (DragSelect > TextBoxList[DragLine].Text.Length){DragSelect = TextBoxList[DragLine].Text.Length;}
                        if (DragLine != 0) {
                            pnlMainArea.ScrollControlIntoView(PictureBoxList[DragLine - 1]);
                        }
                        if (DragLine != LineNum - 1 && DragLine < GetLastLine()) {
                            pnlMainArea.ScrollControlIntoView(TextBoxList[DragLine + 1]);
                        }
                        SetSentenceDrag();
                        OnSelectionChangedSpeechText(EventArgs.Empty);
                    }
                }
                else {
                    _Draging = false;
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// マウスのボタンが離されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Component_MouseUp(object sender, MouseEventArgs e) {
            // Any mouse-up on a row or band ends dragging; the selection stays as it is.
            _Draging = false;
        }

        /// <summary>
        /// ピクチャーボックスでマウスのボタンが押されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picSpeech_MouseDown(object sender, MouseEventArgs e) {
            try {
                // Band presses do nothing while editing is disabled.
                if (_EditEnable) {
                    int line = int.Parse(((PictureBox)sender).Name.Remove(0, 9));
                    // カーソルの最終行位置を取得
                    int lastline = GetLastLine();

                    // Right press: the column comes from X without rounding, so X = 40 with 16 px
                    // cells gives column 2, which is added to the start offset of the band's row.
                    // The band index can be LineNum for the bottom band.
                    if (e.Button == MouseButtons.Right) {
                        int sel = e.X / _CharSize;
                        RightClickCharIndex = this.GetCharNum(line) + sel;
                        OnSpeechPictureRightClick(EventArgs.Empty);
                    }

                    // A left press on band i acts like a press in text row i, directly below it.
                    if (e.Button == MouseButtons.Left) {
                        // アイコン行の場合
                        if (line > LineNum - 1) {
                            line = LineNum - 1;
                        }
                        // Same two-thirds rounding as in the text rows.
                        int sel = (e.X + _CharSize / 3) / _CharSize;
                        if (sel > TextBoxList[line].Text.Length) {sel = TextBoxList[line].Text.Length;}
                        // Dragging starts even though the press was on a band, so later moves over
                        // rows extend the selection.
                        this._Draging = true;

                        // カーソルの最終行以降でなければカーソルを移動
                        if (line <= lastline) {
                            SetCursor(line, sel);
                            SetUndrag();
                        }
                        // カーソルの最終行以降ならカーソルを最終行に移動
                        else {
                            // Below the last used row, the caret goes to the end of that row, or
                            // one row further when the text ends with a line break.
                            if (_SpeechText.Length > 0) {
                                if (_SpeechText[_SpeechText.Length - 1].Equals('\n')) {
                                    lastline++;
                                }
                            }
                            SetCursor(lastline, TextBoxList[lastline].Text.Length);
                            SetUndrag();
                        }
                        // The pressed row's text box becomes the capture owner that drag moves
                        // release.
                        MouseDownSender = TextBoxList[line];
                        ((PictureBox)sender).Capture = false;
                    }
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// コンテキストメニュの項目がクリックされたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmsTextBox_ItemClicked(object sender, ToolStripItemClickedEventArgs e) {
            // Menu items are told apart by Name; Cut, Copy and Delete act only when there is a
            // selection.
            string name = e.ClickedItem.Name;
            switch (name) {
                case "tsmCut":
                    if (SelectionLength != 0) {SpeechTextCut();}
                    break;
                case "tsmCopy":
                    if (SelectionLength != 0) {SpeechTextCopy();}
                    break;
                case "tsmPaste":
                {
                    // Paste first simulates the result. A return of 0 means the text still fits;
                    // any other value is the overflow count, which is shown to the user, and
                    // nothing is pasted.
                    int charnum = SentenceCharNumChek();
                    if (charnum == 0) {
                        // The selection is removed before pasting, so the clipboard text replaces
                        // it.
                        if (SelectionLength != 0) {SpeechTextDelete();}
                        SpeechTextPaste();
                    }
                    else {
                        CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_InputTextCharNumOverError, charnum.ToString(), "メッセージ編集");
                    }
                    break;
                }
                case "tsmDelete":
                    if (SelectionLength != 0) {SpeechTextDelete();}
                    break;
            }
        }

        /// <summary>
        /// テキストボックスでキーが押されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textSpeech_KeyDown(object sender, KeyEventArgs e) {
            try {
                // Row index of the key's box, taken from the Name suffix.
                int line = int.Parse(((TextBox)sender).Name.Remove(0, 10));
                // Ctrlキーが押されていた場合
                if (e.Control) {
                    switch (e.KeyCode) {
                        // アンドゥー制御
                        case Keys.W:
                        // Ctrl+W and Ctrl+Y are not handled here and are left to the box.
                        case Keys.Y:
                            break;
                        case Keys.X:
                            // Ctrl+X cuts through SpeechTextCut; the key press is not suppressed.
                            if (SelectionLength != 0) {SpeechTextCut();}
                            break;
                        case Keys.C:
                            if (SelectionLength != 0) {
                                // SuppressKeyPress keeps the character message away from the box,
                                // so the box does not act on Ctrl+C itself.
                                e.SuppressKeyPress = true;
                                SpeechTextCopy();
                            }
                            break;
                        case Keys.V:
                            // Suppressed in every case, so the box does not paste by itself; the
                            // paste goes through the row-count check and SpeechTextPaste.
                            e.SuppressKeyPress = true;
                            int charnum = SentenceCharNumChek();
                            if (charnum == 0) {
                                if (SelectionLength != 0) {SpeechTextDelete();}
                                SpeechTextPaste();
                            }
                            else {
                                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_InputTextCharNumOverError, charnum.ToString(), "メッセージ編集");
                            }
                            break;
                        case Keys.A:
                            // Ctrl+A is marked handled here, and its character is also swallowed
                            // in textSpeech_KeyPress.
                            e.Handled = true;
                            break;
                        // テキストボックスの部分アンドゥを禁止
                        case Keys.Z:
                            ((TextBox)sender).ClearUndo();
                            e.Handled = true;
                            break;
                    }
                }
                else if (e.Shift) {
                    // Shift with an arrow is blocked, so arrow keys cannot extend a selection.
                    switch (e.KeyCode) {
                        case Keys.Left:
                        case Keys.Up:
                        case Keys.Right:
                        case Keys.Down:
                            e.Handled = true;
                            break;
                    }
                }
                else {
                    // No selection: arrow and editing keys act on _SpeechText, and SetUndrag then
                    // collapses the selection onto the new caret.
                    if (SelectionLength == 0) {
                        // Syncs the stored caret with the box before acting.
                        SetCursor(line, TextBoxList[line].SelectionStart);
                        switch (e.KeyCode) {
                            // ↓ or →
                            case Keys.Right:
                            // At a row end the caret jumps to column 0 of the next row when it is
                            // not the final box and the current last row either lies below this
                            // one or ends with a break.
                            case Keys.Down:
                                // カーソルが行の最後の場合
                                if (TextBoxList[line].SelectionStart == TextBoxList[line].Text.Length) {
                                    // カーソルの最終行以前である場合、または、最終行であり最終行が改行コードで終了している場合
                                    int MaxLine = GetLastLine();
                                    if ((line < MaxLine || (line == MaxLine && HasLineEnd[MaxLine]))
                                    // かつ、カーソルが最終行である場合
                                        && line != (_LineNum - 1)) {
                                        SetCursor(line + 1, 0);
                                    }
                                }
                                // カーソルが行の最後でない場合
                                else {
                                    // The key is left unhandled for the box, and Select is
                                    // advanced by one beside it.
                                    Select = TextBoxList[line].SelectionStart + 1;
                                }
                                break;
                            // ↑ or ←
                            case Keys.Left:
                            // At a row start the caret jumps to the end of the previous row;
                            // elsewhere Select steps back by one and the key is left to the box.
                            case Keys.Up:
                                // カーソルが行の先頭の場合
                                if (TextBoxList[line].SelectionStart == 0) {
                                    if (line != 0) {
                                        SetCursor(line - 1, TextBoxList[line - 1].Text.Length);
                                    }
                                }
                                // カーソルが行の先頭でない場合
                                else {
                                    Select = TextBoxList[line].SelectionStart - 1;
                                }
                                break;
                            // BackSpace
                            case Keys.Back:
                                // Backspace is handled fully here, so the box does not delete its
                                // own copy of the character.
                                e.Handled = true;
                                // カーソルが行の先頭の場合
                                if (TextBoxList[line].SelectionStart == 0) {
                                    if (line != 0) {
                                        // The previous row's length, read before any change,
                                        // becomes the caret column after a break is removed.
                                        int index = TextBoxList[line - 1].Text.Length;
                                        // If the previous row ends with "\r\n", that break is
                                        // removed. Otherwise the previous row wrapped, so the
                                        // character just before the caret is deleted and the caret
                                        // goes to column CharNumByLine - 1 of that row.
                                        if (DeleteLineEnd(line - 1)) {
                                            SetViewText();
                                            SetCursor(line - 1, index);
                                        }
                                        else {
                                            _SpeechText = _SpeechText.Remove(CursorIndex - 1, 1);
                                            SetViewText();
                                            SetCursor(line - 1, CharNumByLine - 1);
                                        }
                                    }
                                }
                                // カーソルが行の先頭の次の場合
                                else if (TextBoxList[line].SelectionStart == 1) {
                                    // Deleting the first character of a row: if the previous row
                                    // wraps into this one, the caret moves to that row's end,
                                    // which is the same offset. After a break, it stays at column
                                    // 0.
                                    _SpeechText = _SpeechText.Remove(CursorIndex - 1, 1);
                                    SetViewText();
                                    if (line != 0) {
                                        if (!HasLineEnd[line - 1]) {
                                            SetCursor(line - 1, TextBoxList[line - 1].Text.Length);
                                        }
                                        else {
                                            SetCursor(line, 0);
                                        }
                                    }
                                    else {
                                        SetCursor(0, 0);
                                    }
                                }
                                // カーソルが行の先頭・先頭の次以外の場合
                                else {
                                    // The column is saved before the text changes, so the caret
                                    // comes back one place to the left after the refresh.
                                    int index = TextBoxList[line].SelectionStart - 1;
                                    _SpeechText = _SpeechText.Remove(CursorIndex - 1, 1);
                                    SetViewText();
                                    SetCursor(line, index);
                                }
                                // Raised even when nothing was removed, for example on Backspace
                                // at row 0, column 0.
                                SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                                OnSpeechTextInput(SpeechTextInputEventArgs);
                                break;
                            // Delete
                            case Keys.Delete:
                                // At a row end, Delete removes the row's "\r\n" if it has one.
                                // Otherwise it removes the character at CursorIndex, which for a
                                // wrapped row is the first character of the next row.
                                e.Handled = true;
                                // カーソルが最後部の場合
                                if (TextBoxList[line].SelectionStart == TextBoxList[line].Text.Length) {
                                    if (DeleteLineEnd(line)) {
                                        SetViewText();
                                        // DeleteLineEnd does not move SelectLine or Select, so the
                                        // same caret is applied again to the refreshed row.
                                        SetCursor(SelectLine, Select);
                                    }
                                    else {
                                        // Nothing is removed when the caret is at the end of the
                                        // text.
                                        if (CursorIndex != _SpeechText.Length) {
                                            _SpeechText = _SpeechText.Remove(CursorIndex, 1);
                                            SetViewText();
                                        }
                                    }
                                }
                                else {
                                    if (CursorIndex != _SpeechText.Length) {
                                        int index = TextBoxList[line].SelectionStart;
                                        _SpeechText = _SpeechText.Remove(CursorIndex, 1);
                                        SetViewText();
                                        SetCursor(line, index);
                                    }
                                }
                                SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                                OnSpeechTextInput(SpeechTextInputEventArgs);
                                break;
                            // 改行
                            case Keys.Return:
                                int next_line = 0;
                                // InsertLineEnd checks the row budget. On failure the text is
                                // unchanged and SetViewText only redraws it.
                                bool suc = InsertLineEnd(line, ((TextBox)sender).SelectionStart, ref next_line);
                                SetViewText();
                                if (suc) {
                                    SetCursor(next_line, 0);
                                    // Offset 2 marks the inserted break for listeners.
                                    SpeechTextInputEventArgs.CharOffset = ENTER_INPUT_CHAR_OFFSET;
                                    OnSpeechTextInput(SpeechTextInputEventArgs);
                                }
                                break;
                        }
                        // Collapses the drag state onto the caret set above.
                        SetUndrag();
                    }
                    else {
                        switch (e.KeyCode) {
                            case Keys.Left:
                            case Keys.Up:
                            case Keys.Right:
                            case Keys.Down:
                                // An arrow collapses the selection onto its drag end, because
                                // SetCursor moves SelectLine/Select to DragLine/DragSelect.
                                SetCursor(DragLine, DragSelect);
                                break;
                            // BackSpace
                            case Keys.Back:
                                e.Handled = true;
                                // Only _SpeechText changes here. Handled does not stop the
                                // following key press, and textSpeech_KeyPress refreshes the rows
                                // and caret while DragLine/DragSelect still describe the old
                                // selection.
                                _SpeechText = _SpeechText.Remove(CursorIndex, SelectionLength);
                                break;
                            // Delete
                            case Keys.Delete:
                                e.Handled = true;
                                // Removes the selection from _SpeechText, refreshes the rows and
                                // leaves the caret at the top end.
                                SpeechTextDelete();
                                break;
                            // 改行
                            case Keys.Return:
                                int next_line = 0;
                                // The break goes at the top end, and InsertLineEnd also removes
                                // the selected text.
                                bool suc = InsertLineEnd(GetDragTopLine(), GetDragTopIndex(), ref next_line);
                                SetViewText();
                                if (suc) {
                                    SetCursor(next_line, 0);
                                    SetUndrag();
                                    SpeechTextInputEventArgs.CharOffset = ENTER_INPUT_CHAR_OFFSET;
                                    OnSpeechTextInput(SpeechTextInputEventArgs);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception) {
            }
        }

        /// <summary>
        /// テキストボックスでキーが押されたときに発生します。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textSpeech_KeyPress(object sender, KeyPressEventArgs e) {
            // Backspace character: the box's own deletion is blocked. After a KeyDown that removed
            // a selection from _SpeechText, SelectionLength is still non-zero here, so the rows
            // and caret are refreshed. With no selection nothing more happens.
            if(e.KeyChar == (char)8) {
                e.Handled = true;
                if(SelectionLength != 0) {
                    SetViewText();
                    SetCursor(GetDragTopLine(), GetDragTopIndex());
                    SetUndrag();
                    SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                    OnSpeechTextInput(SpeechTextInputEventArgs);
                }
            }
            else if(e.KeyChar == (char)1 || e.KeyChar == (char)22 || e.KeyChar == '\r') {
                e.Handled = true;
            }
        }

        #endregion

        #region 文字列操作

        /// <summary>
        /// 各行の文章を発音文章に挿入します。
        /// </summary>
        /// <param name="input_line_text"></param>
        /// <param name="line"></param>
        private void SpeechTextInput(string input_line_text, int line) {
            // Merges one typed character into _SpeechText. MakeSpeechText rebuilds the text from
            // the boxes; the result is rejected if it needs more rows than exist or contains
            // special characters. Otherwise the caret moves one place forward, wrapping to the
            // next row.
            PreSpeechText = _SpeechText;
            int preSelect = Select;
            bool charovf = false;
            string msg = "";
            _SpeechText = MakeSpeechText(input_line_text, line);
            // A positive count from SentenceCharNumChek means overflow. The previous text is
            // restored and the caret is not advanced.
            if (SentenceCharNumChek(_SpeechText) > 0) {
                _SpeechText = PreSpeechText;
                charovf = true;
            }
            // idx is the first position where the row text differs from the previous call's. The
            // dialog appears only when the text changed or differs from position 0, and only for
            // special characters at or after idx, so characters already reported are not reported
            // again.
            int idx = CCommonLogic.GetFirstDifferentIndex(PreKeyInputText, input_line_text);
            bool sameflag = PreKeyInputText.Equals(input_line_text);
            PreKeyInputText = input_line_text;
            if (CCommonLogic.ContainSpecialChar(input_line_text, ref msg)) {
                _SpeechText = PreSpeechText;
                charovf = true;
                if (!sameflag || idx == 0) {
                    if (CCommonLogic.ContainSpecialChar(input_line_text, idx, ref msg)) {
                        CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_InputTextSpecialCharError, msg, "メッセージ編集");
                    }
                    // With a difference at position 0 the memory is cleared, so the next call
                    // compares against an empty string.
                    if (idx == 0) {
                        PreKeyInputText = "";
                    }
                }
            }
            if (!charovf) {
                // Advances the column with wrapping. With CharNumByLine 10, preSelect 4 gives
                // column 5 on the same row. 9 gives column 10, the end of the same full row. 10
                // gives column 1 on the next row.
                if ((preSelect + 1) % CharNumByLine == 0) {
                    Select = CharNumByLine;
                }
                else {
                    Select = (preSelect + 1) % CharNumByLine;
                    SelectLine = SelectLine + ((preSelect + 1) / CharNumByLine);
                }
                // Past the last row, the caret stays at the end of the last row.
                if (SelectLine >= _LineNum) {
                    SelectLine = _LineNum - 1;
                    Select = CharNumByLine;
                }
            }
            // The refresh and caret placement run on both paths, so a rejected character
            // disappears from the box.
            SetViewText();
            SetCursor(SelectLine, Select);
            SetUndrag();
            SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
            OnSpeechTextInput(SpeechTextInputEventArgs);
        }

        /// <summary>
        /// 発音文章を切り取り、ドラッグ部分を削除します。
        /// </summary>
        private void SpeechTextCut() {
            try {
                // The clipboard, the event and the removal all use the same offset and length, and
                // both are read before anything changes _SpeechText.
                CopySpeechText = _SpeechText.Substring(CursorIndex, SelectionLength);
                System.Windows.Forms.Clipboard.SetText(CopySpeechText);
                SpeechTextCopyEventArgs.StartIndex = CursorIndex;
                SpeechTextCopyEventArgs.CopyCharNum = SelectionLength;
                OnSpeechTextCopy(SpeechTextCopyEventArgs);
                _SpeechText = _SpeechText.Remove(CursorIndex, SelectionLength);
                SetViewText();
                // The stale drag fields still point at the top end, so the caret lands where the
                // removed range began.
                SetCursor(GetDragTopLine(), GetDragTopIndex());
                SetUndrag();
                SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                OnSpeechTextInput(SpeechTextInputEventArgs);
            }
            catch (Exception) {}
        }

        /// <summary>
        /// 発音文章をコピーします。
        /// </summary>
        private void SpeechTextCopy() {
            try {
                // If the range reaches the end of the text or beyond, the copy is clipped to the
                // remaining characters and the event reports that shorter count.
                if ((CursorIndex + SelectionLength) < _SpeechText.Length) {
                    CopySpeechText = _SpeechText.Substring(CursorIndex, SelectionLength);
                    SpeechTextCopyEventArgs.CopyCharNum = SelectionLength;
                }
                else {
                    CopySpeechText = _SpeechText.Substring(CursorIndex, _SpeechText.Length - CursorIndex);
                    SpeechTextCopyEventArgs.CopyCharNum = _SpeechText.Length - CursorIndex;
                }
                System.Windows.Forms.Clipboard.SetText(CopySpeechText);
                SpeechTextCopyEventArgs.StartIndex = CursorIndex;
                OnSpeechTextCopy(SpeechTextCopyEventArgs);
            }
            catch (Exception) {}
        }

        /// <summary>
        /// 発音文章を貼付けます。
        /// </summary>
        private void SpeechTextPaste() {
            // The clipboard is read once here; it must still hold the same text later for the
            // paste event to be raised.
            string pasteText = Clipboard.GetText();
            string msg = "";
            try {
                // 入力済み発音文章に貼付
                if (CCommonLogic.ContainSpecialChar(pasteText.Replace("\r\n", ""), ref msg)) {
                    // After the warning, each surrogate pair is replaced by "?"; Replace changes
                    // every copy of that pair at once.
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_InputTextSpecialCharError, "メッセージ編集");
                    for (int i = 0; i < pasteText.Length; i++) {
                        if (Char.IsSurrogate(pasteText[i])) {
                            pasteText = pasteText.Replace(pasteText.Substring(i, 2), "?");
                        }
                    }
                }
                // Backslashes become the full-width yen sign, and StrConv widens the text for
                // locale 1041 (Japanese). This matches the conversion SentenceCharNumChek applies
                // when it checks the paste beforehand.
                pasteText = pasteText.Replace("\\", "￥");
                pasteText = Strings.StrConv(pasteText, VbStrConv.Wide, 1041);  // 全角化
                // The pasted text without breaks must pass IsFullChar; otherwise an error dialog
                // is shown and the text is left unchanged.
                if (CCommonLogic.IsFullChar(pasteText.Replace("\r\n", ""))) {
                    // No selection is removed here; callers delete it first, so CursorIndex is the
                    // caret offset.
                    _SpeechText = _SpeechText.Insert(CursorIndex, pasteText);
                    SetViewText();
                    int line = 0;
                    int index = 0;
                    // Offset kept from before the caret moves, for the paste event.
                    int index_tmp = CursorIndex;
                    // The caret goes after the pasted text; for example, pasting 3 characters at
                    // offset 5 puts it at offset 8, converted to a row and column.
                    GetCursorPosition(CursorIndex + pasteText.Length, ref line, ref index);
                    SetCursor(line, index);
                    SetUndrag();
                    SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                    OnSpeechTextInput(SpeechTextInputEventArgs);
                    // 文章全体を貼付したかを検証するため、クリップボードの内容の再確認
                    if (CopySpeechText.Equals(System.Windows.Forms.Clipboard.GetText())) {
                        // Listeners receive the offset and the length of the inserted text, after
                        // widening.
                        SpeechTextPasteEventArgs.InsertIndex = index_tmp;
                        SpeechTextPasteEventArgs.InsertCharNum = pasteText.Length;
                        OnSpeechTextPaste(SpeechTextPasteEventArgs);
                    }
                }
                else {
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_InputTextError, "メッセージ編集");
                }
            }
            catch (Exception) {}
        }

        /// <summary>
        /// 発音文章を削除します。
        /// </summary>
        private void SpeechTextDelete() {
            try {
                // Removes the selected range and leaves the caret at its top end.
                _SpeechText = _SpeechText.Remove(CursorIndex, SelectionLength);
                SetViewText();
                SetCursor(GetDragTopLine(), GetDragTopIndex());
                SetUndrag();
                SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                OnSpeechTextInput(SpeechTextInputEventArgs);
            }
            catch (Exception) {}
        }

        /// <summary>
        /// テキストボックスに入力された文章から発音文章を作ります。
        /// </summary>
        /// <param name="input_line_text"></param>
        /// <param name="line"></param>
        /// <returns></returns>
        private string MakeSpeechText(string input_line_text, int line) {
            // Builds the text after one keystroke from the boxes' current contents, adding "\r\n"
            // after each row whose HasLineEnd is set.
            string speechtext = "";
            int toplin = GetDragTopLine();
            int topidx = GetDragTopIndex();

            try {
                // When the edited row is the selection's top row, the box already holds the new
                // character, so all boxes are joined as they are.
                if (toplin == line) {
                    for (int i = 0; i < _LineNum; i++) {
                        speechtext = speechtext + TextBoxList[i].Text;
                        if (HasLineEnd[i]) {speechtext = speechtext + "\r\n";}
                    }
                }
                else {
                    // Otherwise the first character of the edited row's text counts as the typed
                    // one. It is inserted into the top row at the top column, and the rest of the
                    // edited row is kept.
                    for (int i = 0; i < _LineNum; i++) {
                        if (i == line) {
                            speechtext = speechtext + input_line_text.Substring(1);                            
                            if (HasLineEnd[i]) {speechtext = speechtext + "\r\n";}
                        }
                        else if (i == toplin) {
                            speechtext = speechtext + TextBoxList[i].Text.Insert(topidx , input_line_text.Substring(0, 1));
                            if (HasLineEnd[i]) {speechtext = speechtext + "\r\n";}
                        }
                        else {
                            speechtext = speechtext + TextBoxList[i].Text;
                            if (HasLineEnd[i]) {speechtext = speechtext + "\r\n";}
                        }
                    }
                }
            }
            catch (Exception ){}
            // After an exception, the string built so far is returned.
            return speechtext;
        }

        /// <summary>
        /// 発音文章を表示します。
        /// </summary>
        public void SetTextBox() {
            // Rebuilds every row: removes the old controls from the panel, disposes them and their
            // fonts, then creates LineNum bands and boxes plus one extra band.
            pnlMainArea.Controls.Clear();
            // 作り直す前のテキストボックス、ピクチャーボックスとフォントを破棄
            if (this.TextBoxList != null) {
                this.TextBoxList.ForEach(t => { t.Dispose(); t.Font.Dispose(); });
                this.PictureBoxList.ForEach(p => p.Dispose());
            }
            this.PictureBoxList = new List<PictureBox>(_LineNum + 1);
            this.TextBoxList = new List<TextBox>(_LineNum);
            this.SuspendLayout();
            // Band i sits at y = 2 * CharSize * i and box i one cell lower, so each box has its
            // band directly above it. With 16 px cells, band 0 is at 0, box 0 at 16 and band 1 at
            // 32.
            for (int i = 0; i < LineNum + 1; i++) {
                // 制御文字記号表示用のピクチャーボックスを作成
                PictureBox pic_speech = new PictureBox();
                pic_speech.Visible = true;
                // The index appended to the Name is what the band handlers read back with
                // Remove(0, 9).
                pic_speech.Name = "picSpeech" + i.ToString();
                pic_speech.SetBounds(0, _CharSize * 2 * i, _CharSize * _CharNumByLine, _CharSize);
                pic_speech.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
                pic_speech.MouseUp += Component_MouseUp;
                pic_speech.MouseDown += picSpeech_MouseDown;
                pic_speech.MouseMove += picSpeech_MouseMove;
                PictureBoxList.Add(pic_speech);
                
                if (i != LineNum) {
                    // 発音文章入力用のテキストボックスを作成
                    TextBox text_speech = new TextBox();
                    text_speech.Visible = true;
                    // Read back with Remove(0, 10) by the box handlers.
                    text_speech.Name = "textSpeech" + i.ToString();
                    // Each box is CharNumByLine cells wide, and the mouse handlers' column maths
                    // treats each character as one CharSize-wide cell.
                    text_speech.SetBounds(0, _CharSize * 2 * i + _CharSize, _CharSize * _CharNumByLine, _CharSize);
                    text_speech.BorderStyle = BorderStyle.None;
                    // The font size comes from _CharSizePt, so it depends on CharSize having been
                    // set.
                    text_speech.Font = new Font("ＭＳ ゴシック", this._CharSizePt, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
                    text_speech.Multiline = false;
                    // HideSelection false keeps a box's selection visible while another box has
                    // focus, so a selection over several rows shows in several boxes at once.
                    text_speech.HideSelection = false;
                    text_speech.AllowDrop = true;
                    text_speech.ImeMode = ImeMode.Hiragana;
                    text_speech.ContextMenuStrip = cmsTextBox;
                    // Only the first box is a tab stop.
                    if (i != 0) {
                        text_speech.TabStop = false;
                    }
                    text_speech.TextChanged += textSpeech_TextChanged;
                    text_speech.KeyDown += textSpeech_KeyDown;
                    text_speech.KeyPress += textSpeech_KeyPress;
                    text_speech.MouseUp += Component_MouseUp;
                    text_speech.MouseDown += textSpeech_MouseDown;
                    text_speech.MouseMove += textSpeech_MouseMove;
                    TextBoxList.Add(text_speech);
                }
                // Rebuilding the controls discards the text.
                _SpeechText = "";
            }
            this.pnlMainArea.Controls.AddRange(this.PictureBoxList.ToArray());
            this.pnlMainArea.Controls.AddRange(this.TextBoxList.ToArray());
            this.ResumeLayout();
        }

        /// <summary>
        /// テキストボックスに発音文章の該当する行を表示します。
        /// </summary>
        private void SetViewText() {
            // Splits _SpeechText over the rows, filling each box, CharNumInLine and HasLineEnd.
            // With CharNumByLine 5 and "abcdefg\r\nhi": row 0 has no break within 5 characters and
            // takes "abcde". Row 1 reaches the break after "fg" and uses 4. Row 2 takes "hi", and
            // row 3 is empty and disabled.
            int index = 0;
            int tmp = 0;
            try {
                for (int i = 0; i < _LineNum; i++) {
                    tmp = _SpeechText.IndexOf("\r\n", index);
                    HasLineEnd[i] = false;
                    // All text is used up, so the row is empty. Unless it is row 0, it is editable
                    // only when the previous row ended with a break, so at most one empty row
                    // after the text can take the caret.
                    if (_SpeechText.Length == index) {
                        TextBoxList[i].Text = "";
                        CharNumInLine[i] = 0;
                        if (i != 0) {
                            if (!HasLineEnd[i - 1]) {
                                TextBoxList[i].Enabled = false;
                                TextBoxList[i].BackColor = Color.White;
                            }
                            else {
                                TextBoxList[i].Enabled = true;
                            }
                        }
                    }
                    else {
                        TextBoxList[i].Enabled = true;
                        // A remainder without breaks that is shorter than a row ends the text.
                        if (tmp == -1 && ((_SpeechText.Length - index) < _CharNumByLine)) {
                            CharNumInLine[i] = _SpeechText.Length - index;
                            TextBoxList[i].Text = _SpeechText.Substring(index, CharNumInLine[i]);
                            index = _SpeechText.Length;
                        }
                        else if ((tmp != -1) && ((tmp - index) <= _CharNumByLine)) {
                            CharNumInLine[i] = (tmp - index) + 2;
                            TextBoxList[i].Text = _SpeechText.Substring(index, tmp - index);
                            HasLineEnd[i] = true;
                            index = index + CharNumInLine[i];
                        }
                        else {
                            CharNumInLine[i] = _CharNumByLine;
                            TextBoxList[i].Text = _SpeechText.Substring(index, _CharNumByLine);
                            index = index + _CharNumByLine;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// 入力された文章の文字数を確認します。
        /// </summary>
        /// <returns></returns>
        private int SentenceCharNumChek() {
            // Predicts the paste result. The clipboard text is converted as SpeechTextPaste
            // converts it, the selection is removed and the text is inserted at CursorIndex, and
            // then the overflow is counted.
            string substr = "";
            string cbString = Clipboard.GetText().Replace("\\", "￥");
            cbString = Strings.StrConv(cbString, VbStrConv.Wide, 1041);  // 全角化
            try {
                if (SelectionLength != 0) {
                    substr = _SpeechText.Remove(this.CursorIndex, this.SelectionLength);
                }
                else {
                    substr = _SpeechText;
                }
                substr = substr.Insert(this.CursorIndex, cbString);
            }
            catch (Exception ){}
            return (SentenceCharNumChek(substr));
        }

        /// <summary>
        /// 文章の文字数を確認します。
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private int SentenceCharNumChek(string text) {
            // Returns how many characters fall beyond LineNum rows of CharNumByLine, or 0 if the
            // text fits, wrapping as SetViewText does.
            int textlinenum = 0;
            int charnum = 0;
            // skeep is true right after a row filled exactly, so a break that follows ends that
            // row instead of counting another one.
            bool skeep = false;
            for (int i = 0; i < text.Length; i++) {
                if (text[i].Equals('\r')) {
                    // Skips the '\n' of the pair.
                    i++;
                    if (!skeep) {
                        textlinenum++;
                    }
                    charnum = 0;
                    skeep = false;
                    // A break that ends the last row counts as overflow, since it would open a row
                    // past the end. With LineNum 2 and CharNumByLine 3, "ab\r\nc\r\n" returns 1,
                    // counted from the final '\n'.
                    if (textlinenum >= LineNum) {
                        return(text.Length - i);
                    }
                }
                else {
                    charnum++;
                    if (charnum == CharNumByLine) {
                        textlinenum++;
                        charnum = 0;
                        skeep = true;
                    }
                    else {
                        skeep = false;
                    }
                    // A character beyond the last row. With LineNum 2 and CharNumByLine 3,
                    // "abcdefg" fills two rows by 'f', and 'g' returns 7 - 6 = 1.
                    if (textlinenum == LineNum && charnum > 0) {
                        return(text.Length - i);
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// 行エンドに改行コードを挿入します。
        /// </summary>
        /// <param name="line"></param>
        /// <param name="index"></param>
        /// <param name="next_line"></param>
        /// <returns></returns>
        private bool InsertLineEnd(int line, int index, ref int next_line)  {
            string speechtext;
            bool suc;
            try {
                // ドラッグしているかどうか
                if (SelectionLength == 0) {
                    // Offset of the caret in the text. The break is tried on a copy and checked
                    // before _SpeechText changes.
                    int charnum = GetCharNum(line) + index;
                    speechtext = _SpeechText.Insert(charnum, "\r\n");
                    // 文章オーバしていないかどうかのチェック
                    if (SentenceCharNumChek(speechtext) > 0) {
                        next_line = line;
                        suc = false;
                    }
                    else {
                        _SpeechText = speechtext;
                        next_line = line + 1;
                        // At column 0 of a row that continues a wrapped row, the caret stays on
                        // that row. With CharNumByLine 3, "abcdef" shows "abc"/"def"; a break
                        // before 'd' gives "abc\r\ndef", where row 0 keeps "abc" plus the break
                        // and "def" stays on row 1.
                        if (line != 0 && !HasLineEnd[line - 1] && index == 0) {
                            next_line = line;
                        }
                        suc = true;
                    }
                }
                // ドラッグしている場合
                else {
                    // line and index are the selection's top end, which lies before the removed
                    // range, so the offset still holds after the removal.
                    int charnum = GetCharNum(line) + index;
                    speechtext = _SpeechText.Remove(CursorIndex, SelectionLength).Insert(charnum, "\r\n");
                    // 文章オーバしていないかどうかのチェック
                    if (SentenceCharNumChek(speechtext) > 0) {
                        next_line = line;
                        suc = false;
                    }
                    else {
                        // Trims the boxes as textSpeech_TextChanged does, and raises an input
                        // event for the removal before the text with the break is stored.
                        for (int i = GetDragEndLine(); i >= GetDragTopLine(); i--) { // 文字列を削除
                            if (TextBoxList[i].SelectionLength != 0) {TextBoxList[i].Text = TextBoxList[i].Text.Remove(TextBoxList[i].SelectionStart, TextBoxList[i].SelectionLength);}
                            if (i != GetDragEndLine()) {HasLineEnd[i] = false;}
                        }
                        _SpeechText = _SpeechText.Remove(CursorIndex, SelectionLength);
                        SpeechTextInputEventArgs.CharOffset = DEFAULT_INPUT_CHAR_OFFSET;
                        OnSpeechTextInput(SpeechTextInputEventArgs);
                        next_line = line + 1;
                        _SpeechText = speechtext;
                        suc = true;
                    }
                }
            }
            catch (Exception ) {
                // Any exception reports failure, and the caller then keeps the caret where it was.
                suc = false;
            }
            return suc;
        }

        /// <summary>
        /// 行エンドの改行コードを削除します。
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private bool DeleteLineEnd(int line) {
            // Offset just after the row's visible text, where a "\r\n" would sit.
            int charnum = GetCharNum(line);
            charnum = charnum + TextBoxList[line].Text.Length;
            try {
                // charnum + 1 < Length keeps Substring(charnum, 2) in range.
                if (!string.IsNullOrEmpty(_SpeechText) && ((charnum + 1) < _SpeechText.Length) && _SpeechText.Substring(charnum, 2).Equals("\r\n")) {
                    _SpeechText = _SpeechText.Remove(charnum, 2);
                    HasLineEnd[line] = false;
                    return true;
                }
            }
            catch (Exception ){}
            return false;
        }
        
        /// <summary>
        /// 行エンドのインデックスを取得します。
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        private int GetCharNum(int line) {
            // Offset in _SpeechText where the row starts, found by summing the earlier rows;
            // CharNumInLine {5, 4, 2} gives 9 for row 2.
            int charnum = 0;
            try {
                for (int i = 0; i < line; i++) {
                    charnum = charnum + CharNumInLine[i];
                }
            }
            catch (Exception ) {}
            return charnum;
        }

        /// <summary>
        /// 左から何番目の行と何番目のTextBoxListの値にあるのかを求めます。
        /// </summary>
        /// <param name="speech_text_index"></param>
        /// <param name="line"></param>
        /// <param name="index"></param>
        private void GetCursorPosition(int speech_text_index, ref int line, ref int index) {
            // Turns an offset into a row and column by walking the text: a "\r\n" starts a new row
            // at column 0, and a character after a full row goes to column 1 of the next row. With
            // CharNumByLine 3, offset 3 in "abcd" gives row 0, column 3 and offset 4 gives row 1,
            // column 1, so a caret at a wrap point stays at the end of the upper row.
            line = 0;
            index = 0;
            try {
                for (int i = 0; i < speech_text_index; i++) {
                    if ((i + 1) < _SpeechText.Length && (_SpeechText.Substring(i, 2) == "\r\n")) {
                        line++;
                        index = 0;
                        i++; 
                    }
                    else if (index == CharNumByLine) {
                        line++;
                        index = 1;
                    }
                    else {
                        index++;
                    }
                }
            }
            catch (Exception ) {}
        }

        /// <summary>
        /// 文章内の最終行を取得します。
        /// </summary>
        /// <returns></returns>
        private int GetLastLine() {
            // Index of the row holding the last character, wrapping as SetViewText does. A
            // trailing break does not count as a row, so callers check HasLineEnd to step past it.
            // With CharNumByLine 3: "abc" gives 0, "abcd" gives 1, "ab\r\n" gives 0, and empty
            // text gives 0.
            int last = 0;
            int count = 0;
            for (int i = 0; i < _SpeechText.Length; i++) {
                if (_SpeechText[i].Equals('\r')) {
                    i++;
                    last = last + 1;
                    count = 0;
                }
                else {
                    count = count + 1;
                    if (count == _CharNumByLine) {
                        last = last + 1;
                        count = 0;
                        // A break right after a full row belongs to that row, so it is skipped
                        // without counting another row.
                        if (i + 1 < _SpeechText.Length) {
                            if (_SpeechText[i + 1].Equals('\r')) {
                                i = i + 2;
                            }
                        }
                    }
                }
            }
            if (last == 0 && count == 0) {
                return 0;
            }
            else if (count == 0) {
                return (last - 1);
            }
            else {
                return last;
            }
        }

        #endregion

        #region ピクチャーボックスの操作

        /// <summary>
        /// 発音文章にフラグを立てます。
        /// </summary>
        /// <param name="tag_list"></param>
        public void DrawTagPicture(CTagList tag_list) {
            // Redraws the picture bands. One bitmap per text row receives accent underlines in a
            // first pass and pause images in a second, and the bitmaps then replace the bands'
            // images. Tag offsets are matched to rows through CharNumInLine.
            int line = 0;
            int index = 0;
            int CharNumTotal = 0;
            Bitmap[] picBmp = new Bitmap[_LineNum];
            Graphics[] g = new Graphics[_LineNum];
            for (int i = 0; i < _LineNum; i++) {
                // ピクチャボックス用変数初期化
                picBmp[i] = new Bitmap(_CharSize * _CharNumByLine, _CharSize);
                g[i] = Graphics.FromImage(picBmp[i]);
            }
            Pen p = new Pen(Color.Black, DEFAULT_PEN_SIZE);

            foreach (CTagListElement element in tag_list) {
                CTagListElement.VTML_TagSet tag_set = element.Tag;
                // フラグ
                if ((tag_set == CTagListElement.VTML_TagSet.アクセント)
                && (element.Type == CTagListElement.VTML_TagType.開始)) {
                    // フラグの値に応じてペンの色と太さを設定
                    switch (element.Value) {
                        // The accent value picks the colour and width; other values keep the pen
                        // left by the previous tag.
                        case 3:
                            p.Color = Color.FromArgb(255, 178, 178);
                            p.Width = 2;
                            break;
                        case 4:
                            p.Color = Color.FromArgb(255, 178, 178);
                            p.Width = 3;
                            break;
                        case 7:
                            p.Color = Color.Red;
                            p.Width = 4;
                            break;
                        case 8:
                            p.Color = Color.Red;
                            p.Width = 5;
                            break;
                    }
                    // 該当テキストボックスまでの文字数を取得
                    CharNumTotal = 0;
                    // Finds the row containing InsertIndex and that row's start offset.
                    for (int i = 0; i < _LineNum; i++) {
                        if (element.InsertIndex < CharNumTotal + CharNumInLine[i]) {
                            line = i;
                            break;
                        }
                        else {
                            CharNumTotal = CharNumTotal + CharNumInLine[i];
                        }
                    }
                    // 該当テキストボックスの左から何文字目にあるのかのインデックス
                    index = element.InsertIndex - CharNumTotal;
                    // 文章全体での最後までループ
                    for (int i = element.InsertIndex; i < element.EndIndex; i++) { 
                        // ピクチャーボックスに描かれる右端を超えたかどうか
                        if (index < TextBoxList[line].Text.Length) {
                            // 開始部分
                            if (i == element.InsertIndex) {
                                // The line is drawn p.Width pixels above the bitmap's bottom edge.
                                // The first cell starts one pixel in and the last ends one pixel
                                // early, so adjacent accents stay apart.
                                g[line].DrawLine(p, index * _CharSize + 1, _CharSize - p.Width, (index + 1) * _CharSize, _CharSize - p.Width);
                            }
                            // 終了部分
                            else if (i == element.EndIndex - 1) {
                                g[line].DrawLine(p, index * _CharSize, _CharSize - p.Width, (index + 1) * _CharSize - 1, _CharSize - p.Width);
                            }
                            // 中間部分
                            else {
                                g[line].DrawLine(p, index * _CharSize, _CharSize - p.Width, (index + 1) * _CharSize, _CharSize - p.Width);
                            }
                        }
                        // 文字数カウンタ処理
                        if ((index + 1) < CharNumInLine[line]) {
                            index = index + 1;
                        }
                        // 改行処理
                        else {
                            line = line + 1;
                            index = 0;
                        }
                    }
                }
            }

            foreach (CTagListElement element in tag_list) {
                // 各タグ
                p.Color = SetPenColor(element.Tag);
                CTagListElement.VTML_TagSet tag_set = element.Tag;
                // ポーズ
                if (tag_set == CTagListElement.VTML_TagSet.ポーズ
                    ) {
                    // 該当テキストボックスまでの文字数を取得
                    Image img;
                    // The pause length selects one of three images; any other type uses the
                    // longest-pause image.
                    switch (element.PauseType) {
                        case CTagListElement.PauseTypeList.最も長いポーズ:
                            img = Resources.TS500メッセージ編集_ポーズ間隔1;
                            break;
                        case CTagListElement.PauseTypeList.中程度の長さのポーズ:
                            img = Resources.TS500メッセージ編集_ポーズ間隔2;
                            break;
                        case CTagListElement.PauseTypeList.最も短いポーズ:
                            img = Resources.TS500メッセージ編集_ポーズ間隔3;
                            break;
                        default:
                            img = Resources.TS500メッセージ編集_ポーズ間隔1;
                            break;
                    }
                    // Only pause tags of type None are drawn.
                    if (element.Type == CTagListElement.VTML_TagType.None) {
                        CharNumTotal  = 0;
                        for (int i = 0; i < _LineNum; i++ ) {
                            line = i;
                            // A pause at the end of a row belongs to that row. For a row with a
                            // break, the end is measured before the "\r\n", so a pause after the
                            // break goes to the next row.
                            if (HasLineEnd[i] ) {
                                if (element.InsertIndex <= CharNumTotal+ CharNumInLine[i] - 2) {
                                    break;
                                }
                            }
                            else {
                                if (element.InsertIndex <= CharNumTotal + CharNumInLine[i]) {
                                    break;
                                }
                            }
                            CharNumTotal = CharNumTotal + CharNumInLine[i];
                        }
                        index = element.InsertIndex - CharNumTotal;
                        // The image is drawn at the top of the band, 4 pixels to the left of the
                        // cell at index.
                        g[line].DrawImage(img, index * _CharSize -4, 0);
                    }
                }
            }

            // Each Graphics is released, the band's old image is disposed and the new bitmap is
            // assigned.
            for (int i = 0; i < _LineNum; i++) {
                g[i].Dispose();
                if (PictureBoxList[i].Image != null) {
                    PictureBoxList[i].Image.Dispose();
                }
                PictureBoxList[i].Image = picBmp[i];
            }
            p.Dispose();
        }

        /// <summary>
        /// 各行のピクチャーボックスのフラグを消します。
        /// </summary>
        public void ClearTagPicture() {
            // Gives each row band a fresh empty bitmap of the same size and disposes the old
            // image.
            Bitmap[] picBmp = new Bitmap[_LineNum];
            Graphics[] g = new Graphics[_LineNum];
            for (int i = 0; i < _LineNum; i++) {
                picBmp[i] = new Bitmap(_CharSize * _CharNumByLine, _CharSize);
                g[i] = Graphics.FromImage(picBmp[i]);
            }
            for (int i = 0; i < _LineNum; i++) {
                g[i].Dispose();
                if (PictureBoxList[i].Image != null) {
                    PictureBoxList[i].Image.Dispose();
                }
                PictureBoxList[i].Image = picBmp[i];
            }
        }

        /// <summary>
        /// ピクチャーボックスの描写用ペンの色を決定します。
        /// </summary>
        /// <param name="tagset"></param>
        /// <returns></returns>
        private System.Drawing.Color SetPenColor(TS_500PC.SoundLogic.CTagListElement.VTML_TagSet tagset) {
            // Maps a kind of tag to its colour; any other kind draws in black.
            switch (tagset) {
                case CTagListElement.VTML_TagSet.アクセント:
                    return this.AccentColor;
                case CTagListElement.VTML_TagSet.音素表記:
                    return this.PhonemeColor;
                case CTagListElement.VTML_TagSet.ピッチ:
                    return this.PitchColor;
                case CTagListElement.VTML_TagSet.数字の読み方:
                    return this.SayasColor;
                case CTagListElement.VTML_TagSet.速度:
                    return this.SpeedColor;
                case CTagListElement.VTML_TagSet.読み替え:
                    return this.SubColor;
                case CTagListElement.VTML_TagSet.音量:
                    return this.VolumeColor;
                case CTagListElement.VTML_TagSet.ポーズ:
                    return this.PauseColor;
                default:
                    return Color.Black;
            }
        }

        #endregion

        #region  画面の変更

        /// <summary>
        /// 編集を不可能にします。
        /// </summary>
        public void SetEditUnenable() {
            // Disables every row and greys it; SetEditEnable or SetViewText enable rows again.
            foreach (TextBox textbox in TextBoxList) {
                textbox.Enabled = false;
                textbox.BackColor = System.Drawing.SystemColors.Control;
            }
        }

        /// <summary>
        /// 編集を可能にします。
        /// </summary>
        public void SetEditEnable() {
            // Enables row 0 in every case, every row up to the last used one, and the row after it
            // when the last used row ends with a break. Other rows keep their state, and every row
            // turns white.
            if (TextBoxList.Count != 0) {
                int lastline = GetLastLine() + 1;
                TextBoxList[0].Enabled = true;
                TextBoxList[0].BackColor = System.Drawing.Color.White;
                for (int i = 1; i < TextBoxList.Count; i++) {
                    if ((i < lastline) || ((i == lastline) && HasLineEnd[lastline - 1])) {
                        TextBoxList[i].Enabled = true;
                    }
                    TextBoxList[i].BackColor = System.Drawing.Color.White;
                }
            }
        }

        /// <summary>
        /// カーソルの移動及びフォーカスを文章部分の一番上にセットします。
        /// </summary>
        public void CursorSetTopLine() {
            // Scrolls the top band into view and puts the caret at the start of the text.
            pnlMainArea.ScrollControlIntoView(PictureBoxList[0]);
            SetCursor(0, 0);
            SetUndrag();
        }

        /// <summary>
        /// カーソルの移動及びフォーカスをセットします。
        /// </summary>
        /// <param name="line"></param>
        /// <param name="index"></param>
        private void SetCursor(int line, int index) {
            // Focuses the row box, places its caret, records SelectLine/Select and clears every
            // box's highlight. DragLine/DragSelect are not touched, so callers follow with
            // SetUndrag unless the drag end should stay.
            try {
                // Column 0 of a disabled row becomes the end of the previous row, column
                // CharNumByLine, because a disabled box cannot take focus.
                if (!TextBoxList[line].Enabled && line != 0 && index == 0) {
                    line = line - 1;
                    index = CharNumByLine;
                }
                TextBoxList[line].Focus();
                TextBoxList[line].SelectionStart = index;
                SelectLine = line;
                Select = index;
                foreach (TextBox textbox in TextBoxList) {
                    textbox.SelectionLength = 0;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// ドラッグ関係の初期化をします。
        /// </summary>
        private void SetUndrag() {
            // Collapses the selection onto the caret.
            DragLine = SelectLine;
            DragSelect = Select;
        }

        /// <summary>
        /// ドラッグしたところの上の行を取得します。
        /// </summary>
        /// <returns></returns>
        private int GetDragTopLine() {
            // The upper of the two ends; GetDragTopIndex gives the column that belongs to it, and
            // GetDragEndLine gives the lower row.
            if (DragLine < SelectLine) {
                return DragLine;
            }
            else {
                return SelectLine;
            }
        }

        /// <summary>
        /// ドラッグしたところの下の行を取得します。
        /// </summary>
        /// <returns></returns>
        private int GetDragEndLine() {
            if (DragLine < SelectLine) {
                return SelectLine;
            }
            else {
                return DragLine;
            }
        }

        /// <summary>
        /// ドラッグしたところの左の文字の場所を取得します。
        /// </summary>
        /// <returns></returns>
        private int GetDragTopIndex() {
            // On the same row, the smaller column is the top end.
            if (DragLine < SelectLine) {
                return DragSelect;
            }
            else if (SelectLine == DragLine) {
                if (DragSelect < Select) {
                    return DragSelect;
                }
                else {
                    return Select;
                }
            }
            else {
                return Select;
            }
        }

        /// <summary>
        /// テキストボックスでドラッグした範囲を選択状態にします。
        /// </summary>
        private void SetSentenceDrag() {
            // Paints the range between the caret and the drag end across the boxes. It runs from
            // the upper end to its row's end, covers the whole rows in between, and ends at the
            // lower end's column; rows outside it up to GetLastLine are cleared.
            int LastLine = GetLastLine();
            if (DragLine > SelectLine) {
                for (int i = 0; i < SelectLine; i++) {
                    TextBoxList[i].SelectionStart = 0;
                    TextBoxList[i].SelectionLength = 0;
                }
                TextBoxList[SelectLine].SelectionStart = Select;
                TextBoxList[SelectLine].SelectionLength = TextBoxList[SelectLine].Text.Length - Select;
                for (int i = SelectLine + 1; i < DragLine; i++) {
                    TextBoxList[i].SelectionStart = 0;
                    TextBoxList[i].SelectionLength = TextBoxList[i].Text.Length;
                }
                TextBoxList[DragLine].SelectionStart = 0;
                TextBoxList[DragLine].SelectionLength = DragSelect;
                for (int i = DragLine + 1; i <= LastLine; i++) {
                    TextBoxList[i].SelectionStart = 0;
                    TextBoxList[i].SelectionLength = 0;
                }
            }
            else if (DragLine < SelectLine) {
                for (int i = LastLine; i > SelectLine; i--) {
                    TextBoxList[i].SelectionStart = 0;
                    TextBoxList[i].SelectionLength = 0;
                }
                TextBoxList[SelectLine].SelectionStart = 0;
                TextBoxList[SelectLine].SelectionLength = Select;
                for (int i = SelectLine - 1; i > DragLine; i--) {
                    TextBoxList[i].SelectionStart = 0;
                    TextBoxList[i].SelectionLength = TextBoxList[i].Text.Length;
                }
                TextBoxList[DragLine].SelectionStart = DragSelect;
                TextBoxList[DragLine].SelectionLength = TextBoxList[DragLine].Text.Length - DragSelect;
                for (int i = DragLine - 1; i >= 0; i--) {
                    TextBoxList[i].SelectionStart = 0;
                    TextBoxList[i].SelectionLength = 0;
                }
            }
            else if (Select < DragSelect) {
                for (int i = 0; i <= LastLine; i++) {
                    if (i == SelectLine) {
                        TextBoxList[SelectLine].SelectionStart = Select;
                        TextBoxList[SelectLine].SelectionLength = DragSelect - Select;
                    }
                    else {
                        TextBoxList[i].SelectionStart = 0;
                        TextBoxList[i].SelectionLength = 0;
                    }
                }
            }
            else {
                for (int i = 0; i <= LastLine; i++) {
                    if (i == SelectLine) {
                        TextBoxList[SelectLine].SelectionStart = DragSelect;
                        TextBoxList[SelectLine].SelectionLength = Select - DragSelect;
                    }
                    else {
                        TextBoxList[i].SelectionStart = 0;
                        TextBoxList[i].SelectionLength = 0;
                    }
                }
            }
            // Focus moves to the drag end's row.
            TextBoxList[DragLine].Focus();
        }

        #endregion

        #region コンポーネント デザイナー

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // Releases the designer container, then lets the base control dispose.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.pnlMainArea = new System.Windows.Forms.Panel();
            this.cmsTextBox = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmCut = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmPaste = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsTextBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainArea
            // 
            this.pnlMainArea.AutoScroll = true;
            this.pnlMainArea.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.pnlMainArea.Location = new System.Drawing.Point(1, 1);
            this.pnlMainArea.Margin = new System.Windows.Forms.Padding(1);
            this.pnlMainArea.Name = "pnlMainArea";
            this.pnlMainArea.Size = new System.Drawing.Size(444, 154);
            this.pnlMainArea.TabIndex = 0;
            this.pnlMainArea.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pnlMainArea_MouseDown);
            // 
            // cmsTextBox
            // 
            this.cmsTextBox.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmCut,
            this.tsmCopy,
            this.tsmPaste,
            this.tsmDelete});
            this.cmsTextBox.Name = "cmsTextBox";
            this.cmsTextBox.Size = new System.Drawing.Size(143, 92);
            this.cmsTextBox.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.cmsTextBox_ItemClicked);
            // 
            // tsmCut
            // 
            this.tsmCut.Name = "tsmCut";
            this.tsmCut.Size = new System.Drawing.Size(142, 22);
            this.tsmCut.Text = "切り取り(&T)";
            // 
            // tsmCopy
            // 
            this.tsmCopy.Name = "tsmCopy";
            this.tsmCopy.Size = new System.Drawing.Size(142, 22);
            this.tsmCopy.Text = "コピー(&C)";
            // 
            // tsmPaste
            // 
            this.tsmPaste.Name = "tsmPaste";
            this.tsmPaste.Size = new System.Drawing.Size(142, 22);
            this.tsmPaste.Text = "貼り付け(&P)";
            // 
            // tsmDelete
            // 
            this.tsmDelete.Name = "tsmDelete";
            this.tsmDelete.Size = new System.Drawing.Size(142, 22);
            this.tsmDelete.Text = "削除(&D)";
            // 
            // CTextBoxForObnovikCmp
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlMainArea);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "CTextBoxForObnovikCmp";
            this.Size = new System.Drawing.Size(446, 157);
            this.cmsTextBox.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
