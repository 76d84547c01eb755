/*
 * Drives the VoiceText Japanese engine and keeps the VTML tag list for the sentence being edited.
 * LoadVoiceText must run before any synthesis call. The settings in SetTbl are filled by
 * ReadSetting, and SetVoiceTextParam and UpdatePauseTime then feed those settings to the engine
 * and to the tags. CreateVoiceToRawFile writes padded raw audio, and CopyRawFileToPrivateFile
 * wraps that raw file in a private header followed by the Shift-JIS sentence. InsertTag, CopyTag,
 * PasteTag and UpdateTag keep VtmlTagList in step with the text: each tag holds a character index
 * into the plain sentence, and VTML markup is rendered into the text only on demand. Failures set
 * ErrorMessage and return false instead of throwing, except for parsing and stream errors noted
 * below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using TS_500PC.SoundLogic;

namespace SoundApp.SoundLogic
{
    public class CVoiceCreateLogic
    {
        /// <summary>
        /// Shift-JIS is used for every byte array passed to the native engine: text, file names,
        /// the database path and the dictionary path.
        /// </summary>
        private Encoding _enc = Encoding.GetEncoding("Shift-JIS");
        /// <summary>
        /// Each tag element holds an InsertIndex into the plain sentence. InsertTag turns these
        /// elements into markup without changing the list.
        /// </summary>
        public TS_500PC.SoundLogic.CTagList VtmlTagList;
        /// <summary>
        /// Filled by CopyTag with indexes made relative to the start of the copied range. PasteTag
        /// shifts them to the paste position.
        /// </summary>
        public TS_500PC.SoundLogic.CTagList CopyTagList;
        /// <summary>
        /// Lookups use First() on KeyName, so a missing key throws InvalidOperationException, and a
        /// KeyValue that is not an integer makes int.Parse throw.
        /// </summary>
        public List<TS_500PC.Entities.T_SETTING> SetTbl;
        /// <summary>
        /// The sentence as of the last UpdateTag call. The next call compares lengths against it.
        /// </summary>
        public string OldSentence;
        private TS_500PC.Database.CDbTable_Setting DBSetting;
        //! 作成した音声のサイズ
        public int CreateLength;
        //! エラーメッセージ
        public string ErrorMessage;

        public CVoiceCreateLogic()
        {
            this.VtmlTagList = new CTagList();
            this.CopyTagList = new CTagList();
            this.DBSetting = new TS_500PC.Database.CDbTable_Setting();
            // These six entries set only Section and KeyName. Their values come from ReadSetting,
            // which must run before SetVoiceTextParam or UpdatePauseTime parse them.
            this.SetTbl = new List<TS_500PC.Entities.T_SETTING>
            {
                new TS_500PC.Entities.T_SETTING() { Section = "Obnovik", KeyName = "Speed" },
                new TS_500PC.Entities.T_SETTING() { Section = "Obnovik", KeyName = "Volume" },
                new TS_500PC.Entities.T_SETTING() { Section = "Obnovik", KeyName = "Pitch" },
                new TS_500PC.Entities.T_SETTING() { Section = "Obnovik", KeyName = "PouseLong" },
                new TS_500PC.Entities.T_SETTING() { Section = "Obnovik", KeyName = "PouseMiddle" },
                new TS_500PC.Entities.T_SETTING() { Section = "Obnovik", KeyName = "PouseShort" },
            };
            // Starting empty means the first UpdateTag call sees the whole sentence length as the
            // change.
            this.OldSentence = "";
            CreateLength = 0;
        }

        /// <summary>
        ///  VoiceTextの初期化
        /// </summary>
        /// <param name="talker"></param>
        /// <param name="DBpath"></param>
        /// <param name="lisence"></param>
        public bool LoadVoiceText(CDefines.Talker talker, string DBpath, string lisence)
        {
            int nRet;
            // The database path goes to the engine as Shift-JIS and the licence as ASCII. Any
            // non-zero return counts as failure and is recorded with its code.
            nRet = VoiceText.vt_jpn.VT_Load_JPN("Fentebex", 0, (int)talker, this._enc.GetBytes(DBpath), Encoding.ASCII.GetBytes(lisence));
            if (nRet != 0)
            {
                this.ErrorMessage = "VT_LOADTTS ErrorCode : " + nRet + "\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// VoiceText読み上げのパラメータ設定
        /// </summary>
        /// <param name="talker"></param>
        public void SetVoiceTextParam(CDefines.Talker talker)
        {
            // Speed, volume and pitch come from SetTbl. The fourth argument is a fixed 800, so the
            // PouseLong, PouseMiddle and PouseShort settings do not reach this call.
            int speed = Int32.Parse((from x in SetTbl where x.KeyName == "Speed" select x.KeyValue).First());
            int volume = Int32.Parse((from x in SetTbl where x.KeyName == "Volume" select x.KeyValue).First());
            VoiceText.vt_jpn.VT_SetPitchSpeedVolumePause_JPN(
                Int32.Parse((from x in SetTbl where x.KeyName == "Pitch" select x.KeyValue).First()), 
                speed, 
                volume, 
                800, 
                (int)talker);
        }

        /// <summary>
        /// ユーザー辞書の読み込み
        /// </summary>
        /// <returns></returns>
        public bool LoadUserDictionary()
        {
            // A missing or zero-length dictionary file is skipped and reported as success, so the
            // engine runs without a user dictionary.
            if ((System.IO.File.Exists(CDefines.DictionaryFile) == true) && new System.IO.FileInfo(CDefines.DictionaryFile).Length != 0)
            {
                // Loads into slot 1, the same slot that UnloadUserDictionary releases.
                int nRet = VoiceText.vt_jpn.VT_LOAD_UserDict_JPN(1, this._enc.GetBytes(CDefines.DictionaryFile));
                // An already-loaded dictionary is accepted, so calling this twice still returns
                // true.
                if (nRet != (int)VoiceText.vt_jpn.vt_jpn_error.VT_ERR_JPN_OK &&
                    nRet != (int)VoiceText.vt_jpn.vt_jpn_error.VT_ERR_JPN_ALREADY_LOAD_USER_DICT)
                {
                    this.ErrorMessage = "VT_LOAD_USERDICT ErrorCode : " + nRet + "\r\n";
                    return false;
                }
            }
            return true;
        }

        public void UnloadVoiceText()
        {
            // VoiceTextドライバの解放
            VoiceText.vt_jpn.VT_UNLOADTTS_JPN(-1);
        }

        public bool UnloadUserDictionary()
        {
            // ユーザー辞書の解放
            int nRet = VoiceText.vt_jpn.VT_UNLOAD_UserDict_JPN(1);
            // A dictionary that is already freed also returns true, so unloading more than once is
            // not reported as an error.
            if (nRet != (int)VoiceText.vt_jpn.vt_jpn_error.VT_ERR_JPN_OK &&
                nRet != (int)VoiceText.vt_jpn.vt_jpn_error.VT_ERR_JPN_ALREADY_FREE_USER_DCIT)
            {
                this.ErrorMessage = "VT_UNLOAD_USERDICT ErrorCode : " + nRet + "\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// VoiceTextでの音声のRawファイルを作成
        /// </summary>
        public bool CreateVoiceToRawFile(string text, string file, CWaveHeader.FormatFlag format)
        {
            byte[] buf = null;
            int size;
            int vt_rs = 0;
            // Only Raw8KMonoPCM and RISA_16kHz map to a buffer format. Every other format passes
            // -1 to the engine.
            int flag = this.FormatFlagToVT_BUFFER_API_FMT(format);
            int begin = 0;

            //! ファイルストリームを開く
            System.IO.FileStream fs = new System.IO.FileStream(file, System.IO.FileMode.Create);
            //! 書き込み前のサイレンスデータ
            byte[] top = CCommonLogic.MakeSilentSound(CWaveHeader.FormatFlagToFormatId(format), CWaveHeader.ChannelNum.Monaural, CWaveHeader.FormatFlagToFs(format), CWaveHeader.FormatFlagToBPS(format));
            // Leading silence, built for the same format, is written before any speech. Its length
            // is added to CreateLength after the loop.
            fs.Write(top, 0, top.Length);

            // This first call passes null text and a null buffer. Only its out size is used, and
            // that size sets the length of the chunk buffer allocated next.
            VoiceText.vt_jpn.VT_TextToBuffer_JPN(
                                flag,						// API format
                                null,					    // 変換テキスト(Shif-JIS)
                                null,					    // 生成WAV PCM格納領域
                                out size,					// 格納データサイズ
                                -1,							// bBegin
                                0,						    // 話者
                                -1,							// speed
                                -1,							// pitchbase
                                -1,							// pitchfluc
                                -1,							// volume
                                -1,							// wordemf
                                -1,							// intonation
                                -1							// 特定文章制御タグ
                                );
            // Every later call fills at most this buffer, and only the size it reports is written
            // to the file.
            buf = new byte[size];

            // Reset so the total reflects only this file.
            this.CreateLength = 0;
            // The engine is called repeatedly, and each call returns one chunk in buf with its
            // length in size. The loop continues while the return is 0 and stops on the first
            // non-zero value. That value is checked against VT_SUCCESS_END only after the file is
            // padded and closed.
            while (vt_rs == 0)
            {
                // The text is re-encoded on each call, with begin 0 on the first call and 1 after
                // it.
                vt_rs = VoiceText.vt_jpn.VT_TextToBuffer_JPN(
                                    flag,						// API format
                                    this._enc.GetBytes(text),					// 変換テキスト(Shif-JIS)
                                    buf,					    // 生成WAV PCM格納領域
                                    out size,					// 格納データサイズ
                                    begin,						// bBegin
                                    0,						    // 話者
                                    -1,							// speed
                                    -1,							// pitchbase
                                    -1,							// pitchfluc
                                    -1,							// volume
                                    -1,							// wordemf
                                    1,							// intonation
                                    -1							// 特定文章制御タグ
                                    );
                // The last chunk is also written before the loop test, so its bytes are kept
                // whichever code ended the loop.
                fs.Write(buf, 0, size);
                this.CreateLength += size;
                // After the first call the flag stays 1 for the rest of the text.
                if (begin == 0) begin = 1;
            }
            // Example: 800 bytes of leading silence and 12345 bytes of speech give 13145, which
            // NonSoundAlignment uses to size the trailing padding.
            this.CreateLength += top.Length;
            //! 書き込み後にサイレンスデータで切りのいいところで終わらせる
            byte[] bottom = CCommonLogic.NonSoundAlignment((uint)CreateLength, CWaveHeader.FormatFlagToFormatId(format), CWaveHeader.ChannelNum.Monaural, CWaveHeader.FormatFlagToFs(format), CWaveHeader.FormatFlagToBPS(format));
            // Trailing padding written after the speech. Its length is added so CreateLength
            // matches the file size.
            fs.Write(bottom, 0, bottom.Length);
            this.CreateLength += bottom.Length;

            // The stream is closed before the result check, so on an engine error the file still
            // exists with the silence and any partial audio.
            fs.Close();

            // Only VT_SUCCESS_END counts as success. Any other code that stopped the loop is
            // reported.
            if (vt_rs != (int)VoiceText.vt_jpn.vt_jpn_error.VT_SUCCESS_END)
            {
                this.ErrorMessage = "VT_BUFFER ErrorCode : " + vt_rs + "\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// VoiceTextでの音声のファイルを作成
        /// </summary>
        public bool CreateVoiceToWaveFile(string text, string file, CWaveHeader.FormatFlag format)
        {
            int vt_rs;
            // Only Raw8KMonoPCM and RISA_16kHz map to a file format here. Other formats pass -1,
            // and the engine's return code is the only error report.
            vt_rs = VoiceText.vt_jpn.VT_TextToFile_JPN(
                FormatFlagToVT_FILE_API_FMT(format),		// API format
                this._enc.GetBytes(text),					// 変換テキスト(Shif-JIS)
                this._enc.GetBytes(file),					// 生成WAV PCM格納ファイル名
                -1,						// 話者
                -1,							// speed
                -1,							// pitchbase
                -1,							// pitchfluc
                -1,							// volume
                1,							// wordemf
                -1							// 特定文章制御タグ
                );
            // The engine writes the file itself, so there is no size for CreateLength and it is
            // left unchanged.
            if (vt_rs != (int)VoiceText.vt_jpn.vt_jpn_error.VT_SUCCESS_END)
            {
                this.ErrorMessage = "VT_FILE ErrorCode : " + vt_rs + "\r\n";
                return false;
            }
            return true;
        }

        /// <summary>
        /// RAWファイルからPrivateフォーマットのファイルを作成
        /// </summary>
        public bool CopyRawFileToPrivateFile(string raw_file, string pri_file, int channel, CWaveHeader.FormatFlag format,string sentence)
        {
            //! チャンネル情報
            CWaveHeader.ChannelNum channel_num = CWaveHeader.ChannelNum.Monaural;
            //! サンプリング周波数
            CWaveHeader.Frequency hertz = CWaveHeader.Frequency.Frequency_8kHz;
            //! ビット数
            CWaveHeader.BitPerSample bitPerSample = CWaveHeader.BitPerSample.BPS16;
            // The output stream is opened first. If that fails, the method returns before the raw
            // file is touched.
            FileStream wfs, ofs;

            // FileMode.Create overwrites any existing file at pri_file.
            try
            {
                //! 書き込みファイルストリーム生成
                wfs = new FileStream(pri_file, FileMode.Create);
            }
            catch(Exception ex)
            {
                ErrorMessage = ex.Message;
                return false;
            }


            // If the raw file cannot be opened, the just-created output is closed and deleted, so
            // no empty file is left behind.
            try
            {
                //! 読み込み元オープン
                ofs = new FileStream(raw_file, FileMode.Open);
            }
            catch (Exception ex)
            {
                //! 書き込み先を閉じて空のファイルを削除
                wfs.Close();
                File.Delete(pri_file);
                ErrorMessage = ex.Message;
                return false;
            }
            // The header records the raw file's length as the data size. The channel argument goes
            // into the header as given, while the channel type and count are fixed to mono.
            CWaveHeader hdr = new CWaveHeader(
                CWaveHeader.ProdactName.TALVAZA,
                (uint)ofs.Length,
                format,
                CWaveHeader.ChannelType.MONO,
                channel,
                CWaveHeader.ChannelNum.Monaural,
                CWaveHeader.ProtectFlag.NoProtect,
                CWaveHeader.ObnovikFlag.obnovik_locale,
                CWaveHeader.CreateFlag.text_song
                );

            // Tracks the disk-space result so that both streams are closed on every path before
            // any delete.
            bool res = true;

            //! ヘッダーをクラスから生成してみる
            byte[] head = hdr.GetPrivateFileHeader();

            //! センテンスデータ
            byte[] sentence_data = System.Text.Encoding.GetEncoding("SJIS").GetBytes(sentence);
            // The space needed is the header plus sentence plus raw data. Example: a 100-byte
            // header, a 20-byte sentence and 16000 raw bytes need 16120 free bytes on the root of
            // pri_file's drive.
            long filesize = head.Length + sentence_data.Length + ofs.Length;
            //! 空き容量チェック
            System.IO.DriveInfo dr = new System.IO.DriveInfo(System.IO.Path.GetPathRoot(pri_file));
            // Nothing is written unless the whole file fits, so a failed check leaves a
            // zero-length file for the delete below.
            if (dr.AvailableFreeSpace >= filesize)
            {
                //! Wavデータ用ファイル作成
                wfs.Write(head, 0, head.Length);

                //! Rawデータ用のバッファ
                byte[] buf = new byte[(int)channel_num * (int)hertz * (int)bitPerSample / 8];

                // The copy buffer is the product of the three fixed enum values divided by 8. It
                // does not depend on the format argument.
                int minSize = 0;
                // The copy stops on the first short read. Example: with a 16000-byte buffer and
                // 40000 raw bytes, the reads give 16000, 16000, then 8000, which ends the loop. An
                // exact multiple ends with a zero-byte read and write.
                do
                {
                    // Only the bytes actually read are written, so a short final read does not
                    // copy stale buffer contents.
                    minSize = ofs.Read(buf, 0, buf.Length);
                    wfs.Write(buf, 0, minSize);
                } while (minSize >= buf.Length);
                //本文書き込み
                wfs.Write(sentence_data, 0, sentence_data.Length);
            }
            else
            {
                ErrorMessage = "書き込み先ディスクの空き容量が不足しています。";
                res = false;
            }

            //! ストリーム開放
            ofs.Close();
            // The sentence bytes follow the audio directly, after the header and raw data.
            wfs.Close();

            //! 失敗したときはファイルを削除
            if(!res)
            {
                // Removes the output when the space check failed, so no truncated file remains.
                File.Delete(pri_file);
            }
            return res;
        }

        /// <param name="format"></param>
        /// <returns></returns>
        private int FormatFlagToVT_BUFFER_API_FMT(CWaveHeader.FormatFlag format)
        {
            // Maps the app's format flag to the engine's buffer format code. Only the two 16-bit
            // mono PCM rates are supported, and any other value returns -1.
            switch (format)
            {
                case CWaveHeader.FormatFlag.Wav8KMonoPCM:
                    return -1;
                case CWaveHeader.FormatFlag.Raw8KMonoPCM:
                    return (int)VoiceText.vt_jpn.vt_buffer_api_fmt.VT_BUFFER_API_FMT_PCM_8K_16bit_MONO;
                case CWaveHeader.FormatFlag.Wav8KMonoULAW:
                    return -1;
                case CWaveHeader.FormatFlag.Wav8KMonoALAW:
                    return -1;
                case CWaveHeader.FormatFlag.Wav8KMonoADPCM:
                    return -1;
                case CWaveHeader.FormatFlag.RISA_16kHz:
                    return (int)VoiceText.vt_jpn.vt_buffer_api_fmt.VT_BUFFER_API_FMT_PCM_16K_16bit_MONO;
                case CWaveHeader.FormatFlag.ASRPC8KNPCM:
                    return -1;
                case CWaveHeader.FormatFlag.ASRPC8KN:
                    return -1;
                case CWaveHeader.FormatFlag.ASRPC8KCPCM:
                    return -1;
                case CWaveHeader.FormatFlag.ASRPC8KC:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <param name="format"></param>
        /// <returns></returns>
        private int FormatFlagToVT_FILE_API_FMT(CWaveHeader.FormatFlag format)
        {
            // The file-output counterpart of the mapping above, with the same two supported
            // formats and -1 for the rest.
            switch (format)
            {
                case CWaveHeader.FormatFlag.Wav8KMonoPCM:
                    return -1;
                case CWaveHeader.FormatFlag.Raw8KMonoPCM:
                    return (int)VoiceText.vt_jpn.vt_file_api_fmt.VT_FILE_API_FMT_WAV_8K_MONO;
                case CWaveHeader.FormatFlag.Wav8KMonoULAW:
                    return -1;
                case CWaveHeader.FormatFlag.Wav8KMonoALAW:
                    return -1;
                case CWaveHeader.FormatFlag.Wav8KMonoADPCM:
                    return -1;
                case CWaveHeader.FormatFlag.RISA_16kHz:
                    return (int)VoiceText.vt_jpn.vt_file_api_fmt.VT_FILE_API_FMT_WAV_16K_MONO;
                case CWaveHeader.FormatFlag.ASRPC8KNPCM:
                    return -1;
                case CWaveHeader.FormatFlag.ASRPC8KN:
                    return -1;
                case CWaveHeader.FormatFlag.ASRPC8KCPCM:
                    return -1;
                case CWaveHeader.FormatFlag.ASRPC8KC:
                    return -1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// VTMLのタグを挿入
        /// </summary>
        /// <param name="text">入力テキスト</param>
        public string InsertTag(string text)
        {
            // The original text is left unchanged. Insertion works on a copy, and the indexes
            // stored in tags always refer to the plain text.
            string vtml = text;
            string str = null;
            int offset = 0;
            // Tags are visited in ascending InsertIndex order. LINQ ordering is stable, so tags at
            // the same index keep their list order.
            foreach (var tag in from x in VtmlTagList orderby x.InsertIndex ascending select x)
            {
                str = this.MakeTag(tag.Tag, tag.Type, tag.Value);
                // offset is the total length of the tags already inserted, which converts a
                // plain-text index into a position in the growing string. Example: in "abcdef", a
                // 3-char tag at 2 gives "ab<x>cdef" with offset 3. A tag at 4 then goes in at 7,
                // giving "ab<x>cd</x>ef". If MakeTag returns null, Insert throws
                // ArgumentNullException.
                vtml = vtml.Insert(tag.InsertIndex + offset, str);
                offset += str.Length;
            }
            return vtml;
        }

        /// <summary>
        /// 現在再生中の部分のタグを挿入
        /// </summary>
        /// <param name="text">入力テキスト</param>
        public string InsertTag(string text, int start_index, int length)
        {
            // Both ends of the range are inclusive, so a tag at exactly start_index + length is
            // kept and lands at the end of the substring.
            var list = (from x in VtmlTagList where (start_index <= x.InsertIndex && x.InsertIndex <= start_index + length) select x).ToList();
            //! subStringは終了位置を指定できないので
            string vtml = text.Substring(start_index, length);
            string str = null;
            int offset = 0;
            foreach (var tag in from x in list orderby x.InsertIndex ascending select x)
            {
                str = this.MakeTag(tag.Tag, tag.Type, tag.Value);
                // Subtracting start_index makes the tag index relative to the substring before the
                // running offset is added. Substring above throws ArgumentOutOfRangeException if
                // the range runs past the text.
                vtml = vtml.Insert(tag.InsertIndex - start_index + offset, str);
                offset += str.Length;
            }
            return vtml;
        }

        /// <summary>
        /// タグの列挙型からタグを生成
        /// </summary>
        /// <param name="tagNo"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <returns>生成したタグ</returns>
        private string MakeTag(CTagListElement.VTML_TagSet tagNo, CTagListElement.VTML_TagType type, int value)
        {
            // Paired tags produce text only for Start or End, and single tags only for None. Any
            // other type combination leaves str null. SELECT, ACCENT_STAR and ACCRNT_BAR produce
            // plain marker characters instead of vtml elements.
            string str = null;
            switch (tagNo)
            {
                case CTagListElement.VTML_TagSet.ACCENT:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_accent level=\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_accent>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.BREAK:
                    if (type == CTagListElement.VTML_TagType.None)
                    {
                        str = "<vtml_break level=\"" + value + "\"/>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.PAUSE:
                    if (type == CTagListElement.VTML_TagType.None)
                    {
                        str = "<vtml_pause time=\"" + value + "\"/>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.PHONEME:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_phoneme =\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_phoneme>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.PITCH:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_pitch value=\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_pitch>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.SAYAS:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_sayas =\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_sayas>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.SENTEND:
                    if (type == CTagListElement.VTML_TagType.None)
                    {
                        str = "<vtml_sentend level=\"" + value + "\"/>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.SPEED:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_speed value=\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_speed>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.SUB:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_sub =\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_sub>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.VOLUME:
                    if (type == CTagListElement.VTML_TagType.Start)
                    {
                        str = "<vtml_volume value=\"" + value + "\">";
                    }
                    else if (type == CTagListElement.VTML_TagType.End)
                    {
                        str = "</vtml_volume>";
                    }
                    break;
                case CTagListElement.VTML_TagSet.SELECT:
                    if (type == CTagListElement.VTML_TagType.None)
                    {
                        str = "^^";
                    }
                    break;
                case CTagListElement.VTML_TagSet.ACCENT_STAR:
                    if (type == CTagListElement.VTML_TagType.None)
                    {
                        str = "^";
                    }
                    break;
                case CTagListElement.VTML_TagSet.ACCRNT_BAR:
                    if (type == CTagListElement.VTML_TagType.None)
                    {
                        str = "/";
                    }
                    break;
                default:
                    break;
            }
            return str;
        }

        /// <summary>
        /// VTMLのタグを追加
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="value"></param>
        /// <param name="start_index"></param>
        /// <param name="end_index"></param>
        /// <param name="pause_type"></param>
        public void AddTag(CTagListElement.VTML_TagSet tag,
                           int value,
                           int start_index,
                           int end_index,
                           CTagListElement.PauseTypeList pause_type = CTagListElement.PauseTypeList.NONE)
        {
            // Only delegates to the list. Pause tags carry their pause_type, which defaults to
            // NONE.
            VtmlTagList.AddTagSet(tag, value, start_index, end_index, pause_type);
        }

        /// <summary>
        /// VTMLのタグを削除
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="start_index"></param>
        /// <param name="end_index"></param>
        public void DeleteTag(CTagListElement.VTML_TagSet tag, int start_index, int end_index)
        {
            // Removal is matched inside the list by tag kind and range.
            VtmlTagList.Delete(tag, start_index, end_index);
        }

        /// <summary>
        /// 保持しているタグリストの更新
        /// </summary>
        /// <param name="sentence"></param>
        /// <param name="index"></param>
        public void UpdateTag(string sentence, int index)
        {
            // The change in length since the last call is passed with the edit position. Example:
            // an old sentence of 10 chars and a new one of 13 give +3, and a deletion gives a
            // negative value.
            int refDistance = sentence.Length - OldSentence.Length;
            VtmlTagList.Update(index, refDistance);
            // Must be stored after every edit so that the next difference covers only the next
            // edit.
            OldSentence = sentence;
        }

        public void ClearTag()
        {
            VtmlTagList.Clear();
        }

        /// <summary>
        /// ポーズ時間の更新
        /// </summary>
        public void UpdatePauseTime()
        {
            // The three pause settings are parsed from SetTbl and passed in short, middle, long
            // order. A missing key or a non-integer value throws here.
            var ss = int.Parse((from x in SetTbl where x.KeyName == "PouseShort" select x).First().KeyValue);
            var sm = int.Parse((from x in SetTbl where x.KeyName == "PouseMiddle" select x).First().KeyValue);
            var sl = int.Parse((from x in SetTbl where x.KeyName == "PouseLong" select x).First().KeyValue);
            VtmlTagList.UpdatePauseTime(ss, sm, sl);
        }

        /// <summary>
        /// 現在のカーソル位置にあるVTMLのタグ情報を表示する
        /// </summary>
        /// <param name="char_index">参照する位置</param>
        /// <returns></returns>
        public string GetTagInfo(int char_index)
        {
            // Only delegates the lookup by character position to the tag list.
            return VtmlTagList.GetTagInfo(char_index);
        }

        /// <summary>
        /// 現在選択中のタグを保持する
        /// </summary>
        /// <param name="start_index"></param>
        /// <param name="copy_char_num"></param>
        public void CopyTag(int start_index, int copy_char_num)
        {
            // 切り取るタグ情報の切り出し
            List<CTagListElement> copy_list = ((from x in VtmlTagList
                                                where (start_index <= x.InsertIndex) &&
                                                      (x.InsertIndex <= (start_index + copy_char_num))
                                                select x)).ToList();

            // コピーリスト作成
            this.CopyTagList.Clear();
            // start_tag is set only when an End tag's Start lies outside the copied range.
            CTagListElement copy_tag;
            CTagListElement start_tag = null;

            // Tags are taken from the inclusive range start_index to start_index + copy_char_num.
            // CopyTagList was cleared first, so it holds only this copy.
            foreach (var tag in from x in copy_list
                                where (start_index <= x.InsertIndex) &&
                                      (x.InsertIndex <= (start_index + copy_char_num))
                                select x)
            {
                // Each copy is a new element built from the list tag and then re-based, so the
                // shifts below are made on the new element.
                copy_tag = new CTagListElement(tag);

                //endindexが選択中の範囲外ならその値をセットする
                copy_tag.InsertIndex -= start_index;
                // Both indexes become relative to the range start.
                copy_tag.EndIndex -= start_index;

                // Clamps an end that lies past the range. Example: start 5 and count 4 turn a tag
                // at 6–12 into 1–7, and EndIndex is then cut to 4.
                if (copy_tag.EndIndex > copy_char_num)
                {
                    copy_tag.EndIndex = copy_char_num;
                }

                switch (tag.Type)
                {
                    case CTagListElement.VTML_TagType.Start:
                        // A Start tag sitting exactly at the range end is dropped because it would
                        // open with no copied text. If its End tag, found by InsertIndex equal to
                        // this tag's EndIndex, is not in the range, an element built from the tag
                        // kind and copy_char_num is added to close it at the end of the copy.
                        if (tag.InsertIndex != (start_index + copy_char_num))
                        {
                            // タグリストに追加
                            this.CopyTagList.Add(copy_tag);

                            // 終了タグがリストになければ追加しておく
                            if (copy_list.Any(x => x.InsertIndex == tag.EndIndex && x.Tag == tag.Tag && x.Type == CTagListElement.VTML_TagType.End) == false)  //作成タイプがEndTagのとき
                            {
                                // The closing element sits at copy_char_num, the last relative
                                // position of the copied text.
                                this.CopyTagList.Add(new CTagListElement(tag.Tag,
                                                                    copy_char_num));
                            }
                        }
                        break;
                    case CTagListElement.VTML_TagType.End:
                        // An End tag at the range start is dropped because it would close nothing
                        // inside the copy. Otherwise, if no Start tag with the same EndIndex and
                        // kind was copied, the matching Start is looked up in the whole
                        // VtmlTagList. A Start carrying that tag's Value is then added at relative
                        // position 0.
                        if (tag.InsertIndex != start_index)
                        {
                            // タグリストに追加
                            this.CopyTagList.Add(copy_tag);

                            // 始点タグがリストになければ追加しておく
                            if (copy_list.Any(x => x.EndIndex == tag.EndIndex && x.Tag == tag.Tag && x.Type == CTagListElement.VTML_TagType.Start) == false)   //始点タグの位置取得
                            {
                                // タグリスト全体の中から該当するタグを見つける
                                start_tag = VtmlTagList.FirstOrDefault(x => x.EndIndex == tag.EndIndex && x.Tag == tag.Tag && x.Type == CTagListElement.VTML_TagType.Start);
                                // スタートタグを0からにする（記号も含めてタグ全体を入れ込む）
                                this.CopyTagList.Add(new CTagListElement(tag.Tag, start_tag.Value, 0, copy_tag.EndIndex));
                            }
                        }
                        break;
                    case CTagListElement.VTML_TagType.None:
                        // Single-position tags at the range start are dropped, and all other
                        // single-position tags in the range are kept.
                        if (tag.InsertIndex != start_index)
                        {
                            this.CopyTagList.Add(copy_tag);
                        }
                        break;
                    default:
                        break;
                }
            }

        }

        /// <param name="insert_index"></param>
        /// <param name="insert_char_num"></param>
        public void PasteTag(int insert_index, int insert_char_num)
        {
            // 既存のタグ処理
            this.VtmlTagList.SplitTag(insert_index, insert_char_num);
            //! 貼り付けるタグ
            CTagListElement copy;
            // Existing tags at the paste point go through SplitTag first, together with the pasted
            // text length. Each stored tag is then shifted by insert_index. CopyTagList is not
            // cleared, so the same copy can be pasted again.
            foreach (var tag in this.CopyTagList)
            {
                // A new element is made from each stored tag before shifting, so CopyTagList keeps
                // its relative indexes.
                copy = new CTagListElement(tag);
                copy.InsertIndex += insert_index;
                copy.EndIndex += insert_index;
                this.VtmlTagList.Add(copy);
            }
        }

        /// <summary>
        /// VoiceTextの設定値のDBからの読み出し
        /// </summary>
        /// <returns>成功：true  失敗：false</returns>
        public bool ReadSetting()
        {
            bool ret;
            // SetTbl is passed by ref, so the database layer fills the list this object then reads
            // from. On failure, its ErrorMessage is copied here.
            ret = DBSetting.ReadSystemSetting(ref SetTbl);
            if (!ret)
            {
                this.ErrorMessage = DBSetting.ErrorMessage;
                return false;
            }
            return true;
        }

        /// <summary>
        /// VoiceTextの設定値をDBへ保存
        /// </summary>
        /// <returns>成功：true  失敗：false</returns>
        public bool WriteSetting()
        {
            // Saves the whole SetTbl list. On failure, the database layer's error text is copied
            // into ErrorMessage.
            bool ret;
            ret = DBSetting.WriteSystemSetting(SetTbl);
            if (!ret)
            {
                this.ErrorMessage = DBSetting.ErrorMessage;
                return false;
            }
            return true;
        }
    }
}
