/*
 * Tests the conversion of a version-1 book to the current structure, the import of its rows, the
 * packing of a book file and the schedule tables, each on new temp books. OldBook builds the old
 * file through NewVersion1Book and OldTable. Convert makes a fresh current book with Books.New and
 * runs Ver1.Convert.ConvertBookStructure from the old file to it, while a handler answers
 * ValueItemsRequest. The import test then copies the old rows into the converted book.
 * Ver1.Convert's event and LastConversionErrorList are static, so every test in the process shares
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.VistaDBBook;
using EvlaVia.BookCore.VistaDBBook.Update;
using VistaDB;
using VistaDB.DDA;
using Xunit;
using Ver1 = EvlaVia.BookCore.VistaDBBook.Ver1;

namespace EvlaVia.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// A version-1 book: _tables, _setting, _info and _lookup, and Table1 and Table2, the
        /// second a detail of the first.
        /// </summary>
        internal static BookDB NewVersion1Book()
        {
            // The book is opened through Books.Open, so the key is set first, and the version-1
            // system tables are then made by raw SQL; its result is not checked, unlike in
            // Books.New.
            BookDB _DB = Books.Open(Books.NewPath());
            _DB.GetBookSql(false).ExecuteCommand(@"CREATE TABLE [_tables] ([TBL_Index] [bigint] NOT NULL, [TBL_Title] [nvarchar] (255) NULL, [TBL_Author] [nvarchar] (255) NULL, [TBL_CreatedTime] [datetime] NULL);
                CREATE TABLE [_setting] ([SET_TBL_Index] [bigint] NULL, [SET_Key] [nvarchar] (255) NULL, [SET_Value] [nvarchar] (255) NULL);
                CREATE TABLE [_info] ([INF_TBL_Index] [bigint] NULL, [INF_FieldName] [nvarchar] (255) NULL, [INF_InputMask] [nvarchar] (255) NULL, [INF_DisplayFormat] [nvarchar] (255) NULL,
                    [INF_ControlEnabled] [bit] NULL, [INF_ControlType] [nvarchar] (255) NULL, [INF_RegExString] [nvarchar] (255) NULL, [INF_Expression] [nvarchar] (255) NULL);
                CREATE TABLE [_lookup] ([LUP_TBL_Index] [bigint] NULL);
                insert into _setting (SET_TBL_Index, SET_Key, SET_Value) values (0, 'version', '1.0');
                insert into _setting (SET_TBL_Index, SET_Key, SET_Value) values (1, 'detailsindex', '2')");
            return _DB;
        }

        /// <summary>
        /// Makes TableN with an identity _auto_id, an optional _auto_id_parent for a detail table
        /// and NVarChar(30) fields, then adds its _tables row. For example, (2, "Orders", true,
        /// "Item") gives Table2 with _auto_id, _auto_id_parent and Item, and the description
        /// "Orders table".
        /// </summary>
        static void OldTable(BookDB pDB, int pIndex, string pTitle, bool pParent, params string[] pFields)
        {
            using (IVistaDBTableSchema _Schema = pDB.NewTableSchema("Table" + pIndex))
            {
                _Schema.Description = pTitle + " table";
                _Schema.AddColumn("_auto_id", VistaDBType.BigInt);
                // Seed 1 and step 1 make the first row id 1, which the import test's expected ids
                // rest on.
                _Schema.DefineIdentity("_auto_id", "1", "1");
                _Schema.DefineIndex("Primary Key", "_auto_id", true, true);
                if (pParent) _Schema.AddColumn("_auto_id_parent", VistaDBType.BigInt);
                foreach (string _Field in pFields)
                {
                    _Schema.AddColumn(_Field, VistaDBType.NVarChar, 30);
                    // The two texts come back after conversion as the field's Caption and
                    // Description, "Name caption" and "Name text".
                    _Schema.DefineColumnAttributes(_Field, true, false, false, false, _Field + " caption", _Field + " text");
                }
                pDB.CreateTable(_Schema);
            }
            // pTitle goes into the SQL as it is, so it must hold no single quote. The date text is
            // read back after conversion as 6 May 2019 07:08:09.
            pDB.GetBookSql(false).ExecuteCommand(string.Format("insert into _tables (TBL_Index, TBL_Title, TBL_Author, TBL_CreatedTime) values ({0}, '{1}', 'Ann', '2019/05/06 07:08:09')", pIndex, pTitle));
        }

        /// <summary>
        /// Table1 (Name with a default, Grade with an old rating editor and value items, Total
        /// with an expression) holds three rows, of which the second is deleted; Table2 is its
        /// detail; Table3's _tables row lacks its date, and Ghost has no column.
        /// </summary>
        static string OldBook(bool pBroken)
        {
            // The using closes the book before its path is returned, so Convert and ImportBook
            // open a closed file.
            using (BookDB _DB = NewVersion1Book())
            {
                OldTable(_DB, 1, "People", false, "Name", "Grade", "Total");
                OldTable(_DB, 2, "Orders", true, "Item");
                // Table3's _tables row loses its date below, and the conversion is expected to
                // report "Table:Table3".
                if (pBroken) OldTable(_DB, 3, "Broken", false, "Any");
                // The default 'nobody' is added by altering Table1 after it is made; the row
                // inserted without a Name takes it.
                IVistaDBTableSchema _Schema = _DB.OpenTableSchema("Table1");
                _Schema.DefineDefaultValue("Name", "'nobody'", false, "");
                _DB.AlterTable("Table1", _Schema);
                BookSQL _Sql = _DB.GetBookSql(false);
                // In _info, Ghost names no column, RatingEditor carries the value items 'a|b', and
                // Total has an unknown control and an expression. In Table1, Ann gets id 1, Gone
                // gets id 2 and is deleted, and the Grade-only row gets id 3, which Table2's Pen
                // row points to as its parent.
                _Sql.ExecuteCommand(@"update _tables set TBL_CreatedTime = null where TBL_Index = 3;
                    insert into _info values (1, 'Name', 'LL', '', 1, 'es_Builder.StringEditor', '', null);
                    insert into _info values (1, 'Grade', '', '0', 1, 'es_Builder.RatingEditor', 'a|b', null);
                    insert into _info values (1, 'Ghost', '', '', 0, null, '', null);
                    insert into _info values (1, 'Total', '', '', 0, 'es_Builder.Unknown', '', 'Grade + 1');
                    insert into _info values (2, 'Item', '', '', 0, 'es_Builder.DateEditor', '', null);
                    insert into Table1 (Name, Grade) values ('Ann', 'a');
                    insert into Table1 (Name, Grade) values ('Gone', 'b');
                    insert into Table1 (Grade) values ('b');
                    delete from Table1 where Name = 'Gone';
                    insert into Table2 (_auto_id_parent, Item) values (3, 'Pen')");
                return _DB.FileFullName;
            }
        }

        /// <summary>
        /// The fresh book is closed before conversion. The handler answers each value-items request
        /// with the bytes of "control class:value items", so the test can see what the conversion
        /// passed.
        /// </summary>
        static string Convert(string pOldFile)
        {
            string _NewFile;
            using (BookDB _New = Books.New()) _NewFile = _New.FileFullName;
            EventHandler<Ver1.Convert.ValueItemsRequestArgs> _Handler = (s, e) => e.ResultData = Encoding.UTF8.GetBytes(e.ControlClassName + ":" + e.ValueItemsString);
            Ver1.Convert.ValueItemsRequest += _Handler;
            try
            {
                Assert.True(Ver1.Convert.ConvertBookStructure(pOldFile, _NewFile));
            }
            finally
            {
                // Removing the handler in finally keeps the static event from holding it after a
                // failed assert.
                Ver1.Convert.ValueItemsRequest -= _Handler;
            }
            return _NewFile;
        }

        [Fact]
        public void ConvertBookStructureMakesTheTablesAndFieldsAnew()
        {
            // The broken variant adds Table3 to the old book.
            string _NewFile = Convert(OldBook(true));
            // Error keys take the form "Field:" or "Table:" and a name; sorting them makes the
            // check independent of order.
            Assert.Equal(new[] { "Field:Ghost", "Table:Table3" }, Ver1.Convert.LastConversionErrorList.Keys.OrderBy(k => k).ToArray());
            using (BookDB _DB = Books.Open(_NewFile, true))
            {
                Book _Book = BookSchema.ReadBook(_DB);
                // Table3, which failed, is left out, so only tables 1 and 2 are made.
                Assert.Equal(new[] { 1, 2 }, _Book.Tables.Keys.OrderBy(k => k).ToArray());
                Table _People = _Book.Tables[1];
                // Caption comes from TBL_Title and Description from the schema description; a
                // table with no parent has ParentTableIndex 0.
                Assert.Equal(new object[] { "People", "People table", "Ann", new DateTime(2019, 5, 6, 7, 8, 9), 0 },
                    new object[] { _People.Caption, _People.Description, _People.Author, _People.CreatedTime, _People.ParentTableIndex });
                Assert.Equal(1, _Book.Tables[2].ParentTableIndex);
                Field _Name = _People.Fields["Name"];
                // The old es_Builder.StringEditor maps to the new string editor's class name, and
                // an INF_ControlEnabled of 1 reads as true.
                Assert.Equal(new object[] { "Name caption", "Name text", "nobody", "LL", true, "EvlaVia.BookWindows.Editor.String.StringEditor" },
                    new object[] { _Name.Caption, _Name.Description, _Name.DefaultValue, _Name.InputMask, _Name.ControlEnabled, _Name.ControlClassName });
                Field _Grade = _People.Fields["Grade"];
                // RatingEditor becomes ProgressEditor, and its value items reach
                // BinarySettings["control_options"] through the handler's bytes.
                Assert.Equal("EvlaVia.BookWindows.Editor.Number.ProgressEditor", _Grade.ControlClassName);
                Assert.Equal("0", _Grade.DisplayFormat);
                Assert.Equal("EvlaVia.BookWindows.Editor.Number.ProgressEditor:a|b", Encoding.UTF8.GetString(_Grade.BinarySettings["control_options"]));
                // The unknown control becomes an empty class name, and the nonempty INF_Expression
                // gives an Expression type; Name's null expression gives None.
                Assert.Equal(new object[] { "", FieldExpressType.Expression, "Grade + 1" },
                    new object[] { _People.Fields["Total"].ControlClassName, _People.Fields["Total"].ExpressionType, _People.Fields["Total"].ExpressionString });
                Assert.Equal(FieldExpressType.None, _Name.ExpressionType);
                Assert.Equal("EvlaVia.BookWindows.Editor.Date.DateEditor", _Book.Tables[2].Fields["Item"].ControlClassName);
                // The converted Table1 has _auto_id_parent even though the old Table1 had none.
                Assert.NotNull(_DB.OpenTableSchema("Table1")["_auto_id_parent"]);
            }
            // With two paths that hold no file, the conversion returns false and leaves the error
            // list empty after the earlier call.
            Assert.False(Ver1.Convert.ConvertBookStructure(Books.NewPath(), Books.NewPath()));
            Assert.Empty(Ver1.Convert.LastConversionErrorList);
        }

        [Fact]
        public void ImportBookCopiesTheRowsWithTheirIds()
        {
            string _OldFile = OldBook(false);
            string _NewFile = Convert(_OldFile);
            List<string> _Started = new List<string>();
            List<string> _Status = new List<string>();
            BookImport.ImportFinishArgs _Finish = null;
            // The three handlers record each table's start, the status after each row and the
            // finish arguments.
            BookImport.ImportBook(_OldFile, _NewFile, (s, e) => _Started.Add(e.Table.Caption), (s, e) => _Status.Add(e.CurrentIndex + "/" + e.TotalCount), (s, e) => _Finish = e);
            Assert.Equal(new[] { "People", "Orders" }, _Started);
            // Status reads current/total per table: People keeps two rows because Gone was
            // deleted, and Orders has one, for a total of 3 with no error.
            Assert.Equal(new[] { "1/2", "2/2", "1/1" }, _Status);
            Assert.Equal(3, _Finish.TotalCount);
            Assert.Equal(0, _Finish.ErrorCount);
            using (BookDB _DB = Books.Open(_NewFile))
            {
                Book _Book = BookSchema.ReadBook(_DB);
                DataTable _People = BookData.ReadTable(_DB, _Book.Tables[1], "", "_auto_id");
                // Ordered by _auto_id, the ids are 1 and 3, so rows keep their old ids and are not
                // renumbered.
                Assert.Equal(new object[] { 1L, "Ann", 3L, "nobody" }, _People.Rows.Cast<DataRow>().SelectMany(r => new[] { r["_auto_id"], r["Name"] }).ToArray());
                DataRow _Order = BookData.ReadTable(_DB, _Book.Tables[2], "", "").Rows.Cast<DataRow>().Single();
                // Pen keeps parent id 3, which is the row that took the default 'nobody'.
                Assert.Equal(new object[] { 1L, 3L, "Pen" }, new[] { _Order["_auto_id"], _Order["_auto_id_parent"], _Order["Item"] });
                // The next new record gets 4, one above the largest copied id, so the identity
                // continues past the imported rows.
                Assert.Equal(4L, BookData.WriteEmptyRecord(_DB, _Book.Tables[1], 0).Rows[0]["_auto_id"]);
            }
        }

        [Fact]
        public void PackingCompactsTheBookAndKeepsTheRows()
        {
            string _Path;
            using (BookDB _DB = Books.New())
            {
                _Path = _DB.FileFullName;
                Book _Book = StructureTests.TwoTables(_DB);
                // The 200 empty rows give Table2 enough data for deletion to leave space that
                // packing can reclaim.
                for (int i = 0; i < 200; i++) BookData.WriteEmptyRecord(_DB, _Book.Tables[2], 0);
                // The 20-character text is read back from the first row after packing.
                BookData.UpdateField(_DB, "Table2", "Item", new string('x', 20), null);
                // Only ids 1 and 2 remain afterwards, as the check below expects.
                _DB.GetBookSql(false).ExecuteCommand("delete from Table2 where _auto_id > 2");
            }
            // The length is taken after the using has closed the book.
            long _Before = new FileInfo(_Path).Length;
            List<string> _Hooked = new List<string>();
            // With true, the old file is kept beside the new one as path plus ".bak", at its old
            // length. The hook receives each table's name and progress, including 0 and 100 for
            // Table2.
            Assert.True(BookDB.PackBook(_Path, true, h => _Hooked.Add(h.TableName + " " + h.Progress)));
            Assert.Contains("Table2 0", _Hooked);
            Assert.Contains("Table2 100", _Hooked);
            Assert.True(new FileInfo(_Path).Length < _Before);
            Assert.Equal(_Before, new FileInfo(_Path + ".bak").Length);

            // BookPack works from a Book that has only FileFullName set; Finished must come after
            // every Packing event.
            Book _Packed = new Book { FileFullName = _Path };
            List<string> _Events = new List<string>();
            BookPack _Pack = new BookPack(_Packed);
            _Pack.Packing += (s, e) => _Events.Add(e.TableName + " " + e.Progress);
            _Pack.Finished += (s, e) => _Events.Add("finished");
            _Pack.StartPack();
            Assert.Contains("_fields 100", _Events);
            Assert.Equal("finished", _Events.Last());
            using (BookDB _DB = Books.Open(_Path, true))
            {
                // Packing keeps the remaining ids as they were and does not renumber them.
                Assert.Equal(new object[] { 1L, 2L }, Books.Query(_DB, "select _auto_id from Table2 order by _auto_id").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
                Assert.Equal(new string('x', 20), Books.Query(_DB, "select Item from Table2").Rows[0][0]);
            }

            string _Text = Books.NewPath();
            // A plain text file is not a book, so PackBook throws a PackBookException that carries
            // the file's path.
            File.WriteAllText(_Text, "This is not a book file, only some text that is long enough to fill a header.");
            BookDB.PackBookException _Error = Assert.Throws<BookDB.PackBookException>(() => BookDB.PackBook(_Text, false, null));
            Assert.Equal(_Text, _Error.FileFullName);
        }

        [Fact]
        public void SchedulesAreMadeWrittenAndRead()
        {
            // The schedule update is skipped at creation, so the test can run it itself after the
            // lookup update and TwoTables.
            using (BookDB _DB = Books.New(null, false))
            {
                UpdateSchema.UpdateLookup(_DB, new Book());
                Book _Book = StructureTests.TwoTables(_DB);
                // Schedules stay disallowed until UpdateSchedule has run on the book.
                Assert.False(UpdateSchema.IsAllowSchedule(_Book));
                UpdateSchema.UpdateSchedule(_DB);
                Assert.True(UpdateSchema.IsAllowSchedule(_Book));

                // With no resource table and GUID "g1", the read gives Schedules, Resources and
                // Resources2, with one resource, "Default Schedule".
                DataSet _Shared = BookData.ReadSchedules(_DB, null, "", "", "", null, "g1", "", "", false);
                Assert.Equal(new[] { "Schedules", "Resources", "Resources2" }, _Shared.Tables.Cast<DataTable>().Select(t => t.TableName).ToArray());
                DataRow _Default = _Shared.Tables["Resources"].Rows.Cast<DataRow>().Single();
                Assert.Equal("Default Schedule", _Default["ResourceName"]);
                DataTable _Schedules = _Shared.Tables["Schedules"];
                DataRow _Meeting = _Schedules.NewRow();
                // UniqueID 0 marks a row to add; the writes return identities 1 and 2 in row
                // order.
                _Meeting["UniqueID"] = 0;
                _Meeting["StartDate"] = new DateTime(2026, 1, 5, 9, 0, 0);
                _Meeting["Subject"] = "Meet";
                _Meeting["ResourceID"] = _Default["ResourceID"];
                _Schedules.Rows.Add(_Meeting);
                // Loose has neither a start date nor a resource, yet it is stored and read back.
                DataRow _Loose = _Schedules.NewRow();
                _Loose["UniqueID"] = 0;
                _Loose["Subject"] = "Loose";
                _Schedules.Rows.Add(_Loose);
                List<BookSQLCommandResult> _Added = BookData.WriteSchedule(_DB, new List<DataRow> { _Meeting, _Loose }, "add", "g1");
                Assert.Equal(new[] { 1, 2 }, _Added.Select(r => r.Identity).ToArray());
                // Running the update again keeps the single resource and both schedules.
                UpdateSchema.UpdateSchedule(_DB);

                _Shared = BookData.ReadSchedules(_DB, null, "", "", "", null, "g1", "", "", false);
                Assert.Single(_Shared.Tables["Resources"].Rows);
                Assert.Equal(new object[] { "Meet", "Loose" }, _Shared.Tables["Schedules"].Rows.Cast<DataRow>().Select(r => r["Subject"]).ToArray());
                Assert.Equal(new DateTime(2026, 1, 5, 9, 0, 0), _Shared.Tables["Schedules"].Rows[0]["StartDate"]);
                // The GUID column holds the "g1" that was passed to WriteSchedule.
                Assert.Equal("g1", _Shared.Tables["Schedules"].Rows[0]["GUID"]);
                DataRow _Stored = _Shared.Tables["Schedules"].Rows[0];
                _Stored["Subject"] = "Moved";
                BookData.WriteSchedule(_DB, new List<DataRow> { _Stored }, "update", "g1");
                // Reading with the last argument set to true shows the updated subject.
                Assert.Equal("Moved", BookData.ReadSchedules(_DB, null, "", "", "", null, "g1", "", "", true).Tables["Schedules"].Rows[0]["Subject"]);
                BookData.WriteSchedule(_DB, new List<DataRow> { _Stored }, "delete", "g1");
                Assert.Equal(new object[] { "Loose" }, BookData.ReadSchedules(_DB, null, "", "", "", null, "g1", "", "", false).Tables["Schedules"].Rows.Cast<DataRow>().Select(r => r["Subject"]).ToArray());
                // After the delete of Meet, DeleteSchedule with "g1" reports no exception, and the
                // read below finds no rows left.
                Assert.Null(BookData.DeleteSchedule(_DB, "g1").Exception);
                DataTable _Bare = new DataTable();
                _Bare.Columns.Add("Subject");
                // A row with no UniqueID column makes the add throw, and the read that follows
                // shows that nothing was written.
                Assert.ThrowsAny<Exception>(() => BookData.WriteSchedule(_DB, new List<DataRow> { _Bare.Rows.Add("No id") }, "add", "g1"));
                Assert.Empty(BookData.ReadSchedules(_DB, null, "", "", "", null, "g1", "", "", false).Tables["Schedules"].Rows.Cast<DataRow>());

                BookSQL _Sql = _DB.GetBookSql(false);
                _Sql.ExecuteCommand("insert into Table1 ([Name], [Age]) values ('Ann', 3)");
                _Sql.ExecuteCommand("insert into Table1 ([Name], [Age]) values ('Bob', 0)");
                _Sql.ExecuteCommand("insert into Table2 ([Item]) values ('Pen')");
                // Table1's Name gives each resource its ResourceName and Age gives its Color,
                // after the default resource; Table2's rows go into Resources2.
                DataSet _ByPeople = BookData.ReadSchedules(_DB, _Book.Tables[1], "Name", "Photo", "Age", _Book.Tables[2], "g2", "", "", false);
                DataRow[] _Resources = _ByPeople.Tables["Resources"].Rows.Cast<DataRow>().ToArray();
                Assert.Equal(new[] { "Default Schedule", "Ann", "Bob" }, _Resources.Select(r => (string)r["ResourceName"]).ToArray());
                // Ann's Age of 3 becomes her Color.
                Assert.Equal(3, System.Convert.ToInt32(_Resources[1]["Color"]));
                // Bob's Age of 0 leaves his Color null.
                Assert.True(_Resources[2].IsNull("Color"));
                Assert.Equal("Pen", _ByPeople.Tables["Resources2"].Rows.Cast<DataRow>().Single()["Item"]);
                // With every field set to "[Not Set]", the read gives one resource with an empty
                // name.
                DataSet _NotSet = BookData.ReadSchedules(_DB, _Book.Tables[1], "[Not Set]", "[Not Set]", "[Not Set]", null, "g2", "1", "", true);
                Assert.Equal(new object[] { "" }, _NotSet.Tables["Resources"].Rows.Cast<DataRow>().Select(r => r["ResourceName"]).ToArray());
                // After the two "g2" reads, _resources holds three rows whose TBL_Index is not -1.
                Assert.Equal(3, Books.Query(_DB, "select * from _resources where TBL_Index <> -1").Rows.Count);
            }
        }
    }
}
