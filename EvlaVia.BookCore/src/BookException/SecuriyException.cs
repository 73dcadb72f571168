using System;

namespace EvlaVia.BookCore.BookException
{
    /// <summary>
    /// 安全例外
    /// </summary>
    public class SecuriyException : BaseException
    {
        #region 欄位
        /// <summary>
        /// 例外類型
        /// </summary>
        public SecurityExceptionType Type;

        /// <summary>
        /// 例外理由
        /// </summary>
        public string Reason = "";
        #endregion

        #region 建構函式
        /// <summary>
        /// 建立 SecuriyException 的新執行個體，建構函式
        /// </summary>
        /// <param name="pType">安全例外類別</param>
        /// <param name="pReason">安全例外理由</param>
        public SecuriyException(SecurityExceptionType pType, string pReason)
            : base(pReason, new Exception())
        {
            // Reason is also passed to the base constructor as the message, together with a new
            // empty inner exception.
            Type = pType;
            Reason = pReason;
        }
        #endregion

    }
}
