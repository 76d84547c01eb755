/*
 * Exercises the CSoundPlayCmp playback control on a real, shown form. ChannelFile writes a channel
 * file from CWaveHeader's header plus 8000 bytes per second of audio, since 8 kHz μ-law is one
 * byte per sample. Pump runs the Windows Forms message loop until a condition holds or a timeout
 * passes, so timer ticks and events of the control can fire while a test waits. Host sets
 * MESSAGE_CHANNEL mode and channel 1. The two tests check timing, events and the time bar of a
 * full play, then stopping, a refused PlayClick, and a channel without a file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TS_500PC.Control;
using TS_500PC.SoundLogic;
using Xunit;

namespace Tests
{
    public class PlayerTests
    {
        /// <summary>A channel file: private header, μ-law audio of the given seconds, no sentence.</summary>
        public static void ChannelFile(string path, int channel, int seconds)
        {
            // 0xFF is the μ-law code for zero, so the file holds silence of the requested length,
            // for example 16000 bytes for 2 seconds.
            var audio = Enumerable.Repeat((byte)0xFF, 8000 * seconds).ToArray();
            var hdr = new CWaveHeader(CWaveHeader.ProdactName.TALVAZA, (uint)audio.Length, CWaveHeader.FormatFlag.Wav8KMonoULAW, CWaveHeader.ChannelType.MONO,
                channel, CWaveHeader.ChannelNum.Monaural, CWaveHeader.ProtectFlag.NoProtect, CWaveHeader.ObnovikFlag.NotObnovik, CWaveHeader.CreateFlag.Other);
            File.WriteAllBytes(path, hdr.GetPrivateFileHeader().Concat(audio).ToArray());
        }

        public static bool Pump(Func<bool> until, int msec)
        {
            var sw = Stopwatch.StartNew();
            while (!until() && sw.ElapsedMilliseconds < msec) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
            // until() is evaluated once more after the loop, so the result reflects the state at
            // the end even when the timeout ended the wait.
            return until();
        }

        static CSoundPlayCmp Host(out Form form)
        {
            form = new Form();
            var player = new CSoundPlayCmp { PlayMode = CSoundPlayCmp.PLAY_MODE.MESSAGE_CHANNEL };
            form.Controls.Add(player);
            form.Show();
            player.MessageChannel = 1;
            return player;
        }

        [Fact]
        public void PlaysAChannelFileToTheEndWithTheTimeBarMoving()
        {
            using (var fx = new DataFixture())
            {
                ChannelFile(fx.SoundFile("MSG01.WAV"), 1, 2);
                var player = Host(out var form);
                int clicks = 0, stops = 0, maxBar = 0;
                player.PlayClick += (s, e) => clicks++;
                player.SoundStop += (s, e) => stops++;
                var bar = Ui.Get<TrackBar>(player, "tbrTime");
                var sw = Stopwatch.StartNew();
                Ui.Click(player, "btnPlay");
                Assert.True(player.Playing);
                // The bar value is sampled on every pump step, and maxBar keeps the highest one
                // seen before SoundStop fires.
                Assert.True(Pump(() => { maxBar = Math.Max(maxBar, bar.Value); return stops > 0; }, 6000));
                // For 2 seconds of audio, a window of 1800 to 4000 ms allows for start-up delay
                // and the 10 ms pump steps.
                Assert.InRange(sw.ElapsedMilliseconds, 1800, 4000);
                Assert.Equal(1, clicks);
                Assert.False(player.Playing);
                // The test expects the bar to count milliseconds: 2000 for a 2-second file.
                Assert.Equal(2000, bar.Maximum);
                Assert.InRange(maxBar, 1, 2000);
                // ヘッダはネイティブの WAVEHDR と同じ並び(dwUser はポインタ幅)
                Assert.Equal(16 + IntPtr.Size, (int)System.Runtime.InteropServices.Marshal.OffsetOf(typeof(WAVEHDR), "dwFlags"));
                form.Dispose();
            }
        }

        [Fact]
        public void StopHalfwayAndAPlayClickThatRefusesAndAMissingFile()
        {
            using (var fx = new DataFixture())
            {
                ChannelFile(fx.SoundFile("MSG01.WAV"), 1, 5);
                var player = Host(out var form);
                int stops = 0;
                player.SoundStop += (s, e) => stops++;
                Ui.Click(player, "btnPlay");
                // With a condition that never holds, this just runs the message loop for 500 ms,
                // leaving the 5-second file still playing.
                Pump(() => false, 500);
                Assert.True(player.Playing);
                Ui.Click(player, "btnStop");
                Assert.False(player.Playing);
                Assert.Equal(1, stops);

                // A PlayClick handler that sets Continue to false is expected to block playback
                // without raising SoundStop.
                EventHandler<PlayEventArgs> refuse = (s, e) => e.Continue = false;
                player.PlayClick += refuse;
                Ui.Click(player, "btnPlay");
                Assert.False(player.Playing);
                Assert.Equal(1, stops);
                player.PlayClick -= refuse;

                // 録音のないチャンネル: 再生せず終了を通知する
                player.MessageChannel = 2;
                Ui.Click(player, "btnPlay");
                Assert.False(player.Playing);
                Assert.Equal(2, stops);
                form.Dispose();
            }
        }
    }
}
