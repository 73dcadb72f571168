using System;
using EvlaVia.BookCore.Book;
using System.Collections.Generic;
using System.Collections;
namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// Owner is not marked NonSerialized, so serializing or cloning a field also writes its Table
    /// and whatever that reaches.
    /// </summary>
    [Serializable()]
    public class Field : BaseSettingsObject, BaseCollectionObject<string, Field>.IKey
    {
        /// <summary>
        /// Comparer to make sure that fields are sorted correctly organized.
        /// </summary>
        public class FieldComparer : IComparer<Field>
        {
            /// <summary>
            /// Compare one field between the other who is belonged to the same owner but bear different ordering.
            /// </summary> 
            /// <param name="x">The target field.</param>
            /// <param name="y">The compared field.</param>
            /// <returns>1 means field x is located behind field y, 0 means the same ordering, -1 means field x is located before field y</returns>
            public int Compare(Field x, Field y)
            {
                // Sorts by Order ascending. Both fields must be non-null, and since ties return 0,
                // List.Sort does not keep the order of tied fields.
                if (x.Order == y.Order)
                {
                    return 0;
                }
                if (x.Order > y.Order)
                {
                    return 1;
                }
                if (x.Order < y.Order)
                {
                    return -1;
                }
                return 0;
            }
        }

        #region Member
        /// <summary>
        /// Starts at 0, so new fields tie until Order is assigned.
        /// </summary>
        private int _Order;
        public int Order
        {
            get { return _Order; }
            set
            {
                _Order = value;
            }
        }

        /// <summary>
        /// -1 marks an ID that has not been assigned.
        /// </summary>
        private int _UniqueID = -1;
        /// <summary>
        /// Gets / Sets a unique ID within the owner. Order is better than this one, due to that the ID cannot be guaranteed.
        /// </summary>
        public int UniqueID
        {
            get { return _UniqueID; }
            set
            {
                _UniqueID = value;
            }
        }

        /// <summary>
        /// Name is also the IKey key; two new fields both named "Field" would collide in a
        /// collection keyed by name.
        /// </summary>
        private string _Name = "Field";
        /// <summary>
        /// Gets / Sets the field name.
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set
            {
                _Name = value;
            }
        }

        private string _Caption = "Field";
        /// <summary>
        /// Gets / Sets the field caption.
        /// </summary>
        public string Caption
        {
            get { return _Caption; }
            set
            {
                _Caption = value;
            }
        }

        private FieldBaseType _BaseType;
        /// <summary>
        /// Gets / Sets a base type (string, number, datetime, boolean, or memo) indicator.
        /// </summary>
        public FieldBaseType BaseType
        {
            get { return _BaseType; }
            set
            {
                _BaseType = value;
            }
        }

        /// <summary>
        /// Starts at 50.
        /// </summary>
        private decimal _Size = 50;
        /// <summary>
        /// Gets / Sets size of the field.
        /// </summary>
        public decimal Size
        {
            get { return _Size; }
            set
            {
                _Size = value;
            }
        }

        private string _Description = "";
        /// <summary>
        /// Gets / Sets description of the field.
        /// </summary>
        public string Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
            }
        }

        private string _DisplayFormat = "";
        /// <summary>
        /// Gets / Sets display format of the field.
        /// </summary>
        public string DisplayFormat
        {
            get { return _DisplayFormat; }
            set
            {
                _DisplayFormat = value;
            }
        }

        private string _InputMask = "";
        /// <summary>
        /// Gets / Sets input mask of the field.
        /// </summary>
        public string InputMask
        {
            get { return _InputMask; }
            set
            {
                _InputMask = value;
            }
        }

        /// <summary>
        /// Kept as text; GetActualDefaultValue turns it into a typed value according to BaseType.
        /// </summary>
        private string _DefaultValue = "";
        /// <summary>
        /// Gets / Sets default value of the field.
        /// </summary>
        public string DefaultValue
        {
            get { return _DefaultValue; }
            set
            {
                _DefaultValue = value;
            }
        }


        private string _ControlSettings = "";
        /// <summary>
        /// Gets / Sets control settings (x, y, size) of this field.
        /// </summary>
        public string ControlSettings
        {
            get { return _ControlSettings; }
            set
            {
                _ControlSettings = value;
            }
        }

        private string _ControlOptions = "";
        /// <summary>
        /// Gets / Sets control options of this field.
        /// </summary>
        public string ControlOptions
        {
            get { return _ControlOptions; }
            set
            {
                _ControlOptions = value;
            }
        }
        private bool _ControlEnabled;
        /// <summary>
        /// Determines whether display the control visibility or hide the control.
        /// </summary>
        public bool ControlEnabled
        {
            get { return _ControlEnabled; }
            set
            {
                _ControlEnabled = value;
            }
        }
        string _ControlClassName = "";
        /// <summary>
        /// Gets / Sets a qualified class name to this field.
        /// </summary>
        public string ControlClassName
        {
            get { return _ControlClassName; }
            set
            {
                _ControlClassName = value;
            }
        }

        private string _ExpressionString = "";
        /// <summary>
        /// Gets / Sets expression string of this field.
        /// </summary>
        public string ExpressionString
        {
            get { return _ExpressionString; }
            set
            {
                _ExpressionString = value;
            }
        }

        private FieldExpressType _ExpressionType;
        /// <summary>
        /// Gets / Sets expression string type of this field.
        /// </summary>
        public FieldExpressType ExpressionType
        {
            get { return _ExpressionType; }
            set
            {
                _ExpressionType = value;
            }
        }

        private Lookup _Lookup;
        /// <summary>
        /// Gets / Sets the lookup options of this field.
        /// </summary>
        public Lookup Lookup
        {
            get { return _Lookup; }
            set
            {
                _Lookup = value;
            }
        }
        private Default _DefaultOptions; 
        /// <summary>
        /// Gets / Sets the default options of this field.
        /// </summary>
        public Default DefaultOptions
        {
            get { return _DefaultOptions; }
            set
            {
                _DefaultOptions = value;
            }
        }
        private DetailAggregate _DetailAggregate;
        public DetailAggregate DetailAggregate
        {
            get { return _DetailAggregate; }
            set
            {
                _DetailAggregate = value;
            }
        }

        /// <summary>
        /// Serialized together with the field (see the class note); the parameterless constructor
        /// leaves it null.
        /// </summary>
        private Table _Owner;
        /// <summary>
        /// Gets / Sets the owner of the field.
        /// </summary>
        public Table Owner
        {
            get { return _Owner; }
            set
            {
                _Owner = value;
            }
        }

        private bool _Private;
        /// <summary>
        /// Gets / Sets whether the field appear in the data panel only (true), or form panel and data panel (false).
        /// </summary>
        public bool Private
        {
            get { return _Private; }
            set
            {
                _Private = value;
            }
        }
        private string _Group = "";
        /// <summary>
        /// Gets / Sets a group for indicating which group the field belongs to.
        /// </summary>
        public string Group
        {
            get { return _Group; }
            set
            {
                _Group = value;
            }
        }
        #endregion

        #region Publics
        /// <summary>
        /// The constructor.
        /// </summary>
        public Field()
        {
            // Each field gets its own Lookup, Default and DetailAggregate pointing back to it;
            // Owner stays null here.
            Lookup = new Lookup(this);
            DefaultOptions = new Default(this);
            DetailAggregate = new DetailAggregate(this);
        }
        /// <summary>
        /// The constructor given the table that is its owner.
        /// </summary>
        /// <param name="Owner"></param>
        public Field(Table Owner)
        {
            this.Owner = Owner;
            Lookup = new Lookup(this);
            DefaultOptions = new Default(this);
            DetailAggregate = new DetailAggregate(this);
        }

        /// <summary>
        /// Presents a readable information of the field, in format (Name, Capiton).
        /// </summary>
        /// <returns>the string.</returns>
        public override string ToString()
        {
            // Name "Price" and Caption "Unit price" give "Price [Unit price]".
            return ToString("{0} [{1}]");
        }
        /// <summary>
        /// Presents a readable information of the field, in a given format.
        /// </summary>
        /// <param name="pFormat">the format.</param>
        /// <returns>The readable information.</returns>
        public string ToString(string pFormat)
        {
            // {0} is Name and {1} is Caption; a placeholder index above 1 throws FormatException.
            return string.Format(pFormat, Name, Caption);
        }
        /// <summary>
        /// Gets the actual default value indicated by the field.
        /// </summary>
        /// <returns>the value of any type.</returns>
        public object GetActualDefaultValue()
        {
            switch (BaseType)
            {
                case FieldBaseType.String:
                    return DefaultValue;
                case FieldBaseType.Number:
                    // Parsed with the current culture; a failed parse sets the out value to 0, so
                    // "" and "abc" both give 0.
                    decimal _ActualDecimalDefaultValue = 0;
                    decimal.TryParse(DefaultValue, out _ActualDecimalDefaultValue);
                    return _ActualDecimalDefaultValue;
                case FieldBaseType.DateTime:
                    // TryParse overwrites the initial value, and a failed parse returns DBNull
                    // rather than the current time.
                    DateTime _ActualDateTimeDefaultValue = DateTime.Now;
                    if (DateTime.TryParse(DefaultValue, out _ActualDateTimeDefaultValue))
                    {
                        return _ActualDateTimeDefaultValue;
                    }
                    else
                    {
                        return DBNull.Value;
                    }
                case FieldBaseType.Boolean:
                    // Only "true" or "false" in any letter case parse, so "1" or "yes" give false.
                    bool _ActualBooleanDefaultValue = false;
                    bool.TryParse(DefaultValue, out _ActualBooleanDefaultValue);
                    return _ActualBooleanDefaultValue;
                default:
                    // Any other BaseType returns DBNull and ignores DefaultValue.
                    return DBNull.Value;
            }
        }

        #endregion



        #region IKey 成员

        /// <summary>
        /// Renaming a field changes this value but not a key it was already stored under.
        /// </summary>
        string BaseCollectionObject<string, Field>.IKey.Key
        {
            get { return Name; }
        }

        #endregion
    }
}
