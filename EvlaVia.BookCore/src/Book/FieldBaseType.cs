/*
 * Base data kinds a field can hold; BookConvert maps each one to a VistaDB column type and back.
 */
using System;
using System.Drawing;

using EvlaVia.BookCore.Common;
using System.Xml.Serialization;

namespace EvlaVia.BookCore.Book
{
        public enum FieldBaseType
        {
                String = 0,
                Number = 1,
                DateTime = 2,
                Boolean = 3,
                Image = 4,
                Memo = 5
        }
}
