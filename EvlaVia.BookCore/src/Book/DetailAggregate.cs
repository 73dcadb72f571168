/*
 * Settings for one aggregate computed over a field of a detail table: whether it is enabled, which
 * table by index, which field by name, and which AggregateType to apply. It keeps a back-reference
 * to the owning Field. That reference is left out of serialization, so a loaded instance has no
 * owner until one is assigned through the Owner property. New instances start disabled, with table
 * index 0, an empty field name and Sum.
 */
using System;

namespace EvlaVia.BookCore.Book
{
        [Serializable]
        public class DetailAggregate : BaseSettingsObject
        {
                #region Private
                private bool _Enabled;
                private int _DetailTableIndex;
                /// <summary>
                /// Excluded from serialization, so after deserialization this is null until Owner
                /// is set again.
                /// </summary>
                [NonSerialized]
                private Field _Owner;
                private string _FieldName = "";
                private AggregateType _Aggregate = AggregateType.Sum;

                #endregion
                /// <summary>
                /// Leaves Owner null until the Owner property is assigned.
                /// </summary>
                public DetailAggregate() { }
                public DetailAggregate(Field Owner)
                {
                        Init(Owner);
                }

                #region Init
                private void Init(Field Owner)
                {
                        _Owner = Owner;
                }
                #endregion

                #region Public
                public Field Owner
                {
                        get
                        {
                                return _Owner;
                        }
                        set
                        {
                                _Owner = value;
                        }
                }

                public bool Enabled
                {
                        get { return _Enabled; }
                        set { _Enabled = value; }
                }
                public int DetailTableIndex
                {
                        get { return _DetailTableIndex; }
                        set { _DetailTableIndex = value; }
                }

                public string FieldName
                {
                        get { return _FieldName; }
                        set { _FieldName = value; }
                }
                public AggregateType Aggregate
                {
                        get { return _Aggregate; }
                        set { _Aggregate = value; }
                }

                #endregion
        }
        public enum AggregateType
        {
                None = 0,
                Sum = 1,
                Average = 2,
                Count = 3,
                Maximum = 4,
                Minimum = 5,
        }
}
