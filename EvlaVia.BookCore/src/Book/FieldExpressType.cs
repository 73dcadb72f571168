/*
 * Marks whether a field is plain, an expression, or an SQL expression.
 */
using System.Xml.Serialization;
using EvlaVia.BookCore.Common;

namespace EvlaVia.BookCore.Book
{
  public enum FieldExpressType
        {
                None = 0,
                Expression = 1,
                SQLExpression = 2
        }

}
