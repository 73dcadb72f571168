/*
 * Contract for producing a default value of type T, with a peek flag.
 */
using EvlaVia.BookCore.Common;
using System.Windows.Forms;

namespace EvlaVia.BookCore.Book.DefaultValue
{
        public interface IDefault<T>
        {
                T GetResult(bool pIsPeek);
        }
}
