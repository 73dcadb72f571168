using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography;
using EvlaVia.BookCore.BookException;
namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// The base object of book used for serialization
    /// </summary>
    [Serializable()]
    public class BaseObject
    {
        /// <summary>
        /// Clone the object itself.
        /// </summary>
        /// <typeparam name="T">The clone type of T.</typeparam>
        /// <returns></returns>
        public T Clone<T>()
            where T : BaseObject
        {
            // Deep copy by a serialization round trip: everything reachable must be serializable,
            // [NonSerialized] fields come back as defaults, and a result that is not a T gives
            // null.
            object _Result = null;
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                Serialize(_MemoryStream);
                // Rewind so the formatter reads from the start of what was just written.
                _MemoryStream.Position = 0;
                _Result = Deserialize(_MemoryStream);
            }
            return _Result as T;
        }
        /// <summary>
        /// Serializes the book object to the memory stream.
        /// </summary>
        /// <param name="pStream">the memory stream.</param>
        public void Serialize(MemoryStream pStream)
        {
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            // Writes at the stream's current position and leaves the position at the end.
            _BinaryFormatter.Serialize(pStream, this);
        }
        /// <summary>
        /// get the memory stream of the object.
        /// </summary>
        /// <param name="pStream">the target object.</param>
        /// <returns></returns>
        public object Deserialize(MemoryStream pStream)
        {
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            // Only types that BookSerializationBinder allows can be created, checked against the
            // assembly of the runtime type doing the reading.
            _BinaryFormatter.Binder = new BookSerializationBinder(GetType().Assembly);
            return _BinaryFormatter.Deserialize(pStream);
        }

        /// <summary>
        /// serialize the object to binary data.
        /// </summary>
        /// <returns></returns>
        public byte[] Serialize()
        {
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                Serialize(_MemoryStream);
                // ToArray copies the whole buffer whatever the position is.
                return _MemoryStream.ToArray();
            }
        }

        /// <summary>
        /// deserialized the binary data to the object.
        /// </summary>
        /// <param name="pData">the binary data.</param>
        /// <returns></returns>
        public object Deserialize(byte[] pData)
        {
            // A null array gives null; an empty array is not handled here and reaches the
            // formatter.
            if (pData == null)
                return null;
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                _MemoryStream.Write(pData, 0, pData.Length);
                // Rewind after writing, or the formatter would start reading at the end.
                _MemoryStream.Position = 0;
                return Deserialize(_MemoryStream);
            }
        }
    }

    /// <summary>
    /// Lets the binary formatter make only the types of the book, of the assembly that reads,
    /// plain values, lists and dictionaries of them, and the holders of the delegates that the
    /// book's events keep; stored bytes that name any other type are refused.
    /// </summary>
    internal class BookSerializationBinder : SerializationBinder
    {
        private System.Reflection.Assembly _Assembly;

        public BookSerializationBinder(System.Reflection.Assembly pAssembly)
        {
            _Assembly = pAssembly;
        }

        public override Type BindToType(string pAssemblyName, string pTypeName)
        {
            // An unresolvable name and a refused type end in the same exception, which carries the
            // type name.
            Type _Type = Type.GetType(pTypeName + ", " + pAssemblyName);
            if (_Type == null || !IsAllowed(_Type))
            {
                throw new SerializationException("The type " + pTypeName + " is not allowed in a book.");
            }
            return _Type;
        }

        private bool IsAllowed(Type pType)
        {
            // Arrays are judged by their element type: int[] and Field[] pass, but object[] is
            // refused.
            if (pType.IsArray)
            {
                return IsAllowed(pType.GetElementType());
            }
            // Core library types pass only when they are listed below or are allowed generic
            // containers.
            if (pType.Assembly == typeof(object).Assembly)
            {
                if (pType.IsGenericType)
                {
                    Type _Definition = pType.GetGenericTypeDefinition();
                    // A serialized Dictionary also writes its equality comparer, and the
                    // comparer's base type is EqualityComparer<T>.
                    bool _IsComparer = pType.BaseType != null && pType.BaseType.IsGenericType && pType.BaseType.GetGenericTypeDefinition() == typeof(EqualityComparer<>);
                    if (_Definition != typeof(List<>) && _Definition != typeof(Dictionary<,>) && _Definition != typeof(KeyValuePair<,>) && !_IsComparer)
                    {
                        return false;
                    }
                    // Type arguments are checked recursively: Dictionary<string, Field> passes,
                    // Dictionary<string, object> does not.
                    return Array.TrueForAll(pType.GetGenericArguments(), IsAllowed);
                }
                // The delegate holders are not public types, so they are matched by full name.
                return pType.IsPrimitive || pType == typeof(string) || pType == typeof(decimal) || pType == typeof(DateTime) || pType == typeof(TimeSpan) || pType == typeof(Guid)
                    || pType.FullName == "System.DelegateSerializationHolder" || pType.FullName == "System.DelegateSerializationHolder+DelegateEntry"
                    || pType.FullName == "System.Reflection.MemberInfoSerializationHolder";
            }
            // Types of this library or of the reading assembly pass; generic ones pass only when
            // every argument passes.
            if (pType.Assembly == typeof(BaseObject).Assembly || pType.Assembly == _Assembly)
            {
                return !pType.IsGenericType || Array.TrueForAll(pType.GetGenericArguments(), IsAllowed);
            }
            // Types from any other assembly are refused.
            return false;
        }
    }
}
