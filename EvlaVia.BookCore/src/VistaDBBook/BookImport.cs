/*
 * Copies the records of every table in one book database into another book whose tables share the
 * same indices. It makes three passes over the source's table indices. First it drops the _auto_id
 * identity on each target table. Then it reads each source table in _auto_id order and writes its
 * rows one by one through BookData.WriteEmptyRecord. Finally it redefines the identity so
 * numbering continues after the highest _auto_id copied. TableCounter links the passes by holding,
 * per table, the largest _auto_id seen. Optional callbacks report the start of each table, each
 * row, and the final copied and failed totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VistaDB.Provider;
using VistaDB.DDA;

namespace EvlaVia.BookCore.VistaDBBook
{
    /// <summary>
    /// 書庫匯入
    /// </summary>
    public static class BookImport
    {
        /// <summary>
        /// 將某書本的資料匯入新書本
        /// </summary>
        /// <param name="pOldFile">舊書庫位置</param>
        /// <param name="pNewFile">新書庫位置</param>
        /// <param name="pStartEvent">開始事件</param>
        /// <param name="pEvent">工作事件</param>
        /// <param name="pFinishEvent">完成事件</param>
        public static void ImportBook(string pOldFile, string pNewFile,
            EventHandler<ImportStartArgs> pStartEvent,
            EventHandler<ImportStatusArgs> pEvent,
            EventHandler<ImportFinishArgs> pFinishEvent)
        {
            //宣告表格計數器
            Dictionary<int, long> TableCounter = new Dictionary<int, long>();
                
            //開啟書本
            using (var OldDB = new BookDB(pOldFile, "", true))
            {
                //開啟書本
                using (var NewDB = new BookDB(pNewFile, ""))
                {
                    //取得舊的SQL物件
                    var OldSQL = OldDB.GetBookSql(true);

                    //讀取書本
                    Book.Book NewBook = BookSchema.ReadBook(NewDB, true);

                    //取得所有表格index
                    List<int> KeyList = OldDB.GetAllTablesIndex();

                    //逐一分析這些索引值
                    foreach (int Key in KeyList)
                    {
                        //取得目前表格名稱
                        string TableName = string.Format("Table{0}", Key);

                        //開啟表格架構
                        var Schema = NewDB.OpenTableSchema(TableName);

                        //清除索引
                        Schema.DropIdentity("_auto_id");

                        //重新修改表格
                        NewDB.AlterTable(TableName, Schema);

                        //表格計算器設定為1
                        TableCounter[Key] = 1;
                    }

                    //DataTable原型
                    DataTable tempTable;

                    //表格數目計數器
                    int TableCount = 0;

                    //表格資料計數器
                    int DataCount;

                    //失敗項目計數
                    int ErrorCount = 0;

                    //成功複製項目
                    int CopyTotal = 0;

                    //開始分析
                    foreach (int Key in KeyList)
                    {
                        // A new DataTable for each source table keeps the rows of one table from
                        // mixing into the next.
                        tempTable = new DataTable();                         

                        //讀取所有的資料
                        string SQL = string.Format("select * from [Table{0}] order by _auto_id", Key);
                        // Rows arrive in ascending _auto_id, so they are written to the target in
                        // their original order.
                        OldSQL.FillDataTable(SQL, tempTable);
                      

                        //取得資料的計數
                        DataCount = tempTable.Rows.Count;

                        //計算器設定為零
                        TableCount = 0;

                        //啟動開始複製的事件，開始事件
                        if (pStartEvent != null)
                        {
                            // NewBook.Tables is looked up with the source's index, so the target
                            // book must already contain a table at every index the source has.
                            pStartEvent(null, new ImportStartArgs(NewBook.Tables[Key]));
                        }
                                
                        //開始複製資料
                        foreach (DataRow row in tempTable.Rows)
                        {
                            //每一次轉移都建立一個事件
                            TableCount += 1;                           

                            //新增一筆資料
                            DataTable tempRet = BookData.WriteEmptyRecord(NewDB, NewBook.Tables[Key], 
                                0, row, true);

                            // Raised once per row, before the outcome of the write is counted.
                            // CurrentIndex is 1-based, so a 40-row table reports 1 through 40
                            // against a TotalCount of 40.
                            if (pEvent != null)
                            {
                                //啟動工作事件
                                pEvent(null, new ImportStatusArgs(DataCount, TableCount));
                            }


                            // A null result from WriteEmptyRecord counts as a failed row.
                            // CopyTotal and ErrorCount add up across all tables, unlike DataCount
                            // and TableCount, which restart for each table.
                            if (tempRet != null)
                            {
                                CopyTotal += 1;
                            }
                            else
                            {
                                ErrorCount += 1;
                            }

                            //這裡要記錄總數以更新識別值
                            long MaxRecID = (long)row["_auto_id"];

                            // The unboxing cast above needs _auto_id to hold a long; a DBNull or
                            // any other type throws. Failed rows still raise the maximum, because
                            // this runs whatever the write returned.
                            if (MaxRecID > TableCounter[Key])
                            {
                                //改成識別數目最大值
                                TableCounter[Key] = MaxRecID;
                            }

                        }
                    }

                    //恢復表格自動增值
                    foreach (int Key in KeyList)
                    {
                        // If the highest copied _auto_id is 57, the identity is redefined with
                        // seed 58 and step 1. A table with no rows keeps its starting counter of 1
                        // and gets seed 2.
                        string TableName = string.Format("Table{0}", Key);

                        //開啟表格架構
                        var Schema = NewDB.OpenTableSchema(TableName);

                        //定義索引
                        Schema.DefineIdentity("_auto_id", (TableCounter[Key] + 1).ToString(), "1");

                        //重新修改表格
                        NewDB.AlterTable(TableName, Schema);
                    }

                    //結束複製，結束事件
                    if (pFinishEvent != null)
                    {
                        // This is reached only when all three passes complete; an exception in any
                        // step leaves through the using blocks without raising this event.
                        pFinishEvent(null, new ImportFinishArgs(CopyTotal, ErrorCount));
                    }
                }
            }
        }

        #region 事件類別

        /// <summary>
        /// 開始匯入的事件
        /// </summary>
        public class ImportStartArgs : EventArgs
        {
            /// <summary>
            /// 表格
            /// </summary>
            public Book.Table Table;

            /// <summary>
            /// 建立ImportStartArgs物件
            /// </summary>
            /// <param name="pTable"></param>
            public ImportStartArgs(Book.Table pTable)
            {
                Table = pTable;
            }
        }

        /// <summary>
        /// 匯入進度事件
        /// </summary>
        public class ImportStatusArgs : EventArgs
        {
            /// <summary>
            /// 總紀錄數目
            /// </summary>
            public int TotalCount = 0;

            /// <summary>
            /// 目前紀錄數目
            /// </summary>
            public int CurrentIndex = -1;

            /// <summary>
            /// 建立ImportStatusArgs物件
            /// </summary>
            /// <param name="pTotalCount"></param>
            /// <param name="pCurrentIndex"></param>
            public ImportStatusArgs(int pTotalCount, int pCurrentIndex)
            {
                TotalCount = pTotalCount;
                CurrentIndex = pCurrentIndex;
            }
        }

        /// <summary>
        /// 匯入完成事件
        /// </summary>
        public class ImportFinishArgs : EventArgs
        {
            /// <summary>
            ///匯入總數
            /// </summary>
            public int TotalCount = 0;

            /// <summary>
            /// 錯誤總數
            /// </summary>
            public int ErrorCount = 0;


            /// <summary>
            /// 建立ImportFinishArgs物件
            /// </summary>
            /// <param name="pTotalCount"></param>
            /// <param name="pErrorCount"></param>
            public ImportFinishArgs(int pTotalCount, int pErrorCount)
            {
                TotalCount = pTotalCount;
                ErrorCount = pErrorCount;
            }
        }
        #endregion
     
    }
}
