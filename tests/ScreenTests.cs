/*
 * Runs the channel delete screen and the WAV conversion dialog end to end on shown forms.
 * ChannelDeleteTests build a DataFixture, set names in Work.dat, set recording fields in t_Message
 * and write channel files. They then select grid rows, press buttons and check message texts,
 * files left on disk, names in the grid, database totals, and how playback locks the lists.
 * ConvertTests write an input WAV in a temp folder and show frmDlgConvertProgress modally, with a
 * timer acting on it from inside the modal loop. They then read the output back through
 * CSoundFileRead and check its format, length and audio.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoundApp;
using CDefines = TS_500PC.SoundLogic.CDefines;
using TS_500PC.Control;
using TS_500PC.Database;
using TS_500PC.Entities;
using TS_500PC.SoundLogic;
using Xunit;

namespace Tests
{
    public class ChannelDeleteTests
    {
        /// <summary>
        /// Selection is cleared first, so the given rows become the whole selection, and passing no
        /// rows leaves nothing selected.
        /// </summary>
        static void Select(DataGridView grid, params int[] rows)
        {
            grid.ClearSelection();
            foreach (var r in rows) grid.Rows[r].Selected = true;
        }

        [Fact]
        public void DeletesSelectedRecordingsResetsNamesAndSaves()
        {
            using (var fx = new DataFixture())
            {
                // Names are set for channels 1, 3 and 10, but only 1 and 10 get recordings below.
                // This lets the test cover both a deleted channel and a selected channel without a
                // recording.
                DataFixture.Sql(Path.Combine(fx.SoundDir, "Work.dat"), "UPDATE tblMessage SET fldComment = '旧名' WHERE fldCh IN (1, 3, 10)");
                // RecordLength 8000 matches the one-second channel files written next, at 8000
                // bytes per second.
                DataFixture.Sql(fx.Db, "UPDATE t_Message SET ExistFlag = 1, RecordLength = 8000, Format = 2 WHERE MessageChannelId IN (1, 10)");
                PlayerTests.ChannelFile(fx.SoundFile("MSG01.WAV"), 1, 1);
                PlayerTests.ChannelFile(fx.SoundFile("MSG10.WAV"), 10, 1);
                var form = new frmSubChannelDelete();
                form.Show();
                var grid = Ui.Get<DataGridView>(form, "dgvChannel");

                // 選択なし: ボタンは使えず、押されても(ハンドラ)メッセージだけ
                Select(grid);
                Assert.False(Ui.Get<Button>(form, "btnDelete").Enabled);
                // The disabled button cannot be clicked, so its handler is invoked by reflection
                // to check the guard message on an empty selection.
                var handler = typeof(frmSubChannelDelete).GetMethod("btnDelete_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                Assert.Equal(new[] { "削除するチャンネルを選択してください。" }, Ui.Answer(() => handler.Invoke(form, new object[] { form, EventArgs.Empty })));

                // CH3 は録音なし: 削除されず名前も残る。いいえなら何もしない
                Select(grid, 0, 2, 9);
                Assert.True(Ui.Get<Button>(form, "btnDelete").Enabled);
                // Answering No is expected to show a single message and leave MSG01.WAV in place.
                Assert.Single(Ui.Answer(() => Ui.Click(form, "btnDelete"), DialogResult.No));
                Assert.True(File.Exists(fx.SoundFile("MSG01.WAV")));
                // Answering Yes, the expected texts hold only the confirmation, with no further
                // message after the delete.
                Assert.Equal(new[] { "選択したチャンネルの音声を削除します。\nよろしいですか？" }, Ui.Answer(() => Ui.Click(form, "btnDelete"), DialogResult.Yes));

                // Both recorded files must be gone. CH3 had no file, so there is nothing to check
                // for it.
                Assert.False(File.Exists(fx.SoundFile("MSG01.WAV")) || File.Exists(fx.SoundFile("MSG10.WAV")));
                // The test expects a reset name to depend on the channel: row 9 gets the text
                // shown and row 0 becomes empty, while row 2 keeps its name.
                Assert.Equal("挨拶メッセージ", grid.Rows[9].Cells[(int)DgvChannelIndex.Name].Value);
                Assert.Equal("", grid.Rows[0].Cells[(int)DgvChannelIndex.Name].Value);
                Assert.Equal("旧名", grid.Rows[2].Cells[(int)DgvChannelIndex.Name].Value);
                // The sum is 0 only if every row has ExistFlag 0 and RecordLength 0, which covers
                // all channels and not only the deleted ones.
                Assert.Equal(0L, DataFixture.Sql(fx.Db, "SELECT SUM(ExistFlag) + SUM(RecordLength) FROM t_Message"));
                Assert.False(Ui.Get<Button>(form, "btnDelete").Enabled);
                form.Dispose();
            }
        }

        [Fact]
        public void PlayButtonPlaysAChannelWhileTheScreenIsLocked()
        {
            using (var fx = new DataFixture())
            {
                PlayerTests.ChannelFile(fx.SoundFile("MSG02.WAV"), 2, 1);
                var form = new frmSubChannelDelete();
                form.Show();
                var grid = Ui.Get<DataGridView>(form, "dgvChannel");
                var player = Ui.Get<CSoundPlayCmp>(form, "SoundPlayCmp");
                // With two rows selected, play is expected to be off. With one row it is on, and
                // MessageChannel follows the row, so row 1 gives channel 2.
                Select(grid, 0, 1);
                Assert.False(player.PlayButtonEnable);
                Select(grid, 1);
                Assert.True(player.PlayButtonEnable);
                Assert.Equal(2, player.MessageChannel);
                Ui.Click(player, "btnPlay");
                Assert.True(player.Playing);
                // While the one-second file plays, the grid is expected to be disabled, and it is
                // enabled again once playback ends within the 5-second pump.
                Assert.False(grid.Enabled);
                Assert.True(PlayerTests.Pump(() => !player.Playing, 5000));
                Assert.True(grid.Enabled);
                form.Dispose();
            }
        }

        [Fact]
        public void TabModeMapsRowsOfTheSecondTabToLaterChannels()
        {
            using (var fx = new DataFixture())
            {
                // Every t_Message row is copied with its ids shifted by 12, adding channels from
                // 13 on. Channel 2 becomes 14 with WaveFile MSG14.WAV, matching the file written
                // next.
                DataFixture.Sql(fx.Db, "INSERT INTO t_Message (MessageId, MessageChannelId, WaveFile) SELECT MessageId + 12, MessageChannelId + 12, 'MSG' || (MessageChannelId + 12) || '.WAV' FROM t_Message");
                PlayerTests.ChannelFile(fx.SoundFile("MSG14.WAV"), 14, 1);
                var form = new frmSubChannelDelete();
                form.Show();
                // With the added channels, the test expects the tab list to be visible and the
                // second tab to hold 12 rows.
                Assert.True(form.ChannelListTabVisible);
                Ui.Get<TabControl>(form, "tabChannelList").SelectedIndex = 1;
                var tab2 = Ui.Get<DataGridView>(form, "dgvChannelTab2");
                Assert.Same(tab2, form.GetSelectedDataGridView());
                Assert.Equal(12, tab2.Rows.Count);
                Select(tab2, 1);
                // Row 1 of the second tab maps to channel 14 and index 13, an offset of 12 over
                // the same row on the first tab.
                Assert.Equal(14, form.SelectedChannelId);
                Assert.Equal(13, form.GetChannelIndex(1));
                Assert.True(Ui.Get<Button>(form, "btnDelete").Enabled);
                // タブの一覧の選択で削除を確認する
                Assert.Equal(new[] { "選択したチャンネルの音声を削除します。\nよろしいですか？" }, Ui.Answer(() => Ui.Click(form, "btnDelete"), DialogResult.No));

                // 再生中はタブの一覧も選べない
                var player = Ui.Get<CSoundPlayCmp>(form, "SoundPlayCmp");
                Ui.Click(player, "btnPlay");
                Assert.True(player.Playing);
                Assert.False(tab2.Enabled);
                Assert.True(PlayerTests.Pump(() => !player.Playing, 5000));
                Assert.True(tab2.Enabled);
                form.Dispose();
            }
        }
    }

    public class ConvertTests
    {
        /// <summary>
        /// The property builds a new struct on each read, so a test that changes its copy does not
        /// affect other tests.
        /// </summary>
        static CDefines.FORMAT_INFO ULaw8k => new CDefines.FORMAT_INFO { FormatId = CWaveHeader.FormatId.WaveFormatULaw, ChannelNum = CWaveHeader.ChannelNum.Monaural, Frequency = CWaveHeader.Frequency.Frequency_8kHz, BitPerSample = CWaveHeader.BitPerSample.Bit8 };

        /// <summary>Shows the dialog as a caller would, waits for the finish display, then closes it.</summary>
        static DialogResult Convert(frmDlgConvertProgress dlg, bool cancel, List<string> messages)
        {
            // ShowDialog blocks until the dialog closes, so a Windows Forms timer, which ticks on
            // the UI thread inside the modal loop, is the way to act on the dialog while it is
            // open.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var btn = Ui.Get<Button>(dlg, "btnCancel");
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f != dlg && f.Modal) { messages.Add(Ui.MessageText(f)); f.Close(); }
                // The button is pressed at once when cancel is requested. Otherwise it is pressed
                // only after its text turns to 閉じる, the finished state.
                if (dlg.Visible && (cancel || btn.Text == "閉じる")) btn.PerformClick();
            };
            timer.Start();
            var result = dlg.ShowDialog();
            timer.Stop();
            return result;
        }

        [Theory]
        [InlineData(1, 16000, 2, 16)]
        [InlineData(1, 22050, 1, 16)]
        [InlineData(1, 44100, 2, 16)]
        [InlineData(7, 8000, 1, 8)]
        public void WavBecomesAChannelFileOfWholeSeconds(int tag, int rate, int channels, int bits)
        {
            var dir = Path.Combine(Path.GetTempPath(), "cv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The input holds 1.5 seconds of samples, for example 66150 at 44100 Hz or 12000 at
            // 8000 Hz.
            var samples = rate * 3 / 2;
            // μ-law input is raw bytes cycling 0 to 199, and other inputs are 16-bit tones.
            var data = tag == 7 ? Enumerable.Range(0, samples).Select(i => (byte)(i % 200)).ToArray() : Wav.Tone16(samples, channels);
            var input = Wav.Write(Path.Combine(dir, "in.wav"), tag, channels, rate, bits, data);
            var output = Path.Combine(dir, "MSG05.WAV");
            var messages = new List<string>();
            var dlg = new frmDlgConvertProgress(input, ULaw8k, output, 5);
            Assert.Equal(DialogResult.OK, Convert(dlg, false, messages));
            Assert.Empty(messages);

            var fmt = new CDefines.FORMAT_INFO();
            Assert.True(CSoundFileRead.ReadFileHeader(output, ref fmt));
            Assert.Equal(CWaveHeader.FormatId.WaveFormatULaw, fmt.FormatId);
            Assert.Equal(CWaveHeader.Frequency.Frequency_8kHz, fmt.Frequency);
            // 1.5 seconds becomes 16000 bytes, which is 2 whole seconds at 8000 bytes per second.
            // The test expects the length to be rounded up to whole seconds.
            Assert.Equal(16000u, fmt.SoundDataLength);
            Assert.Equal(16000, dlg.OutputLength);
            var audio = new byte[16000];
            CSoundFileRead.ReadWaveData(output, fmt, ref audio, 0, audio.Length);
            // μ-law 8 kHz input must pass through byte for byte. For other inputs, at least one
            // byte among the first 11000 must be below 0xF0 and not 0x7F, showing that the tone
            // survived conversion.
            if (tag == 7) Assert.Equal(data, audio.Take(data.Length));
            else Assert.Contains(audio.Take(11000), b => b < 0xF0 && b != 0x7F);
            // Audio ends at byte 12000, so from 12500 on only the 0xFF padding up to 16000 is
            // expected.
            Assert.All(audio.Skip(12500), b => Assert.Equal(0xFF, b));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CancelAbortsAndAnUncreatableOutputShowsTheFolderError()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // 60 seconds of 44.1 kHz stereo keeps the conversion running when the first timer tick
            // presses cancel.
            var input = Wav.Write(Path.Combine(dir, "in.wav"), 1, 2, 44100, 16, Wav.Tone16(44100 * 60, 2));
            var messages = new List<string>();
            // Cancelling is expected to end in Abort without any message box.
            Assert.Equal(DialogResult.Abort, Convert(new frmDlgConvertProgress(input, ULaw8k, Path.Combine(dir, "out.wav"), 1), true, messages));
            Assert.Empty(messages);

            // The folder named none does not exist, so creating the output fails, and exactly one
            // message with the folder error is expected.
            Convert(new frmDlgConvertProgress(input, ULaw8k, Path.Combine(dir, "none", "out.wav"), 1), false, messages);
            Assert.StartsWith("出力先のファイルを作成できませんでした。", messages.Single());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void AFailedOrUnsupportedConversionAborts()
        {
            var dir = Path.Combine(Path.GetTempPath(), "cv" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var messages = new List<string>();
            // WAV でないファイル: 変換は失敗する
            var text = Path.Combine(dir, "memo.wav");
            File.WriteAllText(text, "これは音声ではありません");
            // A text file with a .wav name is expected to abort. The check at the end confirms
            // that neither failure shows a message.
            Assert.Equal(DialogResult.Abort, Convert(new frmDlgConvertProgress(text, ULaw8k, Path.Combine(dir, "out1.wav"), 1), false, messages));

            // 16kHz の μ-law は 8kHz の μ-law にそのままは変換できない
            var ulaw16k = Wav.Write(Path.Combine(dir, "in16.wav"), 7, 1, 16000, 8, Enumerable.Repeat((byte)0x10, 16000).ToArray());
            Assert.Equal(DialogResult.Abort, Convert(new frmDlgConvertProgress(ulaw16k, ULaw8k, Path.Combine(dir, "out2.wav"), 1), false, messages));
            Assert.Empty(messages);
            Directory.Delete(dir, true);
        }
    }
}
