/*
 * Provides a window for typing a sentence or loading one from a list, marking accent and pause
 * tags on it, and then either playing it or assigning it to a channel. Playback and assignment
 * both synthesize the sentence into a temporary raw voice file. The constructor leaves the play
 * bar and the channel, setting and dictionary buttons disabled and starts a background load of the
 * voice library; the completion handler enables them only if that load succeeds. The tag list in
 * VCLogic.VtmlTagList is shared by the text-box handlers (input, copy, paste), the accent and
 * pause combo handlers and both save paths; after each tag change the icons are redrawn and the
 * time bar is reset. The channel grids and cmbChannel mirror each other, and each handler detaches
 * the other's handler while it sets the partner. ChannelSpeechText holds the tagged text last
 * loaded for, or assigned to, the channel and is used to detect unsaved edits.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoundApp;
using SoundApp.Control;
using SoundApp.SoundLogic;
using TS_500PC.Control;
using TS_500PC.Entities;
using TS_500PC.SoundLogic;

namespace SoundApp
{
    /// <summary>
    /// 音声作成クラス
    /// </summary>
    public partial class frmSubVoiceCreate : CSoundBaseForm
    {
        /// <summary>
        /// 音声作成ロジック
        /// </summary>
        private CVoiceCreateLogic VCLogic;

        /// <summary>
        /// 話者名
        /// </summary>
        private CDefines.Talker Talker;

        /// <summary>
        /// チャンネル情報の会話テキスト
        /// </summary>
        private string ChannelSpeechText;

        /// <summary>
        /// アクセントの初期値
        /// </summary>
        private const int DEFAULT_SELECTED_INDEX_ACCENT = 2;

        /// <summary>
        /// ポーズの初期値
        /// </summary>
        private const int DEFAULT_SELECTED_INDEX_PAUSE = 3;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public frmSubVoiceCreate()
        {
            // InitializeComponent has to run first because every later step reads or writes the
            // designer-created controls, starting with ShowChannelCmb filling cmbChannel.
            InitializeComponent();

            // チャンネルコンボボックスを設定
            ShowChannelCmb(cmbChannel);

            // ロジック初期化
            VCLogic = new CVoiceCreateLogic();

            // 話者名設定
            Talker = CDefines.Talker.RISA;

            // フォーマット
            Format = CWaveHeader.FormatFlag.RISA_16kHz;

            // 合成した音声はこのフォーマットで再生する
            SoundPlayCmp.FormatId = CWaveHeader.FormatFlagToFormatId(Format);
            // These lines replace the 8 kHz, 8-bit u-law values set in the designer. Format id,
            // sampling rate and bits per sample all come from the same Format flag, so playback
            // matches the files that CreateVoiceToRawFile writes with that Format.
            SoundPlayCmp.Freaquency = CWaveHeader.FormatFlagToFs(Format);
            SoundPlayCmp.BitPerSample = CWaveHeader.FormatFlagToBPS(Format);

            // チャンネル割り付け用会話テキスト
            ChannelSpeechText = "";

            // 設定値読み込み
            if (!VCLogic.ReadSetting()) 
            {
                // エラーダイアログ表示
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_VoiceCreateSettingReadError, VCLogic.ErrorMessage, this.Text);
            }
        
            // コンボボックスの選択値設定
            cmbAccent.SelectedIndex = DEFAULT_SELECTED_INDEX_ACCENT;
            // Index 2 is 標準 in cmbAccent (AVAL_3, no tag) and index 3 is 削除 in cmbPause (length
            // 0). Setting them raises both SelectedIndexChanged handlers, which return at once
            // because the designer starts the text box with an empty SpeechText.
            cmbPause.SelectedIndex = DEFAULT_SELECTED_INDEX_PAUSE;          

            // 再生バー非活性化
            SoundPlayCmp.Enabled = false;

            // ボタン活性化設定
            btnChannelSave.Enabled = false;
            // These buttons, like the play bar above, stay disabled until
            // bgwReadVoiceData_RunWorkerCompleted sees a successful library load. If the load
            // fails they are never enabled here.
            btnDictionary.Enabled = false;
            btnSetting.Enabled = false;

            // タイムバーリセット
            SoundPlayCmp.TimeBarReset(false);

            // CellValueChangedを設定
            dgvChannel.CellValueChanged += dgvChannel_CellValueChanged;
            // One CellValueChanged handler serves all three grids. The SelectionChanged handlers
            // are attached to the same three grids, and cmbChannel_SelectedIndexChanged detaches
            // and reattaches exactly these three.
            dgvChannelTab1.CellValueChanged += dgvChannel_CellValueChanged;
            dgvChannelTab2.CellValueChanged += dgvChannel_CellValueChanged;
            dgvChannel.SelectionChanged += dgvChannel_SelectionChanged;
            dgvChannelTab1.SelectionChanged += dgvChannel_SelectionChanged;
            dgvChannelTab2.SelectionChanged += dgvChannel_SelectionChanged;

            // イベントハンドラ設定
            tabChannelList.SelectedIndexChanged += tabChannelList_SelectedIndexChanged;

            // カーソル待機中に変える
            Cursor = Cursors.WaitCursor;
            // HOYAライブラリ、ユーザ辞書読み込みの別スレッド実行
            bgwReadVCLibrary.RunWorkerAsync();
        }

        /// <summary>
        /// 音声作成FormClosing
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void frmVoiceCreate_FormClosing(object sender, FormClosingEventArgs e)
        {
            // 再生中なら停止
            if (SoundPlayCmp.Playing)
            {
                // Playback is stopped only when SoundPlayCmp reports Playing, so closing an idle
                // form does nothing here.
                SoundPlayCmp.StopPlaying();
            }
        }

        /// <summary>
        /// バックグラウンド処理実装
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void bgwReadVoiceData_DoWork(object sender, DoWorkEventArgs e)
        {
            // 話者のライブラリ読み込み
            string path = String.Format(@"{0}\{1}", Application.StartupPath, "VoiceDB");
            // This runs on the worker thread and touches only VCLogic, not any control. The bool
            // from LoadVoiceText becomes e.Result, which the completed handler unboxes. The
            // library folder is VoiceDB under the startup directory: for example, C:\App gives
            // C:\App\VoiceDB. If LoadVoiceText throws, reading e.Result in the completed handler
            // rethrows that error wrapped in a TargetInvocationException.
            e.Result = VCLogic.LoadVoiceText(Talker, path, "<VOICETEXT_LICENSE_KEY>");
        }

        /// <summary>
        /// バックグラウンド処理完了イベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void bgwReadVoiceData_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // カーソルを元に戻す
            Cursor = Cursors.Default;

            // ライブラリ読み込みが成功していなければメッセージを表示して処理を終了する
            if (!((bool)e.Result))
            {
                // エラーダイアログ表示
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_ObnovikLibraryReadError, VCLogic.ErrorMessage, this.Text);
                // The cursor is restored before the check, so it is reset on both outcomes.
                // Returning here leaves the play bar and the three buttons disabled as the
                // constructor set them, so no synthesis can start without a loaded library.
                return;
            }

            // パラメータを設定する
            VCLogic.SetVoiceTextParam(Talker);

            // ユーザー辞書の読み込み
            if (!VCLogic.LoadUserDictionary())
            {
                // エラーダイアログ表示
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_DictionaryFileReadError, VCLogic.ErrorMessage, this.Text);
                // SetVoiceTextParam applies Talker's parameters only after the library has loaded.
                // A failed dictionary load is not fatal: the dictionary file is deleted if it
                // exists and setup goes on, so voices are then made without user entries.
                if (File.Exists(CDefines.DictionaryFile)) File.Delete(CDefines.DictionaryFile);
            }

            // 再生バー活性化
            SoundPlayCmp.Enabled = true;

            // ボタン活性化
            btnChannelSave.Enabled = true;
            // This success path is the only place these controls are first enabled.
            // SetControlActive later enables the same buttons again after playback.
            btnDictionary.Enabled = true;
            btnSetting.Enabled = true;
            
        }

        /// <summary>
        /// CellValueChanged
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void dgvChannel_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // セルが"種別"の場合、コンボボックスを変更する
            if (e.ColumnIndex == (int)DgvChannelIndex.Type && e.RowIndex >= 0)
            {
                // Only edits to the 種別 column on a data row rebuild the combo list; RowIndex is -1
                // for the header row. The combo index is then restored from GetSelectedIndex.
                ShowChannelCmb(cmbChannel);
                // The combo handler is detached while its index is set, so restoring the index
                // does not call ShowChannelSelect and move the grid selection.
                cmbChannel.SelectedIndexChanged -= cmbChannel_SelectedIndexChanged;
                cmbChannel.SelectedIndex = GetSelectedIndex();
                cmbChannel.SelectedIndexChanged += cmbChannel_SelectedIndexChanged;
            } 
        }

        /// <summary>
        /// SelectionChanged
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void dgvChannel_SelectionChanged(object sender, EventArgs e)
        {
            // チャンネル割り付け用テキストと、チャンネルテキストが不一致の場合のみ処理を行う
            if (ChannelSpeechText != VCLogic.InsertTag(tbhSpeechText.SpeechText))
            {
                // チャンネル切り替え前に、文章内容に対しての選択結果を取得する
                DialogResult result = CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_SentenceChange, this.Text);

                // The current text is tagged with InsertTag before it is compared with
                // ChannelSpeechText, so an edit that changes only tags also counts as unsaved. On
                // No, cmbChannel_SelectedIndexChanged is called while cmbChannel still holds the
                // old index, because the combo is not synced until after this block. That passes
                // the old channel to ShowChannelSelect and returns before any file is read,
                // keeping the edited text. Any other answer goes on and loads the new channel.
                if (result == DialogResult.No)
                {
                    // いいえが押されたらチャンネルComboBoxの選択を切り替える
                    cmbChannel_SelectedIndexChanged(cmbChannel, e);
                    return;
                }
            }

            // チャンネルComboBoxを同期
            cmbChannel.SelectedIndex = GetSelectedIndex();

            // チャンネルに対応した文章ファイルを読み込む
            string sentenceFilePath = CSoundFileRead.ReadSentence(CDefines.SoundDirectory + ChLogic.GetWaveFile(SelectedChannelId));

            // 文章ファイルに記録された文章情報と、タグ情報を読み込む
            if (sentenceFilePath != null)
            {
                // ReadSentence is given the channel's wave-file path and returns the path of its
                // sentence file. A null result means no sentence is stored, and the else branch
                // clears the editor instead.
                CSentenceFileLogic sentenceFileLogic = new CSentenceFileLogic();
                string sentence = "";

                // The list is emptied before ReadFileSentenceTag fills it by ref, so whatever that
                // call adds starts from an empty list rather than from the previous channel's
                // tags.
                VCLogic.VtmlTagList.Clear();
                // 文章情報の読み込み
                sentenceFileLogic.ReadFileSentenceText(sentenceFilePath, ref sentence);
                // タグ情報の読み込み
                sentenceFileLogic.ReadFileSentenceTag(sentenceFilePath, ref VCLogic.VtmlTagList);

                // 各情報をセットする
                tbhSpeechText.SpeechText = sentence;
                tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);
                // OldSentence and ChannelSpeechText are both set from the loaded text. Right after
                // a load, the comparison at the top of this handler therefore finds the editor
                // unchanged.
                VCLogic.OldSentence = sentence;
                ChannelSpeechText = VCLogic.InsertTag(sentence);
            }
            else
            {
                // When the channel has no stored sentence, the tags, text, icons and
                // ChannelSpeechText are all cleared together.
                VCLogic.VtmlTagList.Clear();
                tbhSpeechText.SpeechText = "";
                tbhSpeechText.ClearTagPicture();
                ChannelSpeechText = "";
            }

            // カーソルを先頭に移す
            tbhSpeechText.CursorSetTopLine();

            // 再生バーをリセットする
            SoundPlayCmp.TimeBarReset(false);

            // DataGridViewにフォーカスを移す
            ((DataGridView)sender).Focus();
        }

        /// <summary>
        /// チャンネル選択変更
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void cmbChannel_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The grid handlers are detached around ShowChannelSelect so the row selection it
            // makes does not run dgvChannel_SelectionChanged. That handler would otherwise ask
            // about unsaved text and reload the sentence. All three are reattached afterwards.
            dgvChannel.SelectionChanged -= dgvChannel_SelectionChanged;
            dgvChannelTab1.SelectionChanged -= dgvChannel_SelectionChanged;
            dgvChannelTab2.SelectionChanged -= dgvChannel_SelectionChanged;
            // sender is cast to ComboBox. Both callers pass cmbChannel: the designer-wired event
            // and the No branch of dgvChannel_SelectionChanged.
            ShowChannelSelect(((ComboBox)sender).SelectedIndex);
            dgvChannel.SelectionChanged += dgvChannel_SelectionChanged;
            dgvChannelTab1.SelectionChanged += dgvChannel_SelectionChanged;
            dgvChannelTab2.SelectionChanged += dgvChannel_SelectionChanged;
        }

        /// <summary>
        /// タブ切り替え
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void tabChannelList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // This only runs when the tabbed channel view is visible. Tab index 0 selects the
            // first row of dgvChannelTab1 and any other index the first row of dgvChannelTab2.
            // That selection raises the grid's SelectionChanged, which runs the unsaved-text check
            // and loads that row's sentence. Rows[0] throws ArgumentOutOfRangeException if the
            // grid has no rows. The combo list is rebuilt afterwards.
            if (ChannelListTabVisible)
            {
                // タブ選択されている番号にフォーカスを変更
                if (((TabControl)sender).SelectedIndex == 0)
                {
                    dgvChannelTab1.Rows[0].Selected = true;
                }
                else
                {
                    dgvChannelTab2.Rows[0].Selected = true;
                }
                ShowChannelCmb(cmbChannel);
            }
        }

        /// <summary>
        /// 割り付け
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void btnChannelSave_Click(object sender, EventArgs e)
        {
            // 割り当て確認ダイアログを表示
            if (ShowDialogChannelOverwrite() != DialogResult.Yes)
            {
                // Any answer other than Yes in the overwrite dialog cancels before anything is
                // synthesized.
                return;
            }

            // 割り当て確認ダイアログでYesの場合のみ処理する
            if (!String.IsNullOrEmpty(tbhSpeechText.SpeechText) && !CCommonLogic.IsOnlySpaceAndLineEnd(tbhSpeechText.SpeechText))
            {
                // カーソル待機中に変える
                Cursor = Cursors.WaitCursor;

                // sentenceFileLogic is used only to build the sentence-file content passed to
                // CopyRawFileToPrivateFile. The whole text, not a selection, is tagged and
                // synthesized into CDefines.TempVoiceFile with the form's Format.
                CSentenceFileLogic sentenceFileLogic = new CSentenceFileLogic();

                // 文章にタグを挿入
                string sentence = VCLogic.InsertTag(tbhSpeechText.SpeechText);

                // 一時ファイルに音声ファイルを作成する
                if (!VCLogic.CreateVoiceToRawFile(sentence, CDefines.TempVoiceFile, Format))
                {
                    // カーソルを元に戻す
                    Cursor = Cursors.Default;

                    // error
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_VoiceCreateError, VCLogic.ErrorMessage, this.Text);
                    // When synthesis fails nothing is copied to the channel, and ChannelSpeechText
                    // keeps its previous value.
                    return;
                }

                // 音声ファイルサイズの算出
                FileStream fs = new FileStream(CDefines.TempVoiceFile, FileMode.Open);
                // The temp file is opened only to read its length in bytes, then closed so that
                // File.Delete can remove it later.
                Int64 filesize = fs.Length;
                fs.Close();
                fs.Dispose();

                // サイズが上限を超えた場合
                if (14400000L < filesize)
                {
                    // カーソルを元に戻す
                    Cursor = Cursors.Default;

                    // 音声作成最大メッセージ
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_MaxLengthError, this.Text);
                    fs.Close();
                    fs.Dispose();
                    // Files over 14,400,000 bytes are rejected: the temp file is removed and the
                    // channel keeps its previous voice. A file of exactly 14,400,000 bytes still
                    // passes, because the test is strictly greater-than.
                    File.Delete(CDefines.TempVoiceFile);
                    return;
                }
                
                // サイズが0だったらエラーメッセージを表示する
                if (filesize == 0)
                {
                    // カーソルを元に戻す
                    Cursor = Cursors.Default;

                    // 音声なしメッセージ
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_NoVoiceError, this.Text);
                    fs.Close();
                    fs.Dispose();
                    // A zero-byte result is also discarded, with its own message. The two size
                    // checks cannot both match, so their order does not matter.
                    File.Delete(CDefines.TempVoiceFile);
                    return;
                }

                // チャンネルクラスに作成した音声ファイルのサイズ、ステータス、チャンネルIDをセット
                // main.cfg、channel.cfg、セントンスファイルに音声ファイルの関連情報を書き込む
                if (!VCLogic.CopyRawFileToPrivateFile(CDefines.TempVoiceFile, CDefines.SoundDirectory + this.ChLogic.GetWaveFile(SelectedChannelId), SelectedChannelId, Format, sentenceFileLogic.WriteFileSentence(tbhSpeechText.SpeechText, VCLogic.VtmlTagList)))
                {
                    // カーソルを元に戻す
                    Cursor = Cursors.Default;
                    // WriteFileSentence is evaluated as an argument before
                    // CopyRawFileToPrivateFile runs, from the untagged text and the current
                    // VtmlTagList. On failure, the channel list, message table and
                    // ChannelSpeechText stay unchanged. On success, the else branch records
                    // VCLogic.CreateLength and Format for the channel, refreshes the table, list
                    // and screen, and stores the tagged sentence as ChannelSpeechText.
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_VoiceCreateError, VCLogic.ErrorMessage, this.Text);
                } 
                else
                {
                    // チャンネルの情報を更新する
                    ChLogic.UpdateChannelList(SelectedChannelId, VCLogic.CreateLength, 1, 1, (int)this.Format);

                    // メッセージテーブルを更新
                    UpdateMessageTbl();

                    // 音声ファイル一覧の表示
                    ShowListView();

                    // 画面の強制的再描画
                    this.Refresh();

                    // チャンネル割り付け用テキストの更新
                    ChannelSpeechText = sentence;
                }

                // 一時ファイルを削除
                File.Delete(CDefines.TempVoiceFile);                
            }
            else
            {
                // Text that is empty or holds only spaces and line ends is rejected without
                // touching the channel. This check comes after the overwrite confirmation.
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_TextNullError, this.Text);
            }

            // Every path that does not return early reaches this line, including the copy-failure
            // branch, which has already reset the cursor once.
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// アクセント選択変更
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void cmbAccent_SelectedIndexChanged(object sender, EventArgs e)
        {
            // 文章が空白だったら処理しない
            if (String.IsNullOrEmpty(tbhSpeechText.SpeechText))
            {
                // An empty editor returns before the cursor is read, so changing the combo then
                // alters no tags.
                return;
            }

            // 会話文カーソル位置
            int cursorStartIndex = tbhSpeechText.CursorIndex;
            // The end is the start plus the selection length; for example, cursor 4 with 3
            // characters selected gives start 4 and end 7. With no selection the two are equal and
            // nothing is changed, so accent applies only to selected text.
            int cursorEndIndex = cursorStartIndex + tbhSpeechText.SelectionLength;

            // 変更後の強弱値
            CTagListElement.AccentLevel nAccentLevel = this.GetAccentLevel(cmbAccent.SelectedIndex);

            // 選択していたら、1文字ずつ処理
            if (cursorStartIndex != cursorEndIndex)
            {
                // Accent tags in the range are deleted before any is added, so a newly chosen
                // level replaces the old one instead of being added on top.
                VCLogic.DeleteTag(CTagListElement.VTML_TagSet.AccentList, cursorStartIndex, cursorEndIndex);

                // AVAL_3 is 標準 and also the fallback for unknown indexes. It adds no tag, so
                // choosing 標準 only clears accent marks from the selection.
                if (nAccentLevel != CTagListElement.AccentLevel.AVAL_3)
                {
                    VCLogic.AddTag(CTagListElement.VTML_TagSet.AccentList, (int)nAccentLevel, cursorStartIndex, cursorEndIndex);
                }

                // The icons are redrawn and the time bar reset only when a selection existed. The
                // pause handler instead does this on every call that gets past the empty-text
                // check.
                tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);
                SoundPlayCmp.TimeBarReset(false);
            }
        }

        /// <summary>
        /// ポーズ選択変更
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void cmbPause_SelectedIndexChanged(object sender, EventArgs e)
        {
            // 文章が空白だったら処理しない
            if (String.IsNullOrEmpty(tbhSpeechText.SpeechText))
            {
                return;
            }

            // 会話文カーソル位置
            int cursorStartIndex = tbhSpeechText.CursorIndex;
            // The end index is computed the same way as in cmbAccent_SelectedIndexChanged.
            int cursorEndIndex = cursorStartIndex + tbhSpeechText.SelectionLength;

            // 変更後のポーズ時間
            int nPauseLength = this.GetPauseLength(cmbPause.SelectedIndex);

            // 変更後のポーズ強弱値
            CTagListElement.PauseTypeList nPauseLevel = (CTagListElement.PauseTypeList)cmbPause.SelectedIndex;

            // 選択状態の対応
            if (nPauseLength == 0 && tbhSpeechText.SelectionLength != 0)
            {
                // For 削除 with a selection, pause tags are cleared at every index from the start
                // through the end, inclusive. For example, start 4 with length 3 calls DeleteTag
                // for 4, 5, 6 and 7. Pause tags are addressed by a single index, with -1 as the
                // end argument.
                for (int cursor = cursorStartIndex; cursor <= cursorEndIndex; cursor++)
                {
                    VCLogic.DeleteTag(CTagListElement.VTML_TagSet.Pause, cursor, -1);
                }
            }
            else
            {
                // Otherwise only the cursor position is affected: its pause tag is removed, and
                // unless the length is 0 one new tag is added. A pause can therefore be placed
                // with no text selected.
                VCLogic.DeleteTag(CTagListElement.VTML_TagSet.Pause, cursorStartIndex, -1);

                if (nPauseLength != 0)
                {
                    // nPauseLevel is the combo index cast straight to PauseTypeList, so the order
                    // 大, 中, 小 must match that enum's order. The length passed in comes from
                    // GetPauseLength.
                    VCLogic.AddTag(CTagListElement.VTML_TagSet.Pause, nPauseLength, cursorStartIndex, -1, nPauseLevel);
                }
            }

            tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);
            SoundPlayCmp.TimeBarReset(false);
        }

        /// <summary>
        /// 文章入力イベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void tbhSpeechText_SpeechTextInput(object sender, TextInputEventArgs e)
        {
            // 入力元が空白だったら
            if (tbhSpeechText.SpeechText.Equals(""))
            {
                VCLogic.ClearTag();
            }
            else
            {
                // UpdateTag receives the new text and the cursor position shifted by e.CharOffset;
                // for example, cursor 10 with offset 2 passes 12. When the text becomes empty,
                // every tag is cleared instead.
                VCLogic.UpdateTag(tbhSpeechText.SpeechText, tbhSpeechText.CursorIndex + e.CharOffset);
            }

            // アイコン描画処理
            tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);

            // 再生バーをリセットする。
            SoundPlayCmp.TimeBarReset(false);
        }

        /// <summary>
        /// 文章コピーイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void tbhSpeechText_SpeechTextCopy(object sender, TextCopyEventArgs e)
        {
            // Copy gives VCLogic the start index and character count of the copied range, and
            // paste gives the insert index and count. Only paste redraws the icons, because a copy
            // leaves the text unchanged.
            VCLogic.CopyTag(e.StartIndex, e.CopyCharNum);
        }

        /// <summary>
        /// 文章Pasteイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void tbhSpeechText_SpeechTextPaste(object sender, TextPasteEventArgs e)
        {
            VCLogic.PasteTag(e.InsertIndex, e.InsertCharNum);

            tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);
        }

        /// <summary>
        /// アイコン右クリックイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void tbhSpeechText_SpeechPictureRightClick(object sender, EventArgs e)
        {
            // ToolTip表示
            tipPause.Show(VCLogic.GetTagInfo(tbhSpeechText.RightClickCharIndex), this, PointToClient(System.Windows.Forms.Control.MousePosition), 1500);
        }

        /// <summary>
        /// テキスト選択変更イベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void tbhSpeechText_SelectionChangedSpeechText(object sender, EventArgs e)
        {
            // 文章が選択状態の時にリセット掛けないとタグ埋め込みがおかしくなる
            if (tbhSpeechText.SelectionLength > 0)
            {
                // Only a selection longer than zero resets the bar. Moving the caret without
                // selecting leaves the play position alone.
                SoundPlayCmp.TimeBarReset(false);
            }
        }

        /// <summary>
        /// 音声再生
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void SoundPlayCmp_PlayClick(object sender, PlayEventArgs e)
        {
            // 文章が空白だったら再生しない
            if (!String.IsNullOrEmpty(tbhSpeechText.SpeechText) && !CCommonLogic.IsOnlySpaceAndLineEnd(tbhSpeechText.SpeechText))
            {
                // カーソル待機中に変える
                Cursor = Cursors.WaitCursor;
                // With a selection, only the selected range is tagged and synthesized, in
                // SELECT_SENTENCE mode, and the bar is reset. Without one, the whole text is used
                // in ALL_SENTENCE mode.
                string sentence;

                // テキストが選択状態だったら
                if (tbhSpeechText.SelectionLength != 0)
                {
                    sentence = VCLogic.InsertTag(tbhSpeechText.SpeechText, tbhSpeechText.CursorIndex, tbhSpeechText.SelectionLength);
                    SoundPlayCmp.PlayMode = CSoundPlayCmp.PLAY_MODE.SELECT_SENTENCE;
                    SoundPlayCmp.TimeBarReset(false);
                }
                else
                {
                    sentence = VCLogic.InsertTag(tbhSpeechText.SpeechText);
                    SoundPlayCmp.PlayMode = CSoundPlayCmp.PLAY_MODE.ALL_SENTENCE;
                }

                // 一時ファイルに音声ファイルを作成する
                if (!VCLogic.CreateVoiceToRawFile(sentence, CDefines.TempVoiceFile, Format))
                {
                    // カーソルを元に戻す
                    Cursor = Cursors.Default;

                    // error
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_VoiceCreateError, VCLogic.ErrorMessage,this.Text);

                    // Setting e.Continue to false is how this handler tells SoundPlayCmp not to go
                    // on. It is set on each failure path and left untouched on success.
                    // SetControlActive is called here although the controls were not disabled on
                    // this path.
                    e.Continue = false;
                    SetControlActive();

                    return;
                }

                // 音声ファイルサイズの算出
                FileStream fs = new FileStream(CDefines.TempVoiceFile, FileMode.Open);

                // サイズが上限を超えた場合
                if (14400000L < fs.Length)
                {
                    // カーソルを元に戻す
                    Cursor = Cursors.Default;

                    // 音声作成最大メッセージ
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_MaxLengthError, this.Text);
      
                    // This is the same 14,400,000-byte limit as in btnChannelSave_Click, here
                    // compared against fs.Length directly.
                    e.Continue = false;
                    SetControlActive();
                }
                else
                {
                    // 音声再生のコントロールを非活性化
                    SetControlNonActive();
                }

                // Controls are disabled only on the path that lets playback go on.
                // SoundPlayCmp_SoundStop deletes the temp file and enables them again when
                // playback ends.
                fs.Close();
                fs.Dispose();

                // カーソルを元に戻す
                Cursor = Cursors.Default;

            }
            else
            {               
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_TextNullError, this.Text);

                // Empty or blank text also cancels playback, and no temp file is created.
                e.Continue = false;
            }
        }

        /// <summary>
        /// 再生が終了したイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void SoundPlayCmp_SoundStop(object sender, EventArgs e)
        {
            // 作成した一時ファイルを削除
            if (File.Exists(CDefines.TempVoiceFile)) File.Delete(CDefines.TempVoiceFile);             

            // コントロールを全て活性化する。
            this.SetControlActive();
        }

        /// <summary>
        /// 文章選択ボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void btnReadSentence_Click(object sender, EventArgs e)
        {
            // On OK, the dialog's text and tag list replace the editor content and OldSentence is
            // set to match. ChannelSpeechText is not changed, so a loaded sentence that differs
            // from the channel's stored one counts as unsaved at the next grid selection change.
            frmDlgSentenceSelect dlg = new frmDlgSentenceSelect();

            // 文章選択
            dlg.Mode = frmDlgSentenceSelect.ViewMode.Select;

            // ダイアログを表示
            dlg.ShowDialog();

            // 文章とタグがあれば下記の処理
            if (dlg.DialogResult == DialogResult.OK)
            {
                // 文章をセットする
                tbhSpeechText.SpeechText = dlg.SelectedSentenceText;

                // 文章の控えをセットする
                VCLogic.OldSentence = dlg.SelectedSentenceText;

                // タグリストをセットする
                VCLogic.VtmlTagList = dlg.SelectedSentenceTag;
                // The icons are drawn from the new tag list right after it is assigned.
                tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);

                // カーソルを先頭に移す
                tbhSpeechText.CursorSetTopLine();

                // 再生バーリセット
                SoundPlayCmp.TimeBarReset(false);

            }

            // The dialog is disposed whatever result it returned.
            dlg.Dispose();
        }

        /// <summary>
        /// テンプレートボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void btnReadTemplate_Click(object sender, EventArgs e)
        {
            // This follows the same flow as btnReadSentence_Click, except the dialog opens in
            // Template mode.
            frmDlgSentenceSelect dlg = new frmDlgSentenceSelect();

            // 文章選択
            dlg.Mode = frmDlgSentenceSelect.ViewMode.Template;

            // ダイアログを表示
            dlg.ShowDialog();
          
            // 文章とタグがあれば下記の処理
            if (dlg.DialogResult == DialogResult.OK)
            {
                // 文章をセットする
                tbhSpeechText.SpeechText = dlg.SelectedSentenceText;

                // 文章の控えをセットする
                VCLogic.OldSentence = dlg.SelectedSentenceText;

                // タグリストをセットする
                VCLogic.VtmlTagList = dlg.SelectedSentenceTag;
                tbhSpeechText.DrawTagPicture(VCLogic.VtmlTagList);

                // カーソルを先頭に移す
                tbhSpeechText.CursorSetTopLine();

                // 再生バーリセット
                SoundPlayCmp.TimeBarReset(false);                
            }

            dlg.Dispose();
        }

        /// <summary>
        /// 文章情報保存ボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void btnSaveSentence_Click(object sender, EventArgs e)
        {
            // 文章がある場合のみ処理をする
            if (String.IsNullOrEmpty(tbhSpeechText.SpeechText))
            {
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_TextNullError, this.Text);
                return;
            }

            // Null or empty text and blank-only text are rejected in two separate checks with the
            // same message, before the title dialog is shown.
            if (CCommonLogic.IsOnlySpaceAndLineEnd(tbhSpeechText.SpeechText))
            {
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_TextNullError, this.Text);
                return;
            }

            // 文章の情報をセットする
            frmDlgSentenceTitle dlg = new frmDlgSentenceTitle();
            // Cancelling the title dialog returns before the sentence file is opened.
            if (dlg.ShowDialog() != DialogResult.OK)
            {
                dlg.Dispose();
                return;
            }

            CSentenceFileLogic sentenceLogic = new CSentenceFileLogic();

            // 文章Fileを読み込む
            if (!sentenceLogic.OpenSentenceFile(CDefines.SentenceFile))
            {
                // 文章Fileを読み込めない場合は、エラーダイアログを開いて参照用文章Fileを作る。
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.SentenceSelect_SentenceFileReadError, sentenceLogic.ErrorMessage, this.Text);
                // If the sentence file cannot be opened, the error is shown, CreateNewFile is
                // called on the same path, and the write still goes ahead.
                sentenceLogic.CreateNewFile(CDefines.SentenceFile);
            }

            // 文章を格納する
            if (!sentenceLogic.WriteUserSentence(dlg.SentenceTitle, tbhSpeechText.SpeechText, VCLogic.VtmlTagList))
            {
                // 登録数が上限の場合は、エラーダイアログを開いて現在入力中の文章は格納しない。
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_SentenceMax, this.Text);
                //入力途中内容の保持が必要となったため
                var frmDlgSentenceSelect = new frmDlgSentenceSelect(dlg.SentenceTitle, tbhSpeechText.SpeechText, VCLogic.VtmlTagList);
                // When WriteUserSentence fails, the selection dialog opens with the title, text
                // and tag list passed in. SaveFile is not called on this path, so nothing is
                // written to the sentence file.
                frmDlgSentenceSelect.ShowDialog();
                frmDlgSentenceSelect.Dispose();
            }
            else
            {
                // 文章Fileを参照用に保存し直す
                sentenceLogic.SaveFile(CDefines.SentenceFile);

                // SaveFile runs only after WriteUserSentence has succeeded.
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_SentenceSave, this.Text);
            }

            // The title dialog is disposed on both branches that follow a successful title entry.
            dlg.Dispose();
        }

        /// <summary>
        /// 再生オプション設定ボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void btnSetting_Click(object sender, EventArgs e)
        {
            // The dialog receives VCLogic.SetTbl, the same table that GetPauseLength reads, and
            // has this form as its Owner.
            var frmDlgVoiceCreateSetting = new frmDlgVoiceCreateSetting();

            // DBに保存してあるポーズ時間等の情報をセットする
            frmDlgVoiceCreateSetting.SetTbl = VCLogic.SetTbl;

            // 親フォームを設定する
            frmDlgVoiceCreateSetting.Owner = this;
            frmDlgVoiceCreateSetting.ShowDialog();

            // 更新処理がされていたら
            if (frmDlgVoiceCreateSetting.Updated)
            {
                // ポーズ時間のみ再更新処理する
                VCLogic.UpdatePauseTime();
                // UpdatePauseTime and the bar reset run only when the dialog reports Updated.
                // GetPauseLength reads SetTbl again on each call, so new pause lengths apply to
                // the next pause chosen.
                SoundPlayCmp.TimeBarReset(false);
            }
            frmDlgVoiceCreateSetting.Dispose();
        }

        /// <summary>
        /// 辞書登録ボタンイベント
        /// </summary>
        /// <param name="sender">イベント発生元</param>
        /// <param name="e">イベント発生時に送信されるデータ</param>
        private void btnDictionary_Click(object sender, EventArgs e)
        {
            // The dialog receives the shared VCLogic instance together with Talker and Format.
            frmDlgDictionary frmDlgDictionary = new frmDlgDictionary(VCLogic, Talker, Format);
            frmDlgDictionary.ShowDialog();

            // ユーザー辞書に変更があった場合のみ再生処理
            if (frmDlgDictionary.Updated)
            {
                // ユーザー辞書の破棄
                if (!VCLogic.UnloadUserDictionary())
                {
                    // エラーダイアログ表示
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_DictionaryFileReadError, VCLogic.ErrorMessage, this.Text);
                }

                // ユーザー辞書を再設定する
                if (!VCLogic.LoadUserDictionary())
                {
                    // エラーダイアログ表示
                    CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_DictionaryFileReadError, VCLogic.ErrorMessage, this.Text);
                    // After a change the dictionary is unloaded and then reloaded. A failed unload
                    // is only reported and the reload still runs; a failed reload deletes the
                    // dictionary file, as at startup.
                    if (File.Exists(CDefines.DictionaryFile)) File.Delete(CDefines.DictionaryFile);
                }

                SoundPlayCmp.TimeBarReset(false);

            }
            frmDlgDictionary.Dispose();
        }

        /// <summary>
        /// VoiceCreateSetting書き込み
        /// </summary>
        public void VoiceCreateSettingWrite()
        {
            // 辞書登録、及び音声作成の設定値をDBに保存する
            if (!VCLogic.WriteSetting())
            {
                // エラーダイアログ表示
                CMessageDialog.ShowMessageDialog(CMessageDialog.DialogMessage.VoiceCreate_VoiceCreateSettingWriteError, VCLogic.ErrorMessage, this.Text);
            }

            // パラメータを設定する
            VCLogic.SetVoiceTextParam(Talker);
            
        }

        /// <summary>
        /// アクセントComboBoxのIndexから強弱値を取得
        /// </summary>
        /// <param name="cmbIndex">アクセントComboBoxのIndex</param>
        /// <returns>強弱値</returns>
        private CTagListElement.AccentLevel GetAccentLevel(int cmbIndex)
        {
            CTagListElement.AccentLevel level;
            // Maps combo position to level: 0 強い to AVAL_6, 1 to AVAL_5, 2 標準 to AVAL_3, 3 to
            // AVAL_2 and 4 弱い to AVAL_1. AVAL_4 is never produced. Any other index, including -1
            // when nothing is selected, falls back to AVAL_3.
            switch (cmbIndex)
            {
                case 0: //強い
                    level = CTagListElement.AccentLevel.AVAL_6;
                    break;
                case 1: //やや強い
                    level = CTagListElement.AccentLevel.AVAL_5;
                    break;
                case 2: //標準
                    level = CTagListElement.AccentLevel.AVAL_3;
                    break;
                case 3: //やや弱い
                    level = CTagListElement.AccentLevel.AVAL_2;
                    break;
                case 4: //弱い
                    level = CTagListElement.AccentLevel.AVAL_1;
                    break;
                default: //標準
                    level = CTagListElement.AccentLevel.AVAL_3;
                    break;
            }

            return level;
        }

        /// <summary>
        /// ポーズComboBoxから、ポーズ時間を取得
        /// </summary>
        /// <param name="cmbIndex">ポーズComboBoxのIndex</param>
        /// <returns>ポーズ時間</returns>
        private int GetPauseLength(int cmbIndex)
        {
            int pauseTime;
            switch (cmbIndex)
            {
                case 0: //大
                    // The lengths for 大, 中 and 小 come from the SetTbl entries keyed PouseLong,
                    // PouseMiddle and PouseShort, parsed on every call. First throws
                    // InvalidOperationException if a key is missing, and Int32.Parse throws
                    // FormatException on a non-numeric value. Index 3 (削除) and any other index
                    // return 0, which the pause handler treats as removal.
                    pauseTime = Int32.Parse(VCLogic.SetTbl.Where(x => x.KeyName == "PouseLong").Select(x => x.KeyValue).First());
                    break;
                case 1: //中
                    pauseTime = Int32.Parse(VCLogic.SetTbl.Where(x => x.KeyName == "PouseMiddle").Select(x => x.KeyValue).First());
                    break;
                case 2: //小
                    pauseTime = Int32.Parse(VCLogic.SetTbl.Where(x => x.KeyName == "PouseShort").Select(x => x.KeyValue).First());
                    break;
                case 3: //削除
                    pauseTime = 0;
                    break;
                default: //削除
                    pauseTime = 0;
                    break;
            }

            return pauseTime;
        }

        /// <summary>
        /// Controlを全て非活性化する
        /// </summary>
        private void SetControlNonActive()
        {
            // This disables every control that could change the text, tags, channel or settings
            // during playback. The text box is locked through EditEnable rather than Enabled.
            // SetControlActive turns on exactly the same set.
            SoundMenu.Enabled = false;
            dgvChannel.Enabled = false;
            btnReadSentence.Enabled = false;
            btnReadTemplate.Enabled = false;
            btnSaveSentence.Enabled = false;
            btnChannelSave.Enabled = false;
            btnSetting.Enabled = false;
            btnDictionary.Enabled = false;
            cmbAccent.Enabled = false;
            cmbPause.Enabled = false;
            cmbChannel.Enabled = false;
            tbhSpeechText.EditEnable = false;
        }

        /// <summary>
        /// Controlを全て活性化する
        /// </summary>
        private void SetControlActive()
        {
            // This is called only from the playback handlers. SoundPlayCmp is enabled only after
            // the library loads, so these buttons cannot be enabled here before that load.
            SoundMenu.Enabled = true;
            dgvChannel.Enabled = true;
            btnReadSentence.Enabled = true;
            btnReadTemplate.Enabled = true;
            btnSaveSentence.Enabled = true;
            btnChannelSave.Enabled = true;
            btnSetting.Enabled = true;
            btnDictionary.Enabled = true;
            cmbAccent.Enabled = true;
            cmbPause.Enabled = true;
            cmbChannel.Enabled = true;
            tbhSpeechText.EditEnable = true;
        }
    }
}
