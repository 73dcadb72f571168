/*
 * Builds a Contacts table with three fields, one of them computed by an SQL expression, and prints
 * the field list for its select. It then draws a result from an AutoIncrement pattern whose number
 * comes from an event handler, prints the sizes of the two icon sets, and prints what
 * BookDB.IsOk() returns.
 */
using System;
using EvlaVia.BookCore.Book;
using EvlaVia.BookCore.Book.DefaultValue;
using EvlaVia.BookCore.VistaDBBook;
using EvlaVia.BookImageSet;

namespace Example
{
    /// <summary>
    /// Shows the two libraries as a caller uses them; it holds no key, so no book file opens.
    /// </summary>
    class Program
    {
        static void Main()
        {
            Book book = new Book();
            Table contacts = book.AddNewTable("Contacts", 1);
            contacts.AddNewField("Name", 0, FieldBaseType.String, 50, "Name", "");
            contacts.AddNewField("Born", 1, FieldBaseType.DateTime, 8, "Born", "");
            Field age = contacts.AddNewField("Age", 2, FieldBaseType.Number, 10, "Age", "");
            age.ExpressionType = FieldExpressType.SQLExpression;
            age.ExpressionString = "2026 - DATEPART(year, Born)";
            Console.WriteLine("Select list of " + contacts.GetTableName() + ": " + string.Join(", ", contacts.GetAllFieldsName(true, true, null)));

            int next = 41;
            AutoIncrement pattern = new AutoIncrement { DefaultPattern = "INV-{d:yyyyMMdd}-{n:0000}" };
            // The handler raises next before reading it, so the first request gets 42, not 41.
            pattern.NumberRequest += (sender, e) => e.Number = ++next;
            Console.WriteLine("AutoIncrement: " + pattern.GetResult(false));

            Console.WriteLine("Icons: " + ImageSet.SmallIconList.Count + " small, " + ImageSet.LargeIconList.Count + " large; "
                + "\"search\" is " + ImageSet.SmallIconList["search"].Size + " and " + ImageSet.LargeIconList["search"].Size);

            Console.WriteLine("BookDB.IsOk(): " + BookDB.IsOk());
        }
    }
}
