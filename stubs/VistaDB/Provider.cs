// VistaDB stand-in (stubs/VistaDB): own code written from the core's calls, not the maker's
// library. A connection is a SQLite connection to the book file; the password is taken and not
// checked, as SQLite here has no encryption.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;
using VistaDB.DDA;

namespace VistaDB.Provider
{
    public class VistaDBConnection : IDisposable
    {
        string _Path = "";
        bool _ReadOnly;
        SqliteConnection _Sqlite;

        /// <summary>
        /// The identity value of the last row inserted on this connection.
        /// </summary>
        internal long LastIdentity;

        static VistaDBConnection()
        {
            SqliteFunction.RegisterFunction(typeof(Sql.DatePart));
            SqliteFunction.RegisterFunction(typeof(Sql.DateName));
            SqliteFunction.RegisterFunction(typeof(Sql.DateCollation));
        }

        /// <summary>
        /// "Data Source = PATH; Open Mode = NonexclusiveReadWrite" or "... = NonexclusiveReadonly".
        /// </summary>
        public VistaDBConnection(string pConnectionString)
        {
            foreach (string _Part in pConnectionString.Split(';'))
            {
                string[] _Pair = _Part.Split(new char[] { '=' }, 2);
                if (_Pair.Length < 2) continue;
                if (string.Compare(_Pair[0].Trim(), "Data Source", true) == 0) _Path = _Pair[1].Trim();
                if (string.Compare(_Pair[0].Trim(), "Open Mode", true) == 0)
                    _ReadOnly = _Pair[1].IndexOf("ReadOnly", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        public ConnectionState State
        {
            get { return _Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        /// <summary>
        /// A missing file opened read-write becomes an empty book; read-only it fails.
        /// </summary>
        public void Open()
        {
            SqliteConnection _Connection = new SqliteConnection("Data Source=" + _Path + ";Version=3" + (_ReadOnly ? ";Read Only=True;FailIfMissing=True" : ""));
            _Connection.Open();
            try
            {
                if (!_ReadOnly)
                    Run("CREATE TABLE IF NOT EXISTS __vdb_schema (name TEXT PRIMARY KEY, data); CREATE TABLE IF NOT EXISTS __vdb_identity (tbl TEXT, col TEXT, next INTEGER, step INTEGER)", _Connection);
            }
            catch (Exception)
            {
                _Connection.Dispose();
                throw;
            }
            _Sqlite = _Connection;
        }

        public void Close()
        {
            if (_Sqlite != null) _Sqlite.Dispose();
            _Sqlite = null;
        }

        public void Dispose()
        {
            Close();
        }

        static void Run(string pSql, SqliteConnection pConnection)
        {
            using (SqliteCommand _Command = new SqliteCommand(pSql, pConnection)) _Command.ExecuteNonQuery();
        }

        /// <summary>
        /// Runs the stand-in's own SQL as it is; pArguments are @p0, @p1, and so on.
        /// </summary>
        internal DataTable Query(string pSql, params object[] pArguments)
        {
            using (SqliteCommand _Command = new SqliteCommand(pSql, _Sqlite))
            {
                for (int i = 0; i < pArguments.Length; i++) _Command.Parameters.AddWithValue("@p" + i, Sql.ToSqlite(pArguments[i]));
                using (SqliteDataReader _Reader = _Command.ExecuteReader()) return Sql.ReadAll(_Reader);
            }
        }

        internal List<string> TableNames()
        {
            List<string> _Names = new List<string>();
            foreach (DataRow _Row in Query(@"SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE '\_\_vdb%' ESCAPE '\' AND name NOT LIKE 'sqlite%' ORDER BY name").Rows)
                _Names.Add((string)_Row[0]);
            return _Names;
        }

        /// <summary>
        /// Runs each statement of the text; the table of the last query comes back.
        /// </summary>
        internal DataTable Execute(string pSql, List<VistaDBParameter> pParameters, out int pAffected)
        {
            pAffected = 0;
            DataTable _Result = new DataTable();
            foreach (string _Statement in Sql.Split(pSql, ';'))
            {
                string _Sql = Sql.Translate(_Statement);
                if (Regex.IsMatch(_Sql, @"^\s*select\s+@@identity\s*$", Sql.Options))
                {
                    _Result = Query("SELECT @p0 AS [@@IDENTITY]", LastIdentity);
                    continue;
                }
                if (VistaDBTableSchema.RunDefinition(this, _Sql)) continue;
                using (SqliteCommand _Command = new SqliteCommand(_Sql, _Sqlite))
                {
                    foreach (VistaDBParameter _Parameter in pParameters)
                    {
                        if (Regex.IsMatch(_Sql, Regex.Escape(_Parameter.ParameterName) + @"\b"))
                            _Command.Parameters.AddWithValue(_Parameter.ParameterName, Sql.ToSqlite(_Parameter.Value));
                    }
                    if (Regex.IsMatch(_Sql, @"^\s*select\b", Sql.Options))
                    {
                        using (SqliteDataReader _Reader = _Command.ExecuteReader()) _Result = Sql.ReadAll(_Reader);
                        continue;
                    }
                    pAffected += _Command.ExecuteNonQuery();
                }
                Match _Insert = Regex.Match(_Sql, @"^\s*insert\s+into\s+\[?(\w+)\]?", Sql.Options);
                if (_Insert.Success) KeepIdentity(_Insert.Groups[1].Value);
            }
            return _Result;
        }

        /// <summary>
        /// The identity is the table's identity column, or else its primary key column, of the
        /// last row inserted.
        /// </summary>
        void KeepIdentity(string pTable)
        {
            VistaDBTableSchema _Schema = VistaDBTableSchema.Load(this, pTable);
            // Where the table has no identity column, this stub falls back to the column of a
            // single-column unique index, so SELECT @@IDENTITY can report a plain key value,
            // whereas VistaDB's @@IDENTITY reports only values made by identity columns.
            string _Column = _Schema == null ? null : _Schema.IdentityColumn();
            if (_Column == null) return;
            DataTable _Table = Query("SELECT [" + _Column + "] FROM [" + pTable + "] WHERE rowid = last_insert_rowid()");
            if (_Table.Rows.Count > 0 && !(_Table.Rows[0][0] is DBNull)) LastIdentity = Convert.ToInt64(_Table.Rows[0][0]);
        }
    }

    public class VistaDBParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    public class VistaDBParameterCollection : List<VistaDBParameter>
    {
        public VistaDBParameter Add(string pName, object pValue)
        {
            VistaDBParameter _Parameter = new VistaDBParameter { ParameterName = pName, Value = pValue };
            Add(_Parameter);
            return _Parameter;
        }

        public VistaDBParameter this[string pName]
        {
            get { return Find(p => string.Compare(p.ParameterName, pName, true) == 0); }
        }
    }

    public class VistaDBCommand : IDisposable
    {
        public VistaDBCommand() : this("", null) { }

        public VistaDBCommand(string pCommandText) : this(pCommandText, null) { }

        public VistaDBCommand(string pCommandText, VistaDBConnection pConnection)
        {
            CommandText = pCommandText;
            Connection = pConnection;
            Parameters = new VistaDBParameterCollection();
        }

        public string CommandText { get; set; }
        public VistaDBConnection Connection { get; set; }
        public VistaDBParameterCollection Parameters { get; private set; }

        internal DataTable Query()
        {
            int _Affected;
            return Connection.Execute(CommandText, Parameters, out _Affected);
        }

        public int ExecuteNonQuery()
        {
            int _Affected;
            Connection.Execute(CommandText, Parameters, out _Affected);
            return _Affected;
        }

        public object ExecuteScalar()
        {
            DataTable _Table = Query();
            return _Table.Rows.Count > 0 && _Table.Columns.Count > 0 ? _Table.Rows[0][0] : null;
        }

        public VistaDBDataReader ExecuteReader()
        {
            return new VistaDBDataReader(Query());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Reads the rows that the query returned, all held in memory.
    /// </summary>
    public class VistaDBDataReader
    {
        DataTable _Table;
        int _Row = -1;

        internal VistaDBDataReader(DataTable pTable)
        {
            _Table = pTable;
        }

        public int FieldCount
        {
            get { return _Table.Columns.Count; }
        }

        public object this[int pIndex]
        {
            get { return _Table.Rows[_Row][pIndex]; }
        }

        public bool Read()
        {
            return ++_Row < _Table.Rows.Count;
        }

        /// <summary>
        /// Drops the rows; the reader reads no more.
        /// </summary>
        public void Close()
        {
            _Table = new DataTable();
        }
    }

    public class VistaDBDataAdapter : IDisposable
    {
        VistaDBCommand _Command;

        public VistaDBDataAdapter(VistaDBCommand pCommand)
        {
            _Command = pCommand;
        }

        /// <summary>
        /// Adds the rows to the table, and the columns that it lacks.
        /// </summary>
        public int Fill(DataTable pTable)
        {
            DataTable _Result = _Command.Query();
            foreach (DataColumn _Column in _Result.Columns)
            {
                if (!pTable.Columns.Contains(_Column.ColumnName)) pTable.Columns.Add(_Column.ColumnName, _Column.DataType);
            }
            foreach (DataRow _Row in _Result.Rows)
            {
                DataRow _New = pTable.NewRow();
                foreach (DataColumn _Column in _Result.Columns) _New[_Column.ColumnName] = _Row[_Column];
                pTable.Rows.Add(_New);
                _New.AcceptChanges();
            }
            return _Result.Rows.Count;
        }

        public void Dispose()
        {
        }
    }
}
