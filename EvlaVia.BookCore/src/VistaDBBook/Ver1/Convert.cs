/*
 * Rebuilds a version-1 book database as a book in the current layout. ConvertBookStructure walks
 * the old _tables list and handles each table that the old database indexes. For each one it takes
 * the schema, adds an _auto_id_parent column and index, creates the table in the new database and
 * inserts its row into the new _tables. It then turns each _info row into a Field written to
 * _fields and saves the table settings. Old control type names are translated by
 * ControlTypeConvert, and value-item strings go to ValueItemsRequest handlers, whose bytes become
 * the field's control_options. A failure in one table or field is recorded in the static
 * LastConversionErrorList, which each call clears first, and the conversion moves on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using VistaDB;
using VistaDB.Provider;
using VistaDB.DDA;
using System.Diagnostics.CodeAnalysis;
using EvlaVia.BookCore.Book;
using System.Xml.Serialization;

namespace EvlaVia.BookCore.VistaDBBook.Ver1
{
    /// <summary>
    /// 書庫轉換類別
    /// </summary>
    public static class Convert
    {
        #region 公用成員

        #region Event

        /// <summary>
        /// 要求填入獨自說明的參數值選項事件
        /// </summary>
        public static event EventHandler<ValueItemsRequestArgs> ValueItemsRequest =
             (sender, e) =>
             {
              
             };

        #endregion

        /// <summary>
        /// 將VistaDBBook Version 1.0的書庫轉換成目前的書庫
        /// </summary>
        /// <param name="pFile">要轉換的檔案</param>
        /// <param name="pNewFile">目前能接受的書庫位置</param>
        /// <returns>傳回是否成功的布林值</returns>
        public static bool ConvertBookStructure(string pFile, string pNewFile)
        {
            // The list is cleared before the existence check, so a false return for a missing file
            // leaves it empty rather than holding the errors of an earlier call.
            LastConversionErrorList.Clear();

            //判斷檔案是否存在
            if (File.Exists(pFile) == false)
                return false;

            //建立一個書本物件
            var NewBook = new Book.Book();
            using (var NewDB = new BookDB(pNewFile, ""))
            {
                var NewSQL = new BookSQL(NewDB);
                // This connection stays open for the whole conversion and is closed only after the
                // old database's using block ends.
                NewSQL.OpenConnection();

                using (var OldDB = new BookDB(pFile, "", true))
                {
                    //先取得Index
                    OldDB.GetAllTablesIndex();

                    //取得所有索引的表格名稱
                    List<string> TableNameList = OldDB.GetAllTablesName();

                    //以內部SQL物件讀取資料
                    var OldSQL = new BookSQL(OldDB);

                    //表格清單
                    DataTable TableList = new DataTable();

                    //填入資料
                    OldSQL.FillDataTable("select * from _tables order by TBL_Index", TableList);

                    //分析每一個表格
                    foreach (DataRow TableRow in TableList.Rows)
                    {
                        // This cast runs outside the per-table try, so a TBL_Index that is not a
                        // boxed long ends the whole conversion with an exception instead of an
                        // error entry.
                        long TableIndex = (long)TableRow["TBL_Index"];
                        
                        //重新定義名稱
                        string SQLTableName = string.Format("Table{0}", TableIndex);
                        // Any exception for this table, including from the Caption, Author and
                        // CreatedTime casts, is recorded under a key such as "Table:Table3" and
                        // the loop continues. Tables missing from TableNameList are skipped with
                        // no entry.
                        try {
                            //先判斷這個表格名稱是否為被索引到
                            if (TableNameList.Contains(SQLTableName))
                            {
                                //開啟表格結構
                                IVistaDBTableSchema TableSchema = OldDB.OpenTableSchema(SQLTableName);

                                //轉換矩陣
                                Table t = new Table(NewBook);

                                //設定表格
                                t.Index = (int)TableIndex;
                                t.Caption = (string)TableRow["TBL_Title"];

                                // An empty schema description leaves the Table's own default
                                // description in place.
                                if (!string.IsNullOrEmpty(TableSchema.Description))
                                {
                                    t.Description = TableSchema.Description;
                                }

                                t.Author = (string)TableRow["TBL_Author"];
                                t.CreatedTime = (DateTime)TableRow["TBL_CreatedTime"];
                                t.Enabled = true;
                                t.Group = "";

                                //檢查有無_auto_id_parent
                                var v_auto_id_parent = TableSchema["_auto_id_parent"];
                                // The parent column is added only when absent, so a schema that
                                // already has it gets no duplicate.
                                if (v_auto_id_parent == null)
                                {
                                    TableSchema.AddColumn("_auto_id_parent", VistaDBType.BigInt);
                                }

                                TableSchema.DefineColumnAttributes("_auto_id", false, false, false, false, "_auto_id", "");
                                TableSchema.DefineColumnAttributes("_auto_id_parent", false, false, false, false, "_auto_id_parent", "");

                                // These schema changes exist only on the schema object read from
                                // the old database; they reach the new database through
                                // CreateTable below.
                                TableSchema.DefineIndex("IDX_ParentAutoID", "_auto_id_parent", false, false);

                                //放入
                                NewBook.Tables[t.Index] = t;

                                //取得_setting的參數(以得到父索引參數)
                                DataTable SettingTable = new DataTable();
                                // A 'detailsindex' setting whose value is this table's index makes
                                // the table holding that setting its parent. For example, if table
                                // 2 stores the value 5, table 5 gets parent 2. Only the first
                                // matching row is used; with no match, ParentTableIndex keeps its
                                // default.
                                OldSQL.FillDataTable(string.Format("select SET_TBL_Index from _setting where SET_Value = '{0}' and SET_Key = 'detailsindex'", t.Index), SettingTable);

                                if (SettingTable.Rows.Count > 0)
                                {
                                    // System.Convert is written in full because inside this class
                                    // the bare name Convert refers to the class itself.
                                    t.ParentTableIndex = System.Convert.ToInt32(SettingTable.Rows[0]["SET_TBL_Index"]);
                                }

                                //建立表格結構
                                NewDB.CreateTable(TableSchema);

                                //將資料寫入表格
                                string TablesCommand = "insert into _tables (TBL_Index,TBL_ParentIndex,TBL_Caption,TBL_Description,TBL_Order,TBL_Author,TBL_Enabled,TBL_CreatedTime,TBL_Private,TBL_Group,TBL_Tag) values ";
                                // Order, Enabled and Private are fixed at 0, 1 and 0, with an
                                // empty group and tag. The / in the date pattern becomes the
                                // current culture's date separator, so the stored text depends on
                                // the culture the conversion runs under.
                                TablesCommand += string.Format("({0},{1},'{2}','{3}',0,'{4}',1,'{5}',0,'','')",
                                    t.Index, t.ParentTableIndex,
                                    SqlText(t.Caption), SqlText(t.Description), SqlText(t.Author),
                                    t.CreatedTime.ToString("yyyy/MM/dd HH:mm:ss"));

                                NewSQL.ExecuteCommand(TablesCommand);

                                //取得欄位定義
                                DataTable FieldDefine = new DataTable();
                                OldSQL.FillDataTable(string.Format("select * from _info where INF_TBL_Index = {0}", t.Index), FieldDefine);

                                //定義查詢
                                DataTable LookupDefine = new DataTable();
                                OldSQL.FillDataTable(string.Format("select * from _lookup where LUP_TBL_Index = {0}", t.Index), LookupDefine);
                            
                                //取得欄位表格
                                IVistaDBTable NewFieldTable = NewDB.OpenTable("_fields");

                                //計數
                                int FieldCount = 0;

                                //分析欄位
                                foreach (DataRow ColumnRow in FieldDefine.Rows)
                                {
                                    // This cast sits outside the per-field try, so a failure here
                                    // is caught by the table handler, which ends work on this
                                    // table without reaching SaveTableSettings.
                                    string FieldName = (string)ColumnRow["INF_FieldName"];
                                    
                                    try
                                    {
                                        //取得欄位
                                        var ColumnDefine = TableSchema[FieldName];

                                        //轉換欄位
                                        Field NewCol = new Field(t);
                                        NewCol.Name = FieldName;
                                        NewCol.Caption = ColumnDefine.Caption;
                                        // The field joins t.Fields before its other attributes are
                                        // read, so a later failure in this try leaves it in the
                                        // table's collection but not written to _fields.
                                        t.Fields[NewCol.Name] = NewCol;
                       
                                        if (!string.IsNullOrEmpty(ColumnDefine.Description))
                                        {
                                            NewCol.Description = ColumnDefine.Description;
                                        }

                                        // Both casts throw for a DBNull value, and that failure is
                                        // recorded as a field error.
                                        NewCol.InputMask = (string)ColumnRow["INF_InputMask"];
                                        NewCol.DisplayFormat = (string)ColumnRow["INF_DisplayFormat"];

                                        //取得欄位的預設值
                                        IVistaDBDefaultValueInformation ds = 
                                            TableSchema.Defaults[FieldName];
                                        
                                        //判斷有物件否(直接判斷會出現錯誤)
                                        if (ds != null)
                                        {
                                            // Every single quote is removed, so a default
                                            // expression 'abc' becomes abc.
                                            NewCol.DefaultValue = ds.Expression.Replace("'", "");
                                        }

                                        // Order numbers follow _info row order starting at 0; a
                                        // field that throws before this line does not use up a
                                        // number.
                                        NewCol.Order = FieldCount++;

                                        //寫入顯示物件啟用
                                        if (!ColumnRow.IsNull("INF_ControlEnabled"))
                                        {
                                            NewCol.ControlEnabled = (bool)ColumnRow["INF_ControlEnabled"];
                                        }

                                        //寫入顯示物件類別
                                        if (!ColumnRow.IsNull("INF_ControlType"))
                                        {
                                            NewCol.ControlClassName = 
                                                ControlTypeConvert((string)ColumnRow["INF_ControlType"]);
                                        }

                                        //寫入說明清單
                                        if (!ColumnRow.IsNull("INF_RegExString") &&
                                            ((string)ColumnRow["INF_RegExString"]).Length > 0)
                                        {
                                            // The arguments carry the already translated class
                                            // name, which is the empty string when the old type
                                            // was not recognised.
                                            ValueItemsRequestArgs e = new ValueItemsRequestArgs(NewCol.ControlClassName,
                                                (string)ColumnRow["INF_RegExString"]);

                                            //檢查事件有沒有物件
                                            try
                                            {
                                                // Exceptions thrown by handlers are caught and
                                                // ignored, so a failing handler does not turn the
                                                // field into a conversion error. Handlers subscribed
                                                // after the failing one are not called.
                                                ValueItemsRequest(null, e);
                                            }
                                            catch (Exception)
                                            {                                             
                                            }

                                            // A non-null result that is not a byte array is stored
                                            // as null under control_options, because the as cast
                                            // yields null.
                                            if (e.ResultData != null)
                                                NewCol.BinarySettings["control_options"] = e.ResultData as Byte[];
                                        }

                                        //寫入計算式 
                                        //寫入計算式，若計算式欄位存在，則用計算式
                                        if (!ColumnRow.IsNull("INF_Expression"))
                                        {
                                            NewCol.ExpressionString = (string)ColumnRow["INF_Expression"];
                                        }

                                        //當有公式時，改變欄位輸出
                                        if (!string.IsNullOrEmpty(NewCol.ExpressionString))
                                        {
                                            // A field with no expression keeps whatever
                                            // ExpressionType a new Field starts with.
                                            NewCol.ExpressionType = FieldExpressType.Expression;                                                
                                        }

                                        //寫入這個欄位
                                        BookSchema.WriteFieldData(NewFieldTable, ColumnDefine, NewCol);                                                                                      

                                    }
                                    catch (Exception ex)
                                    {
                                        // The key holds only the field name, so a same-named field
                                        // failing in a later table overwrites the earlier message.
                                        LastConversionErrorList["Field:" + FieldName] = ex.Message;                                        
                                    }
                                }
                                // Closes the _fields table opened for this table once all its
                                // field rows have been processed.
                                NewFieldTable.Dispose();

                                //最後儲存表格設定
                                BookSettings.SaveTableSettings(t, NewSQL);
                            }
                        }
                        catch (Exception ex)
                        {
                            LastConversionErrorList["Table:" + SQLTableName] = ex.Message;                            
                        }
                   }
                }

                NewSQL.CloseConnection();
            }

            //傳回成功
            return true;

        }

        //將文字轉為SQL字串常值
        private static string SqlText(string pValue)
        {
            // Doubles each single quote so the value fits inside a quoted SQL literal: a'b becomes
            // a''b, and null becomes an empty string.
            return pValue == null ? "" : pValue.Replace("'", "''");
        }

        //轉換顯示物件的式樣
        private static string ControlTypeConvert(string pOldType)
        {
            // Each comparison ignores case, so es_builder.stringeditor matches too.
            if (string.Compare(pOldType, "es_Builder.StringEditor", true) == 0)
            {
                 return "EvlaVia.BookWindows.Editor.String.StringEditor";
            }

            if (string.Compare(pOldType, "es_Builder.FolderEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.String.FolderEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.FileEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.String.FileEditor";
            }
           
            if (string.Compare(pOldType, "es_Builder.ComboEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.String.ComboBoxEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.MultiSelectionEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.String.CheckedListEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.StringOptionEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.String.RadioGroupEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.RichTextEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Memo.RichTextEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.CalcEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Number.CalcEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.RatingEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Number.ProgressEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.NumberEditor", true) == 0)
            {
                // NumberEditor and CalcEditor both map to the same calculator editor class.
                return "EvlaVia.BookWindows.Editor.Number.CalcEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.DateEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Date.DateEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.CalendarEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Date.CalendarEditor";
            }
            
            if (string.Compare(pOldType, "es_Builder.TimeEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Date.TimeEditor";
            }

            if (string.Compare(pOldType, "es_Builder.VistaDateTimeEditor", true) == 0)
            {
                return "EvlaVia.BookWindows.Editor.Date.VistaDateTimeEditor";
            }

            // Any other name, and a null one, maps to the empty string.
            return "";
        }

        /// <summary>
        /// 錯誤轉換清單
        /// </summary>
        public static Dictionary<string, string> LastConversionErrorList = new Dictionary<string, string>();
        #endregion
        #region ValueItemsRequestArgs
        /// <summary>
        /// ValueItemsRequestArgs
        /// </summary>
        public class ValueItemsRequestArgs : EventArgs
        {
            /// <summary>
            /// 結果資料
            /// </summary>
            public object ResultData;

            /// <summary>
            /// 控制碼類別
            /// </summary>
            public string ControlClassName = "";

            /// <summary>
            /// 值選項字串
            /// </summary>
            public string ValueItemsString = "";


            public ValueItemsRequestArgs(string pControlClassName, string pValueItemsString)
            {
                ControlClassName = pControlClassName;
                ValueItemsString = pValueItemsString;
            }
        }
        #endregion

    }

}
