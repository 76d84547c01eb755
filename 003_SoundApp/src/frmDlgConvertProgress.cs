/*
 * Converts one sound file into an output file that starts with a private header, and shows
 * progress in a dialog while a BackgroundWorker does the work. Shown opens the output stream and
 * starts the worker. DoWork reads the input header, estimates the output size, checks free disk
 * space, writes the header and hands off to ConvertPCM or ConvertULawtoULaw, which read the input
 * in 28,800,000-byte chunks and write one-second blocks with alignment padding at the end.
 * _FileWriter, _OutputLength and _Converting are shared between the UI thread and the worker:
 * FormClosing refuses to close while _Converting is set, and RunWorkerCompleted clears it, closes
 * the stream and either shows completion or returns Abort.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace SoundApp
{
    /// <summary>
    /// 音声の変換の進捗を表示するダイアログ
    /// </summary>
    public class frmDlgConvertProgress : CProgressDialog
    {
        // 変換前のフォーマット
        TS_500PC.SoundLogic.CDefines.FORMAT_INFO _OriginFormat;
        // 変換後のフォーマット
        TS_500PC.SoundLogic.CDefines.FORMAT_INFO _ConvertFormat;
        // 取込対象のファイル
        string _InputFile;
        // 出力先のファイル
        string _OutputFile;
        // 出力先のチャンネル
        int _OutputChannelId;

        /// <summary>
        /// Bytes of audio written after the header, padding included. The conversion methods set
        /// it, and the caller reads it through OutputLength after the dialog ends.
        /// </summary>
        int _OutputLength;
        public int OutputLength
        {
            get { return _OutputLength; }
        }

        /// <summary>
        /// Opened in Shown, written from the worker thread, and closed by ConvertPCM,
        /// RunWorkerCompleted or FormClosing. It stays null if opening failed.
        /// </summary>
        FileStream _FileWriter;

        /// <summary>
        /// True from the worker's start until it completes. FormClosing uses it to refuse closing.
        /// </summary>
        bool _Converting;

        /// <summary>
        /// Only stores the settings; _OriginFormat is filled later from the input file's header in
        /// DoWork, and ch is written into the output header as the channel id.
        /// </summary>
        public frmDlgConvertProgress(string input_file, TS_500PC.SoundLogic.CDefines.FORMAT_INFO convert_format, string output_file, int ch)
        {
            InitializeComponent();

            this._InputFile = input_file;
            this._ConvertFormat = convert_format;
            this._OutputFile = output_file;
            this._OutputChannelId = ch;

            this.Message = "変換中です。しばらくお待ちください。";

            // Starting false lets the dialog close normally if Shown fails before the worker is
            // launched.
            _Converting = false;
        }


        /// <summary>
        /// ダイアログ表示時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmConvertDialog_Shown(object sender, EventArgs e)
        {
            try
            {
                // FileMode.Create truncates an existing file, so its old contents are gone even if
                // the conversion is later cancelled.
                _FileWriter = new FileStream(_OutputFile, FileMode.Create);
            }
            catch (System.Exception ex)
            {
                // Any exception from opening the output is reported and the dialog closes;
                // _Converting is still false, so FormClosing lets the close through with
                // _FileWriter null.
                SoundApp.SoundLogic.CMessageDialog.ShowMessageDialog(SoundApp.SoundLogic.CMessageDialog.DialogMessage.SoundImport_FolderError, ex.Message, this.Text);

                this.Close();
                return;
            }

            SetControlProcessing();

            // 処理を始めるのでボタンにカーソルを移動する
            btnCancel.Focus();

            // ワーカーが動き出す前に閉じられても、ストリームを閉じずにキャンセルさせる
            this._Converting = true;
            // DoWork runs on a pool thread; ProgressChanged and RunWorkerCompleted come back on
            // the UI thread.
            bgwConvert.RunWorkerAsync();
        }

        /// <summary>
        /// フォームが閉じられるときの処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmConvertDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While the worker runs, a close request (the Cancel button included) only asks for
            // cancellation. The worker notices it at its next check, and RunWorkerCompleted then
            // closes the dialog itself.
            if (_Converting)
            {
                e.Cancel = true;
                bgwConvert.CancelAsync();
            }
            else
            {
                // _FileWriter is null here when the open in Shown failed.
                if (_FileWriter != null)
                {
                    _FileWriter.Close();
                }
            }
        }

        /// <summary>
        /// Runs on the worker thread. Each early exit sets e.Cancel, and RunWorkerCompleted treats
        /// that, like an exception, as DialogResult.Abort.
        /// </summary>
        private void bgwConvert_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Fills _OriginFormat by ref; every later ratio and loop bound comes from it.
            TS_500PC.SoundLogic.CSoundFileRead.ReadFileHeader(this._InputFile, ref _OriginFormat);

            // Bytes per output frame; for example, 16 bits and 2 channels give 16 / 8 * 2 = 4.
            int wave_data_length = (int)this._ConvertFormat.BitPerSample / 8
                                        * (int)this._ConvertFormat.ChannelNum;

            // One second of output frames, e.g. 8000 * 2 = 16,000 bytes for 8000 Hz 16-bit mono.
            // The converters fill and write this buffer one second at a time.
            byte[] output_data = new byte[(int)this._ConvertFormat.Frequency
                                        * wave_data_length];

            // 音声データ部の長さを求める
            Int64 estimation_data_length =
                Convert.ToInt64(this._OriginFormat.SoundDataLength)
                * Convert.ToInt64(_ConvertFormat.BitPerSample)
                * Convert.ToInt64(_ConvertFormat.Frequency)
                * Convert.ToInt64(_ConvertFormat.ChannelNum)
                / Convert.ToInt64(_OriginFormat.BitPerSample)
                / Convert.ToInt64(_OriginFormat.Frequency)
                / Convert.ToInt64(_OriginFormat.ChannelNum);

            // The estimate above scales the input data length by the ratio of output to input
            // bits, rate and channels. It multiplies before it divides, in Int64, so nothing
            // truncates early: 1,000,000 bytes of 16-bit 16000 Hz mono become 500,000 bytes at
            // 8000 Hz. This threshold is 40% of the one-second buffer, the 400 ms used just below.
            int dummy_data_length = output_data.Length * 400 / 1000;

            // 端数の残りが400ms未満ならさらに1秒分追加する
            if (output_data.Length - (estimation_data_length % output_data.Length) < dummy_data_length)
            {
                // With a 16,000-byte buffer, an estimate of 510,000 leaves 14,000 in its last
                // second, a gap of 2,000 below 6,400, so it becomes (31 + 2) * 16000 = 528,000.
                estimation_data_length = (estimation_data_length
                                            / output_data.Length + 2) * output_data.Length;
            }
            else  // それ以外は1秒単位に切り上げる
            {
                // With 500,000 the remainder is 4,000 and the gap is 12,000, giving (31 + 1) *
                // 16000 = 512,000. An exact multiple still gains a whole extra second, because its
                // gap equals the full buffer.
                estimation_data_length = (estimation_data_length
                                            / output_data.Length + 1) * output_data.Length;
            }

            // The free-space check uses the drive at the root of the output path and runs before
            // any bytes are written, so on a full disk the created file stays empty.
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(this._OutputFile));

            if (drive.AvailableFreeSpace < estimation_data_length)
            {
                e.Cancel = true;
                return;
            }
            
            // The header records the rounded estimate cast to uint, not the length actually
            // written, along with the target format flags and the output channel id.
            TS_500PC.SoundLogic.CWaveHeader wave_header = new TS_500PC.SoundLogic.CWaveHeader((TS_500PC.SoundLogic.CWaveHeader.ProdactName)SoundApp.CDefines.PRODACT_NAME,
                                                                                             (uint)estimation_data_length,
                                                                                             TS_500PC.SoundLogic.CWaveHeader.GetFormatFlag(this._ConvertFormat.FormatId, this._ConvertFormat.Frequency),
                                                                                             (TS_500PC.SoundLogic.CWaveHeader.ChannelType)CDefines.CHANNEL_TYPE,
                                                                                             this._OutputChannelId,
                                                                                             this._ConvertFormat.ChannelNum,
                                                                                             TS_500PC.SoundLogic.CWaveHeader.ProtectFlag.NoProtect,
                                                                                             TS_500PC.SoundLogic.CWaveHeader.ObnovikFlag.NotObnovik,
                                                                                             TS_500PC.SoundLogic.CWaveHeader.CreateFlag.Other);

            byte[] non_sound_header = wave_header.GetPrivateFileHeader();

            // The header goes first; both converters append audio after it at the stream's current
            // position.
            this._FileWriter.Write(non_sound_header, 0, non_sound_header.Length);

            // Supported paths are PCM to PCM, PCM to uLaw, and uLaw to uLaw of the same rate,
            // channel count and bit depth. Any other pair cancels after the header is written.
            if (this._OriginFormat.FormatId == TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatPCM)
            {
                if (this._ConvertFormat.FormatId == TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatPCM
                    || this._ConvertFormat.FormatId == TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatULaw)
                {
                    if (ConvertPCM(ref output_data) == false)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    e.Cancel = true;
                    return;
                }
            }
            else if (this._OriginFormat.FormatId == TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatULaw
                    && this._ConvertFormat.FormatId == TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatULaw)
            {
                // False here means either mismatched uLaw formats or a cancellation seen inside
                // the copy loop.
                if (ConvertULawtoULaw(ref output_data) == false)
                {
                    e.Cancel = true;
                    return;
                }
            }
            else
            {
                e.Cancel = true;
                return;
            }

            // A cancel request that arrives after the converter finished still turns the run into
            // a cancellation.
            if (((BackgroundWorker)sender).CancellationPending)
            {
                 e.Cancel = true;
                 return;
            }

            // If _OutputLength is still not a whole number of buffers, the unwritten tail of
            // output_data is written. A further NonSoundAlignment block is then appended and
            // counted into _OutputLength.
            if (_OutputLength % output_data.Length !=0)
            {
                this._FileWriter.Write(output_data, 0, _OutputLength % output_data.Length);

                // ダミーデータの挿入
                byte[] dummy_data = TS_500PC.SoundLogic.CCommonLogic.NonSoundAlignment((uint)_OutputLength, _ConvertFormat.FormatId, _ConvertFormat.ChannelNum, _ConvertFormat.Frequency, _ConvertFormat.BitPerSample); 

                this._FileWriter.Write(dummy_data, 0, dummy_data.Length);

                _OutputLength+=dummy_data.Length;
            }
        }


        /// <summary>
        /// 通知発行時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgwConvert_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
        {
            // Runs on the UI thread, so the base dialog's Progress can be set directly.
            this.Progress = e.ProgressPercentage;
        }

        /// <summary>
        /// BackgroundWorkerの
        /// 処理が終了した時に実行
        /// されるイベントハンドラ
        /// これは、メインスレッドで
        /// 実行される
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bgwConvert_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Cleared before any Close, so that FormClosing no longer cancels the close at the end
            // of this method.
            this._Converting = false;

            // ファイル書き込みを終了させる
            _FileWriter.Close();

            // キャンセルもエラーもなければ終了表示に切り替える
            if (e.Error == null && !e.Cancelled)
            {
                Progress = 100;

                Message = "変換が終了しました。";
                this.SetControlFinish();
            }
            else
            {
                // Abort tells the caller the conversion did not finish, cancelled or failed. It
                // matches btnCancel's DialogResult.
                this.DialogResult = DialogResult.Abort;
                // This close passes through FormClosing, which calls _FileWriter.Close again;
                // closing a FileStream a second time has no effect.
                this.Close();
            }
        }

        /// <summary>
        /// PCMのフォーマット変換処理
        /// </summary>
        /// <param name="output_data">出力の1フレーム分のデータ</param>
        /// <returns></returns>
        private bool ConvertPCM(ref byte[] output_data)
        {
            SoundApp.SoundLogic.CIIRFilter iir_filter = new SoundApp.SoundLogic.CIIRFilter(this._ConvertFormat.Frequency);
            iir_filter.Init();

            // Both rates are expressed as integer divisors of the filter's ConvertSamplingBase.
            // With a base of 48000, 16000 Hz input gives oversampling 3 and 8000 Hz output gives
            // downsampling 6, so each input value enters the filter 3 times and every 6th result
            // is kept.
            int oversampling = iir_filter.ConvertSamplingBase / (int)_OriginFormat.Frequency;
            int downsampling = iir_filter.ConvertSamplingBase / (int)_ConvertFormat.Frequency;

            int sampling_count = 0;

            int origin_sample_size = (int)_OriginFormat.BitPerSample / 8;
            // origin_frame_size is the input stride: a 16-bit stereo frame is 4 bytes, the first
            // channel's 2 bytes followed by the second's.
            int origin_frame_size = (int)_OriginFormat.BitPerSample / 8 * (int)_OriginFormat.ChannelNum;
            int convert_sample_size = (int)_ConvertFormat.BitPerSample / 8;

            // フィルタに入れるデータ
            double input_data = 0;

            short pcm_data = 0;

            byte[] sample_data = new byte[convert_sample_size];

            // 一度に読み込むデータ数
            byte[] input_buffer = new byte[28800000];

            // _OutputLength doubles as the write position in output_data: its remainder modulo the
            // buffer length is where the next sample goes.
            this._OutputLength = 0;

            // i is a byte offset into the input audio data and advances one input frame per pass.
            for (uint i = 0; i < _OriginFormat.SoundDataLength; i += (uint)origin_frame_size)
            {
                // 一度に読み込む分のデータを読み込む
                if (i % 28800000 == 0)
                {
                    // A new chunk is read whenever i reaches a multiple of 28,800,000, and the
                    // last chunk reads only the remaining bytes. After that, i % 28800000 indexes
                    // into the chunk.
                    if (_OriginFormat.SoundDataLength - i < 28800000)
                    {
                        TS_500PC.SoundLogic.CSoundFileRead.ReadWaveData(_InputFile, _OriginFormat, ref input_buffer, i, (int)(_OriginFormat.SoundDataLength - i));
                    }
                    else
                    {
                        TS_500PC.SoundLogic.CSoundFileRead.ReadWaveData(_InputFile, _OriginFormat, ref input_buffer, i, 28800000);
                    }
                }

                // Stereo input is mixed down by averaging its two channel values, and mono input
                // is used as is, so either way one value per frame enters the filter.
                if (_OriginFormat.ChannelNum == TS_500PC.SoundLogic.CWaveHeader.ChannelNum.Monaural)
                {
                    input_data = TS_500PC.SoundLogic.CCommonLogic.PCMToDouble(input_buffer, (int)(i % 28800000));
                }
                else
                {
                    input_data = TS_500PC.SoundLogic.CCommonLogic.PCMToDouble(input_buffer, (int)(i % 28800000))
                                + TS_500PC.SoundLogic.CCommonLogic.PCMToDouble(input_buffer, (int)(i % 28800000 + origin_sample_size));
                    input_data /= 2.0;
                }

                for (int j = 0; j < oversampling; j++)
                {
                    // PCMデータに変換
                    pcm_data = TS_500PC.SoundLogic.CCommonLogic.DoubleToPCM(iir_filter.CalcurateIIR(input_data));

                    sampling_count++;

                    // sampling_count carries across input frames, so the kept samples are evenly
                    // spaced at the base rate regardless of where input frames begin.
                    if (sampling_count == downsampling)
                    {
                        switch (this._ConvertFormat.FormatId)
                        {
                            case TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatPCM:
                                // GetBytes on a short yields 2 bytes, and convert_sample_size of
                                // them are copied to the current write position.
                                sample_data = BitConverter.GetBytes(pcm_data);
                                for (int k = 0; k < convert_sample_size; k++)
                                {
                                    output_data[_OutputLength % output_data.Length + k] = sample_data[k];

                                }
                                break;
                            case TS_500PC.SoundLogic.CWaveHeader.FormatId.WaveFormatULaw:
                                // uLaw stores one encoded byte per sample at the write position.
                                output_data[_OutputLength % output_data.Length] = TS_500PC.SoundLogic.CCommonLogic.PCMToULaw(pcm_data);
                                break;
                        }
                        sampling_count = 0;

                        _OutputLength += convert_sample_size;

                        // A remainder of zero means the buffer has just filled. Cancellation is
                        // checked here, before the full second is written.
                        if (_OutputLength % output_data.Length == 0)
                        {
                            if (this.bgwConvert.CancellationPending)
                            {
                                return false;
                            }

                            this._FileWriter.Write(output_data, 0, output_data.Length);
                            // Progress comes from the input offset and is computed in 64 bits so
                            // 100 * i cannot overflow; i = 1,500,000 of 3,000,000 reports 50.
                            this.bgwConvert.ReportProgress((int)(100UL * i / _OriginFormat.SoundDataLength));
                        }
                    }
                }
            }

            // Catches a cancel requested during the final partial second, before the tail is
            // written.
            if (this.bgwConvert.CancellationPending)
            {
                return false;
            }

            // The partial last second is written, then NonSoundAlignment supplies padding derived
            // from the length so far and the target format, and its size is added to
            // _OutputLength.
            if (_OutputLength % output_data.Length != 0)
            {
                this._FileWriter.Write(output_data, 0, _OutputLength % output_data.Length);

                // ダミーデータの挿入
                byte[] dummy_data = TS_500PC.SoundLogic.CCommonLogic.NonSoundAlignment((uint)_OutputLength, _ConvertFormat.FormatId, _ConvertFormat.ChannelNum, _ConvertFormat.Frequency, _ConvertFormat.BitPerSample);        

                this._FileWriter.Write(dummy_data, 0, dummy_data.Length);
                _OutputLength += dummy_data.Length;
            }

            this._FileWriter.Close();

            return true;
        }

        /// <summary>
        /// uLawのフォーマット変換処理
        /// </summary>
        /// <param name="output_data">出力の1フレーム分のデータ</param>
        /// <returns></returns>
        private bool ConvertULawtoULaw(ref byte[] output_data)
        {
            // 一度に読み込むデータ数
            byte[] input_buffer = new byte[28800000];

            // uLaw is copied byte for byte, so the rate, channel count and bit depth must all
            // match; otherwise false makes DoWork cancel.
            if (this._OriginFormat.Frequency == this._ConvertFormat.Frequency
                && this._OriginFormat.ChannelNum == this._ConvertFormat.ChannelNum
                && this._OriginFormat.BitPerSample == this._ConvertFormat.BitPerSample)
            {
                // i steps one output buffer (one second of data) per pass. Each pass writes
                // straight from input_buffer, and output_data's contents are never used here.
                for (uint i = 0; i < this._OriginFormat.SoundDataLength; i += (uint)output_data.Length)
                {
                    // Cancellation is checked before every one-second block.
                    if (this.bgwConvert.CancellationPending)
                    {
                        return false;
                    }

                    // 一度に読み込む分のデータを読み込む
                    if (i % 28800000 == 0)
                    {
                        if (_OriginFormat.SoundDataLength - i < 28800000)
                        {
                            TS_500PC.SoundLogic.CSoundFileRead.ReadWaveData(_InputFile, _OriginFormat, ref input_buffer, i, (int)(_OriginFormat.SoundDataLength - i));
                        }
                        else
                        {
                            TS_500PC.SoundLogic.CSoundFileRead.ReadWaveData(_InputFile, _OriginFormat, ref input_buffer, i, 28800000);
                        }
                    }

                    // Every block but the last is written whole. The last one takes the else
                    // branch, including a block that ends exactly at the data length.
                    if (i + output_data.Length < _OriginFormat.SoundDataLength)
                    {
                        // 一気に書き込む
                        this._FileWriter.Write(input_buffer, (int)(i % 28800000), output_data.Length);
                        
                        this.bgwConvert.ReportProgress((int)(100UL * i / _OriginFormat.SoundDataLength));
                    }
                    else
                    {
                        // 一気に書き込む
                        this._FileWriter.Write(input_buffer, (int)(i % 28800000), (int)(_OriginFormat.SoundDataLength - i));

                        // ダミーデータの挿入
                        byte[] dummy_data = TS_500PC.SoundLogic.CCommonLogic.NonSoundAlignment(_OriginFormat.SoundDataLength, _ConvertFormat.FormatId, _ConvertFormat.ChannelNum, _ConvertFormat.Frequency, _ConvertFormat.BitPerSample); 

                        this._FileWriter.Write(dummy_data, 0, dummy_data.Length);

                        // Padding is computed from the total input length, and _OutputLength is
                        // set once as data plus padding rather than accumulated.
                        this._OutputLength = (int)(this._OriginFormat.SoundDataLength + dummy_data.Length);
                    }
                }
            }
            else
            {
                // レート、チャンネル数、ビット数の違うuLawへの変換はできない
                return false;
            }

            // For empty sound data the loop never runs, nothing is written, and true is still
            // returned.
            return true;
        }

        #region 自動生成の部品

        /// <summary> 
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// InitializeComponent sets it to report progress and accept cancellation, and wires its
        /// three events to the handlers above.
        /// </summary>
        private System.ComponentModel.BackgroundWorker bgwConvert;

        /// <summary> 
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージ リソースが破棄される場合 true、破棄されない場合は false です。</param>
        protected override void Dispose(bool disposing)
        {
            // _FileWriter is not held in components; the handlers above close it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナで生成されたコード

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmDlgConvertProgress));
            this.bgwConvert = new System.ComponentModel.BackgroundWorker();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Abort;
            // 
            // bgwConvert
            // 
            this.bgwConvert.WorkerReportsProgress = true;
            this.bgwConvert.WorkerSupportsCancellation = true;
            this.bgwConvert.DoWork += new System.ComponentModel.DoWorkEventHandler(this.bgwConvert_DoWork);
            this.bgwConvert.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.bgwConvert_ProgressChanged);
            this.bgwConvert.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.bgwConvert_RunWorkerCompleted);
            // 
            // frmDlgConvertProgress
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 112);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmDlgConvertProgress";
            this.Text = "音声取込";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmConvertDialog_FormClosing);
            this.Shown += new System.EventHandler(this.frmConvertDialog_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        #endregion
    }
}
