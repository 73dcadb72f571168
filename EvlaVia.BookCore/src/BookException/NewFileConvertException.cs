/*
 * Exception carrying the new and old file paths of a file conversion; the message goes to
 * BaseException together with a new, empty Exception as its inner exception.
 */
using System;

namespace EvlaVia.BookCore.BookException
{
    /// <summary>
    /// 沒有檢查舊檔的存在與否
    /// </summary>
    public class NewFileConvertException : BaseException
    {
        /// <summary>
        /// 要新潰的檔案路徑
        /// </summary>
        public string NewFilePath = "";

        /// <summary>
        /// 舊的檔案路徑
        /// </summary>
        public string OldFilePath = "";

        public NewFileConvertException(string pNewFilePath, string pOldFilePath, string pMessage) : 
            base(pMessage, new Exception())
        {
            NewFilePath = pNewFilePath;
            OldFilePath = pOldFilePath;
        }
    }
}
