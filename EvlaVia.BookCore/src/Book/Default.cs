using System;

namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// Default options of field.
    /// </summary>
    [Serializable]
    public class Default : BaseSettingsObject
    {
        #region Member
        private bool _Enabled;
        /// <summary>
        ///  The value indicator about whether the default option is used.
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
            }
        }

        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        string _DefaultClassName = "";
        /// <summary>
        /// Gets / Sets default class name. which  assigns the current field a default value.
        /// </summary>
        public string DefaultClassName
        {
            get { return _DefaultClassName; }
            set
            {
                _DefaultClassName = value;
            }
        }

        /// <summary>
        /// Starts null; nothing here creates it.
        /// </summary>
        private byte[] _Data;
        /// <summary>
        /// Gets / Sets data for the default option.
        /// </summary>
        public byte[] Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
            }
        }


        /// <summary>
        /// The back-reference is not written, so after Clone or Deserialize it is null until a
        /// caller sets it again.
        /// </summary>
        [NonSerialized]
        private Field _Owner;
        /// <summary>
        /// Gets / Sets user owner.
        /// </summary>
        public Field Owner
        {
            get { return _Owner; }
            set
            {
                _Owner = value;
            }
        }
        #endregion

        #region Publics





        /// <summary>
        /// The constructor.
        /// </summary>
        public Default() { }
        /// <summary>
        /// The constructor which given onwer object.
        /// </summary>
        /// <param name="Owner"></param>
        public Default(Field Owner)
        {
            // Only keeps the reference; the field's DefaultOptions is not set from here.
            this.Owner = Owner;
        }
        #endregion
    }
}
