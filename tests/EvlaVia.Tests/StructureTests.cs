/*
 * Integration tests for the book schema layer on fresh book files: a shared builder writes a
 * two-table Book, and each test reads it back, reopens it read-only, or edits and rewrites it,
 * then checks both the in-memory model and the stored system tables. Each test gets its own file
 * from Books.New and disposes the BookDB through using.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.Book.DefaultValue;
using EvlaVia.BookCore.VistaDBBook;
using Xunit;

namespace EvlaVia.Tests
{
    public class StructureTests
    {
        /// <summary>
        /// Builds People (index 1) with one field of each of six base types, and Orders (index 2),
        /// writes them with WriteBook, and returns the in-memory Book so callers can edit and
        /// rewrite the same model; Name and Notes carry defaults to check the round trip.
        /// </summary>
        internal static Book TwoTables(BookDB pDB)
        {
            Book _Book = new Book();
            _Book.FileFullName = pDB.FileFullName;
            Table _People = _Book.AddNewTable("People", 1);
            _People.Description = "Who";
            _People.AddNewField("Name", 0, FieldBaseType.String, 40, "Full name", "The name").DefaultValue = "walk-in";
            _People.AddNewField("Age", 1, FieldBaseType.Number, 10, "Age", "In years");
            _People.AddNewField("Born", 2, FieldBaseType.DateTime, 8, "Born", "");
            _People.AddNewField("Active", 3, FieldBaseType.Boolean, 1, "Active", "");
            _People.AddNewField("Notes", 4, FieldBaseType.Memo, 0, "Notes", "").DefaultValue = "none";
            _People.AddNewField("Photo", 5, FieldBaseType.Image, 0, "Photo", "");
            Table _Orders = _Book.AddNewTable("Orders", 2);
            _Orders.AddNewField("Item", 0, FieldBaseType.String, 20, "Item", "What");
            _Orders.AddNewField("Amount", 1, FieldBaseType.Number, 10, "Amount", "");
            BookSchema.WriteBook(pDB, _Book);
            return _Book;
        }

        [Fact]
        public void WriteBookThenReadBookGivesTheTablesBack()
        {
            using (BookDB _DB = Books.New())
            {
                TwoTables(_DB);
                Book _Read = BookSchema.ReadBook(_DB);
                // Keys are sorted before comparing so the check does not depend on dictionary
                // order.
                Assert.Equal(new[] { 1, 2 }, _Read.Tables.Keys.OrderBy(k => k));
                Table _People = _Read.Tables[1];
                Assert.Equal("People", _People.Caption);
                Assert.Equal("Who", _People.Description);
                Field _Name = _People.Fields["Name"];
                Assert.Equal(FieldBaseType.String, _Name.BaseType);
                Assert.Equal(40m, _Name.Size);
                Assert.Equal("Full name", _Name.Caption);
                Assert.Equal("The name", _Name.Description);
                Assert.Equal(new[] { "walk-in", "none" }, new[] { _Name.DefaultValue, _People.Fields["Notes"].DefaultValue });
                Assert.Equal("In years", _People.Fields["Age"].Description);
                Assert.Equal(new[] { FieldBaseType.Number, FieldBaseType.DateTime, FieldBaseType.Boolean, FieldBaseType.Memo, FieldBaseType.Image },
                    new[] { "Age", "Born", "Active", "Notes", "Photo" }.Select(n => _People.Fields[n].BaseType).ToArray());
                Assert.Equal(20m, _Read.Tables[2].Fields["Item"].Size);
                Assert.Equal(2, _Read.Tables[2].Fields.Count);
                // Passing false to ReadBook on the same file yields no tables, unlike the default
                // call above.
                Assert.Empty(BookSchema.ReadBook(_DB, false).Tables.Keys);
            }
        }
    
        [Fact]
        public void BookDBOpensReadWriteAndReadOnly()
        {
            string _Path;
            using (BookDB _DB = Books.New())
            {
                _Path = _DB.FileFullName;
                Assert.False(_DB.IsReadOnly);
                // A new book's title is the file name without extension, and its description
                // starts empty.
                Assert.Equal(Path.GetFileNameWithoutExtension(_Path), _DB.GetTitle());
                Assert.Equal("", _DB.Description);
                _DB.Description = "My shop";
                Assert.Empty(_DB.GetAllTablesIndex());
                // On an empty book the next index is 1; after tables 1 and 2 are written it is 3.
                Assert.Equal(1, _DB.GetNewTableIndex());
                TwoTables(_DB);
                Assert.Equal(new[] { 1, 2 }, _DB.GetAllTablesIndex());
                Assert.Equal(3, _DB.GetNewTableIndex());
                Assert.True(_DB.FindTableIndex(2));
                Assert.False(_DB.FindTableIndex(3));
                // Physical tables are named "Table" plus the index, so index 2 maps to Table2, and
                // FindTableIndex checks that name.
                Assert.Equal(new[] { "Table1", "Table2" }, _DB.GetAllTablesName());
                // An unknown table name gives null from both calls instead of throwing.
                Assert.Null(_DB.OpenTableSchema("Table9"));
                Assert.Null(_DB.OpenTable("Table9"));
                // People defines six fields but its physical table has eight columns.
                Assert.Equal(8, _DB.OpenTableSchema("Table1").ColumnCount);

                // A raw schema is created and then disposed, and the later calls reopen it by
                // name, so create, alter and drop are each checked on their own.
                using (VistaDB.DDA.IVistaDBTableSchema _Schema = _DB.NewTableSchema("Table7"))
                {
                    _Schema.AddColumn("Code", VistaDB.VistaDBType.NVarChar, 5);
                    _DB.CreateTable(_Schema);
                }
                VistaDB.DDA.IVistaDBTableSchema _Altered = _DB.OpenTableSchema("Table7");
                _Altered.AddColumn("Extra", VistaDB.VistaDBType.Int);
                _DB.AlterTable("Table7", _Altered);
                Assert.NotNull(_DB.OpenTableSchema("Table7")["Extra"]);
                _DB.DropTable("Table7");
                // After the drop, index 7 is no longer found, which ties Table7 to index 7.
                Assert.False(_DB.FindTableIndex(7));
            }
            // The description set above must persist after the first connection is disposed and
            // the file is reopened read-only.
            using (BookDB _ReadOnly = Books.Open(_Path, true))
            {
                Assert.True(_ReadOnly.IsReadOnly);
                Assert.Equal("My shop", _ReadOnly.Description);
                Assert.True(_ReadOnly.GetBookSql(true).IsConnectionOpened);
                Assert.Equal(2, BookSchema.ReadBook(_ReadOnly).Tables.Count);
                VistaDB.DDA.IVistaDBTableSchema _Schema = _ReadOnly.OpenTableSchema("Table1");
                Assert.Throws<BookDB.ReadonlyException>(() => _ReadOnly.CreateTable(_ReadOnly.NewTableSchema("Table8")));
                Assert.Throws<BookDB.ReadonlyException>(() => _ReadOnly.AlterTable("Table1", _Schema));
                Assert.Throws<BookDB.ReadonlyException>(() => _ReadOnly.DropTable("Table1"));
                Assert.NotNull(_ReadOnly.GetBookSql(false).ExecuteCommand("delete from _tables").Exception);
            }
            // Opening a path with no book file behind it throws.
            Assert.ThrowsAny<Exception>(() => Books.Open(Books.NewPath(), true));
        }

        [Fact]
        public void WriteBookAltersTablesAndKeepsTheRows()
        {
            using (BookDB _DB = Books.New())
            {
                Book _Book = TwoTables(_DB);
                _DB.GetBookSql(false).ExecuteCommand("insert into Table1 ([Name], [Age], [Notes]) values ('Ann', 30, 'x')");
                Table _People = _Book.Tables[1];
                Field _Name = _People.Fields["Name"];
                // Fields are keyed by name, so a rename removes the old key, changes Name, and
                // re-adds the field under the new key.
                _People.Fields.Remove("Name");
                _Name.Name = "FullName";
                _Name.Size = 80;
                _People.Fields["FullName"] = _Name;
                _People.Fields["Age"].BaseType = FieldBaseType.String;
                _People.Fields["Age"].Size = 10;
                _People.Fields.Remove("Notes");
                // Order -1 sorts Email ahead of every existing field in the FieldComparer check
                // below.
                _People.AddNewField("Email", -1, FieldBaseType.String, 30, "Email", "");
                // Dropping Orders from the model makes WriteBook remove its physical table and
                // metadata.
                _Book.Tables.Remove(2);
                BookSchema.WriteBook(_DB, _Book);

                Assert.Equal(new[] { 1 }, _DB.GetAllTablesIndex());
                Table _Read = BookSchema.ReadBook(_DB).Tables[1];
                List<Field> _Fields = _Read.Fields.Values;
                _Fields.Sort(new Field.FieldComparer());
                // Notes is gone, and the kept fields retain their original relative order after
                // Email.
                Assert.Equal(new[] { "Email", "FullName", "Age", "Born", "Active", "Photo" }, _Fields.Select(f => f.Name).ToArray());
                Assert.Equal(80m, _Read.Fields["FullName"].Size);
                Assert.Equal(FieldBaseType.String, _Read.Fields["Age"].BaseType);
                // The renamed field keeps its UniqueID, and the row inserted earlier still reads
                // Ann under FullName, so data survives the rename and the resize from 40 to 80.
                Assert.Equal(_Name.UniqueID, _Read.Fields["FullName"].UniqueID);
                DataRow _Row = Books.Query(_DB, "select * from Table1").Rows[0];
                Assert.Equal("Ann", _Row["FullName"]);
                // After Age is changed to String, the stored 30 comes back as the string "30"; the
                // new Email column gives "" for the existing row.
                Assert.Equal("30", _Row["Age"]);
                Assert.Equal("", _Row["Email"]);
                Assert.False(_Row.Table.Columns.Contains("Notes"));
                // No _fields rows remain for the removed table 2 or under the old name Name.
                Assert.Equal(0, Books.Query(_DB, "select * from _fields where INF_TBL_Index = 2 or INF_FieldName = 'Name'").Rows.Count);
            }
        }

        [Fact]
        public void FieldOptionsRelationsAndRemovalAreStored()
        {
            using (BookDB _DB = Books.New())
            {
                Book _Book = TwoTables(_DB);
                Table _People = _Book.Tables[1], _Orders = _Book.Tables[2];
                Field _Name = _People.Fields["Name"];
                _Name.Lookup.FieldMappings["Item"] = "Item caption";
                _Name.Lookup.FieldMappings["Amount"] = "Amount caption";
                _Name.Lookup.ReplacementList["Item"] = new Lookup.LookupReplacement("Item", "Amount > 1");
                _Name.DefaultOptions.Enabled = true;
                _Name.DefaultOptions.Data = new AutoIncrement { DefaultPattern = "P-{n:0}" }.Serialize();
                _People.Fields["Age"].DetailAggregate = new DetailAggregate { Enabled = true, DetailTableIndex = 2, FieldName = "Amount", Aggregate = AggregateType.Average };
                BookSchema.WriteBook(_DB, _Book);
                // The relation is written after WriteBook, and it makes table 1 the parent of
                // Orders, so ParentTableIndex reads back as 1.
                BookSchema.WriteTableRelation(_DB, _People, _Orders);

                Book _Read = BookSchema.ReadBook(_DB);
                Field _ReadName = _Read.Tables[1].Fields["Name"];
                Assert.Equal(new[] { "Item", "Amount" }, _ReadName.Lookup.FieldMappings.Keys);
                Assert.Equal("Amount caption", _ReadName.Lookup.FieldMappings["Amount"]);
                Assert.Equal("Amount > 1", _ReadName.Lookup.ReplacementList["Item"].Expression);
                Assert.True(_ReadName.DefaultOptions.Enabled);
                Assert.Equal("P-{n:0}", ((AutoIncrement)new AutoIncrement().Deserialize(_ReadName.DefaultOptions.Data)).DefaultPattern);
                Assert.False(_Read.Tables[1].Fields["Age"].DefaultOptions.Enabled);
                Assert.Equal(AggregateType.Average, _Read.Tables[1].Fields["Age"].DetailAggregate.Aggregate);
                Assert.Equal(1, _Read.Tables[2].ParentTableIndex);
                Table _Single = BookSchema.ReadSingleTable(_DB, _Read, 2);
                Assert.Equal("Orders", _Single.Caption);
                // A table index that is not in the book gives null.
                Assert.Null(BookSchema.ReadSingleTable(_DB, _Read, 5));

                // FreeDetailTable resets ParentTableIndex to 0 both on the in-memory table and in
                // the stored schema.
                BookData.FreeDetailTable(_DB, _Orders);
                Assert.Equal(0, _Orders.ParentTableIndex);
                Assert.Equal(0, BookSchema.ReadBook(_DB).Tables[2].ParentTableIndex);

                BookSchema.WriteTableRelation(_DB, _People, _Orders);
                // The relation is restored and a tag row is added, so RemoveTable has rows to
                // delete in _tags as well as in the other system tables.
                _DB.GetBookSql(false).ExecuteCommand("insert into _tags (TAG_TBL_Index, TAG_Data_auto_id, TAG_text) values (1, 1, 'tag')");
                // Removing table 1 drops its physical table, clears its rows from every system
                // table queried below, and leaves Orders with ParentTableIndex 0.
                BookSchema.RemoveTable(_DB, 1);
                Assert.False(_DB.FindTableIndex(1));
                foreach (string _Sql in new[] { "select * from _fields where INF_TBL_Index = 1", "select * from _lookups where LUP_TBL_Index = 1",
                    "select * from _settings where SET_TBL_Index = 1", "select * from _tags where TAG_TBL_Index = 1", "select * from _tables where TBL_Index = 1" })
                    Assert.Equal(0, Books.Query(_DB, _Sql).Rows.Count);
                Assert.Equal(0, BookSchema.ReadBook(_DB).Tables[2].ParentTableIndex);
            }
        }
    }
}
