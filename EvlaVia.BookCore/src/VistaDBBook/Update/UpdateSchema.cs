/*
 * Brings an existing book database up to the current schema, one feature at a time. Each update
 * probes with a "select top 1" against the table or columns it needs. Any exception from that
 * probe is taken to mean the object is missing, and the catch block runs the DDL that creates it,
 * in dependency order: table first, then constraints and indexes. Probes that succeed change
 * nothing, so running an update twice is harmless. The updates take an open BookDB from the caller
 * and close only the BookSql connection they obtained. IsAllowSchedule only probes and never
 * creates anything.
 */
using System.Data;

namespace EvlaVia.BookCore.VistaDBBook.Update
{
        public static class UpdateSchema
        {
                /// <summary>
                /// Opens its own BookDB on the book's file and disposes it on exit. Returns true
                /// only when both _schedules and _resources answer a query. Any exception from
                /// either probe returns false.
                /// </summary>
                public static bool IsAllowSchedule(Book.Book pBook)
                {
                        using (BookDB _DB = new BookDB(pBook.FileFullName, "", true))
                        {
                                BookSQL _SQL = _DB.GetBookSql(true);
                                try
                                {
                                        DataTable dtbSchedule = new DataTable();
                                        // The rows are discarded; only whether the query throws
                                        // matters.
                                        _SQL.FillDataTable("select top 1 * from _schedules", dtbSchedule);

                                        DataTable dtbResource = new DataTable();
                                        _SQL.FillDataTable("select top 1 * from _resources", dtbResource);

                                        return true;
                                }
                                catch (System.Exception)
                                {
                                        return false;
                                }

                        }

                }
                /// <summary>
                /// Ensures the _patterns table exists. Each row pairs a table index and a field
                /// name with a reset pattern and the next value, which starts at 1 when not
                /// supplied.
                /// </summary>
                public static void UpdateResetPattern(BookDB _DB, Book.Book pBook)
                {
                        BookSQL _SQL = _DB.GetBookSql(true);
                        string sAlter = "";
                        try
                        {
                                DataTable dtb = new DataTable();
                                _SQL.FillDataTable("select top 1 * from _patterns", dtb);
                        }
                        catch (System.Exception)
                        {
                                // Created only when the probe fails; the two indexes below need
                                // the table to exist, so this must run first.
                                sAlter = @"CREATE TABLE [dbo].[_patterns] (
                        [PAT_Table_Index] [int] NOT NULL ,
                        [PAT_FieldName] [nvarchar] (250) NOT NULL ,
                        [PAT_ResetPattern] [nvarchar] (250) NOT NULL ,
                        [PAT_NextValue] [bigint] NOT NULL Default 1
                        )";

                                _SQL.ExecuteCommand(sAlter);

                                // Indexes the two lookup columns, table index and field name,
                                // separately.
                                sAlter = "Create Index IDX_TBL_Index on _patterns([PAT_Table_Index])";

                                _SQL.ExecuteCommand(sAlter);

                                sAlter = "Create Index IDX_FieldName on _patterns([PAT_FieldName])";

                                _SQL.ExecuteCommand(sAlter);

                        }
                        // Runs whether or not the table had to be created.
                        _SQL.CloseConnection();

                }

                /// <summary>
                /// Ensures _fields has the advanced-filter and replacement columns. When it adds
                /// them, it also migrates existing data into the new columns.
                /// </summary>
                public static void UpdateLookup(BookDB _DB, Book.Book pBook)
                {
                        BookSQL _SQL = _DB.GetBookSql(true);
                        string sAlter = "";
                        try
                        {
                                DataTable dtb = new DataTable();
                                // Probes all three new columns together, so if any one is missing
                                // the whole ALTER runs.
                                _SQL.FillDataTable("select top 1 INF_LookupAdFilterEnabled, INF_LookupAdFilterString, INF_LookupReplacement from _fields", dtb);
                        }
                        catch (System.Exception)
                        {
                                sAlter = @"ALTER TABLE [dbo].[_fields] ADD
                        [INF_LookupAdFilterString] [nvarchar](max) NULL,
                        [INF_LookupAdFilterEnabled] [bit] NULL ,
                        [INF_LookupReplacement] [image] NULL
                        ";

                                // All three columns are nullable, so existing rows stay valid when
                                // they are added.
                                _SQL.ExecuteCommand(sAlter);

                                // Seeds the new advanced filter from the old filter string in
                                // every row. The ALTER above must run first or this column does
                                // not exist yet.
                                sAlter = "Update [_fields] SET [INF_LookupAdFilterString] = [INF_LookupFilterString]";

                                _SQL.ExecuteCommand(sAlter);

                                // Mirrors the same copy onto the loaded Book, so every field's
                                // Lookup.AdvanceFilter matches the database without reloading.
                                foreach (Book.Table oTbl in pBook.Tables.Values)
                                {
                                        foreach (Book.Field oFld in oTbl.Fields.Values)
                                        {
                                                oFld.Lookup.AdvanceFilter = oFld.Lookup.FilterString;
                                        }
                                }
                        }
                        _SQL.CloseConnection();

                }

                /// <summary>
                /// Creates _schedules and _resources independently. Each has its own probe, so one
                /// can be created while the other already exists.
                /// </summary>
                public static void UpdateSchedule(BookDB _DB)
                {
                        BookSQL _SQL = _DB.GetBookSql(true);
                        string sAlter = "";
                        try
                        {
                                DataTable dtb = new DataTable();
                                _SQL.FillDataTable("select top 1 * from _schedules", dtb);
                        }
                        catch (System.Exception)
                        {
                                // UniqueID is an identity column starting at 1 and stepping by 1;
                                // all other columns accept null.
                                sAlter = @"CREATE TABLE [dbo].[_schedules] (
                        [UniqueID] [int] IDENTITY (1, 1) NOT NULL ,
                        [Type] [int] NULL ,
                        [StartDate] [smalldatetime] NULL ,
                        [EndDate] [smalldatetime] NULL ,
                        [AllDay] [bit] NULL ,
                        [Subject] [nvarchar] (50) NULL ,
                        [Location] [nvarchar] (50) NULL ,
                        [Description] [nvarchar](max) NULL ,
                        [Status] [int] NULL ,
                        [Label] [int] NULL ,
                        [ResourceID] [int] NULL ,
                        [ReminderInfo] [nvarchar](max) NULL ,
                        [RecurrenceInfo] [nvarchar](max) NULL,
                        [ResourceID2] [int] NULL ,
                        [GUID] [nvarchar](255) NULL
                        )";
                                _SQL.ExecuteCommand(sAlter);

                                // The primary key is added in a separate statement after the table
                                // exists.
                                sAlter = @"ALTER TABLE [_schedules] ADD 
                        CONSTRAINT [PK_Schedules] PRIMARY KEY CLUSTERED 
                        (
                                [UniqueID]
                        )";
                                _SQL.ExecuteCommand(sAlter);

                                sAlter = "Create Index IDX_GUID on _schedules([GUID])";
                                _SQL.ExecuteCommand(sAlter);
                        }

                        // Runs even when _schedules already existed.
                        try
                        {
                                DataTable dtb = new DataTable();
                                _SQL.FillDataTable("select top 1 * from _resources", dtb);
                        }
                        catch (System.Exception)
                        {
                                // TBL_Index and Data_auto_id default to -1 when a resource row
                                // does not supply them.
                                sAlter = @"CREATE TABLE [dbo].[_resources] (
                        [UniqueID] [int] IDENTITY (1, 1) NOT NULL ,
                        [ResourceID] [int] IDENTITY (1, 1) NOT NULL ,
                        [ResourceName] [nvarchar] (50) NULL ,
                        [Color] [int] NULL ,
                        [Image] [image] NULL,
                        [BookFullName] [nvarchar](max) NOT NULL Default '''''',
                        [TBL_Index] [int] NOT NULL Default '-1',
                        [Data_auto_id] [bigint] NOT NULL Default '-1'
                        )";
                                _SQL.ExecuteCommand(sAlter);

                                // Clustered primary key on UniqueID, followed by separate indexes
                                // on the table index and data id columns.
                                sAlter = @"ALTER TABLE [_resources] ADD 
                    CONSTRAINT [PK_Resources] PRIMARY KEY CLUSTERED 
                    (
                            [UniqueID]
                    )";
                                _SQL.ExecuteCommand(sAlter);

                                sAlter = "Create Index IDX_TBL_Index on _resources([TBL_Index])";
                                _SQL.ExecuteCommand(sAlter);

                                sAlter = "Create Index IDX_Data_auto_id on _resources([Data_auto_id])";
                                _SQL.ExecuteCommand(sAlter);

                        }
                        _SQL.CloseConnection();
                }
        }

}
