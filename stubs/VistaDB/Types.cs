// VistaDB stand-in (stubs/VistaDB): own code written from the core's calls, not the maker's
// library. It keeps a book in one SQLite file through Mono.Data.Sqlite.
namespace VistaDB
{
    /// <summary>
    /// Column types; a column is declared in SQLite as "VDB_" and the type's name.
    /// </summary>
    public enum VistaDBType
    {
        BigInt, Bit, Char, DateTime, Decimal, Float, Image, Int, Money, NChar, NText, NVarChar,
        SmallDateTime, SmallInt, SmallMoney, Text, Timestamp, TinyInt, VarChar
    }

    public enum VistaDBDatabaseOpenMode
    {
        NonexclusiveReadOnly,
        NonexclusiveReadWrite
    }
}
