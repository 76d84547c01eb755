/*
 * Exercises the voice creation screen through its real controls. SpeechBox feeds typing, clicks,
 * drags and shortcut keys to the first line of the speech text box by invoking Control's protected
 * event methods through reflection, and the tests read back the text and the tags the logic object
 * builds. Open shows the form inside Ui.Answer and pumps messages until the background library
 * reader is idle, so startup message boxes are captured. Without PastLicence the engine stays
 * refused. Calling the completion handler by hand puts the form on its loaded path, so synthesis,
 * playback, channel assignment and the dialogs can be driven. Each test runs inside a DataFixture
 * and disposes its form.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using SoundApp;
using SoundApp.Control;
using SoundApp.SoundLogic;
using TS_500PC.Control;
using TS_500PC.SoundLogic;
using Xunit;
using CDefines = SoundApp.CDefines;
using E = TS_500PC.SoundLogic.CTagListElement;

namespace Tests
{
    /// <summary>Drives CTextBoxForObnovikCmp the way keyboard and mouse input reach it.</summary>
    public class SpeechBox
    {
        public readonly CTextBoxForObnovikCmp Box;
        public SpeechBox(CTextBoxForObnovikCmp box) { Box = box; }

        TextBox Line(int line) => Ui.Get<System.Collections.Generic.List<TextBox>>(Box, "TextBoxList")[line];

        /// <summary>
        /// Invokes the protected On... method declared on Control, which raises the event as real
        /// input does. MethodInfo.Invoke dispatches virtually, so overrides in the box still run.
        /// </summary>
        static void Raise(Control c, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });

        /// <summary>Types text at the caret of the first line, as a key press into the box does.</summary>
        public void Type(string text, int at)
        {
            var tb = Line(0);
            // The click sets the caret and lets the box react to it before the text goes in at
            // that position, with Modified set true first.
            Click(at);
            tb.Modified = true;
            tb.SelectedText = text;
        }

        public void Click(int at)
        {
            var tb = Line(0);
            tb.SelectionStart = at;
            // The mouse X is at * CharSize, matching the caret set above: character 3 with a
            // CharSize of 16 is clicked at x = 48.
            Raise(tb, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, at * Box.CharSize, 5, 0));
            Raise(tb, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, at * Box.CharSize, 5, 0));
        }

        /// <summary>Drags over [start, start + length) of the first line.</summary>
        public void Select(int start, int length)
        {
            var tb = Line(0);
            tb.SelectionStart = start;
            Raise(tb, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, start * Box.CharSize, 5, 0));
            // The move keeps the left button held and ends at the far edge, so Select(1, 2) drags
            // from character 1 to character 3.
            Raise(tb, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (start + length) * Box.CharSize, 5, 0));
            Raise(tb, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, (start + length) * Box.CharSize, 5, 0));
        }

        /// <summary>
        /// Sends shortcuts such as Ctrl+C and Ctrl+V through the first line's KeyDown handling.
        /// </summary>
        public void Key(Keys keys) => Raise(Line(0), "OnKeyDown", new KeyEventArgs(keys));
    }

    public class VoiceCreateTests
    {
        static frmSubVoiceCreate Open(out System.Collections.Generic.List<string> messages)
        {
            frmSubVoiceCreate form = null;
            messages = Ui.Answer(() =>
            {
                // Construction happens inside Ui.Answer, so message boxes from the constructor and
                // from Show are collected too.
                form = (frmSubVoiceCreate)Activator.CreateInstance(typeof(frmSubVoiceCreate));
                form.Show();
                var bgw = Ui.Get<BackgroundWorker>(form, "bgwReadVCLibrary");
                // Waits up to 10 s for the library reader to finish and the cursor to return to
                // default, then pumps 300 ms more for anything queued after that.
                PlayerTests.Pump(() => !bgw.IsBusy && form.Cursor == Cursors.Default, 10000);
                PlayerTests.Pump(() => false, 300);
            });
            return form;
        }

        /// <summary>Begins behind the licence check: the engine-loaded path of the screen.</summary>
        static void PastLicence(frmSubVoiceCreate form)
        {
            // Calls the voice-data worker's completion handler directly with a result of true, no
            // error and not cancelled, as if loading had succeeded.
            typeof(frmSubVoiceCreate).GetMethod("bgwReadVoiceData_RunWorkerCompleted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(form, new object[] { form, new RunWorkerCompletedEventArgs(true, null, false) });
        }

        static CVoiceCreateLogic Logic(frmSubVoiceCreate form) => Ui.Get<CVoiceCreateLogic>(form, "VCLogic");
        static SpeechBox Text(frmSubVoiceCreate form) => new SpeechBox(Ui.Get<CTextBoxForObnovikCmp>(form, "tbhSpeechText"));

        [Fact]
        public void OpeningTheScreenTheEngineIsRefusedAndItsControlsStayDisabled()
        {
            using (new DataFixture())
            {
                var form = Open(out var messages);
                // Without PastLicence the library load fails on open. There is one message, and
                // the engine-dependent buttons and the player stay disabled, while templates and
                // text entry still work.
                Assert.Single(messages);
                Assert.StartsWith("音声合成ライブラリの読み込みに失敗しました。", messages[0]);
                foreach (var name in new[] { "btnChannelSave", "btnSetting", "btnDictionary" }) Assert.False(Ui.Get<Button>(form, name).Enabled);
                Assert.False(Ui.Get<CSoundPlayCmp>(form, "SoundPlayCmp").Enabled);
                Assert.True(Ui.Get<Button>(form, "btnReadTemplate").Enabled);
                var box = Text(form);
                box.Type("こんにちは", 0);
                Assert.Equal("こんにちは", box.Box.SpeechText);
                form.Dispose();
            }
        }

        [Fact]
        public void EditingRefusesBadInputAndTagsFollowTheText()
        {
            using (new DataFixture())
            {
                var form = Open(out _);
                var box = Text(form);
                var logic = Logic(form);
                box.Type("あいうえお", 0);
                // The half-width letter is not accepted, while the next character is refused with
                // a message that names it.
                box.Type("a", 5);
                Assert.Equal("あいうえお", box.Box.SpeechText);
                Assert.Equal(new[] { "使用できない文字が含まれています。\n「한」" }, Ui.Answer(() => box.Type("한", 5)));
                Assert.Equal("あいうえお", box.Box.SpeechText);

                // アクセント(範囲)とポーズ(位置)
                box.Select(1, 2);
                // Accent index 0 applies to the current selection 1 to 3, which reads back as
                // level 8 around the second and third characters. Pause index 1 goes at the caret
                // set by the click at 4 and reads back as 500 ms.
                Ui.Get<ComboBox>(form, "cmbAccent").SelectedIndex = 0;
                box.Click(4);
                Ui.Get<ComboBox>(form, "cmbPause").SelectedIndex = 1;
                Assert.Equal("あ<vtml_accent level=\"8\">いう</vtml_accent>え<vtml_pause time=\"500\"/>お", logic.InsertTag(box.Box.SpeechText));

                // 前に文字を入れるとタグも後ろにずれる
                box.Type("か", 0);
                Assert.Equal("かあ<vtml_accent level=\"8\">いう</vtml_accent>え<vtml_pause time=\"500\"/>お", logic.InsertTag(box.Box.SpeechText));
                // GetTagInfo takes a character position; after the shift, 5 is where the pause
                // sits, just before the last character.
                Assert.Equal("中程度の長さのポーズ：500ミリ秒", logic.GetTagInfo(5));

                // 範囲をコピーして末尾に貼り付けるとタグも付く
                box.Select(2, 2);
                // Copying positions 2 to 4 carries the accent tag along, so pasting at the end,
                // position 6, recreates the tag around the pasted text.
                box.Key(Keys.Control | Keys.C);
                box.Click(6);
                box.Key(Keys.Control | Keys.V);
                Assert.Equal("かあいうえおいう", box.Box.SpeechText);
                Assert.Equal("かあ<vtml_accent level=\"8\">いう</vtml_accent>え<vtml_pause time=\"500\"/>お<vtml_accent level=\"8\">いう</vtml_accent>", logic.InsertTag(box.Box.SpeechText));

                // 文字数の上限
                int max = box.Box.LineNum * box.Box.CharNumByLine;
                box.Type(new string('あ', max), 0);
                Assert.Equal("かあいうえおいう", box.Box.SpeechText);
                form.Dispose();
            }
        }

        /// <summary>
        /// Dialog handler that fills in the title and reports OK. Ui.Handle gets one handler per
        /// dialog, in the order the dialogs open in these tests.
        /// </summary>
        static DialogResult Title(Form f, string title)
        {
            Ui.Get<TextBox>(f, "txtTitle").Text = title;
            return DialogResult.OK;
        }

        /// <summary>
        /// Builds a handler that selects a list entry by index and clicks a button; the reported
        /// result is OK only for btnOK.
        /// </summary>
        static Func<Form, DialogResult> Choose(int index, string button = "btnOK") => f =>
        {
            Ui.Get<ListBox>(f, "lstSentence").SelectedIndex = index;
            Ui.Click(f, button);
            return button == "btnOK" ? DialogResult.OK : DialogResult.Cancel;
        };

        [Fact]
        public void SaveListChooseDeleteTemplatesAndAFullStore()
        {
            using (new DataFixture())
            {
                var form = Open(out _);
                var box = Text(form);
                var logic = Logic(form);
                box.Type("おしらせです", 0);
                box.Select(0, 3);
                // Accent index 4 over the first three characters reads back as level 3, so the
                // combo index is not the level.
                Ui.Get<ComboBox>(form, "cmbAccent").SelectedIndex = 4;
                Assert.Equal(new[] { "文章保存", "文章を保存しました。" },
                    Ui.Handle(() => Ui.Click(form, "btnSaveSentence"), f => Title(f, "お知らせ"), f => DialogResult.OK));
                box.Type("べつ", 0);
                Ui.Handle(() => Ui.Click(form, "btnSaveSentence"), f => Title(f, "別"), f => DialogResult.OK);

                // 文章一覧から1つめを選ぶと文章とタグが戻る
                Ui.Handle(() => Ui.Click(form, "btnReadSentence"), Choose(0));
                Assert.Equal("おしらせです", box.Box.SpeechText);
                Assert.Equal("<vtml_accent level=\"3\">おしら</vtml_accent>せです", logic.InsertTag(box.Box.SpeechText));

                // 1つめを削除すると番号が詰まる
                Ui.Handle(() => Ui.Click(form, "btnReadSentence"), f => { Choose(0, "btnDelete")(f); return DialogResult.Cancel; });
                var doc = XDocument.Load(CDefines.SentenceFile);
                // After the first of two sentences is deleted, the remaining one is renumbered to
                // 1.
                var user = doc.Descendants("Sentence").Single(x => x.Parent.Name == "UserSentence");
                Assert.Equal(new[] { "1", "別" }, new[] { user.Attribute("number").Value, user.Attribute("title").Value });

                // テンプレート
                Ui.Handle(() => Ui.Click(form, "btnReadTemplate"), Choose(0));
                Assert.NotEqual("おしらせです", box.Box.SpeechText);
                // Loading a template replaces the text and clears every tag.
                Assert.Empty(logic.VtmlTagList);

                // 保存数が上限(100): 入力中の文章で選んだ文章を上書きする
                var parent = user.Parent;
                // Copies of the remaining sentence, numbered 2 to 100, fill the store to its limit
                // and are written straight into the sentence file.
                for (int i = 2; i <= 100; i++) { var c = new XElement(user); c.Attribute("number").Value = i.ToString(); parent.Add(c); }
                doc.Save(CDefines.SentenceFile);
                box.Type("うわがき", 0);
                var text = box.Box.SpeechText;
                // Choose(4) picks the fifth list entry, sentence number 5, which the next lines
                // check for the overwritten title and text.
                var seen = Ui.Handle(() => Ui.Click(form, "btnSaveSentence"), f => Title(f, "上書き"), f => DialogResult.OK, Choose(4), f => DialogResult.OK);
                Assert.Contains("保存できる文章の数を超えています。\n上書きする文章を選択してください。", seen);
                var fifth = XDocument.Load(CDefines.SentenceFile).Descendants("Sentence").Single(x => x.Parent.Name == "UserSentence" && x.Attribute("number").Value == "5");
                Assert.Equal("上書き", fifth.Attribute("title").Value);
                Assert.Equal(text, fifth.Element("Message").Value);
                form.Dispose();
            }
        }

        [Fact]
        public void SynthesizePlayAssignAndReloadTheChannelSentence()
        {
            using (var fx = new DataFixture())
            {
                var form = Open(out _);
                // From here on the engine counts as loaded, so the player and the channel button
                // start enabled.
                PastLicence(form);
                var box = Text(form);
                var player = Ui.Get<CSoundPlayCmp>(form, "SoundPlayCmp");
                Assert.True(player.Enabled && Ui.Get<Button>(form, "btnChannelSave").Enabled);
                box.Type("テスト", 0);
                box.Click(1);
                // Pause index 0 at caret 1 later reads back as a 1000 ms pause.
                Ui.Get<ComboBox>(form, "cmbPause").SelectedIndex = 0;

                // 合成して再生
                Ui.Click(player, "btnPlay");
                Assert.True(player.Playing);
                // While playing, the channel button is disabled, and the temporary synthesized
                // file exists only until playback ends.
                Assert.False(Ui.Get<Button>(form, "btnChannelSave").Enabled);
                Assert.True(File.Exists(CDefines.TempVoiceFile));
                // 合成した形式 (16kHz 16bit) のバイトレートで再生する
                Assert.Equal(new FileInfo(CDefines.TempVoiceFile).Length * 1000 / 32000, Ui.Get<TrackBar>(player, "tbrTime").Maximum);
                // Waits up to 15 s for playback to finish; after that the temporary file is gone
                // and the channel button is back.
                Assert.True(PlayerTests.Pump(() => !player.Playing, 15000));
                Assert.False(File.Exists(CDefines.TempVoiceFile));
                Assert.True(Ui.Get<Button>(form, "btnChannelSave").Enabled);

                // CH2 に割付
                var grid = Ui.Get<DataGridView>(form, "dgvChannel");
                // Combo index 1 selects channel id 2.
                Ui.Get<ComboBox>(form, "cmbChannel").SelectedIndex = 1;
                Assert.Equal(2, form.SelectedChannelId);
                // Answering Yes writes MSG02.WAV in 16 kHz and stores its data length and flags in
                // the message table.
                Assert.Equal(new[] { "CH02 に音声を割り付けます。\nよろしいですか？" }, Ui.Answer(() => Ui.Click(form, "btnChannelSave"), DialogResult.Yes));
                var fmt = new TS_500PC.SoundLogic.CDefines.FORMAT_INFO();
                Assert.True(CSoundFileRead.ReadFileHeader(fx.SoundFile("MSG02.WAV"), ref fmt));
                Assert.Equal(CWaveHeader.Frequency.Frequency_16kHz, fmt.Frequency);
                Assert.Equal((long)fmt.SoundDataLength, DataFixture.Sql(fx.Db, "SELECT RecordLength FROM t_Message WHERE MessageChannelId = 2"));
                // The three columns are joined in one query so a single comparison checks them
                // all.
                Assert.Equal("1,1,5", DataFixture.Sql(fx.Db, "SELECT ObnovikFlag || ',' || ExistFlag || ',' || Format FROM t_Message WHERE MessageChannelId = 2"));
                Assert.Equal("音声合成", grid.Rows[1].Cells[(int)DgvChannelIndex.Type].Value);

                // 他のチャンネルに移ると文章は空、戻るとチャンネルの文章とタグが読まれる
                ClickRow(grid, 0);
                Assert.Equal("", box.Box.SpeechText);
                ClickRow(grid, 1);
                Assert.Equal("テスト", box.Box.SpeechText);
                Assert.Equal("テ<vtml_pause time=\"1000\"/>スト", Logic(form).InsertTag(box.Box.SpeechText));

                // 文章を変えてから移ると確認、いいえなら元のチャンネルのまま
                box.Type("ア", 0);
                // Leaving with unsaved edits raises the prompt. The pump lets the grid's handling
                // finish, and answering No keeps channel 2 and the edited text.
                Assert.Equal(new[] { "文章が変更されています。\n変更を破棄してチャンネルを切り替えますか？" }, Ui.Answer(() => { ClickRow(grid, 0); PlayerTests.Pump(() => false, 200); }, DialogResult.No));
                Assert.Equal(2, form.SelectedChannelId);
                Assert.Equal("アテスト", box.Box.SpeechText);
                form.Dispose();
            }
        }

        [Fact]
        public void SettingsAndDictionaryDialogsSaveAndApply()
        {
            using (new DataFixture())
            {
                var form = Open(out _);
                PastLicence(form);
                var box = Text(form);
                box.Type("あいう", 0);
                box.Click(1);
                Ui.Get<ComboBox>(form, "cmbPause").SelectedIndex = 1;
                // Speed 150 is stored in the settings table, and a middle pause of 700 changes the
                // existing index 1 pause from 500 to 700 ms.
                Ui.Handle(() => Ui.Click(form, "btnSetting"), f =>
                {
                    Ui.Get<NumericUpDown>(f, "nudSpeed").Value = 150;
                    Ui.Get<NumericUpDown>(f, "nudPouseMiddle").Value = 700;
                    Ui.Click(f, "btnOK");
                    return DialogResult.OK;
                });
                Assert.Equal("150", DataFixture.Sql(ProgramBaseDb(), "SELECT KeyValue FROM t_Setting WHERE KeyName = 'Speed'"));
                Assert.Equal("あ<vtml_pause time=\"700\"/>いう", Logic(form).InsertTag(box.Box.SpeechText));

                // The first word is added twice and the second add is refused as a duplicate.
                // Entry 1, the second word, is deleted before saving, so only the first word and
                // the quoted one are kept, both with the reading typed once.
                var seen = Ui.Handle(() => Ui.Click(form, "btnDictionary"), f =>
                {
                    Ui.Get<TextBox>(f, "txtWord").Text = "装置";
                    Ui.Get<TextBox>(f, "txtPronunciation").Text = "そうち";
                    Ui.Get<ComboBox>(f, "cmbPart").Text = "名詞";
                    Ui.Click(f, "btnAdd");
                    Ui.Click(f, "btnAdd");
                    Ui.Get<TextBox>(f, "txtWord").Text = "消す";
                    Ui.Click(f, "btnAdd");
                    Ui.Get<TextBox>(f, "txtWord").Text = "\"ＡＢ\"社";
                    Ui.Click(f, "btnAdd");
                    Ui.Get<ListView>(f, "lvwWord").Items[1].Selected = true;
                    Ui.Click(f, "btnDelete");
                    Ui.Click(f, "btnSave");
                    return DialogResult.OK;
                }, f => DialogResult.OK);
                Assert.Contains("同じ単語が登録されています。", seen);
                // The dictionary file is written in Shift_JIS, so it is read back with that
                // encoding.
                var dic = File.ReadAllText(CDefines.DictionaryFile, System.Text.Encoding.GetEncoding("Shift_JIS"));
                Assert.Contains("装置", dic);
                Assert.DoesNotContain("消す", dic);
                // 引用符を含む単語もそのまま読み直せる
                var words = new System.Collections.Generic.List<string>();
                Ui.Handle(() => Ui.Click(form, "btnDictionary"), f =>
                {
                    // Collects the word and reading of each listed entry, then cancels without
                    // saving.
                    foreach (ListViewItem item in Ui.Get<ListView>(f, "lvwWord").Items) words.Add(item.Text + "," + item.SubItems[1].Text);
                    return DialogResult.Cancel;
                });
                Assert.Equal(new[] { "装置,そうち", "\"ＡＢ\"社,そうち" }, words);
                // 辞書は読み直された(読み込み済み)
                Assert.Equal((int)VoiceText.vt_jpn.vt_jpn_error.VT_ERR_JPN_ALREADY_LOAD_USER_DICT, VoiceText.vt_jpn.VT_LOAD_UserDict_JPN(1, System.Text.Encoding.GetEncoding("Shift_JIS").GetBytes(CDefines.DictionaryFile)));
                Assert.True(Logic(form).UnloadUserDictionary());
                form.Dispose();
            }
        }

        /// <summary>A mouse click on a row of the channel list.</summary>
        static void ClickRow(DataGridView grid, int row)
        {
            // Clicks 5 px inside the row's column 1 cell, so the grid's own mouse handling selects
            // the row as a user click does.
            var r = grid.GetCellDisplayRectangle(1, row, false);
            foreach (var m in new[] { "OnMouseDown", "OnMouseUp" })
                typeof(DataGridView).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(grid, new object[] { new MouseEventArgs(MouseButtons.Left, 1, r.X + 5, r.Y + 5, 0) });
        }

        /// <summary>
        /// Path of the program's settings database, queried directly to check saved settings.
        /// </summary>
        static string ProgramBaseDb() => TS_500PC.Base.ProgramBase._DataBaseFilePath;
    }
}
