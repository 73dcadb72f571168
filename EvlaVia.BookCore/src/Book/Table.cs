/*
 * A table definition inside a Book: display metadata, a parent table index and a name-keyed
 * collection of Field objects. It implements the collection IKey contract by exposing Index as its
 * key, so a table collection is keyed by Index. AddNewField builds fields bound to this table and
 * stores them by name. The lookup helpers scan Fields.Values linearly. GetAllFieldsName turns the
 * field set into column-list entries, expanding SQL-expression fields into aliased subexpressions.
 * GetTableName derives the physical name from Book.DefaultTableName and Index, so Index must be
 * set before the name is used.
 */
using System;
using System.Collections.Generic;

namespace EvlaVia.BookCore.Book
{
        [Serializable]
        public class Table : BaseSettingsObject, BaseCollectionObject<int, Table>.IKey
        {
                #region Private

                int _Index;
                string _Caption = "";
                string _Description = "";
                bool _Enabled = true;
                bool _Private;
                string _Author = "";
                string _Group = "";
                string _Tag = "";
                DateTime _CreatedTime = DateTime.Now;
                /// <summary>
                /// Keyed by field name; AddNewField and the name-based filters below rely on this
                /// key being the field's Name.
                /// </summary>
                BaseCollectionObject<string, Field> _Fields = new BaseCollectionObject<string, Field>();

                int _LatestFieldIndex = 1;
                int _ParentTableIndex;

                Book _Owner;

                #endregion

                public Table()
                {
                }
                /// <summary>
                /// Binds the table to its owning Book; the parameterless constructor leaves Owner
                /// null.
                /// </summary>
                public Table(Book Owner)
                {
                        this._Owner = Owner;
                }

                #region Public

                /// <summary>
                /// Creates a field owned by this table, copies every argument onto it and stores it
                /// under its Name, so the field can be found by name right away. The key is the
                /// name at insertion time; renaming the field afterwards does not move its entry.
                /// </summary>
                public Field AddNewField(string pFieldName, int pFieldOrder,
                        FieldBaseType pFieldType, decimal pFieldSize,
                        string pFieldCaption, string pFieldDescription)
                {
                        Field _Field = new Field(this);
                        _Field.Name = pFieldName;
                        _Field.Order = pFieldOrder;
                        _Field.BaseType = pFieldType;
                        _Field.Size = pFieldSize;
                        _Field.Caption = pFieldCaption;
                        _Field.Description = pFieldDescription;
                        this.Fields[_Field.Name] = _Field;
                        return _Field;
                }
                /// <summary>
                /// Formats Book.DefaultTableName with this table's Index as argument {0}, so two
                /// tables with the same Index produce the same name.
                /// </summary>
                public string GetTableName()
                {
                        return string.Format(Book.DefaultTableName, this.Index);
                }
                /// <summary>
                /// Linear scan returning the first field whose UniqueID matches, or null when none
                /// does.
                /// </summary>
                public Field GetFieldByUniqueId(int pUniqueId)
                {
                        foreach (Field _fld in this.Fields.Values)
                                if (_fld.UniqueID == pUniqueId)
                                        return _fld;
                        return null;
                }
                /// <summary>
                /// Collects fields whose UniqueID is -1, the value this method treats as marking a
                /// new field. Returns an empty list, never null, when there are none.
                /// </summary>
                public List<Field> GetAllNewFields()
                {
                        List<Field> aResult = new List<Field>();
                        foreach (Field _fld in this.Fields.Values)
                                if (_fld.UniqueID == -1)
                                        aResult.Add(_fld);
                        return aResult;
                }
                /// <summary>
                /// Builds column-list entries in Fields.Values order. A null pIncludedFields keeps
                /// every field; otherwise only names found in it by exact, case-sensitive match.
                /// With pIncludeExpression set, an SQLExpression field named Total with
                /// ExpressionString Qty*Price yields "(Qty*Price) as [Total]", or "(Qty*Price) as
                /// Total" without quotes. Every other field yields just its name, bracketed as
                /// [Total] when pIncludeQuote is true.
                /// </summary>
                public List<string> GetAllFieldsName(bool pIncludeQuote, bool pIncludeExpression,
                        List<string> pIncludedFields)
                {
                        List<string> sResult = new List<string>();
                        foreach (Field _fld in this.Fields.Values)
                        {
                                // An empty but non-null list excludes every field and gives an
                                // empty result.
                                if (pIncludedFields == null || pIncludedFields.Contains(_fld.Name))
                                {
                                        if (pIncludeExpression && _fld.ExpressionType == FieldExpressType.SQLExpression)
                                        {
                                                if (pIncludeQuote)
                                                        sResult.Add("(" + _fld.ExpressionString + ") as [" + _fld.Name + "]");
                                                else
                                                        sResult.Add("(" + _fld.ExpressionString + ") as " + _fld.Name);
                                        }
                                        else if (pIncludeExpression && _fld.ExpressionType == FieldExpressType.Expression)
                                        {
                                                sResult.Add(pIncludeQuote ? "[" + _fld.Name + "]" : _fld.Name);
                                        }
                                        else
                                        {
                                                sResult.Add(pIncludeQuote ? "[" + _fld.Name + "]" : _fld.Name);
                                        }
                                }
                        }
                        return sResult;
                }

                #endregion


                #region Properties

                public int Index
                {
                        get
                        {
                                return this._Index;
                        }
                        set
                        {
                                this._Index = value;
                        }
                }
                public string Caption
                {
                        get
                        {
                                return this._Caption;
                        }
                        set
                        {
                                this._Caption = value;
                        }
                }

                public string Description
                {
                        get
                        {
                                return this._Description;
                        }
                        set
                        {
                                this._Description = value;
                        }
                }
                public string Author
                {
                        get
                        {
                                return this._Author;
                        }
                        set
                        {
                                this._Author = value;
                        }
                }
                public bool Enabled
                {
                        get
                        {
                                return this._Enabled;
                        }
                        set
                        {
                                this._Enabled = value;
                        }
                }

                public bool Private
                {
                        get
                        {
                                return this._Private;
                        }
                        set
                        {
                                this._Private = value;
                        }
                }
                public string Group
                {
                        get
                        {
                                return this._Group;
                        }
                        set
                        {
                                this._Group = value;
                        }
                }
                public string Tag
                {
                        get
                        {
                                return this._Tag;
                        }
                        set
                        {
                                this._Tag = value;
                        }
                }

                public DateTime CreatedTime
                {
                        get
                        {
                                return this._CreatedTime;
                        }
                        set
                        {
                                this._CreatedTime = value;
                        }
                }

                public BaseCollectionObject<string, Field> Fields
                {
                        get
                        {
                                return this._Fields;
                        }
                        set
                        {
                                this._Fields = value;
                        }
                }

                public int ParentTableIndex
                {
                        get { return _ParentTableIndex; }
                        set { _ParentTableIndex = value; }
                }

                /// <summary>
                /// Assigns only when the new owner is a different reference.
                /// </summary>
                public Book Owner
                {
                        get { return _Owner; }
                        set
                        {
                                if (_Owner != value)
                                {
                                        _Owner = value;
                                }
                        }

                }

                #endregion

                /// <summary>
                /// Shows the caption in lists and combo boxes that call ToString.
                /// </summary>
                public override string ToString()
                {
                        return Caption;
                }

                #region IKey Members

                /// <summary>
                /// Explicit IKey implementation: the collection key is Index, so a collection of
                /// tables is looked up by table index rather than by name or caption.
                /// </summary>
                int BaseCollectionObject<int, Table>.IKey.Key
                {
                        get { return this.Index; }
                }
                #endregion
        }


}
