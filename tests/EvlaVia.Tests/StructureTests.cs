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
        internal static Book TwoTables(BookDB pDB)
        {
            Book _Book = new Book();
            _Book.FileFullName = pDB.FileFullName;
            Table _People = _Book.AddNewTable("People", 1);
            _People.Description = "Who";
            _People.AddNewField("Name", 0, FieldBaseType.String, 40, "Full name", "The name");
            _People.AddNewField("Age", 1, FieldBaseType.Number, 10, "Age", "In years");
            _People.AddNewField("Born", 2, FieldBaseType.DateTime, 8, "Born", "");
            _People.AddNewField("Active", 3, FieldBaseType.Boolean, 1, "Active", "");
            _People.AddNewField("Notes", 4, FieldBaseType.Memo, 0, "Notes", "");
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
                Assert.Equal(new[] { 1, 2 }, _Read.Tables.Keys.OrderBy(k => k));
                Table _People = _Read.Tables[1];
                Assert.Equal("People", _People.Caption);
                Assert.Equal("Who", _People.Description);
                Field _Name = _People.Fields["Name"];
                Assert.Equal(FieldBaseType.String, _Name.BaseType);
                Assert.Equal(40m, _Name.Size);
                Assert.Equal("Full name", _Name.Caption);
                Assert.Equal("The name", _Name.Description);
                Assert.Equal("In years", _People.Fields["Age"].Description);
                Assert.Equal(new[] { FieldBaseType.Number, FieldBaseType.DateTime, FieldBaseType.Boolean, FieldBaseType.Memo, FieldBaseType.Image },
                    new[] { "Age", "Born", "Active", "Notes", "Photo" }.Select(n => _People.Fields[n].BaseType).ToArray());
                Assert.Equal(20m, _Read.Tables[2].Fields["Item"].Size);
                Assert.Equal(2, _Read.Tables[2].Fields.Count);
                Assert.Empty(BookSchema.ReadBook(_DB, false).Tables.Keys);
            }
        }
    }
}
