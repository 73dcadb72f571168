/*
 * Contract for an editor that holds BaseData and reports whether its input is validated.
 */
using System.Windows.Forms;
using EvlaVia.BookCore.Common;


namespace EvlaVia.BookCore.Book.Data
{
        public interface IDesigner
        {
                BaseData BaseData { get; set; }
                bool IsValidated{get;}
        }
}
