/*
 * Captures audio through the winmm wave-in functions, either only monitoring the input level or
 * also saving the audio to a file. PrepareRecord opens the device with a callback and queues a
 * ring of two buffers. The driver's DATA message raises a flag that a background thread polls; on
 * each flag the thread copies the completed buffer into managed memory, appends it to a temporary
 * file when recording, and queues the buffer again. Stop picks StopMonitor or StopRecord from the
 * current status, and StopRecord flushes the last partial buffer and copies the temporary file
 * behind a header into the target file. The status, the two buffer indices and the flag are shared
 * by the caller, the driver callback and the thread.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.IO;
using TS_500PC.SoundLogic;
using SoundApp;
using System.Windows.Forms;

namespace SoundApp.SoundLogic
{
    /// <summary>
    /// Instances are reusable: the unmanaged header blocks are allocated once in the constructor,
    /// while the data buffers are allocated in PrepareRecord and freed when monitoring or recording
    /// stops.
    /// </summary>
    internal class CSoundRecord
    {
        //録音機能用
        public CDefines.FORMAT_INFO FormatInfo;
        /// <summary>
        /// Filled with the winmm error code and its text, or with an exception message, whenever a
        /// public operation returns false.
        /// </summary>
        public string ErrorMessage;
        /// <summary>
        /// Set by waveInOpen and cleared to IntPtr.Zero by the CLOSE message in WaveInProcCallback.
        /// </summary>
        public System.IntPtr WaveInHandler;
        /// <summary>
        /// Managed images of the wave headers. Only lpData and dwBufferLength are read back later;
        /// lpData is what gets copied from and freed.
        /// </summary>
        public WAVEHDR[] WaveStructur;
        /// <summary>
        /// One unmanaged WAVEHDR block per ring slot. These pointers, not WaveStructur, are what
        /// the driver is given and fills in.
        /// </summary>
        public IntPtr[] WaveStructPtr;
        /// <summary>
        /// Open only between Record and StopRecord; it receives every completed buffer while the
        /// status is Recording.
        /// </summary>
        private FileStream WaveTempWriter;
        public MMTIME TimeStructur = new MMTIME();
        /// <summary>
        /// Byte count of audio written to the final file: captured bytes plus padding, capped at
        /// 14,400,000.
        /// </summary>
        public int RecordLength = 0;
        /// <summary>
        /// Holding the delegate in a field keeps it referenced while the driver still calls it;
        /// otherwise the garbage collector could collect it under the driver.
        /// </summary>
        private waveInProc WaveInCallBack;
        private const int RingBufferNum = 2; //リングバッファの数
        /// <summary>
        /// Managed copies of the ring buffers. The CLOSE message sets every element to null, so
        /// PrepareRecord must run again before any use.
        /// </summary>
        private byte[][] SoundBuffer = new byte[RingBufferNum][];
        /// <summary>
        /// Number of whole buffers appended to the temporary file. StopRecord uses it to work out
        /// how many captured bytes are still unwritten.
        /// </summary>
        private int RecordCount = 0;
        /// <summary>
        /// Read by the thread, the callback and the properties; the thread only copies buffers in
        /// Recording or Monitoring, so any other value idles it.
        /// </summary>
        private RecordState RecordStatus = RecordState.Waiting;
        /// <summary>
        /// Index of the next buffer the driver is expected to complete, which is also the next
        /// buffer to copy and queue again.
        /// </summary>
        private int WritingBufferID = 0;
        private int RecordingBufferID = 0;
        /// <summary>
        /// Set by the DATA callback and cleared by the recording thread; it is the only signal
        /// between the two.
        /// </summary>
        private bool RecordingBufferFull = false;
        private Thread RecordingThread;
        public enum RecordState
        {
            Waiting = 0,
            Monitoring = 1, //モニタ中
            Recording = 2, //録音中
            Saving = 3, //ファイル保存中
            StopLengthOver = 4, //録音時間30分超過停止
            MonitoringError = 5, //モニタエラー
            RecordingError = 6, //録音エラー
        }

        public bool Recording
        {
            get
            {
                // Saving counts as recording so callers still see a recording in progress while
                // StopRecord finishes.
                if (RecordStatus == RecordState.Recording || RecordStatus == RecordState.Saving)
                    return true;
                else
                    return false;
            }
        }
        public bool Monitoring
        {
            get
            {
                // Monitoring is true in every active state, because recording also keeps the level
                // display fed.
                if (RecordStatus == RecordState.Recording || RecordStatus == RecordState.Monitoring
                    || RecordStatus == RecordState.Saving)
                    return true;
                else
                    return false;
            }
        }

        public bool StopLengthOver
        {
            get { return RecordStatus == RecordState.StopLengthOver; }
        }
        public bool MonitoringError
        {
            get { return RecordStatus == RecordState.MonitoringError; }
        }
        public bool RecordingError
        {
            get { return RecordStatus == RecordState.RecordingError; }
        }

        public int RecordTime//録音時間[ms]
        {
            get
            {
                // This getter is also where the length limit is enforced: polling it while
                // recording can move the status to StopLengthOver. That stops the thread's writes
                // and sends Stop to StopRecord.
                if (RecordStatus == RecordState.Recording)
                {
                    //現状の録音バッファの書き込みポインタを取得
                    TimeStructur.wType = (uint)TimeType.TIME_BYTES;
                    // TIME_BYTES asks for the position in bytes, so cb is a byte count since the
                    // start.
                    waveInGetPosition(WaveInHandler, ref TimeStructur, (uint)Marshal.SizeOf(typeof(MMTIME)));

                    //録音時間が30分を超えたら自動停止
                    if (TimeStructur.cb > 30 * 60 * 8000)
                        RecordStatus = RecordState.StopLengthOver;

                    // Only the position is read here; turning the byte count into milliseconds
                    // from the channel count, rate and bit depth is left to GetTimeMsec.
                    return CCommonLogic.GetTimeMsec(TimeStructur, FormatInfo.ChannelNum,
                        FormatInfo.Frequency, FormatInfo.BitPerSample); //バッファポインタ位置から時間を取得
                }
                else
                    return 0;
            }
        }

        /// <summary>
        /// Peak absolute PCM value in the managed copy at RecordingBufferID. Both indices advance
        /// once per buffer switch, so with two slots this is the copy taken one switch earlier, or
        /// the 255 fill before enough switches have happened.
        /// </summary>
        public int Level//最大サンプル値
        {
            get
            {
                int nMaxSample = 0, nSample = 0;
                for (int nPos = 0; nPos < SoundBuffer[RecordingBufferID].Length; nPos++)
                {
                    // Each byte is decoded on its own, so this assumes one-byte samples.
                    nSample = Math.Abs(CCommonLogic.ULawToPCM(SoundBuffer[RecordingBufferID][nPos]));
                    if (nMaxSample < nSample)
                        nMaxSample = nSample;
                }
                return nMaxSample;
            }
        }

        /// <summary>
        /// Only fills in the format and allocates the header blocks. The device is not opened until
        /// Monitor or Record calls PrepareRecord.
        /// </summary>
        public CSoundRecord(CWaveHeader.FormatFlag flag, CWaveHeader.ChannelNum ch)
        {
            ErrorMessage = "";

            // Two slots let the driver fill one buffer while the thread copies the other.
            WaveStructur = new WAVEHDR[RingBufferNum];
            WaveStructPtr = new IntPtr[RingBufferNum];
            for (int nBuf = 0; nBuf < RingBufferNum; nBuf++)
                WaveStructPtr[nBuf] = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WAVEHDR)));

            TimeStructur = new MMTIME();
            RecordLength = 0;

            FormatInfo.FormatId = CWaveHeader.FormatFlagToFormatId(flag);
            FormatInfo.ChannelNum = ch;
            FormatInfo.Frequency = CWaveHeader.FormatFlagToFs(flag);
            FormatInfo.BitPerSample = CWaveHeader.FormatFlagToBPS(flag);
            WritingBufferID = 0;
            RecordingBufferID = 0;
        }
        /// <summary>
        /// Allocates both buffers, opens the device with the callback, and prepares and queues both
        /// headers. On success both indices are reset to 0, and capture still needs waveInStart.
        /// </summary>
        private bool PrepareRecord()
        {
            int nRetValue;
            StringBuilder strMessage = new StringBuilder(256);


            for (int nBuf = 0; nBuf < RingBufferNum; nBuf++)
            {//バッファの確保
                // Each buffer holds 100 ms of audio. For example, with 1 channel, 8000 Hz and 8
                // bits: 1*8000*1*100/1000 = 800 bytes.
                SoundBuffer[nBuf] = new byte[(int)FormatInfo.ChannelNum * (int)FormatInfo.Frequency *
                    ((int)FormatInfo.BitPerSample / 8) * 100 / 1000];
                // Each buffer is filled with 255 so that Level has defined data before the first
                // buffer completes.
                for (int nPos = 0; nPos < SoundBuffer[nBuf].Length; nPos++)
                    SoundBuffer[nBuf][nPos] = 255;
            }

            //録音ドライバOpen
            CWaveHeader WaveFormat = new CWaveHeader(FormatInfo.FormatId, FormatInfo.ChannelNum, FormatInfo.Frequency,
                FormatInfo.BitPerSample, (uint)SoundBuffer[0].Length);
            // Assigning to the field first ties the callback's lifetime to this object rather than
            // to this call.
            WaveInCallBack = WaveInProcCallback;
            // Device ID -1 selects the wave mapper. CALLBACK_FUNCTION makes the driver send OPEN,
            // DATA and CLOSE to WaveInProcCallback.
            nRetValue = waveInOpen(ref WaveInHandler, -1, ref WaveFormat.WaveOutHeader, WaveInCallBack, IntPtr.Zero, WaveOutOpenFlags.CALLBACK_FUNCTION);
            if (nRetValue != 0)
            {
                waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                    strMessage.ToString() + "\r\n";
                return false;
            }

            for (int nBuf = 0; nBuf < RingBufferNum; nBuf++)
            {
                //録音バッファ作成
                WaveStructur[nBuf].lpData = Marshal.AllocCoTaskMem(SoundBuffer[nBuf].Length);
                // The unmanaged buffer starts with the same 255 fill as the managed copy.
                Marshal.Copy(SoundBuffer[nBuf], 0, WaveStructur[nBuf].lpData, SoundBuffer[nBuf].Length);
                WaveStructur[nBuf].dwBufferLength = (uint)SoundBuffer[nBuf].Length;
                WaveStructur[nBuf].dwFlags = 0;
                // The header struct is copied into unmanaged memory because the driver keeps and
                // updates the pointer until unprepare; later changes to WaveStructur[nBuf] do not
                // reach the driver unless they are copied again.
                Marshal.StructureToPtr(WaveStructur[nBuf], WaveStructPtr[nBuf], true);

                //録音バッファ登録
                nRetValue = waveInPrepareHeader(WaveInHandler, WaveStructPtr[nBuf],
                    (uint)Marshal.SizeOf(typeof(WAVEHDR)));
                if (nRetValue != 0)
                {
                    waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                    ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                        strMessage.ToString() + "\r\n";
                    // A header failed after the device was opened, so StopMonitor resets and
                    // closes the device and frees the buffers allocated so far.
                    StopMonitor(); //開いたデバイスとバッファを解放
                    return false;
                }
                nRetValue = waveInAddBuffer(WaveInHandler, WaveStructPtr[nBuf],
                    (uint)Marshal.SizeOf(typeof(WAVEHDR)));
                if (nRetValue != 0)
                {
                    waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                    ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                        strMessage.ToString() + "\r\n";
                    StopMonitor(); //開いたデバイスとバッファを解放
                    return false;
                }
            }

            WritingBufferID = 0;
            RecordingBufferID = 0;
            return true;
        }

        /// <summary>
        /// Starts a fresh capture whose bytes go to CDefines.TempRecordFile. An active monitor is
        /// shut down first because PrepareRecord reopens the device and reallocates the buffers.
        /// </summary>
        public bool Record()
        {
            int nRetValue;
            StringBuilder strMessage = new StringBuilder(256);

            if (RecordStatus == RecordState.Monitoring) //モニタ中ならモニタを停止
                StopMonitor();

            // A new Thread object is needed on each start because a thread that has ended cannot
            // be started again.
            RecordingThread = new Thread(RecordingThreadExecut);
            RecordingBufferFull = false;

            if (!PrepareRecord())
                return false;

            //付随ファイル作成
            WaveTempWriter = new FileStream(CDefines.TempRecordFile, FileMode.Create);

            //録音スタート
            nRetValue = waveInStart(WaveInHandler);
            if (nRetValue != 0)
            {
                waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                    strMessage.ToString() + "\r\n";
                WaveTempWriter.Close();
                StopMonitor(); //開いたデバイスとバッファを解放
                return false;
            }

            // The thread starts only after waveInStart succeeds, so a failed start leaves no
            // polling thread running.
            RecordingThread.Start();

            RecordCount = 0;
            RecordStatus = RecordState.Recording; //ステータス更新，録音中へ
            return true;
        }

        /// <summary>
        /// Same setup as Record but without a temporary file. The thread only copies buffers for
        /// Level and queues them again.
        /// </summary>
        public bool Monitor()
        {
            int nRetValue;
            StringBuilder strMessage = new StringBuilder(256);

            RecordingThread = new Thread(RecordingThreadExecut);
            RecordingBufferFull = false;

            if (!PrepareRecord())
                return false;

            //録音スタート
            nRetValue = waveInStart(WaveInHandler);
            if (nRetValue != 0)
            {
                waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                    strMessage.ToString() + "\r\n";
                StopMonitor(); //開いたデバイスとバッファを解放
                return false;
            }

            RecordingThread.Start();

            RecordStatus = RecordState.Monitoring; //ステータス更新，モニタ中へ
            return true;
        }

        /// <summary>
        /// In Waiting or Saving nothing is running or a stop is already in progress, so it returns
        /// false without touching the device. The file and channel arguments are only used on the
        /// recording path.
        /// </summary>
        public bool Stop(string file, int channel)
        {
            if (RecordStatus == RecordState.Monitoring || RecordStatus == RecordState.MonitoringError)
                return StopMonitor();
            else if (RecordStatus == RecordState.Recording || RecordStatus == RecordState.StopLengthOver
                || RecordStatus == RecordState.RecordingError)
                return StopRecord(file, channel);
            else
                return false;
        }

        /// <summary>
        /// Also used as the cleanup path by PrepareRecord, Record and StopRecord.
        /// </summary>
        private bool StopMonitor()
        {
            int nRetValue;
            StringBuilder strMessage = new StringBuilder(256);

            // Setting Saving before the reset matters: waveInReset hands back the pending buffers
            // through DATA messages, and the thread ignores them outside Recording and Monitoring.
            RecordStatus = RecordState.Saving;

            //録音終了
            nRetValue = waveInReset(WaveInHandler);
            if (nRetValue != 0)
            {
                waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                    strMessage.ToString() + "\r\n";
                return false;
            }

            RecordingThread.Abort();

            for (int nBuf = 0; nBuf < RingBufferNum; nBuf++)
            {//バッファの解放
                // Headers must be unprepared before waveInClose and before their data memory is
                // freed.
                waveInUnprepareHeader(WaveInHandler, WaveStructPtr[nBuf],
                    (uint)Marshal.SizeOf(typeof(WAVEHDR)));
            }

            // The CLOSE message this causes sets the status to Waiting and sets SoundBuffer to
            // null.
            waveInClose(WaveInHandler);

            for (int nBuf = 0; nBuf < RingBufferNum; nBuf++)
            {//録音バッファ破棄
                if (WaveStructur[nBuf].lpData != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(WaveStructur[nBuf].lpData);
                    WaveStructur[nBuf].lpData = IntPtr.Zero;
                }
            }

            return true;
        }

        /// <summary>
        /// Stops the device, writes the bytes still held in the ring to the temporary file, pads
        /// them, then copies the temporary file behind a header into the target file. The target
        /// file is deleted if the disk has too little free space.
        /// </summary>
        private bool StopRecord(string file, int channel)
        {
            int nBuf;
            int nRetValue, nSizeCount = 0;
            StringBuilder strMessage = new StringBuilder(256);

            //現状の録音バッファの書き込みポインタを取得
            TimeStructur.wType = (uint)TimeType.TIME_BYTES;
            // The position is read before waveInReset because the reset sets it back to zero.
            waveInGetPosition(WaveInHandler, ref TimeStructur, (uint)Marshal.SizeOf(typeof(MMTIME)));
            //書き込み停止フラグ出力
            RecordStatus = RecordState.Saving;

            //録音終了
            nRetValue = waveInReset(WaveInHandler);
            if (nRetValue != 0)
            {
                waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);
                ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                    strMessage.ToString() + "\r\n";
                return false;
            }

            // From here on only this method touches WaveTempWriter and the indices.
            RecordingThread.Abort();

            //ポインタが書き込みポインタから一定以上あったらバッファの内容を一時ファイルに書き込み
            if ((int)TimeStructur.cb - SoundBuffer[WritingBufferID].Length * RecordCount >
                SoundBuffer[WritingBufferID].Length)
            {//タイムスタンプの値が1バッファ分以上の余裕がある場合のみ書き込み
                // Example with 800-byte buffers: RecordCount 5 (4000 bytes written) and cb 4950
                // leave 950 unwritten bytes, more than one buffer, so buffer WritingBufferID is
                // written whole and RecordCount becomes 6.
                Marshal.Copy(WaveStructur[WritingBufferID].lpData, SoundBuffer[WritingBufferID], 0, SoundBuffer[WritingBufferID].Length);
                WaveTempWriter.Write(SoundBuffer[WritingBufferID], 0, SoundBuffer[WritingBufferID].Length);
                RecordCount++;
                WritingBufferID = (WritingBufferID + 1) % RingBufferNum;
            }

            // Whatever remains after that is the partial tail in the next buffer the driver was
            // filling, copied from its memory and written only up to the captured byte count.
            if ((int)TimeStructur.cb - SoundBuffer[RecordingBufferID].Length * RecordCount > 0)
            {//最後のリングバッファの書き込み
                // Continuing the example: 4950 - 6*800 = 150, so only the first 150 bytes of this
                // buffer are written.
                Marshal.Copy(WaveStructur[WritingBufferID].lpData, SoundBuffer[WritingBufferID], 0, SoundBuffer[WritingBufferID].Length);
                WaveTempWriter.Write(SoundBuffer[WritingBufferID], 0,
                    (int)TimeStructur.cb - SoundBuffer[WritingBufferID].Length * RecordCount);
            }
            //4msecの中途半端なサンプリング数の音声を記録するため、0で補充する
            byte[] byteData = CCommonLogic.NonSoundAlignment(TimeStructur.cb, FormatInfo.FormatId, FormatInfo.ChannelNum,
                FormatInfo.Frequency, FormatInfo.BitPerSample);
            // The padding is written after the audio and counted in RecordLength, so the header
            // size matches the file contents.
            WaveTempWriter.Write(byteData, 0, byteData.Length);
            // The cap equals the 30*60*8000 threshold that RecordTime checks.
            if ((int)TimeStructur.cb < 14400000)
                RecordLength = (int)TimeStructur.cb + byteData.Length;
            else
                RecordLength = 14400000;
            //4msec処理付きのWaveデータをファイルに
            WaveTempWriter.Close();

            FileStream WaveFinalWriter;

            try
            {
                // If the target file cannot be created, the device is shut down and the temporary
                // file deleted before returning false.
                WaveFinalWriter = new FileStream(file, FileMode.Create);
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                StopMonitor(); //ヘッダの登録解除、デバイスを閉じてバッファを解放
                File.Delete(CDefines.TempRecordFile);
                return false;
            }

            //WAVEヘッダー作成
            CWaveHeader WaveHeader = new CWaveHeader(CWaveHeader.ProdactName.DR_HRIa, (uint)RecordLength,
                CWaveHeader.FormatFlag.AD48_16, CWaveHeader.ChannelType.MONO, channel, CWaveHeader.ChannelNum.Monaural,
                CWaveHeader.ProtectFlag.NoProtect, CWaveHeader.ObnovikFlag.NotObnovik, CWaveHeader.CreateFlag.ThreeTwentyEx);
            bool bWriteCheck = true;
            byte[] PrivateFileHeader = WaveHeader.GetPrivateFileHeader();
            FileStream WaveReader = new FileStream(CDefines.TempRecordFile, FileMode.Open);
            //ファイルに書きこむ前に空き容量確認
            DriveInfo drive = new DriveInfo(Path.GetPathRoot(file));
            // Free space must cover the audio plus the header; otherwise nothing is written and
            // the empty target file is deleted below.
            if (drive.AvailableFreeSpace >= (long)RecordLength + PrivateFileHeader.Length)
            {
                WaveFinalWriter.Write(PrivateFileHeader, 0, PrivateFileHeader.Length);
                while (nSizeCount < RecordLength)
                {
                    // SoundBuffer[0] is reused as the copy buffer, so this loop must run before
                    // waveInClose, whose CLOSE message sets it to null.
                    nRetValue = WaveReader.Read(SoundBuffer[0], 0, SoundBuffer[0].Length);
                    WaveFinalWriter.Write(SoundBuffer[0], 0, nRetValue);
                    nSizeCount += nRetValue;
                }
            }
            else
            {
                ErrorMessage = "書き込み先ディスクの空き容量が不足しています。";
                bWriteCheck = false;
            }


            // The headers are unprepared and their memory freed here rather than through
            // StopMonitor, because the device has already been reset.
            for (nBuf = 0; nBuf < RingBufferNum; nBuf++)
            {//バッファの解放
                waveInUnprepareHeader(WaveInHandler, WaveStructPtr[nBuf],
                    (uint)Marshal.SizeOf(typeof(WAVEHDR)));

                if (WaveStructur[nBuf].lpData != IntPtr.Zero)
                {//録音バッファ破棄
                    Marshal.FreeCoTaskMem(WaveStructur[nBuf].lpData);
                    WaveStructur[nBuf].lpData = IntPtr.Zero;
                }
            }

            waveInClose(WaveInHandler);

            WaveFinalWriter.Close();
            WaveReader.Close();

            //コピー用の一時ファイルを削除
            File.Delete(CDefines.TempRecordFile);


            if (!bWriteCheck)
            {//ファイルの書き込みに失敗していた場合にファイルを削除
                // The target file was created empty before the space check, so it is removed to
                // leave no headerless file behind.
                File.Delete(file);
                return false;
            }
            else
                return true;
        }


        //--------------------------以下は録音用

        public void WaveInProcCallback(IntPtr hWaveIn, WaveInMessage uMsg, IntPtr dwInstance, uint dwParam1, uint dwParam2)
        {
            // Runs on a driver thread, so it only updates shared fields and leaves copying and
            // requeuing to the recording thread.
            switch (uMsg)
            {
                case WaveInMessage.OPEN:
                    break;

                case WaveInMessage.CLOSE:
                    // The status returns to Waiting, which makes Stop return false until the next
                    // Monitor or Record.
                    RecordStatus = RecordState.Waiting;
                    for (int nBuf = 0; nBuf < RingBufferNum; nBuf++)
                        SoundBuffer[nBuf] = null;
                    WaveInHandler = IntPtr.Zero;
                    WritingBufferID = 0;
                    RecordingBufferID = 0;
                    break;

                case WaveInMessage.DATA:
                    // Several completed buffers that arrive before the thread clears the flag
                    // collapse into one switch.
                    if (!RecordingBufferFull)
                        RecordingBufferFull = true;
                    break;
            }
        }
        public enum WaveInMessage
        {
            /// <summary>
            /// CLOSE and DATA take the two values that follow OPEN.
            /// </summary>
            OPEN = (954 + 4), CLOSE, DATA
        }
        public delegate void waveInProc(IntPtr hWaveIn, WaveInMessage uMsg, IntPtr dwInstance, uint dwParam1, uint dwParam2);

        /// <summary>
        /// Polls the flag in a tight loop with no wait. It ends only when StopMonitor or StopRecord
        /// aborts the thread.
        /// </summary>
        private void RecordingThreadExecut()
        {
            while (true)
            {
                if (RecordingBufferFull)
                {
                    // 入替え中に次のバッファが完了した通知を失わないよう、先にフラグを戻す
                    RecordingBufferFull = false;
                    //録音バッファ入替え処理
                    RecordingBufferChange();
                }
            }
        }
        /// <summary>
        /// Copies the buffer at WritingBufferID out of driver memory, appends it to the temporary
        /// file when recording, and queues it again. This assumes the driver completes buffers in
        /// ring order.
        /// </summary>
        private void RecordingBufferChange()
        {
            //録音中の場合
            if (RecordStatus == RecordState.Recording)
            {
                RecordingBufferID = (RecordingBufferID + 1) % RingBufferNum;
                // The copy must finish before waveInAddBuffer below, because once the buffer is
                // queued the driver can overwrite it.
                Marshal.Copy(WaveStructur[WritingBufferID].lpData, SoundBuffer[WritingBufferID], 0, SoundBuffer[WritingBufferID].Length);

                WaveTempWriter.Write(SoundBuffer[WritingBufferID], 0, SoundBuffer[WritingBufferID].Length);
                RecordCount++;

                StringBuilder strMessage = new StringBuilder(256);
                int nRetValue = waveInAddBuffer(WaveInHandler, WaveStructPtr[WritingBufferID], (uint)Marshal.SizeOf(typeof(WAVEHDR)));
                if (nRetValue != 0)
                {
                    waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);

                    ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                        strMessage.ToString() + "\r\n";
                    // After an error the status leaves Recording, so later switches are skipped,
                    // and Stop still routes to StopRecord.
                    RecordStatus = RecordState.RecordingError;
                }
                WritingBufferID = (WritingBufferID + 1) % RingBufferNum;
            }

            //モニタ中の場合
            if (RecordStatus == RecordState.Monitoring)
            {
                RecordingBufferID = (RecordingBufferID + 1) % RingBufferNum;//最新の録音済みバッファを参照するID
                Marshal.Copy(WaveStructur[WritingBufferID].lpData, SoundBuffer[WritingBufferID],
                    0, SoundBuffer[WritingBufferID].Length);//録音バッファからコピー

                //録音済みのバッファを使用中にする(再利用を許可することになる)※リングバッファなので
                StringBuilder strMessage = new StringBuilder(256);
                int nRetValue = waveInAddBuffer(WaveInHandler, WaveStructPtr[WritingBufferID],
                    (uint)Marshal.SizeOf(typeof(WAVEHDR)));
                if (nRetValue != 0)
                {
                    waveInGetErrorText(nRetValue, strMessage, (uint)strMessage.Capacity);

                    ErrorMessage = "WaveIn ErrorCode : " + nRetValue.ToString() + "\r\n" +
                        strMessage.ToString() + "\r\n";
                    RecordStatus = RecordState.MonitoringError;
                }
                WritingBufferID = (WritingBufferID + 1) % RingBufferNum;//次へ入れるバッファへ
            }
        }

        #region 外部API
        /// <summary>
        /// Each import returns an MMRESULT code where 0 means success, and callers check only for
        /// nonzero.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveInOpen", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInOpen(ref IntPtr hWaveIn, int wDeviceID,
                    ref CWaveHeader.WAVEFORMATEX lpFormat, waveInProc dwCallback, IntPtr dwInstance,
                    WaveOutOpenFlags dwFlags);

        [DllImport("winmm.dll", EntryPoint = "waveInPrepareHeader", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInPrepareHeader(IntPtr hWaveIn, IntPtr lpWaveInHdr,
                    UInt32 uSize);

        [DllImport("winmm.dll", EntryPoint = "waveInAddBuffer", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInAddBuffer(IntPtr hWaveIn, IntPtr lpWaveInHdr,
                    UInt32 uSize);

        [DllImport("winmm.dll", EntryPoint = "waveInStart", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInStart(IntPtr hWaveIn);

        [DllImport("winmm.dll", EntryPoint = "waveInGetPosition", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInGetPosition(IntPtr hWaveIn,
                    ref MMTIME Mmt, uint cbmmt);

        [DllImport("winmm.dll", EntryPoint = "waveInReset", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInReset(IntPtr hWaveIn);

        [DllImport("winmm.dll", EntryPoint = "waveInUnprepareHeader", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInUnprepareHeader(IntPtr hWaveOut, IntPtr lpWaveInHdr, UInt32 cbwh);

        [DllImport("winmm.dll", EntryPoint = "waveInClose", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInClose(IntPtr hWaveIn);

        /// <summary>
        /// Fills pszText with at most cchText characters, which is the 256 capacity of the
        /// StringBuilder each caller passes.
        /// </summary>
        [DllImport("winmm.dll", EntryPoint = "waveInGetErrorText", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int waveInGetErrorText(int mmrError, StringBuilder pszText, uint cchText);
        #endregion

    }
}
