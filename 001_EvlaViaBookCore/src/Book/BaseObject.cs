using System;
using System.IO;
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
            object _Result = null;
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                Serialize(_MemoryStream);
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
            _BinaryFormatter.Serialize(pStream, this);
        }
        /// <summary>
        /// get the memory stream of the object.
        /// </summary>
        /// <param name="pStream">the target object.</param>
        /// <returns></returns>
        public object Deserialize(MemoryStream pStream)
        {
            object _Object = null;
            BinaryFormatter _BinaryFormatter = new BinaryFormatter();
            _Object = _BinaryFormatter.Deserialize(pStream);
            return _Object;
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
            if (pData == null)
                return null;
            using (MemoryStream _MemoryStream = new MemoryStream())
            {
                _MemoryStream.Write(pData, 0, pData.Length);
                _MemoryStream.Position = 0;
                return Deserialize(_MemoryStream);
            }
        }
    }
}
