using System;
using VistaDB.Provider;

namespace EvlaVia.BookCore.VistaDBBook
{
    /// <summary>
    /// BookSQL命令操作結果
    /// </summary>
    public class BookSQLCommandResult
    {
        #region 資料屬性

        /// <summary>
        /// BookSQLCommand
        /// </summary>
        public BookSQLCommand SQLCommand;

        /// <summary>
        /// 例外
        /// </summary>
        public BookSQL.SqlException Exception;

        /// <summary>
        /// 影響的列數
        /// </summary>
        public int AffectedRowCount = -1;

        /// <summary>
        /// 識別值
        /// </summary>
        public int Identity = -1;
        #endregion


        #region 建構函式
        /// <summary>
        /// 建立一個背景執行命令的結果物件
        /// </summary>
        /// <param name="pSQLCommand">執行的命令物件</param>
        /// <param name="pException">BookSQL例外</param>
        public BookSQLCommandResult(BookSQLCommand pSQLCommand, BookSQL.SqlException pException)
        {
            // Result of a failed command: row count and identity stay at -1.
            SQLCommand = pSQLCommand;
            Exception = pException;
        }

        /// <summary>
        /// 建立一個背景執行命令的結果物件
        /// </summary>
        /// <param name="pSQLCommand">執行的命令物件</param>
        /// <param name="pAffectedRowCount">影響的列數</param>
        /// <param name="pIdentity">值得識別碼</param>
        public BookSQLCommandResult(BookSQLCommand pSQLCommand, 
            int pAffectedRowCount, int pIdentity)
        {
            // Result of a successful command; Exception stays null.
            SQLCommand = pSQLCommand;
            AffectedRowCount = pAffectedRowCount;
            Identity = pIdentity;
        }

        #endregion

    }
}
