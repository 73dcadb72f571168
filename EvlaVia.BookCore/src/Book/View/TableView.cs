/*
 * Describes how a table is displayed: TableView holds one FieldView per field of a Table, keyed by
 * field name. Each FieldView carries a caption, format, aggregate, sort order, visibility,
 * position and grouping level. The constructor snapshots the table's fields at that moment, so
 * fields added to the table later are not reflected, while RemoveField drops entries from the
 * view.
 */
using System;
using System.Collections.Generic;
using EvlaVia.BookCore.BookException;

namespace EvlaVia.BookCore.Book.View
{
    [Serializable]
    public class TableView : BaseObject
    {
        /// <summary>
        /// Excluded from serialization, so after deserializing Table is null until assigned again,
        /// while TableIndex is kept to identify the table.
        /// </summary>
        [NonSerialized]
        private Table _Table = null;

        /// <summary>
        /// Stays -1 until the constructor copies the table's index.
        /// </summary>
        private int _TableIndex = -1;
        private Dictionary<string, FieldView> _Fields = new Dictionary<string, FieldView>();

        public TableView(Table pTable)
        {
            Table = pTable;
            TableIndex = pTable.Index;

            //---------------------
            _Fields.Clear();
            // Keyed by Field.Name, so if two fields share a name only the last one's view remains.
            foreach (Field f in pTable.Fields.Values)
            {
                _Fields[f.Name] = new FieldView(f);
            }
        }

        public void RemoveField(string pFieldName)
        {
            // An absent name leaves the view unchanged.
            if (_Fields.ContainsKey(pFieldName))
            {
                _Fields.Remove(pFieldName);
            }
        }

        public Table Table
        {
            get
            {
                return _Table;
            }
            set
            {
                _Table = value;
            }
        }

        public int TableIndex
        {
            get
            {
                return _TableIndex;
            }
            private set
            {
                _TableIndex = value;
            }
        }

        public Dictionary<string, FieldView> Fields
        {
            get
            {
                return _Fields;
            }
        }

    }

    [Serializable]
    public class FieldView
    {
        private string _FieldName = "";
        private string _Caption = "";
        private AggregateType _Aggregate = AggregateType.None;
        private SortDirection _SortOrder = SortDirection.None;
        private bool _Visible = true;
        private int _visibleIndex = 0;
        private int _GroupLevel = 0;
        private string _Format = "";

        /// <summary>
        /// Caption and Format start from the field's Caption and DisplayFormat; the other options
        /// keep their defaults: visible, position 0, no grouping, no sort and no aggregate.
        /// </summary>
        public FieldView(Field pField)
        {
            FieldName = pField.Name;
            Caption = pField.Caption;
            Format = pField.DisplayFormat;
        }

        public string FieldName
        {
            get
            {
                return _FieldName;
            }
            private set
            {
                _FieldName = value;
            }
        }

        public string Caption
        {
            get
            {
                return _Caption;
            }
            set
            {
                _Caption = value;
            }
        }

        public AggregateType Aggregate
        {
            get
            {
                return _Aggregate;
            }
            set
            {
                _Aggregate = value;
            }
        }

        public SortDirection SortOrder
        {
            get
            {
                return _SortOrder;
            }
            set
            {
                _SortOrder = value;
            }
        }

        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                _Visible = value;
            }
        }

        public int VisibleIndex
        {
            get
            {
                return _visibleIndex;
            }
            set
            {
                _visibleIndex = value;
            }
        }

        public int GroupLevel
        {
            get
            {
                return _GroupLevel;
            }
            set
            {
                _GroupLevel = value;
            }
        }

        public string Format
        {
            get
            {
                return _Format;
            }
            set
            {
                _Format = value;
            }
        }

        public bool IsGrouped
        {
            // Level 0 means ungrouped; any positive level marks the field as grouped.
            get { return GroupLevel > 0; }
        }

        public override string ToString()
        {
            // Without an aggregate only the caption is shown; with one, the aggregate's enum name
            // follows the caption in parentheses.
            if (Aggregate == AggregateType.None)
        	{
                return Caption;
        	}
            else
            {
                return string.Format("{0} ({1})", Caption, Aggregate);    
            }
        }
    }
}
