/*
 * Loads message-channel rows from the message table into MesTbl through CDbTable_Message, then
 * answers per-channel questions by filtering that list on MessageChannelId. ReadChannel must
 * succeed before any lookup, update or delete, because each of them takes the first matching row
 * and throws when none exists. UpdateChannelList and DeleteChannelList change the matching row
 * object in place; DeleteChannelList also removes its sound file under CDefines.SoundDirectory.
 * Comment reads and writes go straight to the database, and on failure the database layer's
 * ErrorMessage is copied here and false is returned.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TS_500PC.Base;
using TS_500PC.Database;
using TS_500PC.Entities;

namespace TS_500PC.SoundLogic
{
    public class CChannelLogic
    {
        /// <summary>
        /// Written only when a database call fails, with the text copied from DBMessage.
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// Filled by ReadChannel and shared by every lookup, update and delete method below.
        /// </summary>
        public List<T_MESSAGE> MesTbl;
        private CDbTable_Message DBMessage;
        /// <summary>
        /// Read through GetDefaultMsgName with index Ch minus one; the first nine entries are
        /// empty, so channels 1 to 9 get an empty name and only 10 to 12 get a fixed one.
        /// </summary>
        public string[] _MsgName = new string[] { "", "", "", "", "", "", "", "", "", "挨拶メッセージ", "終了メッセージ", "保留音" };
        public int[] PaletColor = new int[] { 10003938, 10015458, 10019526, 10871448, 14803608, 14854296, 14850258, 13015266, 5599725, 5623021, 5631410, 11398485, 15570005, 15553935, 13719021, 7755245 };

        public CChannelLogic()
        {
            DBMessage = new CDbTable_Message();
            MesTbl = new List<T_MESSAGE>();
        }

        /// <summary>
        /// 論理CHからMessageName(MessageTableより取得する）を取得する。
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public string GetChannelName(int ch)
        {
            var a = from x in this.MesTbl
                    where x.MessageChannelId == ch
                    select x.MessageChannelName;
            // First throws InvalidOperationException when no row has this channel id; if several
            // rows share the id, the earliest one in MesTbl wins.
            return a.First();
        }

        /// <summary>
        /// 論理CHからwavefileを取得する。
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public string GetWaveFile(int ch)
        {
            var a = from x in this.MesTbl
                    where x.MessageChannelId == ch
                    select x.WaveFile;
            return a.First();
        }

        /// <summary>
        /// 論理CHからmessagelength(サウンド長)を取得する。
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public int GetRecordLength(int ch)
        {
            var a = from x in this.MesTbl
                    where x.MessageChannelId == ch
                    select x.RecordLength;
            return a.First();
        }

        /// <summary>
        /// 論理CHから保留対象フラグを取得する。
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public int GetObnovikFlag(int ch)
        {
            var a = from x in this.MesTbl
                    where x.MessageChannelId == ch
                    select x.ObnovikFlag;
            return a.First();
        }

        /// <summary>
        /// 固定CHのメッセージ名を取得する。
        /// </summary>
        /// <param name="Ch"></param>
        /// <returns></returns>
        public string GetDefaultMsgName(int Ch)
        {
            if ((1 <= Ch) && (Ch <= 12))
            {
                // Example: Ch 10 reads _MsgName[9]; Ch 0 or 13 takes the else branch and gets an
                // empty string.
                return _MsgName[Ch - 1];
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 音声ファイルが実装しているかチェック。
        /// </summary>
        /// <param name="ch"></param>
        /// <returns></returns>
        public int GetExistFlag(int ch)
        {
            // The wave file name is appended to SoundDirectory with no separator added, and an
            // unknown channel throws inside GetWaveFile before any file check. Returns 1 or 0
            // rather than bool, in the same form as the exist value that UpdateChannelList stores.
            if (!System.IO.File.Exists(CDefines.SoundDirectory + this.GetWaveFile(ch)))
                return 0;
            return 1;
        }
        /// <summary>
        /// チャネルリストを更新する。
        /// </summary>
        /// <param name="ch"></param>
        /// <param name="rec_length"></param>
        /// <param name="obnovik"></param>
        /// <param name="exist"></param>
        /// <param name="format"></param>
        public void UpdateChannelList(int ch, int rec_length, int obnovik, int exist, int format)
        {
            // Throws if the channel is not in MesTbl. Only the row found in the list is changed;
            // nothing here writes it back to the database.
            T_MESSAGE UpdTbl = (from x in this.MesTbl
                                where x.MessageChannelId == ch
                                select x).First();
            UpdTbl.RecordLength = rec_length;
            UpdTbl.ObnovikFlag = obnovik;
            UpdTbl.ExistFlag = exist;
            UpdTbl.Format = format;
        }
        /// <summary>
        /// チャネルリストから削除する。
        /// </summary>
        /// <param name="ch"></param>
        public bool DeleteChannelList(int ch)
        {
            T_MESSAGE DelTbl = (from x in this.MesTbl 
                                      where x.MessageChannelId == ch 
                                      select x).First();

            // The deletion is logged before the file is removed, and a missing file is simply
            // skipped.
            if (System.IO.File.Exists(CDefines.SoundDirectory + DelTbl.WaveFile))
            {
                ProgramBase.WriteTextLog(LogType.INFO, 1, 0, string.Format("FileDelete:{0}", DelTbl.WaveFile));
                System.IO.File.Delete(CDefines.SoundDirectory + DelTbl.WaveFile);
            }
            // The channel id, name and wave file name are kept, so the row stays in MesTbl and
            // only its recording state is cleared. The method returns true unless an exception
            // escapes.
            DelTbl.RecordLength = 0;
            DelTbl.ViewColor = 16777215;
            DelTbl.ObnovikFlag = 0;
            DelTbl.ExistFlag = 0;
            DelTbl.Format = 0;
            return true;
        }

        /// <summary>
        /// チャネルリストを取得する。
        /// </summary>
        /// <returns></returns>
        public bool ReadChannel()
        {
            // MesTbl is passed by ref, so the database layer can fill or replace the list.
            if (!this.DBMessage.ReadMessageTbl(ref this.MesTbl))
            {
                this.ErrorMessage = this.DBMessage.ErrorMessage;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 固定のメッセージを取得する。
        /// </summary>
        /// <param name="MsgName"></param>
        /// <param name="ChId"></param>
        /// <returns></returns>
        public bool ReadMessage(ref string MsgName, int ChId)
        {
            // On success MsgName holds the comment read for ChId.
            if (!this.DBMessage.ReadCommentMDB(ref MsgName, ChId))
            {
                this.ErrorMessage = this.DBMessage.ErrorMessage;
                return false;
            }
            return true;
        }

        /// <summary>
        /// チャネルメッセージを書き込む。
        /// </summary>
        /// <param name="MesCh"></param>
        /// <param name="Comment"></param>
        /// <returns></returns>
        public bool WriteChannel(int MesCh, string Comment)
        {
            // The comment is written directly to the database; MesTbl is not changed.
            if (!this.DBMessage.WriteCommentMDB(MesCh, Comment))
            {
                this.ErrorMessage = this.DBMessage.ErrorMessage;
                return false;
            }
            return true;
        }
    }
}
