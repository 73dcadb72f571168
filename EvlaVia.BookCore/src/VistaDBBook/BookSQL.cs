/*
 * Runs SQL against the book's VistaDB file through one connection held per instance, opened in
 * read-only or read-write mode according to the book. Each method taking SQL text opens the
 * connection itself when it is closed and closes it again afterwards, leaving a connection the
 * caller opened untouched. Commands made by OpenSQLCommand share that connection and run in
 * batches through ExecuteCommand, which stores each statement's failure in its result instead of
 * throwing. Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using VistaDB.Provider;
using System.Runtime.CompilerServices;
namespace EvlaVia.BookCore.VistaDBBook
{
    public class BookSQL:IDisposable
    {
        /// <summary>
        /// Wraps a failure together with the SQL text that caused it; the message and inner
        /// exception come from the original.
        /// </summary>
        public class SqlException : BookException.BaseException
        {
            public string SqlStatement = "";

            public SqlException(Exception pException, string pSqlStatement)
                : base(pException.Message, pException)
            {
                SqlStatement = pSqlStatement;
            }
        }

        #region Member

        private BookDB _BookDB;
        public BookDB BookDB
        {
            get { return _BookDB; }
            private set
            {
                if (_BookDB == value) return;
                _BookDB = value;
            }
        }
        private bool _IsReadOnly;
        public bool IsReadOnly
        {
            get { return _IsReadOnly; }
            private set
            {
                if (_IsReadOnly == value) return;
                _IsReadOnly = value;
            }
        }
        private VistaDBConnection _Connection;
        public VistaDBConnection Connection
        {
            get { return _Connection; }
            private set
            {
                if (_Connection == value) return;
                _Connection = value;
            }
        }

        /// <summary>
        /// Tests the Open bit of the State flags, so a null connection or any state without that
        /// bit counts as closed.
        /// </summary>
        public bool IsConnectionOpened
        {
            get { return Connection != null && (Connection.State & ConnectionState.Open) == ConnectionState.Open; }
        }






        #endregion

        /// <summary>
        /// Keeps outside code from making an instance without a BookDB.
        /// </summary>
        private BookSQL() { }
/// <summary>
///  The constructor.
/// </summary>
/// <param name="pBookDB">The BookDB object</param>
        protected internal BookSQL(BookDB pBookDB)
        {
            BookDB = pBookDB;
            // Read-only mode is copied once here; later changes on the BookDB do not reach
            // connections this object opens.
            this.IsReadOnly = pBookDB.IsReadOnly;
        }
/// <summary>
/// Opens a database connection.
/// </summary>
        public void OpenConnection()
        {
            string _ConnectionString = "";
            string _Path = this.BookDB.FileFullName;
            // The book's read-only flag picks the open mode; both modes are the nonexclusive ones.
            if (this.IsReadOnly)
            {
                _ConnectionString = string.Format("Data Source = {0}; Open Mode = NonexclusiveReadonly", _Path);
            }
            else
            {
                _ConnectionString = string.Format("Data Source = {0}; Open Mode = NonexclusiveReadWrite", _Path);
            }
            // Any earlier connection is closed and dropped first, so a second call replaces the
            // connection instead of keeping two.
            CloseConnection();
            Connection = new VistaDBConnection(_ConnectionString);
            // Open failures propagate unchanged; Connection then holds the unopened object, so
            // IsConnectionOpened reports false.
            Connection.Open();
        }
/// <summary>
/// Closes the database connection.
/// </summary>
        public void CloseConnection()
        {
            // Only an open connection is closed, but the reference is cleared in every case, so
            // the next call opens a new one.
            if (IsConnectionOpened)
            {
                Connection.Close();
            }
            Connection = null;
        }
/// <summary>
/// Fills in the data into a data table.
/// </summary>
/// <param name="pSqlStatement">The sql statement.</param>
/// <param name="pTable">The data table.</param>
        public void FillDataTable(string pSqlStatement, DataTable pTable)
        {
            // Opens the connection only when needed and remembers doing so; the finally block
            // closes it only then, so a connection the caller opened stays open across several
            // fills.
            bool _AutoConnection = false;
            if (!IsConnectionOpened)
            {
                OpenConnection();
                _AutoConnection = true;
            }
            try
            {
                using (VistaDBCommand _VistaDBCommand = new VistaDBCommand(pSqlStatement))
                {
                    _VistaDBCommand.Connection = Connection;
                    // The command overload performs the fill and turns errors into SqlException.
                    FillDataTable(_VistaDBCommand, pTable);
                }
            }
            finally
            {
                if (_AutoConnection)
                {
                    CloseConnection();
                }
            }
        }
        /// <summary>
        /// Fills in the data into a data table.
        /// </summary>
        /// <param name="pCommand">The sql statement.</param>
        /// <param name="pTable">The data table.</param>
        public void FillDataTable(VistaDBCommand pCommand, DataTable pTable)
        {
            try
            {
                using (VistaDBDataAdapter _VistaDBDataAdapter = new VistaDBDataAdapter(pCommand))
                {
                    _VistaDBDataAdapter.Fill(pTable);
                }
            }
            catch (Exception e)
            {
                // Any adapter error, including a bad statement, is rethrown as SqlException
                // carrying the command text.
                throw new SqlException(e, pCommand.CommandText);
            }
        }
/// <summary>
/// Execute the command.
/// </summary>
/// <param name="pSqlStatement">The sql statement.</param>
/// <returns></returns>
        public BookSQLCommandResult ExecuteCommand(string pSqlStatement)
        {
            BookSQLCommandResult _Result = null;
            bool _AutoConnection = false;
            if (!IsConnectionOpened)
            {
                OpenConnection();
                _AutoConnection = true;
            }
            using (VistaDBCommand _VistaDBCommand = new VistaDBCommand(pSqlStatement))
            {
                _VistaDBCommand.Connection = Connection;
                // Wrapped as a non-identity command, so the result's identity stays -1.
                BookSQLCommand _BookSQLCommand = new BookSQLCommand(_VistaDBCommand, false);
                _Result = ExecuteCommand(_BookSQLCommand);
                // Statement failures come back inside the result rather than as exceptions, so
                // this close still runs after a failed statement.
                if (_AutoConnection)
                {
                    CloseConnection();
                }
                return _Result;
            }
        }
/// <summary>
/// Execute the command.
/// </summary>
/// <param name="pCommand">The command object.</param>
/// <returns></returns>
        public BookSQLCommandResult ExecuteCommand(BookSQLCommand pCommand)
        {
            // The batch yields exactly one result per command, so index 0 holds this command's
            // result.
            List<BookSQLCommand> _CommandList = new List<BookSQLCommand>();
            _CommandList.Add(pCommand);
            List<BookSQLCommandResult> _Results = ExecuteCommand(_CommandList);
            return _Results[0];
        }
/// <summary>
/// Executes the command.
/// </summary>
/// <param name="pCommandList">The command list.</param>
/// <returns></returns>
        public List<BookSQLCommandResult> ExecuteCommand(List<BookSQLCommand> pCommandList)
        {
            List<BookSQLCommandResult> _Result = new List<BookSQLCommandResult>();
            // Commands run in list order on the connection each one carries, which must already be
            // open, since this method opens nothing. A failing command gets a result holding its
            // SqlException, and later commands still run, so results match the list one to one.
            pCommandList.ForEach(
                delegate(BookSQLCommand _Command)
                {
                    try
                    {
                        int _AffectedRows = _Command.Command.ExecuteNonQuery();
                        // -1 marks a command that did not ask for its identity.
                        int _Identity = -1;
                        if (_Command.IsIdentity)
                        {
                            // @@IDENTITY is read on the same connection right after the statement,
                            // giving the last identity value created there, which is this
                            // statement's when it inserted a row.
                            using (VistaDBCommand _IdentityCommand = new VistaDBCommand("select @@IDENTITY", _Command.Command.Connection))
                            {
                                _Identity = Convert.ToInt32(_IdentityCommand.ExecuteScalar());
                            }
                        }
                        BookSQLCommandResult _CommandResult = new BookSQLCommandResult(_Command, _AffectedRows, _Identity);
                        _Result.Add(_CommandResult);
                    }
                    catch (Exception e)
                    {
                        BookSQLCommandResult _CommandResult = new BookSQLCommandResult(_Command, new SqlException(e, _Command.Command.CommandText));
                        _Result.Add(_CommandResult);
                    }

                });

            return _Result;
        }
/// <summary>
/// Executes the reader and retrieves the first object.
/// </summary>
/// <param name="pSqlStatement">The sql statement.</param>
/// <returns></returns>
        public object ExecuteReader(string pSqlStatement)
        {
            bool _AutoConnection = false;
            if (!IsConnectionOpened)
            {
                OpenConnection();
                _AutoConnection = true;
            }
            try
            {
                using (VistaDBCommand _VistaDBCommand = new VistaDBCommand(pSqlStatement))
                {
                    _VistaDBCommand.Connection = Connection;
                    VistaDBDataReader _VistaDBDataReader = _VistaDBCommand.ExecuteReader();
                    object _Result = null;
                    // Only column 0 of the first row is read; with no rows the result is null, and
                    // a database NULL comes back as DBNull.Value.
                    if (_VistaDBDataReader.Read())
                    {
                        _Result = _VistaDBDataReader[0];
                    }
                    _VistaDBDataReader.Close();
                    return _Result;
                }
            }
            finally
            {
                if (_AutoConnection)
                {
                    CloseConnection();
                }
            }
        }
/// <summary>
/// Executes the reader and retrieves all of the objects.
/// </summary>
/// <param name="pSqlStatement">The sql statement.</param>
/// <returns></returns>
        public List<List<object>> ExecuteReaderItems(string pSqlStatement)
        {
            bool _AutoConnection = false;
            if (!IsConnectionOpened)
            {
                OpenConnection();
                _AutoConnection = true;
            }

            // Each row becomes a list of its column values in column order; e.g. two rows of (Id,
            // Name) give [[1, "A"], [2, "B"]].
            List<List<object>> _Result = new List<List<object>>();
            try
            {
                using (VistaDBCommand _VistaDBCommand = new VistaDBCommand(pSqlStatement))
                {
                    _VistaDBCommand.Connection = Connection;
                    VistaDBDataReader _VistaDBDataReader = _VistaDBCommand.ExecuteReader();
                    while (_VistaDBDataReader.Read())
                    {
                        List<object> _Data = new List<object>();
                        for (int i = 0; i < _VistaDBDataReader.FieldCount; i++)
                        {
                            _Data.Add(_VistaDBDataReader[i]);
                        }
                        // A row list with no columns is not added, so a statement returning no
                        // fields yields an empty list.
                        if (_Data.Count > 0)
                            _Result.Add(_Data);
                    }
                    _VistaDBDataReader.Close();
                    return _Result;
                }
            }
            finally
            {
                if (_AutoConnection)
                {
                    CloseConnection();
                }
            }
        }
        /// <summary>
        /// Opens the SQL command object.
        /// </summary>
        /// <param name="pIsIdentity">if set to <c>true</c> [is identity].</param>
        /// <returns></returns>
        public BookSQLCommand OpenSQLCommand(bool pIsIdentity)
        {
            // The connection opened here is left open for the returned command; CloseConnection or
            // Dispose closes it.
            if (!IsConnectionOpened)
            {
                OpenConnection();
            }
            VistaDBCommand _VistaDBCommand = new VistaDBCommand();
            _VistaDBCommand.Connection = Connection;
            // The identity flag tells ExecuteCommand to read @@IDENTITY after the statement runs.
            return new VistaDBBook.BookSQLCommand(_VistaDBCommand, pIsIdentity);
        }

        /// <summary>
        /// Releases the connection when the object is disposed.
        /// </summary>
        public void Dispose()
        {
            // Calling this again does nothing more, since a null or closed connection is only
            // cleared.
            CloseConnection();
        }
    }
}
