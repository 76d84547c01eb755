/*
 * Tests two updater forms by building a throwaway update package and install folder under the temp
 * directory, plus an uninstall registry entry, then pointing the form's private path fields at
 * them. UpdateFixture owns that state: its constructor writes the package files, Driver adds a
 * runnable installer that leaves a mark file, Entry creates the registry key, and Dispose removes
 * both the key and the directory tree. Each test redirects the form before showing it, so the
 * checks that run on Show already see the fixture paths. Buttons are then clicked inside Ui.Answer
 * to collect the message boxes, and the assertions check copied file contents, the version written
 * to the registry and whether an installer ran.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>An update package (App folder) and install folder in a temp directory, and an uninstall entry.</summary>
    public sealed class UpdateFixture : IDisposable
    {
        /// <summary>
        /// Registry path under HKLM that holds uninstall entries; Entry creates a subkey named Key
        /// under it and Dispose deletes it.
        /// </summary>
        public const string Uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// A new Guid per fixture keeps tests and leftovers of earlier runs from sharing a
        /// directory.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "upd" + Guid.NewGuid().ToString("N"));
        public string App => Path.Combine(Root, "App");
        public string Install => Path.Combine(Root, "Install");
        /// <summary>
        /// Random subkey name, so a test's uninstall entry can't collide with other entries under
        /// the same path.
        /// </summary>
        public string Key = "TestUpd" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Install is created even when it stays empty. App only exists if at least one file is
        /// given, so new UpdateFixture() models a missing package. Each package file holds "new",
        /// which tests compare against "old" in the install folder.
        /// </summary>
        public UpdateFixture(params string[] appFiles)
        {
            Directory.CreateDirectory(Install);
            foreach (var f in appFiles) Put(Path.Combine(App, f), "new");
        }

        /// <summary>
        /// Creates any missing parent folders first, so a nested relative path such as
        /// Help/Help.pdf is written in one call; an existing file is overwritten.
        /// </summary>
        public static void Put(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        /// <summary>A driver installer: a script that leaves a mark file when run.</summary>
        public void Driver(string rel)
        {
            var p = Path.Combine(App, rel);
            // The script touches driver_ran in Root, so DriverRan reports that the updater started
            // an installer. Every installer in the fixture writes the same mark file.
            Put(p, "#!/bin/sh\ntouch \"" + Path.Combine(Root, "driver_ran") + "\"\n");
            // Marks the script executable and waits for chmod to exit, so the file is ready before
            // the form starts.
            System.Diagnostics.Process.Start("chmod", "+x " + p).WaitForExit();
        }

        /// <summary>
        /// Only shows that some installer ran; it can't tell which one.
        /// </summary>
        public bool DriverRan => File.Exists(Path.Combine(Root, "driver_ran"));

        /// <summary>
        /// Returns the open key so tests can add values such as DisplayVersion or InstallLocation.
        /// </summary>
        public RegistryKey Entry(string displayName)
        {
            var k = Registry.LocalMachine.CreateSubKey(Uninstall + "\\" + Key);
            k.SetValue("DisplayName", displayName);
            return k;
        }

        /// <summary>Points every path field the form built from StartupPath or Program Files at this fixture.</summary>
        public T Redirect<T>(T form, string installPrefix)
        {
            // Only non-public instance fields of type string are looked at; null values are
            // skipped.
            foreach (var f in typeof(T).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(string)))
            {
                var v = (string)f.GetValue(form);
                if (v == null) continue;
                // Prefix rewrite: if StartupPath is C:\bin, a field holding C:\bin\App becomes
                // Root + \App, the fixture's package folder. The StartupPath match wins when both
                // prefixes match, and a null installPrefix turns the second rewrite off.
                if (v.StartsWith(Application.StartupPath)) f.SetValue(form, Root + v.Substring(Application.StartupPath.Length));
                else if (installPrefix != null && v.StartsWith(installPrefix)) f.SetValue(form, Install + v.Substring(installPrefix.Length));
            }
            return form;
        }

        /// <summary>
        /// The false argument makes the delete quiet when Entry was never called. Root is then
        /// removed recursively.
        /// </summary>
        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Uninstall + "\\" + Key, false);
            Directory.Delete(Root, true);
        }
    }

    public class AtD39UpdaterTests
    {
        /// <summary>
        /// Package contents; the nested Help path checks that subfolders are copied too.
        /// </summary>
        static readonly string[] Files = { "AT-D39SIIIPC.exe", "SoundApp.exe", "torrifen.dll", "Sound.dll", @"Help/Help.pdf" };
        /// <summary>
        /// Only the installer for the current OS bitness is written, so the form must pick that one
        /// to find it.
        /// </summary>
        static string Driver => Environment.Is64BitOperatingSystem ? @"drivers/win8.1/amd64/dp_amd64.exe" : @"drivers/win8.1/x86/dp_x86.exe";
        const string Name = "AT-D39SⅢﾃﾞｰﾀ入力ｿﾌﾄ";

        /// <summary>
        /// Redirect happens before Show because the form checks the package when it is shown; msgs
        /// gets the message boxes raised during Show.
        /// </summary>
        static AT_D39SIII_UPDATE.frmUpdateMenu Start(UpdateFixture fx, out System.Collections.Generic.List<string> msgs)
        {
            var form = fx.Redirect(new AT_D39SIII_UPDATE.frmUpdateMenu(), @"\FENTEBEX\AT-D39SIII");
            msgs = Ui.Answer(() => form.Show());
            return form;
        }

        [Fact]
        public void StartWithoutPackageOrDriverShowsErrorAndCloses()
        {
            using (var fx = new UpdateFixture())
            {
                var form = Start(fx, out var msgs);
                Assert.Equal(new[] { "アップデート用アプリケーションが見つかりませんでした。" }, msgs);
                Assert.True(form.IsDisposed);
            }
            // Package files without the driver installer are still refused with a single message,
            // and the form closes itself.
            using (var fx = new UpdateFixture(Files))
            {
                var form = Start(fx, out var msgs);
                Assert.Single(msgs);
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void UpdateCopiesFilesSetsVersionAndRunsDriver()
        {
            using (var fx = new UpdateFixture(Files))
            {
                fx.Driver(Driver);
                // Only two files exist beforehand, so the update has to overwrite existing files
                // and also add new ones.
                foreach (var f in new[] { "AT-D39SIIIPC.exe", "Help/Help.pdf" }) UpdateFixture.Put(Path.Combine(fx.Install, f), "old");
                // The form finds the entry to update by this DisplayName.
                fx.Entry(Name);
                var form = Start(fx, out var msgs);
                Assert.Empty(msgs);
                msgs = Ui.Answer(() => Ui.Click(form, "btnUp"));
                Assert.Equal(new[] { "AT-D39SⅢﾃﾞｰﾀ入力ｿﾌﾄのアップデートを完了しました。" }, msgs);
                foreach (var f in Files) Assert.Equal("new", File.ReadAllText(Path.Combine(fx.Install, f)));
                // The form writes a fixed version string into DisplayVersion of the matching
                // entry.
                Assert.Equal("3.03", Registry.LocalMachine.OpenSubKey(UpdateFixture.Uninstall + "\\" + fx.Key).GetValue("DisplayVersion"));
                Assert.True(fx.DriverRan);
                // After a successful update the update button is hidden and cancel is relabelled;
                // clicking it then disposes the form.
                Assert.False(Ui.Get<Button>(form, "btnUp").Visible);
                Assert.Equal("終了", Ui.Get<Button>(form, "btnCancel").Text);
                Ui.Click(form, "btnCancel");
                Assert.True(form.IsDisposed);
            }
        }

        [Fact]
        public void UpdateErrorPaths()
        {
            using (var fx = new UpdateFixture(Files))
            {
                fx.Driver(Driver);
                // 未インストール
                var form = Start(fx, out _);
                // Without the main executable in the install folder, the update stops at the
                // not-installed message.
                Assert.Equal(new[] { "AT-D39SIIIがインストールされていません。" }, Ui.Answer(() => Ui.Click(form, "btnUp")));
                Assert.Equal("終了", Ui.Get<Button>(form, "btnCancel").Text);
                form.Dispose();

                // インストール済み、アンインストール情報なし → レジストリエラー、ドライバは実行しない
                UpdateFixture.Put(Path.Combine(fx.Install, "AT-D39SIIIPC.exe"), "old");
                form = Start(fx, out _);
                // With the executable present but no uninstall entry, the registry step fails and
                // the installer is never started, so in this form the registry is written before
                // the driver runs.
                Assert.Equal(new[] { "レジストリの更新に失敗しました。" }, Ui.Answer(() => Ui.Click(form, "btnUp")));
                Assert.False(fx.DriverRan);
                form.Dispose();

                // コピー失敗 → 例外メッセージ
                File.Delete(Path.Combine(fx.App, "Sound.dll"));
                form = Start(fx, out _);
                var msgs = Ui.Answer(() => Ui.Click(form, "btnUp"));
                Assert.StartsWith("アップデートに失敗しました。（", msgs.Single());
                form.Dispose();
            }
        }
    }

    public class Ivr2430UpdaterTests
    {
        static readonly string[] Files = { "IVR-2430IIPC.exe", "SoundApp.exe", "IVR-2430IIAuto.exe", "CWAC2430II.DLL", "Sound.dll", "torrifen.dll", "Regist.dat" };
        /// <summary>
        /// All four installers are written because this form refuses a package that lacks any of
        /// them, as the start test shows.
        /// </summary>
        static readonly string[] Drivers = { @"drivers/win8.1/x86/dp_x86.exe", @"drivers/win8.1/amd64/dp_amd64.exe", @"drivers/win10/x86/dp_x86.exe", @"drivers/win10/amd64/dp_amd64.exe" };
        const string Name = "IVR-2430II データ入力ソフト";

        static UpdateFixture Package()
        {
            var fx = new UpdateFixture(Files);
            foreach (var d in Drivers)
            {
                fx.Driver(d);
                var dir = Path.GetDirectoryName(d);
                // The amd64 folders get itflib64 files and the x86 ones get itflib. For example,
                // drivers/win10/amd64 receives itflib64.cat, .inf and .sys, each holding its own
                // extension as text.
                var x64 = d.Contains("amd64") ? "64" : "";
                foreach (var ext in new[] { "cat", "inf", "sys" }) UpdateFixture.Put(Path.Combine(fx.App, dir, "itflib" + x64 + "." + ext), ext);
            }
            return fx;
        }

        static IVR_2430II_UPDATE.frmUpdateMenu Start(UpdateFixture fx, out System.Collections.Generic.List<string> msgs)
        {
            // A null prefix means only fields built from StartupPath are redirected.
            var form = fx.Redirect(new IVR_2430II_UPDATE.frmUpdateMenu(), null);
            msgs = Ui.Answer(() => form.Show());
            return form;
        }

        [Fact]
        public void StartShowsVersionOrRefusesIncompletePackage()
        {
            using (var fx = Package())
            {
                var form = Start(fx, out var msgs);
                Assert.Empty(msgs);
                // The version label is filled on Show from the version the form installs.
                Assert.Equal("IVR-2430II データ入力ソフトをVer.1.01へアップデートします。", Ui.Get<Label>(form, "lblDescVersion").Text);
                Ui.Click(form, "btnCancel");
                Assert.True(form.IsDisposed);

                // Drivers[2] is the win10 x86 installer; deleting just that one makes Show refuse
                // the package.
                File.Delete(Path.Combine(fx.App, Drivers[2]));
                form = Start(fx, out msgs);
                Assert.Equal(new[] { "アップデート用アプリケーションが見つかりませんでした。" }, msgs);
                Assert.True(form.IsDisposed);
            }
            // With no package at all, a single message is shown as well.
            using (var fx = new UpdateFixture())
            {
                Start(fx, out var msgs);
                Assert.Single(msgs);
            }
        }

        [Fact]
        public void UpdateInstallsDriverAndFilesAndWritesVersion()
        {
            using (var fx = Package())
            {
                var entry = fx.Entry(Name);
                entry.SetValue("DisplayVersion", "1.00");
                // The install location carries a trailing backslash and points at the fixture's
                // install folder.
                entry.SetValue("InstallLocation", fx.Install + "\\");
                var regist = Path.Combine(fx.Install, "Regist.dat");
                UpdateFixture.Put(regist, "old");
                // A read-only target must still be replaced with the new content.
                File.SetAttributes(regist, FileAttributes.ReadOnly);

                var form = Start(fx, out _);
                Assert.Equal(new[] { "IVR-2430II データ入力ソフトのアップデートを完了しました。" }, Ui.Answer(() => Ui.Click(form, "btnUp")));
                foreach (var f in Files) Assert.Equal("new", File.ReadAllText(Path.Combine(fx.Install, f)));
                var x64 = Environment.Is64BitOperatingSystem ? "64" : "";
                // Driver files for the OS bitness land in the install folder's drivers directory.
                // On 64-bit that is itflib64.sys, and its content "sys" shows it came from the
                // package.
                Assert.Equal("sys", File.ReadAllText(Path.Combine(fx.Install, "drivers", "itflib" + x64 + ".sys")));
                Assert.True(fx.DriverRan);
                Assert.Equal("1.01", Registry.LocalMachine.OpenSubKey(UpdateFixture.Uninstall + "\\" + fx.Key).GetValue("DisplayVersion"));
                Assert.False(Ui.Get<Button>(form, "btnUp").Visible);

                // 同じバージョン
                form = Start(fx, out _);
                Assert.Equal(new[] { "同じバージョンがインストールされています。" }, Ui.Answer(() => Ui.Click(form, "btnUp")));
                Assert.Equal("終了", Ui.Get<Button>(form, "btnCancel").Text);
                form.Dispose();
            }
        }

        [Fact]
        public void UpdateStopsWhenTheDriverCannotBeInstalled()
        {
            using (var fx = Package())
            {
                var entry = fx.Entry(Name);
                entry.SetValue("DisplayVersion", "1.00");
                entry.SetValue("InstallLocation", fx.Install + "\\");
                // 起動できないインストーラ
                foreach (var d in Drivers)
                {
                    // Each installer is replaced with plain text that can't be started. The update
                    // then stops before copying any file or changing DisplayVersion, so here the
                    // driver step comes first.
                    File.Delete(Path.Combine(fx.App, d));
                    UpdateFixture.Put(Path.Combine(fx.App, d), "broken");
                }
                var form = Start(fx, out _);
                Assert.Equal(new[] { "ドライバの更新に失敗しました。" }, Ui.Answer(() => Ui.Click(form, "btnUp")));
                Assert.False(File.Exists(Path.Combine(fx.Install, Files[0])));
                Assert.Equal("1.00", Registry.LocalMachine.OpenSubKey(UpdateFixture.Uninstall + "\\" + fx.Key).GetValue("DisplayVersion"));
                form.Dispose();
            }
        }

        [Fact]
        public void UpdateWithoutUninstallEntryIsNotInstalled()
        {
            using (var fx = Package())
            {
                // An entry with a different DisplayName doesn't match, so the product counts as
                // not installed and no installer runs.
                fx.Entry("別の製品");
                var form = Start(fx, out _);
                Assert.Equal(new[] { "IVR-2430II データ入力ソフトがインストールされていません。" }, Ui.Answer(() => Ui.Click(form, "btnUp")));
                Assert.False(fx.DriverRan);
                form.Dispose();
            }
        }
    }
}
