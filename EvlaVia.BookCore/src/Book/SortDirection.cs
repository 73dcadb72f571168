/*
 * Sort order choices, with None as the zero default.
 */
using EvlaVia.BookCore.Common;

namespace EvlaVia.BookCore.Book
{
        public enum SortDirection
        {
                None = 0,
                Ascending = 1,
                Descending = 2
        }
}
