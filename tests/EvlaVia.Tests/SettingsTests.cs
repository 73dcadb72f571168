/*
 * Checks settings storage, passwords, the BookSQL wrapper, version detection, type mapping and the
 * lookup schema update against databases from Books.New. Settings are saved with BookSettings and
 * checked either by reading the whole book with BookSchema.ReadBook or by loading into a fresh
 * Table. Custom settings are stored under a text key as lists of pairs, each holding a string
 * value and an optional byte array.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.VistaDBBook;
using EvlaVia.BookCore.VistaDBBook.Update;
using VistaDB;
using Xunit;

namespace EvlaVia.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void BookTableAndFieldSettingsAreSavedAndLoaded()
        {
            using (BookDB _DB = Books.New())
            {
                Book _Book = StructureTests.TwoTables(_DB);
                _Book.Description = "Shop";
                _Book.BinarySettings["logo"] = new byte[] { 1, 2 };
                _Book.Tables[1].StringSettings["width"] = "5";
                _Book.Tables[1].Fields["Age"].BinarySettings["chart"] = new byte[] { 3 };
                _Book.Tables[1].Fields["Age"].StringSettings["width"] = "9";
                // The second save, with true, stores the Description written through
                // StringSettings["Description"]. It does not store the table width changed to 6,
                // which reads back as 5.
                BookSettings.SaveBookSettings(_Book, _DB, false);
                _Book.Tables[1].StringSettings["width"] = "6";
                _Book.StringSettings["Description"] = "Shop two";
                BookSettings.SaveBookSettings(_Book, _DB, true);

                Book _Read = BookSchema.ReadBook(_DB);
                Assert.Equal("Shop two", _Read.Description);
                Assert.Equal(new byte[] { 1, 2 }, _Read.BinarySettings["logo"]);
                Assert.Equal("5", _Read.Tables[1].StringSettings["width"]);
                Assert.Equal(new byte[] { 3 }, _Read.Tables[1].Fields["Age"].BinarySettings["chart"]);

                using (BookSQL _Sql = _DB.GetBookSql(true))
                {
                    // SaveTableSettings writes one table through an open BookSQL, so width 6 now
                    // persists. LoadTableSettings matches the table by Index and its fields by
                    // name, which is why Age is added before loading.
                    BookSettings.SaveTableSettings(_Book.Tables[1], _Sql);
                    Table _Table = new Table(_Read) { Index = 1 };
                    _Table.Fields["Age"] = new Field(_Table) { Name = "Age" };
                    BookSettings.LoadTableSettings(_Table, _Sql);
                    Assert.Equal("6", _Table.StringSettings["width"]);
                    Assert.Equal(new byte[] { 3 }, _Table.Fields["Age"].BinarySettings["chart"]);
                }
            }
        }

        [Fact]
        public void CustomSettingsAreFoundByKeyAndPatternAndRemoved()
        {
            using (BookDB _DB = Books.New())
            {
                // Each SaveCustomSettings call stores its pairs under one key, and a pair's byte
                // array may be null.
                BookSettings.SaveCustomSettings(_DB, "$_layout_1_a", new List<BookSettings.SettingKeyPair> {
                    new BookSettings.SettingKeyPair("first", new byte[] { 9 }), new BookSettings.SettingKeyPair("second", null) });
                BookSettings.SaveCustomSettings(_DB, "$_layout_2_a", new List<BookSettings.SettingKeyPair> { new BookSettings.SettingKeyPair("third", null) });
                BookSettings.SaveCustomSettings(_DB, "other", new List<BookSettings.SettingKeyPair> { new BookSettings.SettingKeyPair("fourth", null) });

                List<BookSettings.SettingKeyPair> _Pairs = BookSettings.LoadCustomSettings(_DB, "$_layout_1_a");
                Assert.Equal(new[] { "first", "second" }, _Pairs.Select(p => p.StringValue).OrderBy(v => v).ToArray());
                Assert.Equal(new byte[] { 9 }, _Pairs.Single(p => p.StringValue == "first").BinaryValue);
                Assert.Null(_Pairs.Single(p => p.StringValue == "second").BinaryValue);
                // In the pattern, % stands for any remaining characters. The result groups pairs
                // by key, so other is not matched and the two layout keys are.
                Dictionary<string, List<BookSettings.SettingKeyPair>> _ByKey = BookSettings.LoadCustomPatternSettings(_DB, "$_layout%");
                Assert.Equal(new[] { "$_layout_1_a", "$_layout_2_a" }, _ByKey.Keys.OrderBy(k => k).ToArray());

                // Removal works by string value within a key, by key, or by pattern, and the
                // unrelated key other survives all three.
                BookSettings.RemoveCustomSettingsByStringValue(_DB, "$_layout_1_a", "first");
                Assert.Equal("second", BookSettings.LoadCustomSettings(_DB, "$_layout_1_a").Single().StringValue);
                BookSettings.RemoveCustomSettings(_DB, "$_layout_1_a");
                Assert.Empty(BookSettings.LoadCustomSettings(_DB, "$_layout_1_a"));
                BookSettings.RemoveCustomPatternSettings(_DB, "$_layout%");
                Assert.Empty(BookSettings.LoadCustomPatternSettings(_DB, "$_layout%"));
                Assert.Single(BookSettings.LoadCustomSettings(_DB, "other"));
            }
        }

        [Fact]
        public void PasswordsGuardSettingsObjectsAndUsers()
        {
            using (BookDB _DB = Books.New())
            {
                // A table with no password accepts any text. SetPassword needs the current
                // password, empty when none is set, and checking is case-sensitive. The stored
                // value goes into StringSettings["private_key"].
                Table _Table = new Table();
                Assert.True(_DB.CheckPassword(_Table, "anything"));
                Assert.True(_DB.SetPassword(_Table, "", "secret"));
                Assert.True(_DB.CheckPassword(_Table, "secret"));
                Assert.False(_DB.CheckPassword(_Table, "Secret"));
                Assert.False(_DB.SetPassword(_Table, "wrong", "other"));
                Table _Same = new Table();
                Assert.True(_DB.SetPassword(_Same, "", "secret"));
                Assert.True(_DB.CheckPassword(_Same, "secret"));
                // The same password set on two tables yields different stored values. A
                // private_key holding a Base64 MD5 hash of the UTF-8 text is still accepted by
                // CheckPassword, and only for that text.
                Assert.NotEqual(_Table.StringSettings["private_key"], _Same.StringSettings["private_key"]);
                _Same.StringSettings["private_key"] = Convert.ToBase64String(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes("old")));
                Assert.True(_DB.CheckPassword(_Same, "old"));
                Assert.False(_DB.CheckPassword(_Same, "secret"));

                Book _Book = new Book();
                // Book passwords belong to named users. Before any is set, the book is not
                // protected and any password passes. User names compare ignoring case (DEFAULT),
                // an unknown user fails, and changing a password needs the current one.
                Assert.False(_DB.IsProtectedBook());
                Assert.True(_DB.CheckPassword("default", "anything"));
                Assert.True(_DB.SetPassword(_Book, "default", "", "pw"));
                Assert.True(_DB.IsProtectedBook());
                Assert.True(_DB.CheckPassword("DEFAULT", "pw"));
                Assert.False(_DB.CheckPassword("default", "no"));
                Assert.False(_DB.CheckPassword("bob", "pw"));
                Assert.False(_DB.SetPassword(_Book, "default", "no", "new"));
                Assert.True(_DB.SetPassword(_Book, "default", "pw", "new"));
                Assert.True(_DB.CheckPassword("default", "new"));
            }
        }

        [Fact]
        public void BookSqlRunsStatementsAndReportsBadOnes()
        {
            using (BookDB _DB = Books.New())
            {
                StructureTests.TwoTables(_DB);
                // FillDataTable loads a query into the DataTable it is given; here the first
                // _tables row is index 1, People.
                BookSQL _Sql = _DB.GetBookSql(false);
                DataTable _Tables = new DataTable();
                _Sql.FillDataTable("select TBL_Index, TBL_Caption from _tables order by TBL_Index", _Tables);
                Assert.Equal(new object[] { 1, "People" }, _Tables.Rows[0].ItemArray);

                // ExecuteCommand reports its outcome in a result object: Exception stays null and
                // AffectedRowCount is 1.
                BookSQLCommandResult _One = _Sql.ExecuteCommand("insert into _tags (TAG_TBL_Index, TAG_Data_auto_id, TAG_text) values (1, 5, 'a')");
                Assert.Null(_One.Exception);
                Assert.Equal(1, _One.AffectedRowCount);
                // A command opened with true reports the inserted identity in its result, matching
                // the new max _auto_id of _fields. One opened with false reports -1 along with its
                // affected row count.
                BookSQLCommand _Insert = _Sql.OpenSQLCommand(true);
                _Insert.Command.CommandText = "insert into _fields (INF_TBL_Index, INF_FieldName) values (9, 'x')";
                BookSQLCommand _Update = _Sql.OpenSQLCommand(false);
                _Update.Command.CommandText = "update _tags set TAG_text = 'b'";
                List<BookSQLCommandResult> _Many = _Sql.ExecuteCommand(new List<BookSQLCommand> { _Insert, _Update });
                object _Last = _Sql.ExecuteReader("select max(_auto_id) from _fields");
                Assert.Equal(Convert.ToInt32(_Last), _Many[0].Identity);
                Assert.Equal(-1, _Many[1].Identity);
                Assert.Equal(1, _Many[1].AffectedRowCount);
                // After CloseConnection the same BookSQL still runs queries, and the batch's
                // update is visible.
                _Sql.CloseConnection();

                // ExecuteReader gives the first column of the first row, or null when no row
                // matches. ExecuteReaderItems gives each row as a list of its values.
                Assert.Equal("b", _Sql.ExecuteReader("select TAG_text from _tags"));
                Assert.Null(_Sql.ExecuteReader("select TAG_text from _tags where 1 = 0"));
                List<List<object>> _Items = _Sql.ExecuteReaderItems("select TAG_Data_auto_id, TAG_text from _tags");
                Assert.Equal(new object[] { 5L, "b" }, _Items.Single().ToArray());

                // FillDataTable throws BookSQL.SqlException carrying the failing statement, while
                // ExecuteCommand reports the failure in its result's Exception.
                BookSQL.SqlException _Error = Assert.Throws<BookSQL.SqlException>(() => _Sql.FillDataTable("select * from nowhere", new DataTable()));
                Assert.Equal("select * from nowhere", _Error.SqlStatement);
                Assert.NotNull(_Sql.ExecuteCommand("update nowhere set a = 1").Exception);
            }
        }

        [Fact]
        public void VersionsAreToldApartAndTypesMapBothWays()
        {
            using (BookDB _DB = Books.New())
            {
                // CheckVersion tells apart a new book (Version2), a book built in the first layout
                // (Version1) and a bare database opened at a new path (Unknown).
                Assert.Equal(BookVersion.VersionNumber.Version2, BookVersion.CheckVersion(_DB));
            }
            using (BookDB _Old = ConversionTests.NewVersion1Book())
            {
                Assert.Equal(BookVersion.VersionNumber.Version1, BookVersion.CheckVersion(_Old));
            }
            using (BookDB _NotABook = Books.Open(Books.NewPath()))
            {
                Assert.Equal(BookVersion.VersionNumber.Unknown, BookVersion.CheckVersion(_NotABook));
            }

            // Every FieldBaseType survives the trip to a VistaDB type and back. The reverse
            // mapping is many-to-one: BigInt, VarChar, Timestamp and Text land on Number, String,
            // DateTime and Memo, while Memo itself maps to NText.
            foreach (FieldBaseType _Type in Enum.GetValues(typeof(FieldBaseType)))
                Assert.Equal(_Type, BookConvert.ConvertVista2Type(BookConvert.ConvertType2Vista(_Type)));
            Assert.Equal(VistaDBType.NText, BookConvert.ConvertType2Vista(FieldBaseType.Memo));
            Assert.Equal(FieldBaseType.Number, BookConvert.ConvertVista2Type(VistaDBType.BigInt));
            Assert.Equal(FieldBaseType.String, BookConvert.ConvertVista2Type(VistaDBType.VarChar));
            Assert.Equal(FieldBaseType.DateTime, BookConvert.ConvertVista2Type(VistaDBType.Timestamp));
            Assert.Equal(FieldBaseType.Memo, BookConvert.ConvertVista2Type(VistaDBType.Text));
        }

        [Fact]
        public void UpdateLookupAddsTheAdvancedFilterOnce()
        {
            // UpdateLookup copies the stored INF_LookupFilterString (Code = 1) into the empty
            // INF_LookupAdFilterString and leaves INF_LookupReplacement null. The in-memory
            // field's AdvanceFilter takes its own FilterString (Code = 2).
            using (BookDB _DB = Books.New(null, false))
            {
                _DB.GetBookSql(false).ExecuteCommand("insert into _fields (INF_TBL_Index, INF_FieldName, INF_LookupFilterString) values (1, 'Name', 'Code = 1')");
                Book _Book = new Book();
                Field _Field = _Book.AddNewTable("People", 1).AddNewField("Name", 0, FieldBaseType.String, 10, "Name", "");
                _Field.Lookup.FilterString = "Code = 2";
                UpdateSchema.UpdateLookup(_DB, _Book);
                Assert.Equal("Code = 2", _Field.Lookup.AdvanceFilter);
                DataRow _Row = Books.Query(_DB, "select * from _fields").Rows[0];
                Assert.Equal("Code = 1", _Row["INF_LookupAdFilterString"]);
                Assert.True(_Row.IsNull("INF_LookupReplacement"));

                // Once an advanced filter is stored, a second UpdateLookup leaves it as kept, both
                // in the database and on the field.
                _DB.GetBookSql(false).ExecuteCommand("update _fields set INF_LookupAdFilterString = 'kept'");
                _Field.Lookup.AdvanceFilter = "kept";
                UpdateSchema.UpdateLookup(_DB, _Book);
                Assert.Equal("kept", _Field.Lookup.AdvanceFilter);
                Assert.Equal("kept", Books.Query(_DB, "select * from _fields").Rows[0]["INF_LookupAdFilterString"]);
            }
        }
    }
}
