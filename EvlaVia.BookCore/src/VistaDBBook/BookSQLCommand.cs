using VistaDB.Provider;

namespace EvlaVia.BookCore.VistaDBBook
{
    /// <summary>
    /// BookSQL的命令物件
    /// </summary>
    public class BookSQLCommand
    {
        #region 資料屬性
        /// <summary>
        /// VistaDBCommand
        /// </summary>
        public VistaDBCommand Command;

        /// <summary>
        /// 是否有自動增加識別值的functon
        /// </summary>
        public bool IsIdentity;


        /// <summary>
        /// 建立BookSQLCommand物件
        /// </summary>
        /// <param name="pCommand">VistaDBCommand</param>
        /// <param name="pIsIdentity">是否有自動增加識別值的functon</param>
        public BookSQLCommand(VistaDBCommand pCommand, bool pIsIdentity)
        {
            // IsIdentity marks a command whose caller expects an identity value back.
            Command = pCommand;
            IsIdentity = pIsIdentity;
        }
        #endregion
    }
}
