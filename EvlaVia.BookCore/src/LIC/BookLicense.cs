/*
 * Answers whether the program is registered by raising RequestLicense with a fresh argument object
 * and returning the flag that handlers leave on it.
 */
using System;

namespace EvlaVia.BookCore.LIC
{
    /// <summary>
    /// BookLicense
    /// </summary>
    public static class BookLicense
    {
        #region 類別事件
        /// <summary>
        /// 要求檢查授權碼的事件
        /// </summary>
        public static event EventHandler<RequestLicenseArgs> RequestLicense =
            (sender, e) => { };
        #endregion

        /// <summary>
        /// 是否已經授權
        /// </summary>
        /// <returns></returns>
        public static bool IsRegistered()
        {
            RequestLicenseArgs e = new RequestLicenseArgs();

            // The event starts with an empty handler, so it is never null here. With no other
            // subscriber the result stays false; when several handlers run, the last one to write
            // IsRegistered decides.
            RequestLicense(null, e);
            
            return e.IsRegistered;
        }

        #region 事件類別
        /// <summary>
        /// 要求授權的事件
        /// </summary>
        public class RequestLicenseArgs : EventArgs
        {
            /// <summary>
            /// 是否已經授權
            /// </summary>
            public bool IsRegistered = false;

            /// <summary>
            /// 建立RequestLicenseArgs物件
            /// </summary>
            public RequestLicenseArgs()
            {
                
            }
        }
        #endregion
    }
}
