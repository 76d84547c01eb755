/*
 * Plays a sound through the Windows waveOut API and shows its progress on a track bar. A play
 * click first raises PlayClick, where a handler can cancel by clearing Continue. StartPlaying then
 * loads the bytes, either from the channel's sound file or from the temporary voice file, copies
 * them to unmanaged memory and sends one buffer to the device. The device thread sets _Done
 * through the callback, and a 100 ms timer on the UI thread polls the position until then.
 * FinishPlaying (reached from the timer, StopPlaying or Dispose) releases the device and memory,
 * then raises SoundStop.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using TS_500PC.SoundLogic;

namespace TS_500PC.Control
{
    /// <summary>
    /// 再生ボタンのイベントデータ。Continue を false にすると再生しない
    /// </summary>
    public class PlayEventArgs : EventArgs
    {
        public bool Continue = true;
    }

    /// <summary>
    /// 音声再生コントロール(再生・停止ボタンとタイムバー)
    /// </summary>
    public class CSoundPlayCmp : UserControl
    {
        /// <summary>
        /// Only MESSAGE_CHANNEL is handled separately; both other modes play the temporary voice
        /// file using the format properties below.
        /// </summary>
        public enum PLAY_MODE
        {
            //! 文章全体(合成した一時ファイル)
            ALL_SENTENCE,
            //! 選択中の文章(合成した一時ファイル)
            SELECT_SENTENCE,
            //! チャンネルの音声ファイル
            MESSAGE_CHANNEL,
        }

        /// <summary>
        /// The message the device sends when it has finished playing a buffer.
        /// </summary>
        private const int WOM_DONE = 0x3BD;

        public CWaveHeader.BitPerSample BitPerSample { get; set; }
        public CWaveHeader.ChannelNum ChannelNum { get; set; }
        public CWaveHeader.FormatId FormatId { get; set; }
        public CWaveHeader.Frequency Freaquency { get; set; }
        public PLAY_MODE PlayMode { get; set; }

        private int _MessageChannel;
        /// <summary>
        /// 再生するチャンネル。設定すると再生ボタンが使えるようになる
        /// </summary>
        public int MessageChannel
        {
            get { return _MessageChannel; }
            // Setting a channel also enables the Play button, whatever the value.
            set
            {
                _MessageChannel = value;
                PlayButtonEnable = true;
            }
        }

        public bool PlayButtonEnable
        {
            get { return btnPlay.Enabled; }
            set
            {
                btnPlay.Enabled = value;
                // Swaps the button image so it matches the enabled state.
                btnPlay.Image = value ? torrifen.Properties.Resources.メッセージ編集_音声操作_再生 : torrifen.Properties.Resources.メッセージ編集_音声操作_再生不可;
            }
        }

        public bool Playing { get; private set; }

        public event EventHandler<PlayEventArgs> PlayClick;
        public event EventHandler<EventArgs> SoundStop;

        /// <summary>
        /// _WaveOut, _Header and _Data are non-zero only between a successful StartPlaying and
        /// FinishPlaying.
        /// </summary>
        private IntPtr _WaveOut = IntPtr.Zero;
        private IntPtr _Header = IntPtr.Zero;
        private IntPtr _Data = IntPtr.Zero;
        private int _BytesPerSec;
        /// <summary>
        /// volatile because the device thread writes this flag and the UI timer reads it.
        /// </summary>
        private volatile bool _Done;
        // デバイスがコールバックする間、デリゲートを保持する
        private readonly WaveOutProc _Callback;

        /// <summary>
        /// The default format is used only for the temporary voice file; channel files take their
        /// format from their own header.
        /// </summary>
        public CSoundPlayCmp()
        {
            InitializeComponent();
            _Callback = WaveOutCallback;
            BitPerSample = CWaveHeader.BitPerSample.Bit8;
            ChannelNum = CWaveHeader.ChannelNum.Monaural;
            FormatId = CWaveHeader.FormatId.WaveFormatULaw;
            Freaquency = CWaveHeader.Frequency.Frequency_8kHz;
        }

        /// <summary>
        /// タイムバーを先頭に戻す
        /// </summary>
        public void TimeBarReset(bool enable)
        {
            tbrTime.Value = 0;
            tbrTime.Enabled = enable;
            lblTime.Text = FormatTime(0);
        }

        /// <summary>
        /// 再生を止める
        /// </summary>
        public void StopPlaying()
        {
            if (!Playing)
            {
                return;
            }
            // waveOutReset stops output and returns the pending buffer, so the header can be
            // unprepared in FinishPlaying.
            waveOutReset(_WaveOut);
            FinishPlaying();
        }

        private void btnPlay_Click(object sender, EventArgs e)
        {
            // Ignores clicks while a sound is playing, so only one buffer and device are in use at
            // a time.
            if (Playing)
            {
                return;
            }
            PlayEventArgs args = new PlayEventArgs();
            if (PlayClick != null)
            {
                PlayClick(this, args);
            }
            if (!args.Continue)
            {
                return;
            }
            if (!StartPlaying())
            {
                // 再生できなかったときも終了を通知して呼び出し元の画面を戻す
                if (SoundStop != null)
                {
                    SoundStop(this, EventArgs.Empty);
                }
            }
        }

        private void btnStop_Click(object sender, EventArgs e)
        {
            StopPlaying();
        }

        /// <summary>
        /// 再生するファイルを読み込み、デバイスに渡す
        /// </summary>
        private bool StartPlaying()
        {
            byte[] sound;
            CWaveHeader.WAVEFORMATEX format;
            try
            {
                if (PlayMode == PLAY_MODE.MESSAGE_CHANNEL)
                {
                    CChannelLogic channel = new CChannelLogic();
                    channel.ReadChannel();
                    // The channel's file name is added to the sound directory to form the full
                    // path.
                    string file = CDefines.SoundDirectory + channel.GetWaveFile(MessageChannel);
                    CDefines.FORMAT_INFO info = new CDefines.FORMAT_INFO();
                    if (!CSoundFileRead.ReadFileHeader(file, ref info))
                    {
                        return false;
                    }
                    // The buffer is sized from the header's data length, and only the sound data
                    // is read into it.
                    sound = new byte[info.SoundDataLength];
                    CSoundFileRead.ReadWaveData(file, info, ref sound, 0, sound.Length);
                    format = CWaveHeader.MakeWaveFormat(info.FormatId, info.ChannelNum, info.Frequency, info.BitPerSample);
                }
                else
                {
                    sound = File.ReadAllBytes(CDefines.TempVoiceFile);
                    format = CWaveHeader.MakeWaveFormat(FormatId, ChannelNum, Freaquency, BitPerSample);
                }
            }
            catch (Exception)
            {
                return false;
            }
            // An empty sound returns before waveOutOpen is called; device ID -1 selects the
            // default output device.
            if (sound.Length == 0 || waveOutOpen(out _WaveOut, -1, ref format, _Callback, IntPtr.Zero, (int)WaveOutOpenFlags.CALLBACK_FUNCTION) != 0)
            {
                return false;
            }

            // Stored for the length calculation below.
            _BytesPerSec = (int)format.nAvgBytesPerSec;
            _Data = Marshal.AllocHGlobal(sound.Length);
            Marshal.Copy(sound, 0, _Data, sound.Length);
            WAVEHDR header = new WAVEHDR();
            header.lpData = _Data;
            header.dwBufferLength = (uint)sound.Length;
            // The header is copied to unmanaged memory because the device keeps using it until the
            // buffer is done.
            _Header = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WAVEHDR)));
            Marshal.StructureToPtr(header, _Header, false);
            _Done = false;
            waveOutPrepareHeader(_WaveOut, _Header, (uint)Marshal.SizeOf(typeof(WAVEHDR)));
            waveOutWrite(_WaveOut, _Header, (uint)Marshal.SizeOf(typeof(WAVEHDR)));

            Playing = true;
            // Sound length in ms is bytes × 1000 / bytes per second; for example, 16000 bytes at
            // 8000 bytes per second gives 2000. The long cast avoids int overflow for large files,
            // and Math.Max keeps the maximum at least 1 when a very short sound rounds down to 0.
            tbrTime.Maximum = Math.Max(1, (int)((long)sound.Length * 1000 / _BytesPerSec));
            tbrTime.Value = 0;
            btnPlay.Enabled = false;
            tmrPlay.Start();
            return true;
        }

        /// <summary>
        /// 再生位置をタイムバーに表示し、再生が終わったら後始末する
        /// </summary>
        private void tmrPlay_Tick(object sender, EventArgs e)
        {
            if (!Playing)
            {
                return;
            }
            MMTIME time = new MMTIME();
            time.wType = (uint)TimeType.TIME_MS;
            waveOutGetPosition(_WaveOut, ref time, (uint)Marshal.SizeOf(typeof(MMTIME)));
            // The reported position can run past the computed length, so it is clamped to Maximum.
            tbrTime.Value = Math.Min(tbrTime.Maximum, (int)time.ms);
            lblTime.Text = FormatTime(tbrTime.Value);
            if (_Done)
            {
                // Snaps the bar to the end, because the last poll can fall short of the final
                // position.
                tbrTime.Value = tbrTime.Maximum;
                FinishPlaying();
            }
        }

        private void FinishPlaying()
        {
            tmrPlay.Stop();
            // The header is unprepared and the device closed before the memory is freed, because
            // the device reads from _Header and _Data until then.
            waveOutUnprepareHeader(_WaveOut, _Header, (uint)Marshal.SizeOf(typeof(WAVEHDR)));
            waveOutClose(_WaveOut);
            Marshal.FreeHGlobal(_Header);
            Marshal.FreeHGlobal(_Data);
            // Zeroing the handles marks that nothing is open, together with Playing = false.
            _WaveOut = _Header = _Data = IntPtr.Zero;
            Playing = false;
            btnPlay.Enabled = true;
            if (SoundStop != null)
            {
                SoundStop(this, EventArgs.Empty);
            }
        }

        // デバイスのスレッドから呼ばれる。ここではフラグだけを立てる
        private void WaveOutCallback(IntPtr hwo, int msg, IntPtr instance, IntPtr param1, IntPtr param2)
        {
            // Runs on the device's thread, so it only sets the flag; the timer does the cleanup on
            // the UI thread.
            if (msg == WOM_DONE)
            {
                _Done = true;
            }
        }

        private static string FormatTime(int msec)
        {
            // Shows minutes, seconds and tenths; 75300 ms becomes "01:15.3".
            return string.Format("{0:00}:{1:00}.{2}", msec / 60000, msec / 1000 % 60, msec / 100 % 10);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stops any playback so the device is closed and the unmanaged buffers are freed
                // before the control goes away.
                StopPlaying();
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        public delegate void WaveOutProc(IntPtr hwo, int uMsg, IntPtr dwInstance, IntPtr dwParam1, IntPtr dwParam2);

        [DllImport("winmm.dll")]
        private static extern int waveOutOpen(out IntPtr hWaveOut, int uDeviceID, ref CWaveHeader.WAVEFORMATEX lpFormat, WaveOutProc dwCallback, IntPtr dwInstance, int dwFlags);

        [DllImport("winmm.dll")]
        private static extern int waveOutPrepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutUnprepareHeader(IntPtr hWaveOut, IntPtr lpWaveOutHdr, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutWrite(IntPtr hWaveOut, IntPtr lpWaveOutHdr, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutReset(IntPtr hWaveOut);

        [DllImport("winmm.dll")]
        private static extern int waveOutGetPosition(IntPtr hWaveOut, ref MMTIME lpInfo, uint uSize);

        [DllImport("winmm.dll")]
        private static extern int waveOutClose(IntPtr hWaveOut);

        #region コンポーネント デザイナーで生成されたコード

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnPlay;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.TrackBar tbrTime;
        private System.Windows.Forms.Label lblTime;
        private System.Windows.Forms.Timer tmrPlay;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.btnPlay = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.tbrTime = new System.Windows.Forms.TrackBar();
            this.lblTime = new System.Windows.Forms.Label();
            this.tmrPlay = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.tbrTime)).BeginInit();
            this.SuspendLayout();
            // 
            // btnPlay
            // 
            this.btnPlay.Image = global::torrifen.Properties.Resources.メッセージ編集_音声操作_再生;
            this.btnPlay.Location = new System.Drawing.Point(10, 60);
            this.btnPlay.Name = "btnPlay";
            this.btnPlay.Size = new System.Drawing.Size(75, 40);
            this.btnPlay.TabIndex = 0;
            this.btnPlay.Text = "再生";
            this.btnPlay.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnPlay.UseVisualStyleBackColor = true;
            this.btnPlay.Click += new System.EventHandler(this.btnPlay_Click);
            // 
            // btnStop
            // 
            this.btnStop.Image = global::torrifen.Properties.Resources.メッセージ編集_音声操作_停止;
            this.btnStop.Location = new System.Drawing.Point(95, 60);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(75, 40);
            this.btnStop.TabIndex = 1;
            this.btnStop.Text = "停止";
            this.btnStop.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // tbrTime
            // 
            this.tbrTime.Enabled = false;
            this.tbrTime.Location = new System.Drawing.Point(10, 10);
            this.tbrTime.Maximum = 1;
            this.tbrTime.Name = "tbrTime";
            this.tbrTime.Size = new System.Drawing.Size(260, 45);
            this.tbrTime.TabIndex = 2;
            this.tbrTime.TickStyle = System.Windows.Forms.TickStyle.None;
            // 
            // lblTime
            // 
            this.lblTime.Location = new System.Drawing.Point(275, 15);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(70, 20);
            this.lblTime.TabIndex = 3;
            this.lblTime.Text = "00:00.0";
            // 
            // tmrPlay
            // 
            this.tmrPlay.Interval = 100;
            this.tmrPlay.Tick += new System.EventHandler(this.tmrPlay_Tick);
            // 
            // CSoundPlayCmp
            // 
            this.Controls.Add(this.btnPlay);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.tbrTime);
            this.Controls.Add(this.lblTime);
            this.Name = "CSoundPlayCmp";
            this.Size = new System.Drawing.Size(350, 110);
            ((System.ComponentModel.ISupportInitialize)(this.tbrTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
