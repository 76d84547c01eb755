/*
 * Gives each test its own data tree under a new temp folder, so tests never touch the shipped
 * files. The constructor must run before any code that reads ProgramBase or CDefines paths,
 * because it overwrites those static settings. For the same reason, two fixtures alive at once
 * leave the settings of whichever was built last. Dispose clears SQLite connection pools before
 * deleting Root, so pooled handles do not keep the files open, and swallows an IOException if the
 * delete still fails.
 */
using System;
using System.Data.SQLite;
using System.IO;
using TS_500PC.Base;
using CDefines = TS_500PC.SoundLogic.CDefines;

namespace Tests
{
    /// <summary>
    /// A fresh copy of the shipped at-d39s.db, a sound folder with Work.dat and a Reg folder with Regist.dat,
    /// all under a temp directory; ProgramBase and CDefines point at them.
    /// </summary>
    public sealed class DataFixture : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "ts" + Guid.NewGuid().ToString("N"));
        public string SoundDir => Path.Combine(Root, "sound");
        public string Db => ProgramBase._DataBaseFilePath;

        public static string RepoFile(string rel)
        {
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return Path.Combine(dir, rel);
        }

        public DataFixture(bool msgEdit = true)
        {
            Directory.CreateDirectory(SoundDir);
            ProgramBase._AppDataPath = Path.Combine(Root, "app");
            ProgramBase._DataBaseFilePath = Path.Combine(Root, "app", "at-d39s.db");
            ProgramBase._RegPath = Path.Combine(Root, "app", "Reg");
            ProgramBase._LogFilePath = Path.Combine(Root, "app", "Log", "SoundApp.log");
            Directory.CreateDirectory(ProgramBase._RegPath);
            // File.Copy does not overwrite, which is fine here because Root is new for every
            // fixture through its Guid name.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "at-d39s.db"), Db);
            MakeJet(Path.Combine(SoundDir, "Work.dat"));
            MakeJet(Path.Combine(ProgramBase._RegPath, "Regist.dat"));
            CDefines.TempVoiceFile = Path.Combine(Root, "app", "Temp", "TempVoice.raw");
            Directory.CreateDirectory(Path.GetDirectoryName(CDefines.TempVoiceFile));
            SoundApp.CDefines.DictionaryFile = Path.Combine(Root, "app", "UserDic.csv");
            SoundApp.CDefines.SentenceFile = Path.Combine(Root, "app", "VoiceCreateSentence.xml");
            CDefines.MsgEdit = msgEdit;
            // The sound directory is given a trailing backslash, in the same form the example
            // program uses.
            CDefines.SoundDirectory = SoundDir + "\\";
        }

        public static void MakeJet(string path)
        {
            // Opening a SQLite connection on a missing path creates the file, so running the
            // script builds Work.dat or Regist.dat from scratch.
            Sql(path, File.ReadAllText(RepoFile("stubs/tblMessage.sql")));
        }

        public static object Sql(string dbPath, string sql)
        {
            using (var cn = new SQLiteConnection("Data Source=" + dbPath))
            {
                cn.Open();
                using (var cmd = cn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // ExecuteScalar returns the first column of the first row, or null when there
                    // is none. A SUM query comes back as a long, which is why tests compare it
                    // with 0L.
                    return cmd.ExecuteScalar();
                }
            }
        }

        public string SoundFile(string name) => Path.Combine(SoundDir, name);

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
