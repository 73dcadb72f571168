/*
 * Adds a DataRow extension that reads a column as a typed value with a fallback.
 */
using System.Data;

namespace EvlaVia.BookCore.Common
{
        public static class Data
        {
                public static byte[] RegisterKey;

                /// <summary>
                /// A missing column and a DBNull value both yield pDefaultValue. Enums are parsed
                /// from the value's text, ignoring case, so a stored 2 or "descending" both become
                /// SortDirection.Descending.
                /// </summary>
                public static T DefaultValue<T>(this DataRow pRow, string pFieldName, T pDefaultValue)
                {
                        if (!pRow.Table.Columns.Contains(pFieldName))
                                return pDefaultValue;
                        if (pRow.IsNull(pFieldName))
                                return pDefaultValue;
                        object outValue = pRow[pFieldName];
                        if (typeof(T).IsEnum)
                        {
                                return (T)System.Enum.Parse(typeof(T), outValue.ToString(), true);
                        }
                        // A plain unboxing cast: the stored type must match T exactly, or
                        // InvalidCastException is thrown.
                        return (T)outValue;
                }
        }
}
