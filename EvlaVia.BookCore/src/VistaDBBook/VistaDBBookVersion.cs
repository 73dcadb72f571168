/*
 * Detects which schema generation a book database uses and converts between the book's field base
 * types and VistaDB column types. CheckVersion tells generations apart by which settings table can
 * be queried, so it depends only on schema, not on any stored version number. BookConvert maps
 * each FieldBaseType to one VistaDB type. The reverse map groups whole families of VistaDB types
 * into one base type, so a round trip starting from a FieldBaseType returns the same value, but
 * one starting from a VistaDB type may not.
 */
using System;
using VistaDB.DDA;
using System.Security.Cryptography;
using VistaDB;
using VistaDB.Provider;
using EvlaVia.BookCore.Common;
using EvlaVia.BookCore.Book;
using System.Data;

namespace EvlaVia.BookCore.VistaDBBook
{
        public static class BookVersion
        {
                public enum VersionNumber
                {
                        Unknown = 0,
                        Version1 = 1,
                        Version2 = 2
                }
                /// <summary>
                /// Tries the current layout first, then the older one. Version2 if _settings is
                /// queryable, Version1 if only _setting is, otherwise Unknown. The starting value
                /// is overwritten on every path. The BookSQL is disposed when the block ends.
                /// </summary>
                public static VersionNumber CheckVersion(BookDB _DB)
                {
                        VersionNumber oRes = VersionNumber.Version2;

                        DataTable dtb = new DataTable();
                        using (BookSQL _SQL = new BookSQL(_DB))
                        {
                                try
                                {
                                        _SQL.FillDataTable("select * from _settings", dtb);
                                        oRes = VersionNumber.Version2;
                                }
                                catch (System.Exception)
                                {
                                        try
                                        {
                                                // Only success matters: the query counts as Version1
                                                // even if no row has the 'version' key, because the
                                                // result is never inspected.
                                                _SQL.FillDataTable("select * from _setting where SET_Key='version'", dtb);
                                                oRes = VersionNumber.Version1;
                                        }
                                        catch (Exception)
                                        {
                                                oRes = VersionNumber.Unknown;
                                        }
                                }
                        }

                        return oRes;
                }

        }
        public static class BookConvert
        {
                /// <summary>
                /// Each base type maps to exactly one column type. Numbers are stored as Decimal,
                /// and Memo as NText rather than NVarChar.
                /// </summary>
                public static VistaDBType ConvertType2Vista(FieldBaseType oBaseType)
                {
                        switch (oBaseType)
                        {
                                case FieldBaseType.String:
                                        return VistaDBType.NVarChar;
                                case FieldBaseType.Number:
                                        return VistaDBType.Decimal;
                                case FieldBaseType.Memo:
                                        return VistaDBType.NText;
                                case FieldBaseType.DateTime:
                                        return VistaDBType.DateTime;
                                case FieldBaseType.Boolean:
                                        return VistaDBType.Bit;
                                case FieldBaseType.Image:
                                        return VistaDBType.Image;
                                // Values outside the enum, such as a cast integer, fall back to
                                // NVarChar.
                                default:
                                        return VistaDBType.NVarChar;
                        }
                }
                /// <summary>
                /// Reverse mapping by type family. Int maps to Number, which ConvertType2Vista
                /// turns into Decimal, so an Int column would come back as Decimal. Timestamp and
                /// SmallDateTime both become DateTime.
                /// </summary>
                public static FieldBaseType ConvertVista2Type(VistaDBType pVistaType)
                {
                        switch (pVistaType)
                        {
                                case VistaDBType.BigInt:
                                case VistaDBType.TinyInt:
                                case VistaDBType.Decimal:
                                case VistaDBType.SmallMoney:
                                case VistaDBType.Float:
                                case VistaDBType.Int:
                                case VistaDBType.Money:
                                case VistaDBType.SmallInt:
                                        return FieldBaseType.Number;
                                case VistaDBType.Char:
                                case VistaDBType.NChar:
                                case VistaDBType.NVarChar:
                                case VistaDBType.VarChar:
                                        return FieldBaseType.String;
                                case VistaDBType.NText:
                                case VistaDBType.Text:
                                        return FieldBaseType.Memo;
                                case VistaDBType.SmallDateTime:
                                case VistaDBType.DateTime:
                                case VistaDBType.Timestamp:
                                        return FieldBaseType.DateTime;
                                case VistaDBType.Bit:
                                        return FieldBaseType.Boolean;
                                case VistaDBType.Image:
                                        return FieldBaseType.Image;
                                // Any VistaDB type not listed above is treated as String.
                                default:
                                        return FieldBaseType.String;
                        }
                }

        }

}
