/*
 * Runs SoundApp.exe as a separate Mono process to check its argument handling and start-up, and
 * drives its main window in-process to check the channel grid and a menu command. Each process
 * gets a fresh home folder through HOME and XDG_CONFIG_HOME, so its log, database and Temp folder
 * appear under that home, and the test deletes the folder afterwards. Modal windows opened by the
 * menu are answered through Ui.Answer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SoundApp;
using TS_500PC.Base;
using TS_500PC.SoundLogic;
using Xunit;

namespace Tests
{
    public class SoundAppStartTests
    {
        const string Token = "%\\wE\\w@E\\";

        /// <summary>Runs SoundApp.exe as the start command does, with its own home folder.</summary>
        static Process Start(string home, params string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SoundApp.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "'" + a + "'")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // The command runs through sh with exec, so the Process stands for Mono itself and
            // Kill stops the app; single quotes pass each argument, backslashes included,
            // unchanged.
            psi.FileName = "/bin/sh";
            psi.Arguments = "-c \"exec mono '" + exe + "' " + string.Join(" ", args.Select(a => "'" + a + "'")) + "\"";
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(home, ".config");
            // MONO_IOMAP=all lets Mono match file paths regardless of case and backslashes.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            var p = Process.Start(psi);
            // Standard output is drained in the background so the child does not block on a full
            // pipe; the task is not awaited.
            p.StandardOutput.ReadToEndAsync();
            return p;
        }

        [Fact]
        public void ArgumentChecksAdministratorQueryAndFirstStart()
        {
            var home = Path.Combine(Path.GetTempPath(), "home" + Guid.NewGuid().ToString("N"));
            var app = Path.Combine(home, ".config", "FENTEBEX", "AT-D39SIIIPC");
            var sound = Path.Combine(home, "sound");
            Directory.CreateDirectory(sound);
            DataFixture.MakeJet(Path.Combine(sound, "Work.dat"));
            try
            {
                // Two arguments are the wrong count, so the app exits with 1 and logs the
                // argument-count message.
                var p = Start(home, "a", "b");
                Assert.True(p.WaitForExit(20000));
                Assert.Equal(1, p.ExitCode);
                Assert.Contains("コマンドライン引数の数が正しくありません。", File.ReadAllText(Path.Combine(app, "Log", "SoundApp.log")));
                // A wrong first argument, even with four arguments, also exits with 1.
                p = Start(home, "wrong", "0", "1", sound);
                Assert.True(p.WaitForExit(20000));
                Assert.Equal(1, p.ExitCode);
                // 管理者かどうかだけを返す(root は管理者)
                p = Start(home, Token, "1", "1", sound);
                Assert.True(p.WaitForExit(20000));
                Assert.Equal(1, p.ExitCode);
                // The administrator query exits before any database is created.
                Assert.False(File.Exists(Path.Combine(app, "at-d39s.db")));

                p = Start(home, Token, "0", "1", sound);
                try
                {
                    // With 0 the app starts normally: it creates its database and Temp folder and
                    // keeps running, so the test waits for both, checks the process is still alive
                    // after 3 seconds and then kills it.
                    Assert.True(PlayerTests.Pump(() => File.Exists(Path.Combine(app, "at-d39s.db")) && Directory.Exists(Path.Combine(app, "Temp")), 20000));
                    Assert.False(p.WaitForExit(3000));
                }
                finally { p.Kill(); }
            }
            finally { Directory.Delete(home, true); }
        }

        [Fact]
        public void MainWindowListsChannelsAndItsMenuOpensTheDeleteScreen()
        {
            using (var fx = new DataFixture())
            {
                DataFixture.Sql(Path.Combine(fx.SoundDir, "Work.dat"), "UPDATE tblMessage SET fldComment = 'お知らせ' WHERE fldCh = 2");
                PlayerTests.ChannelFile(fx.SoundFile("MSG02.WAV"), 2, 1);
                var main = new frmMain();
                main.Show();
                var grid = Ui.Get<DataGridView>(main, "dgvChannel");
                // The grid has one row per channel, 12 in all; row 1 is channel 2 and shows the
                // name set above, plus ○ for the channel file written before the window opened.
                Assert.Equal(12, grid.Rows.Count);
                Assert.Equal("お知らせ", grid.Rows[1].Cells[(int)DgvChannelIndex.Name].Value);
                Assert.Equal("○", grid.Rows[1].Cells[(int)DgvChannelIndex.Record].Value);

                var menu = Ui.Get<MenuStrip>(main, "SoundMenu");
                // Ui.Answer records the modal window the menu command opens and closes it with OK,
                // so PerformClick returns and the main window stays open.
                var opened = Ui.Answer(() => menu.Items.Cast<ToolStripItem>().Single(x => x.Text == "割付削除").PerformClick());
                Assert.Equal(new[] { "音声" }, opened);
                Assert.True(main.Visible);
                main.Dispose();
            }
        }
    }
}
