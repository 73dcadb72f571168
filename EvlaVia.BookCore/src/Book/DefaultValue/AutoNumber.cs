/*
 * Supplies a decimal default value by raising NumberRequest and returning whatever number a
 * handler leaves in the event arguments.
 */
using System;
using EvlaVia.BookCore.BookException;

namespace EvlaVia.BookCore.Book.DefaultValue
{
    [Serializable]
    public class AutoNumber : BaseSettingsObject, IDefault<decimal>
    {
        /// <summary>
        /// The empty starting delegate lets GetResult raise the event without a null check; with no
        /// subscriber the result is 1, the initial Number.
        /// </summary>
        public event EventHandler<NumberRequestArgs> NumberRequest = delegate { };

        #region IDefault Members

        public decimal GetResult(bool pIsPeek)
        {
            NumberRequestArgs args = new NumberRequestArgs();
            args.IsPeek = pIsPeek;

            NumberRequest(this, args);

            return args.Number;
        }

        #endregion

        public class NumberRequestArgs : EventArgs
        {
            public bool IsPeek = false;
            public decimal Number = 1;
        }
    }
}
