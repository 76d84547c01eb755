/*
 * Wraps one SQLite connection and at most one open transaction for a database file. Callers Open,
 * optionally StartTransaction, run ExecNonQuery or ExecFill, then Commit or Rollback, and finally
 * Close. No method here throws: each catches the exception, stores its message in ErrorMessage and
 * returns false. ExecNonQuery commands join the transaction held in the shared _Transaction field,
 * so one instance must be used from start to end.
 */
using System;
using System.Data;
using System.Data.SQLite;
using TS_500PC.Base;

namespace TS_500PC.Database
{
    /// <summary>
    /// SQLite データベースへの接続
    /// </summary>
    public class CSqLite
    {
        /// <summary>
        /// SQL のパラメータ。Value[i] は :p01, :p02 ... に順に割り当てる
        /// </summary>
        public struct stParameter
        {
            /// <summary>
            /// Parallel arrays sharing one index; the length of Value decides how many parameters
            /// are created, so Type, Size and Direction must be at least that long.
            /// </summary>
            public DbType[] Type;
            public int[] Size;
            public ParameterDirection[] Direction;
            public object[] Value;
        }

        private readonly string _DbFilePath;
        private SQLiteConnection _Conn;
        /// <summary>
        /// Set only between StartTransaction and Commit, Rollback or Close; null means commands run
        /// without an explicit transaction.
        /// </summary>
        private SQLiteTransaction _Transaction;

        public string ErrorMessage { get; private set; }

        public SQLiteConnection Conn
        {
            get { return _Conn; }
        }

        /// <summary>
        /// 既定のデータベース(ProgramBase._DataBaseFilePath)。ここでは開かない
        /// </summary>
        public CSqLite()
            : this(ProgramBase._DataBaseFilePath)
        {
        }

        public CSqLite(string dbFilePath)
        {
            _DbFilePath = dbFilePath;
            ErrorMessage = string.Empty;
        }

        public bool Open()
        {
            try
            {
                // Backslashes become the platform separator, so a Windows-style stored path also
                // resolves where the separator is '/'.
                string path = _DbFilePath.Replace('\\', System.IO.Path.DirectorySeparatorChar);
                // Checked first because opening a missing Data Source would create a new empty
                // database instead of failing.
                if (!System.IO.File.Exists(path))
                {
                    throw new System.IO.FileNotFoundException("データベースファイルがありません。", path);
                }
                _Conn = new SQLiteConnection(string.Format("Data Source={0}", path));
                _Conn.Open();
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        public bool Close(bool dispose)
        {
            try
            {
                // An unfinished transaction is disposed before closing, so it is not committed.
                if (_Transaction != null)
                {
                    _Transaction.Dispose();
                    _Transaction = null;
                }
                if (_Conn != null)
                {
                    _Conn.Close();
                    // With dispose false, the closed connection object stays in Conn; the next
                    // Open replaces it with a new one anyway.
                    if (dispose)
                    {
                        _Conn.Dispose();
                        _Conn = null;
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        public bool StartTransaction()
        {
            try
            {
                // Fails and returns false when Open has not succeeded, because _Conn is still
                // null.
                _Transaction = _Conn.BeginTransaction();
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        public bool Commit()
        {
            return EndTransaction(true);
        }

        public bool Rollback()
        {
            return EndTransaction(false);
        }

        /// <summary>
        /// Shared end of a transaction: commit or roll back, then dispose and clear _Transaction so
        /// later commands and Close don't touch it; with no open transaction the null field makes
        /// it return false.
        /// </summary>
        private bool EndTransaction(bool commit)
        {
            try
            {
                if (commit) _Transaction.Commit(); else _Transaction.Rollback();
                _Transaction.Dispose();
                _Transaction = null;
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 更新系 SQL の実行
        /// </summary>
        public bool ExecNonQuery(string sql, stParameter param)
        {
            try
            {
                using (SQLiteCommand cmd = _Conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    // Ties the command to the open transaction so Rollback undoes it; with null
                    // the statement stands on its own.
                    cmd.Transaction = _Transaction;
                    for (int i = 0; param.Value != null && i < param.Value.Length; i++)
                    {
                        SQLiteParameter p = cmd.CreateParameter();
                        // Names are 1-based and two digits wide: index 0 gives ":p01" and index 9
                        // gives ":p10", matching the placeholders in the SQL text.
                        p.ParameterName = string.Format(":p{0:00}", i + 1);
                        p.DbType = param.Type[i];
                        p.Size = param.Size[i];
                        p.Direction = param.Direction[i];
                        // A C# null is sent as DBNull, so it is stored as SQL NULL.
                        p.Value = param.Value[i] ?? DBNull.Value;
                        cmd.Parameters.Add(p);
                    }
                    // The affected-row count is discarded; success only means no exception was
                    // raised.
                    cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 検索結果を DataTable に読み込む
        /// </summary>
        public bool ExecFill(string sql, ref DataTable table)
        {
            try
            {
                // Runs sql as given, with no parameters and outside _Transaction.
                using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(sql, _Conn))
                {
                    // A null table is replaced by a new one returned through ref; an existing
                    // table has the rows added to what it already holds.
                    if (table == null) table = new DataTable();
                    adapter.Fill(table);
                }
                return true;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                return false;
            }
        }
    }
}
