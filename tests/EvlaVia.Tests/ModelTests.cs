/*
 * Exercises the in-memory model without a database: table and field definitions and the SQL field
 * lists built from them, default values converted by base type, ordered settings collections, deep
 * copies and byte serialization, AutoIncrement patterns filled through the NumberRequest event,
 * views and their titles, small helpers and exception types, and the licence and BookDB gates.
 * Sample builds the book that several tests share. The assembly attribute turns off parallel runs
 * because static state such as the BookLicense event, BookDB.UpdateInfo and the ImageSet
 * dictionaries is shared across test classes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.Book.DefaultValue;
using EvlaVia.BookCore.Book.View;
using EvlaVia.BookCore.BookException;
using EvlaVia.BookCore.Common;
using EvlaVia.BookCore.LIC;
using EvlaVia.BookCore.VistaDBBook;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvlaVia.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// Builds a fresh Book holding table index 3, captioned Orders, with fields at positions
        /// 0–2. Total is an SQL expression Qty*2. The owning book comes back through pBook so
        /// callers can check that the table is registered under its index.
        /// </summary>
        static Table Sample(out Book pBook)
        {
            pBook = new Book();
            Table _Table = pBook.AddNewTable("Orders", 3);
            _Table.AddNewField("Name", 0, FieldBaseType.String, 50, "Name", "");
            _Table.AddNewField("Qty", 1, FieldBaseType.Number, 10, "Quantity", "");
            Field _Total = _Table.AddNewField("Total", 2, FieldBaseType.Number, 10, "Total", "");
            _Total.ExpressionType = FieldExpressType.SQLExpression;
            _Total.ExpressionString = "Qty*2";
            return _Table;
        }

        [Fact]
        public void BookDefinesTablesAndFields()
        {
            Book _Book;
            Table _Table = Sample(out _Book);
            // Tables is keyed by the index given to AddNewTable, and the stored name comes from
            // it: index 3 gives Table3, while ToString gives the caption.
            Assert.Same(_Table, _Book.Tables[3]);
            Assert.Equal("Table3", _Table.GetTableName());
            Assert.Equal("Orders", _Table.ToString());
            // Adding a field under an existing name replaces it. The count stays at 3 and the
            // dictionary entry now points to the new object.
            Field _Replaced = _Table.AddNewField("Qty", 5, FieldBaseType.Number, 8, "Count", "");
            Assert.Same(_Replaced, _Table.Fields["Qty"]);
            Assert.Equal(3, _Table.Fields.Count);

            // The first argument toggles square brackets. The second turns an SQL-expression field
            // into "(expression) as name". A list in the third argument limits the output to the
            // names it holds.
            Assert.Equal(new[] { "[Name]", "[Qty]", "(Qty*2) as [Total]" }, _Table.GetAllFieldsName(true, true, null));
            Assert.Equal(new[] { "Name", "Qty", "(Qty*2) as Total" }, _Table.GetAllFieldsName(false, true, null));
            Assert.Equal(new[] { "[Name]", "[Qty]", "[Total]" }, _Table.GetAllFieldsName(true, false, null));
            Assert.Equal(new[] { "Qty" }, _Table.GetAllFieldsName(false, true, new List<string> { "Qty" }));

            // The count drops from 3 to 2 once Name is given UniqueID 7. GetFieldByUniqueId finds
            // that field and returns null for an id no field holds.
            Assert.Equal(3, _Table.GetAllNewFields().Count);
            _Table.Fields["Name"].UniqueID = 7;
            Assert.Same(_Table.Fields["Name"], _Table.GetFieldByUniqueId(7));
            Assert.Null(_Table.GetFieldByUniqueId(8));
            Assert.Equal(2, _Table.GetAllNewFields().Count);

            Assert.Equal("Name [Name]", _Table.Fields["Name"].ToString());
            // Qty was re-added at position 5, so Qty against Total gives 1 (5 > 2) and Name
            // against Total gives -1 (0 < 2). Both results agree with ordering by position, not by
            // name.
            Assert.Equal(1, new Field.FieldComparer().Compare(_Table.Fields["Qty"], _Table.Fields["Total"]));
            Assert.Equal(-1, new Field.FieldComparer().Compare(_Table.Fields["Name"], _Table.Fields["Total"]));
            _Table.Fields["Name"].Lookup.LookupKeyField = "Code";
            Assert.Equal("Name [Code]", _Table.Fields["Name"].Lookup.ToString());
            // A Lookup that belongs to no field renders an empty name before the bracketed key.
            Assert.Equal(" [Code]", new Lookup { LookupKeyField = "Code" }.ToString());

            Assert.Equal("New Book", _Book.GetTitle());
            // Before a file is set the title is New Book. ToString drops only the last extension,
            // so My.Shop.vdb gives My.Shop.
            _Book.FileFullName = "/tmp/My.Shop.vdb";
            Assert.Equal("My.Shop", _Book.ToString());
            // The underscore-prefixed examples count as system tables and fields, while Table1 and
            // Name do not.
            Assert.True(Book.IsSystemTable("_tables"));
            Assert.False(Book.IsSystemTable("Table1"));
            Assert.True(Book.IsSystemField("_auto_id_parent"));
            Assert.False(Book.IsSystemField("Name"));
        }

        [Fact]
        public void FieldGivesItsActualDefaultValue()
        {
            // One DefaultValue text is converted by BaseType: String keeps 12.5 as text and Number
            // parses it to 12.5m.
            Field _Field = new Field { DefaultValue = "12.5" };
            _Field.BaseType = FieldBaseType.String;
            Assert.Equal("12.5", _Field.GetActualDefaultValue());
            _Field.BaseType = FieldBaseType.Number;
            Assert.Equal(12.5m, _Field.GetActualDefaultValue());
            _Field.BaseType = FieldBaseType.Boolean;
            // Text that cannot be parsed maps to a fallback rather than throwing. As Boolean, 12.5
            // gives false; abc as Number gives 0m; a bad date gives DBNull.Value; an Image field
            // always gives DBNull.Value.
            Assert.Equal(false, _Field.GetActualDefaultValue());
            _Field.BaseType = FieldBaseType.DateTime;
            Assert.Equal(DBNull.Value, new Field { BaseType = FieldBaseType.DateTime, DefaultValue = "not a date" }.GetActualDefaultValue());
            Assert.Equal(new DateTime(2024, 3, 15), new Field { BaseType = FieldBaseType.DateTime, DefaultValue = "2024-03-15" }.GetActualDefaultValue());
            Assert.Equal(true, new Field { BaseType = FieldBaseType.Boolean, DefaultValue = "true" }.GetActualDefaultValue());
            Assert.Equal(0m, new Field { BaseType = FieldBaseType.Number, DefaultValue = "abc" }.GetActualDefaultValue());
            Assert.Equal(DBNull.Value, new Field { BaseType = FieldBaseType.Image }.GetActualDefaultValue());
        }

        [Fact]
        public void CollectionKeepsKeysInOrderAndMovesThem()
        {
            // Keys keep their insertion order. The two-argument indexer returns the fallback for a
            // missing key, while the one-argument indexer throws KeyNotFoundException.
            BaseStringSettings _Settings = new BaseStringSettings();
            _Settings["a"] = "1";
            _Settings["b"] = "2";
            _Settings["c"] = "3";
            Assert.Equal("none", _Settings["x", "none"]);
            Assert.Equal("2", _Settings["b", "none"]);
            Assert.Throws<KeyNotFoundException>(() => _Settings["x"]);
            // MoveUp swaps a key with the one before it and MoveDown with the one after, with
            // values moving alongside: a,b,c becomes a,c,b and then c,a,b. Moving the first key up
            // or the last key down leaves the order unchanged.
            _Settings.MoveUp("c");
            Assert.Equal(new[] { "a", "c", "b" }, _Settings.Keys);
            Assert.Equal(new[] { "1", "3", "2" }, _Settings.Values);
            _Settings.MoveDown("a");
            Assert.Equal(new[] { "c", "a", "b" }, _Settings.Keys);
            _Settings.MoveUp("c");
            _Settings.MoveDown("b");
            Assert.Equal(new[] { "c", "a", "b" }, _Settings.Keys);
            // Removing an absent key does not throw, and FindValueByKey returns null for an absent
            // key.
            _Settings.Remove("x");
            _Settings.Remove("a");
            Assert.Equal(2, _Settings.Count);
            Assert.True(_Settings.ContainsKey("b") && _Settings.ContainsValue("3") && !_Settings.ContainsValue("1"));
            Assert.Equal("3", _Settings.FindValueByKey("c"));
            Assert.Null(_Settings.FindValueByKey("a"));
            _Settings.Clear();
            Assert.Equal(0, _Settings.Count);

            BaseSettingsObject _Object = new BaseSettingsObject();
            // BinarySettings behaves the same way for byte arrays, and null is accepted as the
            // fallback.
            _Object.BinarySettings["data"] = new byte[] { 1 };
            Assert.Null(_Object.BinarySettings["none", null]);
            Assert.Equal(new byte[] { 1 }, _Object.BinarySettings["data"]);
        }

        [Fact]
        public void ObjectsCopyAndStoreAsBinary()
        {
            Book _Book;
            Table _Table = Sample(out _Book);
            _Book.Description = "Shop";
            // Clone gives a deep copy: changing a caption in the copy leaves the original field's
            // caption as Name.
            Book _Copy = _Book.Clone<Book>();
            Assert.NotSame(_Book, _Copy);
            Assert.Equal("Shop", _Copy.Description);
            Assert.Equal("Qty*2", _Copy.Tables[3].Fields["Total"].ExpressionString);
            _Copy.Tables[3].Fields["Name"].Caption = "Changed";
            Assert.Equal("Name", _Table.Fields["Name"].Caption);

            AutoIncrement _Pattern = new AutoIncrement { DefaultPattern = "A-{n:00}", ResetPattern = "{d:yyyy}" };
            // Serialize and Deserialize round-trip the pattern settings through a byte array.
            // Deserialize is called on a throwaway instance and its result is cast to the concrete
            // type.
            AutoIncrement _Read = (AutoIncrement)new AutoIncrement().Deserialize(_Pattern.Serialize());
            Assert.Equal("A-{n:00}", _Read.DefaultPattern);
            Assert.Equal("{d:yyyy}", _Read.ResetPattern);
            DetailAggregate _Aggregate = new DetailAggregate { DetailTableIndex = 4, FieldName = "Qty", Aggregate = AggregateType.Maximum, Enabled = true };
            DetailAggregate _ReadAggregate = (DetailAggregate)_Aggregate.Deserialize(_Aggregate.Serialize());
            Assert.Equal(4, _ReadAggregate.DetailTableIndex);
            Assert.Equal(AggregateType.Maximum, _ReadAggregate.Aggregate);
            // Null input gives null. Bytes holding another serialized type raise
            // SerializationException instead of returning an object.
            Assert.Null(new AutoIncrement().Deserialize((byte[])null));
            MemoryStream _Foreign = new MemoryStream();
            new BinaryFormatter().Serialize(_Foreign, new Version(1, 2));
            Assert.Throws<SerializationException>(() => new AutoIncrement().Deserialize(_Foreign.ToArray()));
        }

        [Fact]
        public void AutoIncrementFillsItsPattern()
        {
            // {d:...} formats the current date, {n:...} formats the number a NumberRequest handler
            // supplies, and {@Shop} takes FieldValueList["Shop"]. With number 42 this yields INV-,
            // then the year, then -0042-North.
            AutoIncrement _Pattern = new AutoIncrement { DefaultPattern = "INV-{d:yyyy}-{n:0000}-{@Shop}", ResetPattern = "{d:yyyy}" };
            _Pattern.FieldValueList["Shop"] = "North";
            List<AutoIncrement.NumberRequestArgs> _Requests = new List<AutoIncrement.NumberRequestArgs>();
            // GetResult(true) raises NumberRequest exactly once. It sets IsPeek and passes
            // ResetPattern already filled in, here the current year.
            _Pattern.NumberRequest += (s, e) => { _Requests.Add(e); e.Number = 42; };
            string _Year = DateTime.Now.Year.ToString();
            Assert.Equal("INV-" + _Year + "-0042-North", _Pattern.GetResult(true));
            Assert.Single(_Requests);
            Assert.True(_Requests[0].IsPeek);
            Assert.Equal(_Year, _Requests[0].ResetPattern);

            // A backslash before a brace keeps the token as literal text, backslash included, and
            // raises no NumberRequest. An unclosed {n:00 is also left as it is.
            AutoIncrement _Escaped = new AutoIncrement { DefaultPattern = "No \\{n:0}" };
            _Escaped.NumberRequest += (s, e) => _Requests.Add(e);
            Assert.Equal("No \\{n:0}", _Escaped.GetResult(false));
            Assert.Single(_Requests);
            Assert.Equal("{n:00", new AutoIncrement { DefaultPattern = "{n:00" }.GetResult(false));
            // Escaping applies per token: the escaped date token is copied as text, while the
            // following {n:0} is still filled with 7.
            AutoIncrement _Mixed = new AutoIncrement { DefaultPattern = "\\{d:yyyy} {n:0}" };
            _Mixed.NumberRequest += (s, e) => e.Number = 7;
            Assert.Equal("\\{d:yyyy} 7", _Mixed.GetResult(false));

            // With no handler attached, AutoNumber gives 1. With a handler, the GetResult argument
            // reaches it as IsPeek, giving 5 for true and 6 for false here.
            AutoNumber _Number = new AutoNumber();
            Assert.Equal(1m, _Number.GetResult(false));
            _Number.NumberRequest += (s, e) => e.Number = e.IsPeek ? 5 : 6;
            Assert.Equal(5m, _Number.GetResult(true));
            Assert.Equal(6m, _Number.GetResult(false));
        }

        [Fact]
        public void ViewsShowTheirTableAndTitle()
        {
            Book _Book;
            Table _Table = Sample(out _Book);
            _Table.Fields["Qty"].DisplayFormat = "0.00";
            // TableView takes the table's index and every field in order. Each FieldView copies
            // the field's DisplayFormat as its Format.
            TableView _TableView = new TableView(_Table);
            Assert.Equal(3, _TableView.TableIndex);
            Assert.Equal(new[] { "Name", "Qty", "Total" }, _TableView.Fields.Keys.ToArray());
            Assert.Equal("0.00", _TableView.Fields["Qty"].Format);
            _TableView.RemoveField("Total");
            Assert.False(_TableView.Fields.ContainsKey("Total"));
            FieldView _Quantity = _TableView.Fields["Qty"];
            // A FieldView shows its caption and appends the aggregate in brackets once one is set.
            // A GroupLevel of 1 turns IsGrouped on.
            Assert.Equal("Quantity", _Quantity.ToString());
            _Quantity.Aggregate = AggregateType.Sum;
            Assert.Equal("Quantity (Sum)", _Quantity.ToString());
            Assert.False(_Quantity.IsGrouped);
            _Quantity.GroupLevel = 1;
            Assert.True(_Quantity.IsGrouped);

            View _View = new View { TableView = _TableView };
            // The title is the file name without its last extension, or New View when no file is
            // set. A name that starts with a dot, such as .hidden, is kept whole.
            Assert.Equal("New View", _View.GetTitle());
            _View.FileFullName = "/tmp/Sales.view";
            Assert.Equal("Sales", _View.ToString());
            Assert.Equal(".hidden", new View { FileFullName = "/tmp/.hidden" }.GetTitle());
            // File names compare ignoring case, so /TMP/sales.VIEW equals Sales.view and Zoo sorts
            // after it. Anything that is not a View, null included, gives -1.
            Assert.Equal(0, _View.CompareTo(new View { FileFullName = "/TMP/sales.VIEW" }));
            Assert.True(_View.CompareTo(new View { FileFullName = "/tmp/Zoo.view" }) < 0);
            Assert.Equal(-1, _View.CompareTo("text"));
            Assert.Equal(-1, _View.CompareTo(null));
        }

        /// <summary>
        /// Target type for the enum conversion that turns the text green into a member.
        /// </summary>
        enum Colour { Red, Green }

        [Fact]
        public void HelpersReadNamesAndRows()
        {
            // NameWithExtension drops only the final extension. A name that starts with a dot
            // keeps it, and a null FileInfo gives an empty string.
            Assert.Equal("book", new BookFileInfo("/tmp/book.vdb").NameWithExtension);
            Assert.Equal("book.old", new BookFileInfo("/tmp/book.old.vdb").ToString());
            Assert.Equal("plain", new BookFileInfo(new System.IO.FileInfo("/tmp/plain")).NameWithExtension);
            Assert.Equal(".hidden", new BookFileInfo("/tmp/.hidden").NameWithExtension);
            Assert.Equal("", new BookFileInfo((System.IO.FileInfo)null).NameWithExtension);

            DataTable _Table = new DataTable();
            _Table.Columns.Add("Number", typeof(int));
            _Table.Columns.Add("Colour", typeof(string));
            _Table.Rows.Add(DBNull.Value, "green");
            DataRow _Row = _Table.Rows[0];
            // DefaultValue<T> returns the fallback for a missing column or a DBNull cell and
            // parses green into Colour.Green. Otherwise it returns the stored value, and T must
            // match the column type: asking for long from an int column throws
            // InvalidCastException.
            Assert.Equal(9, _Row.DefaultValue("Missing", 9));
            Assert.Equal(9, _Row.DefaultValue("Number", 9));
            Assert.Equal(Colour.Green, _Row.DefaultValue("Colour", Colour.Red));
            _Row["Number"] = 4;
            Assert.Equal(4, _Row.DefaultValue("Number", 9));
            Assert.Throws<InvalidCastException>(() => _Row.DefaultValue<long>("Number", 9));

            // Each exception type carries its extra data as a property: the security type, the
            // book version, or the old path of a conversion. NewFileConvertException is checked to
            // derive from BaseException.
            SecuriyException _Security = new SecuriyException(SecurityExceptionType.InvalidPassword, "wrong");
            Assert.Equal("wrong", _Security.Message);
            Assert.Equal(SecurityExceptionType.InvalidPassword, _Security.Type);
            VersionException _Version = new VersionException(BookVersion.VersionNumber.Version1, "old");
            Assert.Equal(BookVersion.VersionNumber.Version1, _Version.Version);
            NewFileConvertException _Convert = new NewFileConvertException("new", "old", "exists");
            Assert.Equal("old", _Convert.OldFilePath);
            Assert.IsAssignableFrom<BaseException>(_Convert);
        }

        [Fact]
        public void LicenceChecksStayClosedWithoutTheirKeys()
        {
            // IsRegistered consults RequestLicense subscribers: it is false with none attached and
            // true while a handler sets IsRegistered. The handler is removed in finally because
            // the event is static and would otherwise reach later tests.
            Assert.False(BookLicense.IsRegistered());
            EventHandler<BookLicense.RequestLicenseArgs> _Handler = (s, e) => e.IsRegistered = true;
            BookLicense.RequestLicense += _Handler;
            try
            {
                Assert.True(BookLicense.IsRegistered());
            }
            finally
            {
                BookLicense.RequestLicense -= _Handler;
            }
            Assert.False(BookLicense.IsRegistered());

            // After UpdateInfo is given no key, IsOk is false, and a new BookDB leaves
            // FileFullName empty and creates no file at the path. Books.Key is restored at the end
            // so later tests can open databases.
            string _Path = Books.NewPath();
            BookDB.UpdateInfo("");
            Assert.False(BookDB.IsOk());
            using (BookDB _Closed = new BookDB(_Path, ""))
            {
                Assert.Equal("", _Closed.FileFullName);
                Assert.False(System.IO.File.Exists(_Path));
            }
            BookDB.UpdateInfo(Books.Key);
            Assert.True(BookDB.IsOk());
        }
    }
}
