// VistaDB stand-in (stubs/VistaDB): own code written from the core's calls, not the maker's
// library. The direct data access: a database is a SQLite connection held open on the book
// file; the password is taken and not checked, as SQLite here has no encryption.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using VistaDB.Provider;

namespace VistaDB.DDA
{
    public interface IVistaDBHookInfo
    {
        string TableName { get; }
        int Progress { get; }
    }

    public delegate void GaugeHookInfo(IVistaDBHookInfo pHookInfo);

    public interface IVistaDBDDA : IDisposable
    {
        IVistaDBDatabase OpenDatabase(string pFileName, VistaDBDatabaseOpenMode pMode, string pPassword);
        void PackDatabase(string pFileName, string pPassword, bool pBackup, GaugeHookInfo pHook);
    }

    public interface IVistaDBDatabase
    {
        string Description { get; set; }
        List<string> EnumTables();
        IVistaDBTableSchema TableSchema(string pName);
        IVistaDBTable OpenTable(string pName, bool pExclusive, bool pReadOnly);
        IVistaDBTable CreateTable(IVistaDBTableSchema pSchema, bool pExclusive, bool pReadOnly);
        void AlterTable(string pName, IVistaDBTableSchema pSchema);
        void DropTable(string pName);
        IVistaDBTableSchema NewTable(string pName);
        void Close();
    }

    public interface IVistaDBTable : IDisposable
    {
        bool EndOfTable { get; }
        void ResetFilter();
        void SetFilter(string pExpression, bool pOptimize);
        void First();
        void Insert();
        void PutString(string pColumn, string pValue);
        void PutInt32(string pColumn, int pValue);
        void PutInt64(string pColumn, long pValue);
        void PutDecimal(string pColumn, decimal pValue);
        void PutBoolean(string pColumn, bool pValue);
        void PutDateTime(string pColumn, DateTime pValue);
        void PutBinary(string pColumn, byte[] pValue);
        void Post();
    }

    public static class VistaDBEngine
    {
        public static readonly VistaDBConnections Connections = new VistaDBConnections();
    }

    public class VistaDBConnections
    {
        public IVistaDBDDA OpenDDA()
        {
            return new VistaDBDDA();
        }
    }

    class VistaDBHookInfo : IVistaDBHookInfo
    {
        public string TableName { get; set; }
        public int Progress { get; set; }
    }

    class VistaDBDDA : IVistaDBDDA
    {
        public IVistaDBDatabase OpenDatabase(string pFileName, VistaDBDatabaseOpenMode pMode, string pPassword)
        {
            VistaDBConnection _Connection = new VistaDBConnection(string.Format("Data Source = {0}; Open Mode = {1}", pFileName, pMode));
            _Connection.Open();
            return new VistaDBDatabase(_Connection);
        }

        /// <summary>
        /// Compacts the file in place, with a copy of it as it was in FILE.bak when asked.
        /// </summary>
        public void PackDatabase(string pFileName, string pPassword, bool pBackup, GaugeHookInfo pHook)
        {
            if (!File.Exists(pFileName)) throw new FileNotFoundException("The book file does not exist.", pFileName);
            using (VistaDBConnection _Connection = new VistaDBConnection(string.Format("Data Source = {0}; Open Mode = NonexclusiveReadWrite", pFileName)))
            {
                _Connection.Open();
                List<string> _Names = _Connection.TableNames();
                if (pBackup) File.Copy(pFileName, pFileName + ".bak", true);
                foreach (string _Name in _Names)
                {
                    if (pHook != null) pHook(new VistaDBHookInfo { TableName = _Name, Progress = 0 });
                    _Connection.Query("REINDEX [" + _Name + "]");
                    if (pHook != null) pHook(new VistaDBHookInfo { TableName = _Name, Progress = 100 });
                }
                _Connection.Query("VACUUM");
            }
        }

        public void Dispose()
        {
        }
    }

    class VistaDBDatabase : IVistaDBDatabase
    {
        VistaDBConnection _Connection;

        internal VistaDBDatabase(VistaDBConnection pConnection)
        {
            _Connection = pConnection;
        }

        public string Description
        {
            get
            {
                DataTable _Table = _Connection.Query("SELECT data FROM __vdb_schema WHERE name = ''");
                return _Table.Rows.Count == 0 ? null : _Table.Rows[0][0] as string;
            }
            set { _Connection.Query("INSERT OR REPLACE INTO __vdb_schema (name, data) VALUES ('', @p0)", value); }
        }

        public List<string> EnumTables()
        {
            return _Connection.TableNames();
        }

        public IVistaDBTableSchema TableSchema(string pName)
        {
            return VistaDBTableSchema.Load(_Connection, pName);
        }

        /// <summary>
        /// This stub ignores pExclusive and pReadOnly and opens every table on the one shared
        /// connection, whereas VistaDB opens the table in the exclusive and read-only modes asked
        /// for.
        /// </summary>
        public IVistaDBTable OpenTable(string pName, bool pExclusive, bool pReadOnly)
        {
            return new VistaDBTable(_Connection, pName);
        }

        public IVistaDBTable CreateTable(IVistaDBTableSchema pSchema, bool pExclusive, bool pReadOnly)
        {
            VistaDBTableSchema.Write(_Connection, (VistaDBTableSchema)pSchema, null);
            return OpenTable(pSchema.Name, pExclusive, pReadOnly);
        }

        public void AlterTable(string pName, IVistaDBTableSchema pSchema)
        {
            VistaDBTableSchema.Write(_Connection, (VistaDBTableSchema)pSchema, pName);
        }

        public void DropTable(string pName)
        {
            VistaDBTableSchema.Drop(_Connection, pName);
        }

        public IVistaDBTableSchema NewTable(string pName)
        {
            return new VistaDBTableSchema { Name = pName, Description = "" };
        }

        public void Close()
        {
            _Connection.Close();
        }
    }

    /// <summary>
    /// A cursor on one table: First goes to the first row that the filter matches, Insert
    /// starts a new row, the Put calls set values and Post writes them.
    /// </summary>
    class VistaDBTable : IVistaDBTable
    {
        VistaDBConnection _Connection;
        string _Name;
        string _Filter;
        long _RowId = -1;
        bool _Inserting;
        Dictionary<string, object> _Values = new Dictionary<string, object>();

        internal VistaDBTable(VistaDBConnection pConnection, string pName)
        {
            _Connection = pConnection;
            _Name = pName;
        }

        public bool EndOfTable
        {
            get { return _RowId < 0; }
        }

        public void ResetFilter()
        {
            _Filter = null;
        }

        /// <summary>
        /// This stub ignores pOptimize, unlike VistaDB, where it asks for an optimized filter.
        /// </summary>
        public void SetFilter(string pExpression, bool pOptimize)
        {
            _Filter = pExpression;
        }

        public void First()
        {
            DataTable _Table = _Connection.Query("SELECT rowid FROM [" + _Name + "]" + (string.IsNullOrEmpty(_Filter) ? "" : " WHERE " + _Filter) + " ORDER BY rowid LIMIT 1");
            _RowId = _Table.Rows.Count == 0 ? -1 : (long)_Table.Rows[0][0];
            _Inserting = false;
            _Values.Clear();
        }

        public void Insert()
        {
            _Inserting = true;
            _Values.Clear();
        }

        public void PutString(string pColumn, string pValue) { _Values[pColumn] = pValue; }
        public void PutInt32(string pColumn, int pValue) { _Values[pColumn] = pValue; }
        public void PutInt64(string pColumn, long pValue) { _Values[pColumn] = pValue; }
        public void PutDecimal(string pColumn, decimal pValue) { _Values[pColumn] = pValue; }
        public void PutBoolean(string pColumn, bool pValue) { _Values[pColumn] = pValue; }
        public void PutDateTime(string pColumn, DateTime pValue) { _Values[pColumn] = pValue; }
        public void PutBinary(string pColumn, byte[] pValue) { _Values[pColumn] = pValue; }

        public void Post()
        {
            List<string> _Columns = _Values.Keys.ToList();
            VistaDBCommand _Command = new VistaDBCommand("", _Connection);
            for (int i = 0; i < _Columns.Count; i++) _Command.Parameters.Add("@v" + i, _Values[_Columns[i]]);
            if (_Inserting)
            {
                _Command.CommandText = "INSERT INTO [" + _Name + "] (" + string.Join(", ", _Columns.Select(c => "[" + c + "]")) + ") VALUES ("
                    + string.Join(", ", _Columns.Select((c, i) => "@v" + i)) + ")";
                _Command.ExecuteNonQuery();
                _RowId = (long)_Connection.Query("SELECT last_insert_rowid()").Rows[0][0];
                _Inserting = false;
            }
            else
            {
                _Command.CommandText = "UPDATE [" + _Name + "] SET " + string.Join(", ", _Columns.Select((c, i) => "[" + c + "] = @v" + i)) + " WHERE rowid = " + _RowId;
                _Command.ExecuteNonQuery();
            }
            _Values.Clear();
        }

        public void Dispose()
        {
        }
    }
}
