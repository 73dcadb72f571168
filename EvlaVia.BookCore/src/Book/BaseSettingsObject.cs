/*
 * Gives each settings object a string settings holder and a binary settings holder, both created
 * with the object and exposed only through getters, so callers can change their contents but
 * cannot replace them.
 */
using System;

namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// the base object of book used for (de)serialization
    /// </summary>
    [Serializable()]
    public class BaseSettingsObject : BaseObject
    {
        public BaseStringSettings StringSettings
        {
            get
            {
                return _StringSettings;
            }
        }
        public BaseBinarySettings BinarySettings
        {
            get
            {
                return _BinarySettings;
            }
        }
        private BaseStringSettings _StringSettings = new BaseStringSettings();
        private BaseBinarySettings _BinarySettings = new BaseBinarySettings();
    }
}
