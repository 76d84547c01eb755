// スタンドイン: Jet OLE DB (System.Data.OleDb) の代わり。Mono の OleDb は動かないため、
// CDbTable_Message が呼ぶメンバーだけを持ち、接続文字列の Data Source が指すファイルを SQLite として開く。
// Work.dat / Regist.dat は stubs/tblMessage.sql から作る(README 参照)。
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SQLiteConnection Inner;
        private readonly string _Path;

        public OleDbConnection(string connectionString)
        {
            // Only the Data Source key is read, and Provider and all other keys are ignored. A
            // string without Data Source throws InvalidOperationException here, whereas
            // OleDbConnection accepts it at construction.
            string source = connectionString.Split(';')
                .Select(x => x.Split(new[] { '=' }, 2))
                .First(x => x[0].Trim().Equals("Data Source", StringComparison.OrdinalIgnoreCase))[1].Trim();
            _Path = source.Replace('\\', Path.DirectorySeparatorChar);
            Inner = new SQLiteConnection(string.Format("Data Source={0}", _Path));
        }

        public void Open()
        {
            if (!File.Exists(_Path))
            {
                // A missing file raises FileNotFoundException here, where Jet through OleDb
                // reports an OleDbException.
                throw new FileNotFoundException("ファイルが見つかりません。", _Path);
            }
            Inner.Open();
        }

        public void Close()
        {
            Inner.Close();
        }

        public OleDbCommand CreateCommand()
        {
            return new OleDbCommand(Inner.CreateCommand());
        }

        public void Dispose()
        {
            Inner.Dispose();
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly SQLiteCommand _Inner;

        internal OleDbCommand(SQLiteCommand inner)
        {
            _Inner = inner;
            Parameters = new OleDbParameterCollection(inner);
        }

        public string CommandText
        {
            get { return _Inner.CommandText; }
            set { _Inner.CommandText = value; }
        }

        public OleDbParameterCollection Parameters { get; private set; }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(_Inner.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return _Inner.ExecuteNonQuery();
        }

        public void Dispose()
        {
            _Inner.Dispose();
        }
    }

    /// <summary>? の位置パラメータを追加順に割り当てる</summary>
    public sealed class OleDbParameterCollection
    {
        private readonly SQLiteCommand _Command;

        internal OleDbParameterCollection(SQLiteCommand command)
        {
            _Command = command;
        }

        public void AddWithValue(string parameterName, object value)
        {
            // The parameter name is dropped and nothing is returned, while the real AddWithValue
            // returns the OleDbParameter it adds.
            _Command.Parameters.Add(new SQLiteParameter { Value = value });
        }
    }

    public sealed class OleDbDataReader : IDisposable
    {
        private readonly SQLiteDataReader _Inner;

        internal OleDbDataReader(SQLiteDataReader inner)
        {
            _Inner = inner;
        }

        public object this[string name]
        {
            get { return _Inner[name]; }
        }

        public bool Read()
        {
            return _Inner.Read();
        }

        public void Dispose()
        {
            _Inner.Dispose();
        }
    }
}
