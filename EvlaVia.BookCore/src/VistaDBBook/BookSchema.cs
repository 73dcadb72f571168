/*
 * Saves a Book model into a VistaDB database and reads it back. On write, each table's physical
 * schema is created or altered, its table and field metadata is mirrored into the _tables, _fields
 * and _lookups catalog tables, tables the book no longer holds are dropped, and book settings are
 * saved last. On read, a Book is rebuilt from the same sources: table indexes from _tables,
 * columns from the physical schema, attributes from _fields, lookup mappings from _lookups and
 * per-field blobs from _settings. A Field is tied to its column through the VistaDB column
 * UniqueId, which lets a rename be told apart from a drop-and-add, so every schema change is
 * followed by copying UniqueIds back into the fields.
 */
namespace EvlaVia.BookCore.VistaDBBook
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Data;
    using System.Runtime.Serialization.Formatters.Binary;
    using EvlaVia.BookCore.Book;
    using VistaDB.DDA;
    using VistaDB;
    using EvlaVia.BookCore.Common;

    /// <summary>
    /// Stateless helper; all persistent state lives in the BookDB passed to each call, and the
    /// Table and Field objects are updated in place (UniqueID, settings dictionaries).
    /// </summary>
    public static class BookSchema
    {
        #region Write

        /// <summary>
        /// Creates or alters every table in the book, then drops each table that existed in the
        /// database before this call but is missing from pBook.Tables. Example: database holds
        /// tables 1, 2 and 3 and the book holds 1, 3 and 4, so 4 is created, 1 and 3 are altered
        /// and 2 is dropped with all its catalog rows.
        /// </summary>
        public static void WriteBook(BookDB pBookDB, Book pBook)
        {
            // Snapshot of the indexes present before any table is written; only these are
            // candidates for dropping.
            List<int> tableIndexes = pBookDB.GetAllTablesIndex();
            foreach (Table tbl in pBook.Tables.Values)
            {
                WriteTable(pBookDB, tbl);
            }

            using (BookSQL bsql = pBookDB.GetBookSql(true))
            {
                foreach (int tIndex in tableIndexes)
                {
                    if (!pBook.Tables.ContainsKey(tIndex))
                    {
                        DropTable(bsql, tIndex);
                    }
                }
            }   
            // Runs after every WriteTable, which has already put the lookup replacement, default
            // data and detail aggregate values into each field's StringSettings and
            // BinarySettings.
            BookSettings.SaveBookSettings(pBook, pBookDB, false);
        }

        /// <summary>
        /// Makes pDetail a child of pParent in _tables and sets the parent auto ID column of every
        /// row of the detail table to 0. The result is that no existing detail row points at a
        /// record of the new parent. Relation changes go through this method because WriteTableData
        /// only writes TBL_ParentIndex when it inserts a new _tables row.
        /// </summary>
        public static void WriteTableRelation(BookDB pBookDB, Table pParent, Table pDetail)
        {
            using (BookSQL bsql = pBookDB.GetBookSql(true))
            {
                // Placeholder {0} is the detail index and {1} the parent index, so the detail row
                // is the one updated.
                string sql = string.Format("update _tables set TBL_ParentIndex = {1} where TBL_Index = {0}", pDetail.Index, pParent.Index);
                bsql.ExecuteCommand(sql);
                // 0 matches the default that WriteNewTableSchema gives the parent auto ID column,
                // the value for a row with no parent record.
                sql = string.Format("update {0} set {1} = 0", string.Format(Book.DefaultTableName, pDetail.Index), Book.AutoIDParentFieldName);
                bsql.ExecuteCommand(sql);
            }
        }

        /// <summary>
        /// Opens a BookSQL for this call alone and disposes it once the drop is done.
        /// </summary>
        public static void RemoveTable(BookDB pBookDB, int pTableIndex)
        {
            using (BookSQL bsql = pBookDB.GetBookSql(true))
            {
                DropTable(bsql, pTableIndex);
            }
        }

        /// <summary>
        /// Drops the physical table, then removes its catalog rows from _settings, _lookups,
        /// _fields, _tables and _tags, then its book-level layout settings. Last, every table that
        /// named it as parent gets parent index 0.
        /// </summary>
        private static void DropTable(BookSQL pBookSql, int pTableIndex)
        {
            pBookSql.BookDB.DropTable(string.Format(Book.DefaultTableName, pTableIndex));
            string sql = string.Format("delete from _settings where SET_TBL_Index = {0}", pTableIndex);
            pBookSql.ExecuteCommand(sql);
            sql = string.Format("delete from _lookups where LUP_TBL_Index = {0}", pTableIndex);
            pBookSql.ExecuteCommand(sql);
            sql = string.Format("delete from _fields where INF_TBL_Index = {0}", pTableIndex);
            pBookSql.ExecuteCommand(sql);
            sql = string.Format("delete from _tables where TBL_Index = {0}", pTableIndex);
            pBookSql.ExecuteCommand(sql);
            sql = string.Format("delete from _tags where TAG_TBL_Index = {0}", pTableIndex);
            pBookSql.ExecuteCommand(sql);
            // Layout settings are stored at book level (table index -1, empty field name) with the
            // table index inside the key; for table 5 the pattern is '$_layout_5_%'.
            sql = string.Format("delete from _settings where SET_TBL_Index = -1 and SET_FieldName = '' and SET_Key like '$_layout_{0}_%'", pTableIndex);
            pBookSql.ExecuteCommand(sql);
            // Detail tables of the dropped table become top-level tables instead of pointing at an
            // index that no longer exists.
            sql = string.Format("update _tables set TBL_ParentIndex = 0 where TBL_ParentIndex = {0}", pTableIndex);
            pBookSql.ExecuteCommand(sql);
        }

        /// <summary>
        /// Brings one table's physical schema in line with pTable, creating it or altering it
        /// column by column, then writes table and field metadata. Last it cleans up _fields and
        /// rewrites _lookups and the per-field settings entries. Field.UniqueID is refreshed after
        /// each schema change so later calls can match renamed columns.
        /// </summary>
        public static void WriteTable(BookDB pBookDB, Table pTable)
        {
            // No physical table for this index yet, so the whole schema is built from pTable.
            if (!pBookDB.FindTableIndex(pTable.Index))
            {
                using (IVistaDBTableSchema bt = pBookDB.NewTableSchema(pTable.GetTableName()))
                {
                    WriteNewTableSchema(bt, pTable);
                    pBookDB.CreateTable(bt);
                }
                // The schema is opened again after CreateTable, and the UniqueIds are read from
                // it, so they are the ones the database holds for the new columns.
                using (IVistaDBTableSchema bt = pBookDB.OpenTableSchema(pTable.GetTableName()))
                {
                    foreach (Field fld in pTable.Fields.Values)
                    {
                        fld.UniqueID = bt[fld.Name].UniqueId;
                    }
                }
            }
            else
            {
                //Alter Table
                List<string> dropCols = new List<string>();
                // Maps the column's current name to the field's new name.
                Dictionary<string, string> renamedCols = new Dictionary<string, string>();
                using (IVistaDBTableSchema bt = pBookDB.OpenTableSchema(pTable.GetTableName()))
                {
                    // Walks the existing columns by position; system fields (the auto ID columns)
                    // are skipped, so they are never dropped, renamed or retyped here.
                    for (int j = 0; j < bt.ColumnCount; j++)
                    {
                        IVistaDBColumnAttributes vcols = bt[j];
                        if (!Book.IsSystemField(vcols.Name))
                        {
                            // Matching by UniqueId comes first because it stays the same across a
                            // rename. Example: column "Price" has UniqueId 7 and the field with
                            // UniqueID 7 is now named "Cost", so it matches and Price→Cost is
                            // recorded as a rename. Name lookup is the fallback.
                            Field f = pTable.GetFieldByUniqueId(vcols.UniqueId);
                            if (f == null)
                            {
                                f = pTable.Fields.FindValueByKey(vcols.Name);
                            }
                            if (f == null)
                            {
                                // A column that matches no field by either id or name is queued
                                // for dropping; drops are applied after the scan, so the indexed
                                // walk over bt is not changed while it runs.
                                dropCols.Add(vcols.Name);
                            }
                            else
                            {
                                if (f.Name != vcols.Name)
                                {
                                    renamedCols.Add(vcols.Name, f.Name);
                                }
                                // Type is compared after mapping the VistaDB type back to a
                                // FieldBaseType, and size is compared as a decimal against the
                                // column's MaxLength. Either difference triggers a type change.
                                if (BookConvert.ConvertVista2Type(vcols.Type) != f.BaseType
                                    || new decimal(vcols.MaxLength) != f.Size)
                                {
                                    // Only string columns take a length, and they keep their
                                    // existing code page; other types are changed without a
                                    // length.
                                    if (f.BaseType == FieldBaseType.String)
                                    {
                                        bt.AlterColumnType(vcols.Name,
                                            BookConvert.ConvertType2Vista(f.BaseType), int.Parse(f.Size.ToString()), vcols.CodePage);
                                    }
                                    else
                                    {
                                        bt.AlterColumnType(vcols.Name, BookConvert.ConvertType2Vista(f.BaseType));
                                    }
                                }
                                // Caption, description and default are rewritten for every matched
                                // column, changed or not, still under the old column name because
                                // renames happen after this loop.
                                WriteVistaDBColumn(bt, vcols, f);
                            }
                        }
                    }
                    foreach (string cName in dropCols)
                    {
                        bt.DropColumn(cName);
                    }
                    // Renames run after drops and after attributes were written under the old
                    // names.
                    foreach (string cName in renamedCols.Keys)
                    {
                        bt.AlterColumnName(cName, renamedCols[cName]);
                    }
                    // New fields get columns here; the name check skips a new field whose column
                    // already exists, such as one the name fallback matched above.
                    foreach (Field fld in pTable.GetAllNewFields())
                    {
                        if (bt[fld.Name] == null)
                        {
                            IVistaDBColumnAttributes vcol = null;
                            if (fld.BaseType == FieldBaseType.String)
                            {
                                vcol = bt.AddColumn(fld.Name, BookConvert.ConvertType2Vista(fld.BaseType), Convert.ToInt32(fld.Size));
                            }
                            else
                            {
                                vcol = bt.AddColumn(fld.Name, BookConvert.ConvertType2Vista(fld.BaseType));
                            }
                            WriteVistaDBColumn(bt, vcol, fld);
                            // Set right away, then read again from the reopened schema after
                            // AlterTable.
                            fld.UniqueID = vcol.UniqueId;
                        }
                    }
                    // Positions 0, 1, 2, … are given in the order set by Field.FieldComparer, so
                    // the physical column order follows that sort.
                    int i = 0;
                    List<Field> values = pTable.Fields.Values;
                    values.Sort(new Field.FieldComparer());
                    foreach (Field fld in values)
                    {
                        bt.AlterColumnOrder(fld.Name, i++);
                    }
                    // The drops, renames, type changes, additions and reordering staged on bt
                    // reach the database only through this call.
                    pBookDB.AlterTable(bt.Name, bt);
                }
                // Reopened after AlterTable so each field takes the UniqueId of its column as the
                // altered table holds it.
                using (IVistaDBTableSchema bt = pBookDB.OpenTableSchema(pTable.GetTableName()))
                {
                    foreach (Field fld in pTable.Fields.Values)
                    {
                        fld.UniqueID = bt[fld.Name].UniqueId;
                    }
                }
            }
            //Write Table Data
            using (IVistaDBTable tableSchTable = pBookDB.OpenTable(Book.TableSchemaTableName))
            {
                // Inserts or updates this table's row in the table catalog.
                WriteTableData(tableSchTable, pTable);
            }
            //Write Field Data
            using (IVistaDBTable fldSchTable = pBookDB.OpenTable(Book.FieldSchemaTableName))
            {
                // The schema is opened so each field's metadata row can take caption, description
                // and length from its column.
                using (IVistaDBTableSchema bt = pBookDB.OpenTableSchema(pTable.GetTableName()))
                {
                    foreach (Field fld in pTable.Fields.Values)
                    {
                        // bt[fld.Name] is looked up by the field's current name, which after the
                        // renames above is also the column name.
                        WriteFieldData(fldSchTable, bt[fld.Name], fld);
                    }
                }
            }
            // Final pass over this table's _fields rows, which now include the rows just written.
            using (IVistaDBTableSchema bt = pBookDB.OpenTableSchema(pTable.GetTableName()))
            {
                using (BookSQL bsql = pBookDB.GetBookSql(true))
                {
                    DataTable fieldTable = new DataTable();
                    // Each row's _auto_id is fetched so that a stale row can be deleted on its
                    // own.
                    bsql.FillDataTable(string.Format("select _auto_id, INF_FieldName from _fields where INF_TBL_Index = {0}", pTable.Index),
                        fieldTable);
                    foreach (DataRow row in fieldTable.Rows)
                    {
                        // A row whose name no longer names a column (dropped, or the old name of a
                        // renamed field) is deleted. WriteFieldData looks rows up by table index
                        // and name, so a renamed field got a fresh row under its new name.
                        if (bt[(string)row["INF_FieldName"]] == null)
                        {
                            bsql.ExecuteCommand(string.Format("delete from _fields where _auto_id = {0}", row["_auto_id"]));
                        }
                        else
                        {
                            // Lookup mappings are replaced wholesale: delete all, then insert.
                            // Single quotes are doubled for the SQL literals.
                            bsql.ExecuteCommand(string.Format("delete from _lookups where LUP_TBL_Index = {0} and LUP_FieldName = '{1}'", pTable.Index, ((string)row["INF_FieldName"]).Replace("'", "''")));
                            int i = 0;
                            // A _fields row with a column but no entry in pTable.Fields gets only
                            // the lookup delete above.
                            if (pTable.Fields.ContainsKey((string)row["INF_FieldName"]))
                            {
                                foreach (string displayField in pTable.Fields[(string)row["INF_FieldName"]].Lookup.FieldMappings.Keys)
                                {
                                    string displayCaption = pTable.Fields[(string)row["INF_FieldName"]].Lookup.FieldMappings[displayField];
                                    // Display order follows the mapping's key order. Example:
                                    // mappings {"Name":"Customer","City":"Town"} give rows (order
                                    // 0, field Name, caption Customer) and (order 1, field City,
                                    // caption Town), which ReadTable reads back ordered by
                                    // LUP_DisplayOrder.
                                    bsql.ExecuteCommand(string.Format("insert into _lookups (LUP_TBL_Index,LUP_FieldName,LUP_DisplayOrder,LUP_DisplayCaption, LUP_DisplayField) values ({0},'{1}',{2},'{3}','{4}') ",
                                        pTable.Index, ((string)row["INF_FieldName"]).Replace("'", "''"), i, displayCaption.Replace("'", "''"), displayField.Replace("'", "''")));
                                    i++;
                                }
                                // The replacement list is serialized into BinarySettings under
                                // "lookup_replacement", the key ReadTable queries in _settings. If
                                // serialization throws, that entry keeps whatever value it had.
                                try
                                {
                                    using (MemoryStream stream = new MemoryStream())
                                    {
                                        var formatter = new BinaryFormatter();
                                        formatter.Serialize(stream, pTable.Fields[(string)row["INF_FieldName"]].Lookup.ReplacementList);
                                        pTable.Fields[(string)row["INF_FieldName"]].BinarySettings["lookup_replacement"] = stream.ToArray();
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                // default options
                                Default defaultOptions = pTable.Fields[(string)row["INF_FieldName"]].DefaultOptions;
                                // Enabled is stored as text and Data as bytes, both under
                                // "default_data"; ReadTable parses the text back with
                                // bool.TryParse.
                                if (defaultOptions != null)
                                {
                                    pTable.Fields[(string)row["INF_FieldName"]].StringSettings["default_data"] = defaultOptions.Enabled.ToString();
                                    pTable.Fields[(string)row["INF_FieldName"]].BinarySettings["default_data"] = defaultOptions.Data;
                                }
                                // detail aggregate 
                                try
                                {
                                    // Only a non-null aggregate is serialized; the stored bytes
                                    // are turned back into an object by
                                    // DetailAggregate.Deserialize during ReadTable.
                                    if (pTable.Fields[(string)row["INF_FieldName"]].DetailAggregate != null)
                                    {
                                        using (MemoryStream stream = new MemoryStream())
                                        {
                                            var formatter = new BinaryFormatter();
                                            formatter.Serialize(stream, pTable.Fields[(string)row["INF_FieldName"]].DetailAggregate);
                                            pTable.Fields[(string)row["INF_FieldName"]].BinarySettings["detail_aggregate"] = stream.ToArray();
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Write
        #region WriteTable
        /// <summary>
        /// Builds the full column set for a new table. First come two BigInt system columns: the
        /// auto ID, an identity with seed 1 and step 1 that carries the primary key, and the parent
        /// auto ID, defaulting to 0 and indexed so detail rows can be found by parent. Then one
        /// column per field follows, in the dictionary's order.
        /// </summary>
        private static void WriteNewTableSchema(IVistaDBTableSchema pTableSchema, Table pTable)
        {
            pTableSchema.Name = pTable.GetTableName();
            pTableSchema.Description = pTable.Description;
            pTableSchema.AddColumn(Book.AutoIDFieldName, VistaDBType.BigInt);
            pTableSchema.AddColumn(Book.AutoIDParentFieldName, VistaDBType.BigInt);
            pTableSchema.DefineIndex("Primary Key", Book.AutoIDFieldName, true, true);
            pTableSchema.DefineIdentity(Book.AutoIDFieldName, "1", "1");
            pTableSchema.DefineDefaultValue(Book.AutoIDParentFieldName, "0", false, "");
            pTableSchema.DefineIndex("IDX_ParentAutoID", Book.AutoIDParentFieldName, false, false);
            pTableSchema.DefineColumnAttributes(Book.AutoIDFieldName, false, false, false, false, Book.AutoIDFieldName, "");
            pTableSchema.DefineColumnAttributes(Book.AutoIDParentFieldName, false, false, false, false, Book.AutoIDParentFieldName, "");

            foreach (Field fld in pTable.Fields.Values)
            {
                IVistaDBColumnAttributes vcol = null;
                if (fld.BaseType == FieldBaseType.String)
                {
                    // String columns take the field's Size as their length; other types are added
                    // without one.
                    vcol = pTableSchema.AddColumn(fld.Name, BookConvert.ConvertType2Vista(fld.BaseType), Convert.ToInt32(fld.Size));
                }
                else
                {
                    vcol = pTableSchema.AddColumn(fld.Name, BookConvert.ConvertType2Vista(fld.BaseType));
                }
                WriteVistaDBColumn(pTableSchema, vcol, fld);
            }
        }

        /// <summary>
        /// Sets caption and description on the column and gives it a default based on the field's
        /// base type. String and Memo default to an empty string literal, Number to 0 and Boolean
        /// to false, unless the field has its own default. DateTime and Image columns are left with
        /// no default.
        /// </summary>
        private static void WriteVistaDBColumn(IVistaDBTableSchema pTableSchema, IVistaDBColumnAttributes pColumn, Field pField)
        {
            pTableSchema.DefineColumnAttributes(pColumn.Name, true, false, false, false, pField.Caption, pField.Description);
            switch (pField.BaseType)
            {
                case FieldBaseType.String:
                case FieldBaseType.Memo:
                    {
                        if (pField.DefaultValue != "")
                        {
                            string defaultValue = pField.DefaultValue;
                            // A value that neither starts nor ends with a quote is wrapped and its
                            // inner quotes doubled: O'Neil becomes 'O''Neil'. A value that starts
                            // or ends with a quote is passed through unchanged.
                            if (!defaultValue.StartsWith("'") && !defaultValue.EndsWith("'"))
                            {
                                defaultValue = "'" + defaultValue.Replace("'", "''") + "'";
                            }
                            pTableSchema.DefineDefaultValue(pColumn.Name, defaultValue, false, "");
                        }
                        else
                        {
                            pTableSchema.DefineDefaultValue(pColumn.Name, "''", false, "");
                        }
                    }
                    break;
                case FieldBaseType.Number:
                    {
                        if (pField.DefaultValue != "")
                        {
                            // Number and Boolean defaults are passed through as written, with no
                            // quoting.
                            pTableSchema.DefineDefaultValue(pColumn.Name, pField.DefaultValue, false, "");
                        }
                        else
                        {
                            pTableSchema.DefineDefaultValue(pColumn.Name, "0", false, "");
                        }
                    }
                    break;
                case FieldBaseType.Boolean:
                    {
                        if (pField.DefaultValue != "")
                        {
                            pTableSchema.DefineDefaultValue(pColumn.Name, pField.DefaultValue, false, "");
                        }
                        else
                        {
                            pTableSchema.DefineDefaultValue(pColumn.Name, "false", false, "");
                        }
                    }
                    break;
                case FieldBaseType.DateTime:
                case FieldBaseType.Image:
                    {
                        // Removes any default left from an earlier type, since a column altered to
                        // DateTime or Image keeps its column name.
                        if ((pTableSchema.Defaults != null) && pTableSchema.Defaults.Contains(pColumn.Name))
                        {
                            pTableSchema.DropDefaultValue(pColumn.Name);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Upserts the _tables row for pTable.Index: the filter finds the existing row, and if
        /// there is none a new row is inserted. Index, parent index and order are written only on
        /// insert; the remaining attributes are written every time, and Post commits either the
        /// insert or the edit.
        /// </summary>
        private static void WriteTableData(IVistaDBTable pTableSchTable, Table pTable)
        {
            if (pTableSchTable != null)
            {
                // Clears any earlier filter on the catalog table before filtering for this index.
                pTableSchTable.ResetFilter();
                pTableSchTable.SetFilter(string.Format(Book.BookTableFilter, pTable.Index), true);
                pTableSchTable.First();
                // EndOfTable right after First means no row matched the filter.
                if (pTableSchTable.EndOfTable)
                {
                    pTableSchTable.Insert();
                    pTableSchTable.PutInt32("TBL_Index", pTable.Index);
                    pTableSchTable.PutInt32("TBL_ParentIndex", pTable.ParentTableIndex);
                    pTableSchTable.PutInt32("TBL_Order", 0);
                }
                pTableSchTable.PutString("TBL_Caption", pTable.Caption);
                pTableSchTable.PutString("TBL_Description", pTable.Description);
                pTableSchTable.PutBoolean("TBL_Private", pTable.Private);
                pTableSchTable.PutString("TBL_Group", pTable.Group);
                pTableSchTable.PutString("TBL_Tag", pTable.Tag);
                pTableSchTable.PutString("TBL_Author", pTable.Author);
                pTableSchTable.PutDateTime("TBL_CreatedTime", pTable.CreatedTime);
                pTableSchTable.PutBoolean("TBL_Enabled", pTable.Enabled);
                pTableSchTable.Post();
            }
        }

        #endregion WriteTable

        /// <summary>
        /// Upserts the _fields row keyed by the owning table's index and the field name, in the
        /// same filter-then-insert way as WriteTableData. Caption, description and size come from
        /// the VistaDB column, so they record what the database actually stored. Everything else
        /// comes from the Field, including the lookup settings.
        /// </summary>
        internal static void WriteFieldData(IVistaDBTable pFieldTable, IVistaDBColumnAttributes pColumn, Field pField)
        {
            if (pFieldTable != null)
            {
                pFieldTable.ResetFilter();
                pFieldTable.SetFilter(string.Format(Book.FieldTableFilter, pField.Owner.Index, pField.Name), true);
                pFieldTable.First();
                if (pFieldTable.EndOfTable)
                {
                    pFieldTable.Insert();
                    pFieldTable.PutInt64("INF_TBL_Index", pField.Owner.Index);
                    pFieldTable.PutString("INF_FieldName", pField.Name);
                }
                // A null caption or description from the column is stored as an empty string.
                pFieldTable.PutString("INF_Caption", pColumn.Caption ?? "");
                pFieldTable.PutString("INF_Description", pColumn.Description ?? "");
                pFieldTable.PutDecimal("INF_Size", Convert.ToDecimal(pColumn.MaxLength));
                pFieldTable.PutString("INF_DefaultValue", pField.DefaultValue);
                pFieldTable.PutInt32("INF_Order", pField.Order);
                pFieldTable.PutBoolean("INF_Private", pField.Private);
                pFieldTable.PutString("INF_Group", pField.Group);
                pFieldTable.PutString("INF_DisplayFormat", pField.DisplayFormat);
                pFieldTable.PutString("INF_InputMask", pField.InputMask);
                pFieldTable.PutBoolean("INF_ControlEnabled", pField.ControlEnabled);
                pFieldTable.PutString("INF_ControlClassName", pField.ControlClassName);
                pFieldTable.PutString("INF_ControlSettings", pField.ControlSettings);
                pFieldTable.PutString("INF_ControlOptions", pField.ControlOptions);
                // Stored as the enum member name; ReadFieldAttributes converts it back to
                // FieldExpressType.
                pFieldTable.PutString("INF_ExpressionType", pField.ExpressionType.ToString());
                pFieldTable.PutString("INF_ExpressionString", pField.ExpressionString);
                pFieldTable.PutBoolean("INF_LookupEnabled", pField.Lookup.Enabled);
                pFieldTable.PutString("INF_LookupFilePath", pField.Lookup.FilePath);
                pFieldTable.PutInt32("INF_LookupTableIndex", pField.Lookup.TableIndex);
                pFieldTable.PutBoolean("INF_LookupFilterEnabled", pField.Lookup.FilterEnabled);
                pFieldTable.PutString("INF_LookupFilterString", pField.Lookup.FilterString);
                pFieldTable.PutString("INF_LookupKeyField", pField.Lookup.LookupKeyField);
                pFieldTable.PutString("INF_LookupAdFilterString", pField.Lookup.AdvanceFilter);
                pFieldTable.PutBoolean("INF_LookupAdFilterEnabled", pField.Lookup.AdvanceFilterEnabled);
                pFieldTable.Post();
            }
        }

        #region Read

        /// <summary>
        /// Same as ReadBook(pBookDB, true): every table is loaded.
        /// </summary>
        public static Book ReadBook(BookDB pBookDB)
        {
            return ReadBook(pBookDB, true);
        }

        /// <summary>
        /// With pAllTables false only the book settings are loaded and Tables stays empty.
        /// Otherwise indexes are read from _tables in ascending order. An index whose physical
        /// table is missing yields null from ReadTable and is left out of the book.
        /// </summary>
        public static Book ReadBook(BookDB pBookDB, bool pAllTables)
        {
            Book bk = new Book();
            bk.FileFullName = pBookDB.FileFullName;
            if (pAllTables)
            {
                using (BookSQL bsql = pBookDB.GetBookSql(true))
                {
                    DataTable indexTable = new DataTable();
                    bsql.FillDataTable("select TBL_Index from _tables order by TBL_Index", indexTable);
                    foreach (DataRow row in indexTable.Rows)
                    {
                        Table tb = ReadTable(pBookDB, bk, (int)row["TBL_Index"]);
                        if (tb != null)
                        {
                            bk.Tables[tb.Index] = tb;
                        }
                    }
                }
            }
            // Runs after the tables have been added to bk.
            BookSettings.LoadBookSettings(bk, pBookDB);
            return bk;
        }

        /// <summary>
        /// Reads one table and its table settings; the shown code does not add the result to
        /// pBook.Tables.
        /// </summary>
        public static Table ReadSingleTable(BookDB pBookDB, Book pBook, int pTableIndex)
        {
            Table tb = ReadTable(pBookDB, pBook, pTableIndex);
            if (tb != null)
            {
                BookSettings.LoadTableSettings(tb, pBookDB.GetBookSql(false));
            }
            return tb;
        }

        /// <summary>
        /// Returns null when the physical table doesn't exist. Fields come from the physical
        /// columns in schema order, skipping system fields. A column becomes a Field only when
        /// _fields has a row with its name, so a column with no metadata is left out. The lookup
        /// mappings and the three _settings blobs are then read for each such field.
        /// </summary>
        private static Table ReadTable(BookDB pBookDB, Book pBook, int pTableIndex)
        {
            if (!pBookDB.FindTableIndex(pTableIndex))
            {
                return null;
            }
            Table tb = new Table(pBook);
            tb.Index = pTableIndex;

            BookSQL bsql = pBookDB.GetBookSql(false);
            DataTable fieldSchTable = new DataTable();
            bsql.FillDataTable(string.Format("select * from _fields where INF_TBL_Index = {0}", pTableIndex),
                fieldSchTable);
            // Sorting on INF_FieldName is what lets FindRows below look rows up by column name.
            DataView dv = new DataView(fieldSchTable);
            dv.Sort = "INF_FieldName";

            DataTable tableSchTable = new DataTable();
            bsql.FillDataTable(string.Format("select * from _tables where TBL_Index = {0}", pTableIndex),
                tableSchTable);
            // Without a _tables row the table keeps the attribute values its constructor gave it.
            if (tableSchTable.Rows.Count > 0)
            {
                ReadTableAttributes(tb, tableSchTable.Rows[0]);
            }

            using (IVistaDBTableSchema bt = pBookDB.OpenTableSchema(tb.GetTableName()))
            {
                foreach (IVistaDBColumnAttributes vcols in bt)
                {
                    if (!Book.IsSystemField(vcols.Name))
                    {
                        Field fld = new Field(tb);
                        fld.UniqueID = vcols.UniqueId;
                        // Order comes from the column's physical position and BaseType from its
                        // VistaDB type; Name, Size and the rest come from the _fields row.
                        fld.Order = vcols.RowIndex;
                        fld.BaseType = BookConvert.ConvertVista2Type(vcols.Type);
                        DataRowView[] drv = dv.FindRows(vcols.Name);
                        if (drv.Length > 0)
                        {
                            ReadFieldAttributes(fld, drv[0].Row);
                            //读取look
                            DataTable lTable = new DataTable();
                            // Ordering by LUP_DisplayOrder rebuilds the mapping in the order
                            // WriteTable inserted it.
                            bsql.FillDataTable(string.Format("select * from _lookups where LUP_TBL_Index = {0} and LUP_FieldName = '{1}' order by LUP_DisplayOrder",
                                pTableIndex, vcols.Name.Replace("'", "''")), lTable);
                            if (lTable.Rows.Count > 0)
                            {
                                foreach (DataRow lRow in lTable.Rows)
                                {
                                    fld.Lookup.FieldMappings[(string)lRow["LUP_DisplayField"]] = (string)lRow["LUP_DisplayCaption"];
                                }
                            }
                            //读取replacemnet
                            try
                            {
                                DataTable rTable = new DataTable();
                                bsql.FillDataTable(string.Format("select * from _settings where SET_TBL_Index = {0} and SET_FieldName = '{1}' and SET_Key = 'lookup_replacement'", pTableIndex, vcols.Name.Replace("'", "''")),
                                    rTable);
                                if (rTable.Rows.Count > 0)
                                {
                                    if (!rTable.Rows[0].IsNull("SET_BinaryValue"))
                                    {
                                        byte[] data = rTable.Rows[0]["SET_BinaryValue"] as byte[];
                                        if (data != null)
                                        {
                                            using (MemoryStream ms = new MemoryStream())
                                            {
                                                ms.Write(data, 0, data.Length);
                                                ms.Position = 0;
                                                var formatter = new BinaryFormatter();
                                                // Type resolution during deserialization goes
                                                // through BookSerializationBinder, built from the
                                                // assembly that defines Book.
                                                formatter.Binder = new BookSerializationBinder(typeof(Book).Assembly);
                                                var dic = formatter.Deserialize(ms) as Dictionary<string, EvlaVia.BookCore.Book.Lookup.LookupReplacement>;
                                                // The list is replaced only when the result is the
                                                // expected dictionary type; otherwise the field
                                                // keeps its current list.
                                                if (dic != null)
                                                {
                                                    fld.Lookup.ReplacementList = dic;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //ignore
                            }

                            //default data
                            try
                            {
                                // DefaultOptions is made non-null before any lookup, so a field
                                // with no "default_data" row still gets an options object.
                                if (fld.DefaultOptions == null)
                                {
                                    fld.DefaultOptions = new Default(fld);
                                }
                                DataTable dataTable = new DataTable();
                                bsql.FillDataTable(string.Format("select * from _settings where SET_TBL_Index = {0} and SET_FieldName = '{1}' and SET_Key = 'default_data'", pTableIndex, vcols.Name.Replace("'", "''")),
                                    dataTable);
                                if (dataTable.Rows.Count > 0)
                                {
                                    if (!dataTable.Rows[0].IsNull("SET_StringValue"))
                                    {
                                        bool flag = false;
                                        // TryParse leaves flag false for text that isn't "true" or
                                        // "false" (case-insensitive).
                                        bool.TryParse(dataTable.Rows[0]["SET_StringValue"].ToString(), out flag);
                                        fld.DefaultOptions.Enabled = flag;
                                    }
                                    if (!dataTable.Rows[0].IsNull("SET_BinaryValue"))
                                    {
                                        var data = dataTable.Rows[0]["SET_BinaryValue"] as byte[];
                                        if (data != null)
                                        {
                                            fld.DefaultOptions.Data = data;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //ignore
                            }

                            //detail aggregate
                            try
                            {
                                // As with DefaultOptions, an aggregate object is ensured first;
                                // the stored bytes, if any, are then handed to its Deserialize
                                // method.
                                if (fld.DetailAggregate == null)
                                {
                                    fld.DetailAggregate = new DetailAggregate(fld);
                                }
                                DataTable aTable = new DataTable();
                                bsql.FillDataTable(string.Format("select * from _settings where SET_TBL_Index = {0} and SET_FieldName = '{1}' and SET_Key = 'detail_aggregate'", pTableIndex, vcols.Name.Replace("'", "''")),
                                    aTable);
                                if (aTable.Rows.Count > 0)
                                {
                                    if (!aTable.Rows[0].IsNull("SET_BinaryValue"))
                                    {
                                        var data = aTable.Rows[0]["SET_BinaryValue"] as byte[];
                                        if (data != null)
                                        {
                                            fld.DetailAggregate = fld.DetailAggregate.Deserialize(data) as DetailAggregate;
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                //ignore
                            }

                            // Keyed by the name read from _fields, which FindRows matched against
                            // the column name.
                            tb.Fields[fld.Name] = fld;
                        }
                    }
                }
            }
            return tb;
        }

        /// <summary>
        /// Copies the _tables row onto the table. Each DefaultValue call passes a fallback as its
        /// second argument, such as true for Enabled and the current time for CreatedTime.
        /// TBL_Order is written by WriteTableData but not read back here.
        /// </summary>
        private static void ReadTableAttributes(Table pTable, DataRow pRow)
        {
            pTable.ParentTableIndex = pRow.DefaultValue<int>("TBL_ParentIndex", 0);
            pTable.Caption = pRow.DefaultValue<string>("TBL_Caption", "");
            pTable.Description = pRow.DefaultValue<string>("TBL_Description", "");
            pTable.Author = pRow.DefaultValue<string>("TBL_Author", "");
            pTable.Enabled = pRow.DefaultValue<bool>("TBL_Enabled", true);
            pTable.CreatedTime = pRow.DefaultValue<DateTime>("TBL_CreatedTime", DateTime.Now);
            pTable.Private = pRow.DefaultValue<bool>("TBL_Private", false);
            pTable.Group = pRow.DefaultValue<string>("TBL_Group", "");
            pTable.Tag = pRow.DefaultValue<string>("TBL_Tag", "");
        }

        /// <summary>
        /// Copies the _fields row onto the field and its lookup settings, with fallback values
        /// given in each call. Size falls back to 50 and ExpressionType to None, the latter read
        /// from the member name WriteFieldData stored.
        /// </summary>
        private static void ReadFieldAttributes(Field pField, DataRow pRow)
        {
            pField.Name = pRow.DefaultValue<string>("INF_FieldName", "");
            pField.Caption = pRow.DefaultValue<string>("INF_Caption", "");
            pField.Description = pRow.DefaultValue<string>("INF_Description", "");
            pField.Size = pRow.DefaultValue<decimal>("INF_Size", 50);
            pField.DisplayFormat = pRow.DefaultValue<string>("INF_DisplayFormat", "");
            pField.InputMask = pRow.DefaultValue<string>("INF_InputMask", "");
            pField.DefaultValue = pRow.DefaultValue<string>("INF_DefaultValue", "");
            pField.Private = pRow.DefaultValue<bool>("INF_Private", false);
            pField.Group = pRow.DefaultValue<string>("INF_Group", "");
            pField.ControlEnabled = pRow.DefaultValue<bool>("INF_ControlEnabled", false);
            pField.ControlClassName = pRow.DefaultValue<string>("INF_ControlClassName", "");
            pField.ControlSettings = pRow.DefaultValue<string>("INF_ControlSettings", "");
            pField.ControlOptions = pRow.DefaultValue<string>("INF_ControlOptions", "");
            pField.ExpressionType = pRow.DefaultValue<FieldExpressType>("INF_ExpressionType", FieldExpressType.None);
            pField.ExpressionString = pRow.DefaultValue<string>("INF_ExpressionString", "");
            pField.Lookup.Enabled = pRow.DefaultValue<bool>("INF_LookupEnabled", false);
            pField.Lookup.FilePath = pRow.DefaultValue<string>("INF_LookupFilePath", "");
            pField.Lookup.TableIndex = pRow.DefaultValue<int>("INF_LookupTableIndex", 0);
            pField.Lookup.FilterEnabled = pRow.DefaultValue<bool>("INF_LookupFilterEnabled", false);
            pField.Lookup.FilterString = pRow.DefaultValue<string>("INF_LookupFilterString", "");
            pField.Lookup.LookupKeyField = pRow.DefaultValue<string>("INF_LookupKeyField", "");
            pField.Lookup.AdvanceFilter = pRow.DefaultValue<string>("INF_LookupAdFilterString", "");
            pField.Lookup.AdvanceFilterEnabled = pRow.DefaultValue<bool>("INF_LookupAdFilterEnabled", false);
        }

        #endregion Read
    }
}
