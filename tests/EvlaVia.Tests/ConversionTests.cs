using System;
using EvlaVia.BookCore.VistaDBBook;
using VistaDB;
using VistaDB.DDA;
using Xunit;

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
    }
}
