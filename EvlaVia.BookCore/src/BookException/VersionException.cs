using System;

namespace EvlaVia.BookCore.BookException
{
    /// <summary>
    /// 版本例外
    /// </summary>
    public class VersionException : BaseException
    {
        #region 欄位
        /// <summary>
        /// 衝突的版本號碼
        /// </summary>
        public VistaDBBook.BookVersion.VersionNumber Version;

        /// <summary>
        /// 解釋理由
        /// </summary>
        public string Reason = "";
        #endregion

        /// <summary>
        /// 建立 VersionException 的新執行個體，建構函式
        /// </summary>
        /// <param name="pVersion">衝突的版本號碼</param>
        /// <param name="pReason">解釋理由</param>
        public VersionException(VistaDBBook.BookVersion.VersionNumber pVersion, string pReason)
            : base(pReason, new Exception())
        {
            // Reason is also passed to the base constructor as the message, together with a new
            // empty inner exception.
            Version = pVersion;
            Reason = pReason;
        }

    }


}
