/*
 * Compacts the database file behind a Book through the VistaDB DDA engine. The engine's progress
 * reports are relayed as Packing events, and Finished is raised once the pack call returns. The
 * Book reference is the only state: StartPack reads its FileFullName, and Dispose just drops the
 * reference without closing anything.
 */
using System;
using VistaDB.DDA;
using EvlaVia.BookCore.Book;

namespace EvlaVia.BookCore.VistaDBBook
{
    /// <summary>
    /// 書本封裝物件
    /// </summary>
    public class BookPack : IDisposable
    {
        #region 欄位
        /// <summary>
        /// 書本
        /// </summary>
        private Book.Book _Book;
        #endregion

        #region 建構函式
        /// <summary>
        /// 建立BookPack物件
        /// </summary>
        /// <param name="pBook">書本</param>
        public BookPack(Book.Book pBook)
        {
            this.Book = pBook;
        }
        #endregion
        #region 封裝
        #region 公開事件
        /// <summary>
        /// 封裝某個表格
        /// </summary>
        public event EventHandler<PackingArgs> Packing = (sender, e) =>
            {
            };

        /// <summary>
        /// 結束工作事件
        /// </summary>
        public event EventHandler Finished = (sender, e) =>
            {
            };
        #endregion

        /// <summary>
        /// 開始封裝資料 
        /// </summary>
        public void StartPack()
        {
            using (var dda = VistaDBEngine.Connections.OpenDDA())
            {
                // The engine calls the hook during packing, and each call becomes one Packing
                // event carrying the table name and progress value the engine reports.
                dda.PackDatabase(this.Book.FileFullName, "", false, 
                    new GaugeHookInfo(OnGaugeHookInfo));
            }

            // Raised after the DDA object is disposed, and only when PackDatabase returned without
            // throwing. Both events start with an empty handler, so raising them needs no null
            // check.
            Finished(this, new EventArgs());
        }

        /// <summary>
        /// 當進度改變時
        /// </summary>
        /// <param name="pHookInfo"></param>
        private void OnGaugeHookInfo(VistaDB.DDA.IVistaDBHookInfo pHookInfo)
        {
            //引發事件
            Packing(this, new PackingArgs(pHookInfo.TableName, pHookInfo.Progress));
        }


        #endregion

        #region 公用屬性
        /// <summary>
        /// 書本
        /// </summary>
        public Book.Book Book
        {
            get { return _Book; }
            set { _Book = value; }
        }
        #endregion

        #region 子類別
        /// <summary>
        /// 包裝事件參數
        /// </summary>
        public class PackingArgs : EventArgs
        {
            /// <summary>
            /// 進度
            /// </summary>
            public int Progress = -1;

            /// <summary>
            /// 表格名稱
            /// </summary>
            public string TableName = "";

            /// <summary>
            /// 建立PackingArgs物件
            /// </summary>
            /// <param name="pTableName"></param>
            /// <param name="pProgress"></param>
            public PackingArgs(string pTableName, int pProgress)
            {
                TableName = pTableName;
                Progress = pProgress;
            }
        }
        #endregion

        #region IDisposable 成員

        public void Dispose()
        {
            // After this, StartPack throws a NullReferenceException on Book.FileFullName unless a
            // new Book is assigned through the property.
            _Book = null;
        }

        #endregion

    }
}
