/*
 * Tests the channel logic and the table classes against the fixture's databases. CChannelLogic
 * loads the message table into MesTbl from Work.dat while messages are being edited and from
 * Regist.dat otherwise, and the tests save changes through CDbTable_Message and read them back.
 * The other table classes are checked for reading, for writing, for the error message left when
 * the file is missing and, for chimes, for a failed write leaving stored rows unchanged. Each test
 * runs inside a DataFixture that supplies the files and paths.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using TS_500PC.Base;
using TS_500PC.Database;
using TS_500PC.Entities;
using TS_500PC.SoundLogic;
using Xunit;

namespace Tests
{
    public class ChannelLogicTests
    {
        [Fact]
        public void ReadsChannelsWithNamesFromTheJetFileAndAnswersLookups()
        {
            using (var fx = new DataFixture())
            {
                // The comment is changed directly in the Jet file, so ReadChannel has to pick it
                // up from disk.
                DataFixture.Sql(Path.Combine(fx.SoundDir, "Work.dat"), "UPDATE tblMessage SET fldComment = 'お知らせ' WHERE fldCh = 3");
                var ch = new CChannelLogic();
                Assert.True(ch.ReadChannel());
                Assert.Equal(12, ch.MesTbl.Count);
                Assert.Equal("お知らせ", ch.GetChannelName(3));
                Assert.Equal("MSG03.WAV", ch.GetWaveFile(3));
                Assert.Equal(0, ch.GetRecordLength(3));
                Assert.Equal("保留音", ch.GetDefaultMsgName(12));
                // Channel 12 has a built-in default name; 13 lies beyond the 12 channels and gives
                // an empty string.
                Assert.Equal("", ch.GetDefaultMsgName(13));
                // GetExistFlag checks the disk on each call, so creating the file after
                // ReadChannel changes the answer from 0 to 1, whatever the file holds.
                Assert.Equal(0, ch.GetExistFlag(3));
                File.WriteAllText(fx.SoundFile("MSG03.WAV"), "x");
                Assert.Equal(1, ch.GetExistFlag(3));
                string name = "";
                Assert.True(ch.ReadMessage(ref name, 3));
                Assert.Equal("お知らせ", name);
            }
        }

        [Fact]
        public void RegistDatIsUsedOutsideMessageEditingAndAMissingFileFails()
        {
            using (var fx = new DataFixture(msgEdit: false))
            {
                DataFixture.Sql(Path.Combine(ProgramBase._RegPath, "Regist.dat"), "UPDATE tblMessage SET fldComment = '登録' WHERE fldCh = 1");
                var ch = new CChannelLogic();
                Assert.True(ch.ReadChannel());
                Assert.Equal("登録", ch.GetChannelName(1));
                // Once Regist.dat is gone, ReadChannel returns false and leaves a message in
                // ErrorMessage instead of throwing.
                File.Delete(Path.Combine(ProgramBase._RegPath, "Regist.dat"));
                Assert.False(ch.ReadChannel());
                Assert.False(string.IsNullOrEmpty(ch.ErrorMessage));
            }
        }

        [Fact]
        public void UpdateDeleteAndWriteNameAreSavedByWriteMessageTbl()
        {
            using (var fx = new DataFixture())
            {
                var ch = new CChannelLogic();
                ch.ReadChannel();
                // UpdateChannelList changes the entry in MesTbl, which WriteMessageTbl then saves;
                // the reread shows the argument order: record length, ObnovikFlag, ExistFlag,
                // Format.
                ch.UpdateChannelList(2, 16000, 1, 1, 5);
                Assert.True(new CDbTable_Message().WriteMessageTbl(ch.MesTbl));
                ch.ReadChannel();
                var m = ch.MesTbl.Single(x => x.MessageChannelId == 2);
                Assert.Equal(new[] { 16000, 1, 1, 5 }, new[] { m.RecordLength, m.ObnovikFlag, m.ExistFlag, m.Format });

                File.WriteAllText(fx.SoundFile("MSG02.WAV"), "x");
                // DeleteChannelList removes the wave file, logs the deletion and resets fields on
                // the same T_MESSAGE object m, which is why m shows the reset values without a
                // reread.
                Assert.True(ch.DeleteChannelList(2));
                Assert.False(File.Exists(fx.SoundFile("MSG02.WAV")));
                Assert.Equal(new[] { 0, 0, 0, 16777215 }, new[] { m.RecordLength, m.ExistFlag, m.Format, m.ViewColor });
                Assert.Contains("FileDelete:MSG02.WAV", File.ReadAllText(ProgramBase._LogFilePath));

                // WriteChannel saves the name to the database, as the reread shows; for a channel
                // that does not exist it returns false and sets the update-failure message.
                Assert.True(ch.WriteChannel(2, "新しい名前"));
                ch.ReadChannel();
                Assert.Equal("新しい名前", ch.GetChannelName(2));
                Assert.False(ch.WriteChannel(99, "無い"));
                Assert.Equal("メッセージの更新に失敗しました。", ch.ErrorMessage);
            }
        }
    }

    public class DbTableTests
    {
        [Fact]
        public void MessageTableReadOverloadsAndSingleWrite()
        {
            using (var fx = new DataFixture())
            {
                var db = new CDbTable_Message();
                var table = new DataTable();
                // The DataTable overload returns every row; the list overloads take one id, or a
                // first id and a count, so 5 and 3 give ids 5, 6 and 7.
                Assert.True(db.ReadMessageTbl(ref table));
                Assert.Equal(12, table.Rows.Count);
                var list = new List<T_MESSAGE>();
                Assert.True(db.ReadMessageTbl(ref list, 4));
                Assert.Equal("MSG04.WAV", list.Single().WaveFile);
                Assert.True(db.ReadMessageTbl(ref list, 5, 3));
                Assert.Equal(new[] { 5, 6, 7 }, list.Select(x => x.MessageId));

                // The single-row write replaces the fields of message 4, as the reread shows.
                Assert.True(db.WriteMessageTbl(4, 4, "名前", "NEW.WAV", 8000, 1, 1, 1, 1, 2));
                db.ReadMessageTbl(ref list, 4);
                Assert.Equal("NEW.WAV", list.Single().WaveFile);
                Assert.Equal(8000, list.Single().RecordLength);

                // The path is taken at call time, so pointing it at a missing file makes the next
                // read fail with an error message.
                ProgramBase._DataBaseFilePath = Path.Combine(fx.Root, "none.db");
                Assert.False(db.ReadMessageTbl(ref list, 4));
                Assert.False(string.IsNullOrEmpty(db.ErrorMessage));
            }
        }

        [Fact]
        public void ChimeReadUseFlagsWriteAndFailedWriteRollsBack()
        {
            using (var fx = new DataFixture())
            {
                var db = new CDbTable_Chime(fx.Db);
                var chimes = new List<T_CHIME>();
                Assert.True(db.ReadChimeTbl(ref chimes));
                Assert.Equal(3, chimes.Count);
                int[] use = null;
                // ReadUseChime gives one flag per chime, here 1, 1 and 0.
                Assert.True(db.ReadUseChime(ref use));
                Assert.Equal(new[] { 1, 1, 0 }, use);

                Assert.True(db.WriteChime(2, 3, "新チャイム", "ｼﾝ"));
                db.ReadChimeTbl(ref chimes);
                var c = chimes.Single(x => x.ChimeId == 2);
                Assert.Equal(3, c.ChimeRepeat);
                Assert.Equal("新チャイム", c.ChimeName);

                // A null name makes the write fail, and the repeat count is still 3 afterwards, so
                // nothing of the failed write is kept.
                Assert.False(db.WriteChime(2, 5, null, "ｼﾝ"));
                Assert.False(string.IsNullOrEmpty(db.ErrorMessage));
                db.ReadChimeTbl(ref chimes);
                Assert.Equal(3, chimes.Single(x => x.ChimeId == 2).ChimeRepeat);
            }
        }

        [Fact]
        public void CommentTablesRead()
        {
            using (var fx = new DataFixture())
            {
                var db = new CDbTable_Comment(fx.Db);
                var gm = new List<T_GEN_MSG>(); var gc = new List<T_GEN_CHM>();
                var sm = new List<T_SCH_MSG>(); var sc = new List<T_SCH_CHM>();
                Assert.True(db.ReadCommentGeneral(ref gm, ref gc));
                Assert.True(db.ReadCommentSchool(ref sm, ref sc));
                Assert.Equal("営業時間", gm.Single(x => x.ChimeId == 1).Comment1);
                Assert.Equal("ｼﾞｭｷﾞｮｳｼｭｳﾘｮｳ", sc.Single(x => x.ChimeId == 2).CommentPBS);
                Assert.True(db.ReadGeneralMessage(ref gm) && db.ReadSchoolChime(ref sc));
                // A table object built for a missing database file returns false instead of
                // throwing.
                Assert.False(new CDbTable_Comment(Path.Combine(fx.Root, "none.db")).ReadGeneralChime(ref gc));
            }
        }

        [Fact]
        public void SettingsReadWriteReadBack()
        {
            using (new DataFixture())
            {
                var db = new CDbTable_Setting();
                var set = new List<T_SETTING>();
                Assert.True(db.ReadSystemSetting(ref set));
                // Both sides are sorted because the order in which keys are read is not asserted.
                Assert.Equal(new[] { "Speed", "Volume", "Pitch", "PouseLong", "PouseMiddle", "PouseShort" }.OrderBy(x => x), set.Select(x => x.KeyName).OrderBy(x => x));
                set.Single(x => x.KeyName == "Speed").KeyValue = "150";
                // The whole list is written back, and a fresh list read afterwards must hold the
                // changed value.
                Assert.True(db.WriteSystemSetting(set));
                var back = new List<T_SETTING>();
                db.ReadSystemSetting(ref back);
                Assert.Equal("150", back.Single(x => x.KeyName == "Speed").KeyValue);
            }
        }
    }
}
