/*
 * Runs BookData record operations against real databases from Books.New. The tests cover inserting
 * blank or copied rows with defaults, reading with filters, chosen fields and grouped views,
 * updating and deleting, typed search and text merge, tags, and numbered defaults. People extends
 * the two-table schema from StructureTests and writes it with BookSchema.WriteBook before
 * inserting rows. Tests that use it can therefore rely on ids 1, 2 and 3 being Ann aged 30, Ann
 * aged 10 and Bob aged 5.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.Book.DefaultValue;
using EvlaVia.BookCore.Book.View;
using EvlaVia.BookCore.LIC;
using EvlaVia.BookCore.VistaDBBook;
using EvlaVia.BookCore.VistaDBBook.Update;
using Xunit;

namespace EvlaVia.Tests
{
    public class RecordTests
    {
        /// <summary>
        /// Table1 (People) gets Ann, Ann and Bob; Age doubles into Double, Upper is upper(Name).
        /// </summary>
        static Book People(BookDB pDB)
        {
            Book _Book = StructureTests.TwoTables(pDB);
            Table _People = _Book.Tables[1];
            _People.Fields["Age"].DefaultValue = "7";
            _People.Fields["Born"].DefaultValue = "2020-01-02";
            _People.Fields["Born"].DisplayFormat = "yyyy-MM-dd";
            _People.Fields["Active"].DefaultValue = "true";
            Field _Double = _People.AddNewField("Double", 6, FieldBaseType.Number, 10, "Double", "");
            _Double.ExpressionType = FieldExpressType.Expression;
            _Double.ExpressionString = "Age * 2";
            Field _Upper = _People.AddNewField("Upper", 7, FieldBaseType.String, 40, "Upper", "");
            _Upper.ExpressionType = FieldExpressType.SQLExpression;
            _Upper.ExpressionString = "upper(Name)";
            BookSchema.WriteBook(pDB, _Book);
            BookSQL _Sql = pDB.GetBookSql(false);
            // The rows are chosen for the search test: row 1 falls on a Friday in March 2024 and
            // has Notes, row 2 is on the 16th, and row 3 is in December 2023 with a time of day.
            _Sql.ExecuteCommand("insert into Table1 ([Name], [Age], [Born], [Active], [Notes]) values ('Ann', 30, '2024-03-15', true, 'note')");
            _Sql.ExecuteCommand("insert into Table1 ([Name], [Age], [Born], [Active]) values ('Ann', 10, '2024-03-16', false)");
            _Sql.ExecuteCommand("insert into Table1 ([Name], [Age], [Born], [Active]) values ('Bob', 5, '2023-12-25 08:30:00', false)");
            return _Book;
        }

        [Fact]
        public void WriteEmptyRecordTakesDefaultsParentAndCopies()
        {
            using (BookDB _DB = Books.New())
            {
                Book _Book = People(_DB);
                Table _People = _Book.Tables[1], _Orders = _Book.Tables[2];
                // WriteEmptyRecord inserts a row and returns it in a one-row table. The row holds
                // the next identity (4 after three rows), the parent id passed in (9) and each
                // field's default converted by type. Name and Notes take their defaults from
                // TwoTables.
                DataRow _New = BookData.WriteEmptyRecord(_DB, _People, 9).Rows[0];
                Assert.Equal(4L, _New["_auto_id"]);
                Assert.Equal(9L, _New["_auto_id_parent"]);
                Assert.Equal("walk-in", _New["Name"]);
                Assert.Equal(7m, _New["Age"]);
                Assert.Equal(new DateTime(2020, 1, 2), _New["Born"]);
                Assert.Equal(true, _New["Active"]);
                Assert.Equal("none", _New["Notes"]);
                // Row 2 was inserted by plain SQL without Notes and still reads none, so the
                // stored column default applies there too.
                Assert.Equal("none", BookData.ReadTable(_DB, _People, "_auto_id = 2", "").Rows[0]["Notes"]);
                Assert.True(_New.IsNull("Photo"));

                DataRow _Ann = BookData.ReadTable(_DB, _People, "_auto_id = 1", "").Rows[0];
                // Passing a source row copies its field values instead of the defaults, while the
                // identity still advances, to 5.
                DataRow _Copy = BookData.WriteEmptyRecord(_DB, _People, 0, _Ann).Rows[0];
                Assert.Equal(5L, _Copy["_auto_id"]);
                Assert.Equal(new object[] { "Ann", 30m, "note" }, new[] { _Copy["Name"], _Copy["Age"], _Copy["Notes"] });
                // A mapping dictionary, keyed by target with the source field as value, copies
                // only the mapped fields. Notes takes Ann's Name, while the unmapped Name and Age
                // fall back to walk-in and 7.
                DataRow _Mapped = BookData.WriteEmptyRecord(_DB, _People, 0, _Ann, false, new Dictionary<string, string> { { "Notes", "Name" } }).Rows[0];
                Assert.Equal(new object[] { "walk-in", 7m, "Ann" }, new[] { _Mapped["Name"], _Mapped["Age"], _Mapped["Notes"] });

                // With the identity dropped on Table2, passing true keeps the source's _auto_id
                // and _auto_id_parent (50 and 3). Writing the same id a second time returns null
                // instead of a row.
                VistaDB.DDA.IVistaDBTableSchema _Schema = _DB.OpenTableSchema("Table2");
                _Schema.DropIdentity("_auto_id");
                _DB.AlterTable("Table2", _Schema);
                DataTable _Source = new DataTable();
                _Source.Columns.Add("_auto_id", typeof(long));
                _Source.Columns.Add("_auto_id_parent", typeof(long));
                _Source.Columns.Add("Item", typeof(string));
                _Source.Rows.Add(50L, 3L, "Pen");
                DataRow _Kept = BookData.WriteEmptyRecord(_DB, _Orders, 0, _Source.Rows[0], true).Rows[0];
                Assert.Equal(new object[] { 50L, 3L, "Pen" }, new[] { _Kept["_auto_id"], _Kept["_auto_id_parent"], _Kept["Item"] });
                Assert.Null(BookData.WriteEmptyRecord(_DB, _Orders, 0, _Source.Rows[0], true));
            }
        }

        [Fact]
        public void ReadTableGivesFieldsExpressionsAndViews()
        {
            using (BookDB _DB = Books.New())
            {
                Table _People = People(_DB).Tables[1];
                // Filter and sort are SQL fragments: Age > 6 keeps 30 and 10 in descending order.
                // Double is computed as Age * 2 (60 for Ann) and Upper by SQL upper (ANN). The
                // result also carries $_check and the system columns.
                DataTable _All = BookData.ReadTable(_DB, _People, "Age > 6", "Age desc");
                Assert.Equal(new object[] { 30m, 10m }, _All.Rows.Cast<DataRow>().Select(r => r["Age"]).ToArray());
                Assert.Equal(60m, _All.Rows[0]["Double"]);
                Assert.Equal("ANN", _All.Rows[0]["Upper"]);
                Assert.True(_All.Columns.Contains("$_check") && _All.Columns.Contains("_auto_id_parent"));

                // With an explicit field list, only those fields follow $_check, _auto_id and
                // _auto_id_parent. Sorting by Name desc puts Bob first.
                DataTable _Chosen = BookData.ReadTable(_DB, _People, new List<Field> { _People.Fields["Name"] }, "", "Name desc");
                Assert.Equal(new[] { "$_check", "_auto_id", "_auto_id_parent", "Name" }, _Chosen.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
                Assert.Equal("Bob", _Chosen.Rows[0]["Name"]);

                // A View reads through its TableView: only visible fields become columns after
                // $_check, and system columns are left out. With a Sum on Age the rows come back
                // per Name, giving Bob 5 and Ann 30 + 10 = 40 in descending order, with the sum
                // read back as a long.
                View _View = new View { TableView = new TableView(_People) };
                foreach (FieldView _FieldView in _View.TableView.Fields.Values) _FieldView.Visible = false;
                _View.TableView.Fields["Name"].Visible = true;
                _View.TableView.Fields["Name"].SortOrder = SortDirection.Descending;
                _View.TableView.Fields["Age"].Visible = true;
                _View.TableView.Fields["Age"].Aggregate = AggregateType.Sum;
                DataTable _Grouped = BookData.ReadTable(_DB, _View, "");
                Assert.Equal(new[] { "$_check", "Name", "Age" }, _Grouped.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());
                Assert.Equal(new object[] { "Bob", 5L, "Ann", 40L }, _Grouped.Rows.Cast<DataRow>().SelectMany(r => new[] { r["Name"], r["Age"] }).ToArray());

                _View.TableView.Fields["Name"].SortOrder = SortDirection.Ascending;
                // The other aggregates over Ann's ages 30 and 10 give an average of 20, a count of
                // 2, a maximum of 30 and a minimum of 10, and an ascending sort puts Ann first.
                // Values go through Convert.ToDecimal because their column type can change with
                // the aggregate.
                AggregateType[] _Types = { AggregateType.Average, AggregateType.Count, AggregateType.Maximum, AggregateType.Minimum };
                decimal[] _Expected = { 20, 2, 30, 10 };
                for (int i = 0; i < _Types.Length; i++)
                {
                    _View.TableView.Fields["Age"].Aggregate = _Types[i];
                    DataRow _First = BookData.ReadTable(_DB, _View, "").Rows[0];
                    Assert.Equal("Ann", _First["Name"]);
                    Assert.Equal(_Expected[i], Convert.ToDecimal(_First["Age"]));
                }
            }
        }

        [Fact]
        public void UpdatesAndDeletesChangeTheRows()
        {
            using (BookDB _DB = Books.New())
            {
                Table _People = People(_DB).Tables[1];
                // Each call re-reads the row by id, so an assertion sees what was stored rather
                // than an edited DataRow.
                Func<long, DataRow> _Row = id => BookData.ReadTable(_DB, _People, "_auto_id = " + id, "").Rows[0];
                // Given a row, UpdateField changes only that record. The overload taking a table
                // name with a null row changes every row.
                BookData.UpdateField(_DB, _People.Fields["Name"], "Cy", _Row(1));
                Assert.Equal(new object[] { "Cy", "Ann" }, new[] { _Row(1)["Name"], _Row(2)["Name"] });
                BookData.UpdateField(_DB, "Table1", "Notes", "all", null);
                Assert.Equal("all", _Row(3)["Notes"]);

                DataRow _Bob = _Row(3);
                _Bob["Name"] = "Rob";
                _Bob["Born"] = new DateTime(2000, 5, 6);
                // UpdateRow writes the edited DataRow back to its record, and the next read
                // recomputes the SQL expression Upper as ROB.
                BookData.UpdateRow(_DB, _People, _Bob);
                Assert.Equal(new object[] { "Rob", new DateTime(2000, 5, 6), "ROB" }, new[] { _Row(3)["Name"], _Row(3)["Born"], _Row(3)["Upper"] });

                // UpdateFieldList sets several columns on one row. The overload taking a SET
                // clause and parameters, with a null row, updates every row: ages 30, 1 and 5 each
                // gain 2. The extra @Unused parameter causes no error.
                BookData.UpdateFieldList(_DB, "Table1", new Dictionary<string, object> { { "Age", 1m }, { "Active", true } }, _Row(2));
                Assert.Equal(new object[] { 1m, true }, new[] { _Row(2)["Age"], _Row(2)["Active"] });
                BookData.UpdateFieldList(_DB, "Table1", "[Age] = [Age] + @Add", new Dictionary<string, object> { { "@Add", 2 }, { "@Unused", null } }, null);
                Assert.Equal(new object[] { 32m, 3m, 7m }, new[] { _Row(1)["Age"], _Row(2)["Age"], _Row(3)["Age"] });

                // Row 1 is tagged before it is deleted, and ReadTagAll is empty afterwards, so
                // deleting a record also removes its tag. DeleteRecord accepts either a row or an
                // id.
                BookData.WriteTag(_DB, _People, _Row(1), "tag");
                BookData.DeleteRecord(_DB, _People, _Row(1));
                BookData.DeleteRecord(_DB, _People, 2L);
                Assert.False(BookData.CheckRecordExist(_DB, _People, 1));
                Assert.False(BookData.CheckRecordExist(_DB, _People, 2));
                Assert.True(BookData.CheckRecordExist(_DB, _People, 3));
                Assert.Equal(0, BookData.ReadTagAll(_DB).Rows.Count);
            }
        }

        [Fact]
        public void SearchFindsValuesByTypeAndMergeFillsText()
        {
            using (BookDB _DB = Books.New())
            {
                Table _People = People(_DB).Tables[1];
                // The four flags after the value switch on matching in string, number, date and
                // boolean fields, in that order. The lambda returns the matching ids sorted.
                Func<string, bool, bool, bool, bool, long[]> _Search = (v, s, n, d, b) =>
                    BookData.SearchTable(_DB, _People, v, s, n, d, b).Rows.Cast<DataRow>().Select(r => (long)r["_auto_id"]).OrderBy(i => i).ToArray();
                Assert.Equal(new long[] { 1, 2 }, _Search("an", true, true, true, true));
                Assert.Empty(_Search("an", false, true, true, true));
                Assert.Equal(new long[] { 2 }, _Search("10", false, true, false, false));
                // A date matches on its whole value or on any part: a year, a day number, a
                // weekday, or a month name in any case. Row 1 falls on Friday 2024-03-15 and row 3
                // in December 2023.
                Assert.Equal(new long[] { 1 }, _Search("2024/3/15", false, false, true, false));
                Assert.Equal(new long[] { 3 }, _Search("2023", false, false, true, false));
                Assert.Equal(new long[] { 2 }, _Search("16", false, false, true, false));
                Assert.Equal(new long[] { 1 }, _Search("Friday", false, false, true, false));
                Assert.Equal(new long[] { 3 }, _Search("december", false, false, true, false));
                Assert.Equal(new long[] { 2, 3 }, _Search("False", false, false, false, true));
                Assert.Empty(_Search("nowhere", true, true, true, true));
                // A date search adds computed columns for each date field, named with _year,
                // _month, _day, _weekday and _monthname. For 2023-12-25 they hold 2023, 12, 25,
                // Monday and December.
                DataTable _Dates = BookData.SearchTable(_DB, _People, "2023", false, false, true, false);
                Assert.Equal(new object[] { 2023L, 12L, 25L, "Monday", "December" },
                    new[] { "Born_year", "Born_month", "Born_day", "Born_weekday", "Born_monthname" }.Select(c => _Dates.Rows[0][c]).ToArray());

                DataRow _Ann = BookData.ReadTable(_DB, _People, "_auto_id = 1", "").Rows[0];
                // Merge swaps each [Field] for its value: strings take the given quote, Born uses
                // its DisplayFormat, numbers and booleans are unquoted, and Photo gives nothing.
                // With the last argument false, Notes comes out as an empty quoted value; with
                // true it gives its text in the quote. A null row gives an empty string.
                Assert.Equal("'Ann' is 30 on 2024-03-15 '' ! True", BookData.Merge(_People, _Ann, "[Name] is [Age] on [Born] [Notes] [Photo]! [Active]", "'", false));
                Assert.Equal("\"note\"", BookData.Merge(_People, _Ann, "[Notes]", "\"", true));
                Assert.Equal("", BookData.Merge(_People, null, "[Notes]", "\"", true));
            }
        }

        [Fact]
        public void TagsAreWrittenThenUpdatedAndRead()
        {
            using (BookDB _DB = Books.New())
            {
                Book _Book = People(_DB);
                Table _People = _Book.Tables[1];
                DataRow _Ann = BookData.ReadTable(_DB, _People, "_auto_id = 1", "").Rows[0];
                // An untagged record reads as an empty string. A second WriteTag for the same
                // table and record replaces the text, and the apostrophes in it are stored intact.
                Assert.Equal("", BookData.ReadTag(_DB, _People, _Ann));
                BookData.WriteTag(_DB, _People, _Ann, "first's");
                BookData.WriteTag(_DB, _People, _Ann, "second's");
                Assert.Equal("second's", BookData.ReadTag(_DB, _People, _Ann));
                // Tags are keyed by table as well as record id, so tagging Ann's id under Table2
                // adds a separate entry. ReadTagAll counts 2, while People's list holds one item:
                // table index, record id and text.
                BookData.WriteTag(_DB, _Book.Tables[2], _Ann, "other");
                Assert.Equal(new object[] { 1, 1L, "second's" }, BookData.ReadTagListAll(_DB, _People).Single().ToArray());
                Assert.Equal("second's", BookData.ReadTagTableAll(_DB, _People).Rows.Cast<DataRow>().Single()["TAG_text"]);
                Assert.Equal(2, BookData.ReadTagAll(_DB).Rows.Count);
            }
        }

        [Fact]
        public void NewRecordsAreNumberedOnlyWhenRegistered()
        {
            using (BookDB _DB = Books.New())
            {
                // Item and Order year carry serialized AutoIncrement patterns as enabled
                // DefaultOptions. The book is written, and the table read back from the database
                // is the one used for the inserts.
                Book _Book = StructureTests.TwoTables(_DB);
                Table _Orders = _Book.Tables[2];
                Field _Item = _Orders.Fields["Item"];
                _Item.DefaultOptions.Enabled = true;
                _Item.DefaultOptions.Data = new AutoIncrement { DefaultPattern = "INV-{n:0000}", ResetPattern = "{d:yyyy}" }.Serialize();
                Field _Year = _Orders.AddNewField("Order year", 2, FieldBaseType.String, 20, "Order year", "");
                _Year.DefaultOptions.Enabled = true;
                _Year.DefaultOptions.Data = new AutoIncrement { DefaultPattern = "Y{d:yyyy}" }.Serialize();
                BookSchema.WriteBook(_DB, _Book);
                _Orders = BookSchema.ReadBook(_DB).Tables[2];
                Func<object> _New = () => BookData.WriteEmptyRecord(_DB, _Orders, 0).Rows[0]["Item"];

                // While unregistered, the pattern default is not applied and Item comes out empty.
                Assert.Equal("", _New());
                EventHandler<BookLicense.RequestLicenseArgs> _Handler = (s, e) => e.IsRegistered = true;
                BookLicense.RequestLicense += _Handler;
                try
                {
                    // While registered, each insert takes the next number, 0001 and then 0002.
                    // Order year has no {n} token, so it fills with Y and the current year.
                    Assert.Equal("INV-0001", _New());
                    Assert.Equal("Y" + DateTime.Now.Year, Books.Query(_DB, "select max([Order year]) from Table2").Rows[0][0]);
                    Assert.Equal("INV-0002", _New());
                    // After RollbackDefaultValue the next insert gives 0002 again. With IsPeek set
                    // the insert shows 0003 but does not advance the counter, so the reset-pattern
                    // row still holds a next value of 3.
                    BookData.RollbackDefaultValue(_DB);
                    Assert.Equal("INV-0002", _New());
                    BookData.IsPeek = true;
                    Assert.Equal("INV-0003", _New());
                    BookData.IsPeek = false;
                    DataRow _Pattern = BookData.ReadResetPattern(_DB, _Orders).Rows.Cast<DataRow>().Single();
                    // ReadResetPattern holds one row per field and period: field name, filled
                    // reset pattern (the year) and next value. WriteResetPattern sets that next
                    // value, so the following insert gives 0010.
                    Assert.Equal(new object[] { "Item", DateTime.Now.Year.ToString(), 3L }, new[] { _Pattern["PAT_FieldName"], _Pattern["PAT_ResetPattern"], _Pattern["PAT_NextValue"] });
                    BookData.WriteResetPattern(_DB, _Orders.Fields["Item"], DateTime.Now.Year.ToString(), 10);
                    Assert.Equal("INV-0010", _New());
                }
                finally
                {
                    BookLicense.RequestLicense -= _Handler;
                }
                // Once the handler is removed, numbering stops again. After UpdateResetPattern the
                // book holds a single reset-pattern row, and none of it belongs to table 1.
                Assert.Equal("", _New());
                UpdateSchema.UpdateResetPattern(_DB, _Book);
                Assert.Single(BookData.ReadResetPattern(_DB).Rows);
                Assert.Empty(BookData.ReadResetPattern(_DB, _Book.Tables[1]).Rows.Cast<DataRow>());
            }
        }
    }
}
