using System;
using System.Collections.Generic;
using System.Collections;

namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// The expanded collection owns a size that can be modified. 
    /// </summary>
    [Serializable()]
    public class BaseCollectionObject<U, T>: BaseObject
    {
        /// <summary>
        /// Lets an item report the key it is stored under; Field answers with its Name.
        /// </summary>
        public interface IKey
        {
            U Key { get; }
        }

        #region Member

         /// <summary>
         /// Move replaces this instance with a rebuilt dictionary, so nothing should keep a
         /// reference to it.
         /// </summary>
         private Dictionary<U, T> gCollection = new Dictionary<U, T>();
        #endregion


        /// <summary>
        /// returns a value T by using a key U.
        /// </summary>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public virtual T this[U pKey, T pDefaultValue]
        {
            // A missing key yields pDefaultValue instead of throwing; a null key still throws from
            // the dictionary.
            get
            {
                if (gCollection.ContainsKey(pKey))
                {
                    return gCollection[pKey];
                }
                return pDefaultValue;
            }
        }
        
        /// <summary>
        /// returns the value of the key, or the type's default when the key is absent.
        /// </summary>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public T FindValueByKey(U pKey)
        {
            // For value types an absent key gives zero or false, which looks the same as a stored
            // zero or false.
            return this[pKey, default(T)];
        }

        /// <summary>
        /// returns a value T by using a key U.
        /// </summary>
        /// <param name="pKey"></param>
        /// <returns></returns>
        public virtual T this[U pKey]
        {
            get 
            {
                // Throws KeyNotFoundException for an absent key, unlike the two-argument indexer.
                return gCollection[pKey];
            }
            set
            {
                // Adds a new entry or overwrites an existing one; a duplicate key never throws.
                gCollection[pKey] = value;
            }
        }
        /// <summary>
        /// returns a collection of values.
        /// </summary>
        public List<T> Values
        {
            get
            {
                // Returns a fresh copy each call, so editing the list leaves the collection
                // unchanged.
                List<T> _Result = new List<T>();
                IEnumerator<T> _Enumerator = gCollection.Values.GetEnumerator();
                while (_Enumerator.MoveNext()) 
                {
                    _Result.Add(_Enumerator.Current);
                }
                return _Result;
            }
        }
        /// <summary>
        /// Gets the collection of keys.
        /// </summary>
        public List<U> Keys
        {
            get
            {
                // A fresh copy; Move reorders this copy and touches gCollection only when it swaps
                // in the rebuilt dictionary.
                List<U> _Result = new List<U>();
                IEnumerator<U> _Enumerator = gCollection.Keys.GetEnumerator();
                while (_Enumerator.MoveNext())
                {
                    _Result.Add(_Enumerator.Current);
                }
                return _Result;
            }
        }
        /// <summary>
        /// Returns the size of the collection.
        /// </summary>
        public int Count
        {
            get 
            {
                return gCollection.Count;
            }
        }
        /// <summary>
        /// clears all of the values in the collection.
        /// </summary>
        public void Clear()
        {
            gCollection.Clear();
        }

        /// <summary>
        /// Removes the value of a corresponsing key in the collection.
        /// </summary>
        /// <param name="pKey">the key.</param>
        public void Remove(U pKey)
        {
            // Removing an absent key does nothing.
            if (gCollection.ContainsKey(pKey))
            {
                gCollection.Remove(pKey);
            }
        }
        /// <summary>
        /// Defines whether the collection contains the key.
        /// </summary>
        /// <param name="pKey">the key.</param>
        /// <returns></returns>
        public bool ContainsKey(U pKey)
        {
            return gCollection.ContainsKey(pKey);
        }
        /// <summary>
        /// Defines wether the collection contains the value.
        /// </summary>
        /// <param name="pValue">the value.</param>
        /// <returns></returns>
        public bool ContainsValue(T pValue)
        {
            return gCollection.ContainsValue(pValue);
        }
        public void MoveUp(U pKey)
        {
            Move(pKey, -1);
        }
        public void MoveDown(U pKey)
        {
            Move(pKey, 1);
        }
        /// <summary>
        /// Moves the key by the step in the order of Keys and Values; a key at either end stays.
        /// </summary>
        private void Move(U pKey, int pStep)
        {
            List<U> _Keys = Keys;
            int _Index = _Keys.IndexOf(pKey);
            // With three keys, MoveUp on index 0 targets -1 and MoveDown on index 2 targets 3;
            // both leave the order as it is, and so does an unknown key.
            if (_Index < 0 || _Index + pStep < 0 || _Index + pStep >= _Keys.Count)
            {
                return;
            }
            _Keys.RemoveAt(_Index);
            _Keys.Insert(_Index + pStep, pKey);
            // Rebuilds in the new key order with the same values; for example keys A, B, C with
            // MoveUp(C) become A, C, B.
            Dictionary<U, T> _Collection = new Dictionary<U, T>();
            foreach (U _Key in _Keys)
            {
                _Collection[_Key] = gCollection[_Key];
            }
            gCollection = _Collection;
        }
    }
}
