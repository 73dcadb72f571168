/*
 * Opens and makes the books the tests use. Every open first passes Key to BookDB.UpdateInfo. New
 * runs NewBook.sql from the test output folder on a fresh temp file and then, unless told not to,
 * runs the lookup, reset-pattern and schedule updates. Query reads one statement into a new
 * DataTable.
 */
using System;
using System.Data;
using System.IO;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.VistaDBBook;
using EvlaVia.BookCore.VistaDBBook.Update;

namespace EvlaVia.Tests
{
    /// <summary>
    /// Hands BookDB the key that it compares with, and makes new books as the README says.
    /// </summary>
    static class Books
    {
        internal const string Key = "REPLACE-WITH-DECORATION-KEY";

        internal static string NewPath()
        {
            // A new GUID gives each call its own file in the temp folder, and nothing here deletes
            // it.
            return Path.Combine(Path.GetTempPath(), "evlavia-" + Guid.NewGuid().ToString("N") + ".vdb");
        }

        internal static BookDB Open(string pPath, bool pReadOnly = false)
        {
            BookDB.UpdateInfo(Key);
            return new BookDB(pPath, "", pReadOnly);
        }

        internal static BookDB New(string pPath = null, bool pUpdate = true)
        {
            BookDB _DB = Open(pPath ?? NewPath());
            BookSQLCommandResult _Result = _DB.GetBookSql(false).ExecuteCommand(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NewBook.sql")));
            // A failing script throws its own exception, so the test stops there and does not go
            // on with a partly made book.
            if (_Result.Exception != null) throw _Result.Exception;
            if (!pUpdate) return _DB;
            Book _Book = new Book();
            _Book.FileFullName = _DB.FileFullName;
            // The Book passed here carries only the file name.
            UpdateSchema.UpdateLookup(_DB, _Book);
            UpdateSchema.UpdateResetPattern(_DB, _Book);
            UpdateSchema.UpdateSchedule(_DB);
            return _DB;
        }

        internal static DataTable Query(BookDB pDB, string pSql)
        {
            DataTable _Table = new DataTable();
            pDB.GetBookSql(false).FillDataTable(pSql, _Table);
            return _Table;
        }
    }
}
