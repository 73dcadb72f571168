// VistaDB stand-in (stubs/VistaDB): own code written from the core's calls, not the maker's
// library. A table's schema (columns, captions, descriptions, defaults, identities, indexes) is
// kept in the hidden table __vdb_schema; identities count on in __vdb_identity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using VistaDB.Provider;

namespace VistaDB.DDA
{
    public interface IVistaDBColumnAttributes
    {
        string Name { get; }
        VistaDBType Type { get; }
        int MaxLength { get; }
        int CodePage { get; }
        string Caption { get; }
        string Description { get; }
        int UniqueId { get; }
        int RowIndex { get; }
    }

    public interface IVistaDBDefaultValueInformation
    {
        string Expression { get; }
    }

    public interface IVistaDBTableSchema : IDisposable, IEnumerable<IVistaDBColumnAttributes>
    {
        string Name { get; set; }
        string Description { get; set; }
        int ColumnCount { get; }
        IVistaDBColumnAttributes this[int pIndex] { get; }
        IVistaDBColumnAttributes this[string pName] { get; }
        VistaDBDefaultValues Defaults { get; }
        IVistaDBColumnAttributes AddColumn(string pName, VistaDBType pType);
        IVistaDBColumnAttributes AddColumn(string pName, VistaDBType pType, int pSize);
        void DefineColumnAttributes(string pName, bool pAllowNull, bool pReadOnly, bool pEncrypted, bool pPacked, string pCaption, string pDescription);
        void DefineDefaultValue(string pName, string pExpression, bool pUseInUpdate, string pDescription);
        void DropDefaultValue(string pName);
        void DefineIndex(string pName, string pKeyExpression, bool pPrimary, bool pUnique);
        void DefineIdentity(string pColumn, string pSeed, string pStep);
        void DropIdentity(string pColumn);
        void AlterColumnType(string pName, VistaDBType pType);
        void AlterColumnType(string pName, VistaDBType pType, int pSize, int pCodePage);
        void AlterColumnName(string pOldName, string pNewName);
        void AlterColumnOrder(string pName, int pPosition);
        void DropColumn(string pName);
    }

    [Serializable]
    public class VistaDBColumn : IVistaDBColumnAttributes, IVistaDBDefaultValueInformation
    {
        internal VistaDBTableSchema Owner;
        internal string DefaultExpression;
        internal bool Identity;
        internal long Seed, Step;
        /// <summary>
        /// The column's name in the stored table, null for a column that is not stored yet.
        /// </summary>
        [NonSerialized]
        internal string SourceName;
        [NonSerialized]
        internal bool IdentityReset;

        public string Name { get; internal set; }
        public VistaDBType Type { get; internal set; }
        public int MaxLength { get; internal set; }
        public int CodePage { get; internal set; }
        public string Caption { get; internal set; }
        public string Description { get; internal set; }
        public int UniqueId { get; internal set; }

        public int RowIndex
        {
            get { return Owner.Columns.IndexOf(this); }
        }

        public string Expression
        {
            get { return DefaultExpression; }
        }

        /// <summary>
        /// A string column keeps its declared size; every other type has a fixed one.
        /// </summary>
        internal void SetType(VistaDBType pType, int pSize)
        {
            Type = pType;
            switch (pType)
            {
                case VistaDBType.Char: case VistaDBType.NChar: case VistaDBType.VarChar: case VistaDBType.NVarChar: MaxLength = pSize; break;
                case VistaDBType.Bit: case VistaDBType.TinyInt: MaxLength = 1; break;
                case VistaDBType.SmallInt: MaxLength = 2; break;
                case VistaDBType.Int: case VistaDBType.SmallDateTime: case VistaDBType.SmallMoney: MaxLength = 4; break;
                case VistaDBType.Decimal: MaxLength = 17; break;
                case VistaDBType.Image: case VistaDBType.Text: case VistaDBType.NText: MaxLength = int.MaxValue; break;
                default: MaxLength = 8; break;
            }
        }
    }

    [Serializable]
    public class VistaDBIndex
    {
        internal string Name;
        internal List<string> Columns;
        internal bool Unique;
    }

    public class VistaDBDefaultValues
    {
        VistaDBTableSchema _Schema;

        internal VistaDBDefaultValues(VistaDBTableSchema pSchema)
        {
            _Schema = pSchema;
        }

        public bool Contains(string pName)
        {
            return this[pName] != null;
        }

        public IVistaDBDefaultValueInformation this[string pName]
        {
            get
            {
                VistaDBColumn _Column = _Schema.Find(pName);
                return _Column == null || _Column.DefaultExpression == null ? null : _Column;
            }
        }
    }

    [Serializable]
    public class VistaDBTableSchema : IVistaDBTableSchema
    {
        internal List<VistaDBColumn> Columns = new List<VistaDBColumn>();
        internal List<VistaDBIndex> Indexes = new List<VistaDBIndex>();
        int _NextUniqueId = 1;

        public string Name { get; set; }
        public string Description { get; set; }

        public int ColumnCount
        {
            get { return Columns.Count; }
        }

        public IVistaDBColumnAttributes this[int pIndex]
        {
            get { return Columns[pIndex]; }
        }

        public IVistaDBColumnAttributes this[string pName]
        {
            get { return Find(pName); }
        }

        public VistaDBDefaultValues Defaults
        {
            get { return new VistaDBDefaultValues(this); }
        }

        internal VistaDBColumn Find(string pName)
        {
            return Columns.Find(c => string.Compare(c.Name, pName, true) == 0);
        }

        VistaDBColumn Get(string pName)
        {
            VistaDBColumn _Column = Find(pName);
            if (_Column == null) throw new ArgumentException("Column not found: " + pName);
            return _Column;
        }

        public IVistaDBColumnAttributes AddColumn(string pName, VistaDBType pType)
        {
            return AddColumn(pName, pType, 0);
        }

        public IVistaDBColumnAttributes AddColumn(string pName, VistaDBType pType, int pSize)
        {
            if (Find(pName) != null) throw new ArgumentException("Column already exists: " + pName);
            VistaDBColumn _Column = new VistaDBColumn { Owner = this, Name = pName, Caption = "", Description = "", UniqueId = _NextUniqueId++ };
            _Column.SetType(pType, pSize);
            Columns.Add(_Column);
            return _Column;
        }

        /// <summary>
        /// This stub keeps only the caption and description and ignores pAllowNull, pReadOnly,
        /// pEncrypted and pPacked, whereas VistaDB stores these as attributes of the column.
        /// </summary>
        public void DefineColumnAttributes(string pName, bool pAllowNull, bool pReadOnly, bool pEncrypted, bool pPacked, string pCaption, string pDescription)
        {
            Get(pName).Caption = pCaption;
            Get(pName).Description = pDescription;
        }

        /// <summary>
        /// This stub ignores pUseInUpdate and pDescription and keeps only the expression, unlike
        /// VistaDB, which stores both with the default value.
        /// </summary>
        public void DefineDefaultValue(string pName, string pExpression, bool pUseInUpdate, string pDescription)
        {
            Get(pName).DefaultExpression = pExpression;
        }

        public void DropDefaultValue(string pName)
        {
            Get(pName).DefaultExpression = null;
        }

        /// <summary>
        /// This stub keeps pPrimary only as uniqueness, so nothing marks the index as the primary
        /// key, unlike VistaDB, which records the primary key index as such.
        /// </summary>
        public void DefineIndex(string pName, string pKeyExpression, bool pPrimary, bool pUnique)
        {
            Indexes.RemoveAll(i => i.Name == pName);
            List<string> _Columns = pKeyExpression.Split(';', ',').Select(c => c.Trim(' ', '[', ']', '\r', '\n', '\t')).ToList();
            Indexes.Add(new VistaDBIndex { Name = pName, Columns = _Columns, Unique = pPrimary || pUnique });
        }

        public void DefineIdentity(string pColumn, string pSeed, string pStep)
        {
            VistaDBColumn _Column = Get(pColumn);
            _Column.Identity = true;
            _Column.IdentityReset = true;
            _Column.Seed = long.Parse(pSeed);
            _Column.Step = long.Parse(pStep);
        }

        public void DropIdentity(string pColumn)
        {
            Get(pColumn).Identity = false;
        }

        public void AlterColumnType(string pName, VistaDBType pType)
        {
            Get(pName).SetType(pType, Get(pName).MaxLength);
        }

        public void AlterColumnType(string pName, VistaDBType pType, int pSize, int pCodePage)
        {
            Get(pName).SetType(pType, pSize);
            Get(pName).CodePage = pCodePage;
        }

        public void AlterColumnName(string pOldName, string pNewName)
        {
            Get(pOldName).Name = pNewName;
            foreach (VistaDBIndex _Index in Indexes)
                _Index.Columns = _Index.Columns.Select(c => string.Compare(c, pOldName, true) == 0 ? pNewName : c).ToList();
        }

        public void AlterColumnOrder(string pName, int pPosition)
        {
            VistaDBColumn _Column = Get(pName);
            Columns.Remove(_Column);
            Columns.Insert(Math.Min(Math.Max(pPosition, 0), Columns.Count), _Column);
        }

        public void DropColumn(string pName)
        {
            Columns.Remove(Get(pName));
        }

        public IEnumerator<IVistaDBColumnAttributes> GetEnumerator()
        {
            return Columns.Cast<IVistaDBColumnAttributes>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The identity column, or else the primary key's column.
        /// </summary>
        internal string IdentityColumn()
        {
            VistaDBColumn _Column = Columns.Find(c => c.Identity);
            if (_Column != null) return _Column.Name;
            VistaDBIndex _Index = Indexes.Find(i => i.Unique && i.Columns.Count == 1);
            return _Index == null ? null : _Index.Columns[0];
        }

        internal static VistaDBTableSchema Load(VistaDBConnection pConnection, string pName)
        {
            DataTable _Table = pConnection.Query("SELECT data FROM __vdb_schema WHERE name = @p0", pName);
            if (_Table.Rows.Count == 0) return null;
            using (MemoryStream _Stream = new MemoryStream((byte[])_Table.Rows[0][0]))
            {
                VistaDBTableSchema _Schema = (VistaDBTableSchema)new BinaryFormatter().Deserialize(_Stream);
                _Schema.Columns.ForEach(c => c.SourceName = c.Name);
                return _Schema;
            }
        }

        static string Quote(string pText)
        {
            return "'" + pText.Replace("'", "''") + "'";
        }

        /// <summary>
        /// Creates the table, or with pOldName builds it anew from the stored one: the rows
        /// stay, each stored column's values under its new name and type.
        /// </summary>
        internal static void Write(VistaDBConnection pConnection, VistaDBTableSchema pSchema, string pOldName)
        {
            string _Name = "[" + pSchema.Name + "]";
            string _Build = pOldName == null ? _Name : "[__vdb_new]";
            Dictionary<string, long> _Next = new Dictionary<string, long>();
            foreach (DataRow _Row in pConnection.Query("SELECT col, next FROM __vdb_identity WHERE tbl = @p0", pOldName ?? pSchema.Name).Rows)
                _Next[(string)_Row[0]] = (long)_Row[1];
            List<string> _Definitions = pSchema.Columns.Select(c => "[" + c.Name + "] VDB_" + c.Type.ToString().ToUpperInvariant()
                + (Sql.NetType(c.Type) == typeof(DateTime) ? " COLLATE VDBDATE" : "")
                + (c.DefaultExpression == null ? "" : " DEFAULT (" + c.DefaultExpression + ")")).ToList();
            pConnection.Query("BEGIN");
            try
            {
                pConnection.Query("CREATE TABLE " + _Build + " (" + string.Join(", ", _Definitions) + ")");
                if (pOldName != null)
                {
                    List<VistaDBColumn> _Kept = pSchema.Columns.FindAll(c => c.SourceName != null);
                    if (_Kept.Count > 0)
                        pConnection.Query("INSERT INTO " + _Build + " (" + string.Join(", ", _Kept.Select(c => "[" + c.Name + "]")) + ") SELECT "
                            + string.Join(", ", _Kept.Select(c => "[" + c.SourceName + "]")) + " FROM [" + pOldName + "] ORDER BY rowid");
                    pConnection.Query("DROP TABLE [" + pOldName + "]");
                    pConnection.Query("ALTER TABLE " + _Build + " RENAME TO " + _Name);
                    pConnection.Query("DELETE FROM __vdb_schema WHERE name = @p0", pOldName);
                }
                pConnection.Query("DELETE FROM __vdb_identity WHERE tbl = @p0 OR tbl = @p1", pSchema.Name, pOldName ?? pSchema.Name);
                List<VistaDBColumn> _Identities = pSchema.Columns.FindAll(c => c.Identity);
                foreach (VistaDBColumn _Column in _Identities)
                {
                    long _Value = _Column.IdentityReset || !_Next.ContainsKey(_Column.Name) ? _Column.Seed : _Next[_Column.Name];
                    pConnection.Query("INSERT INTO __vdb_identity (tbl, col, next, step) VALUES (@p0, @p1, @p2, @p3)", pSchema.Name, _Column.Name, _Value, _Column.Step);
                }
                if (_Identities.Count > 0)
                    pConnection.Query("CREATE TRIGGER [__vdb_identity_" + pSchema.Name + "] AFTER INSERT ON " + _Name + " BEGIN UPDATE " + _Name + " SET "
                        + string.Join(", ", _Identities.Select(c => "[" + c.Name + "] = (SELECT next FROM __vdb_identity WHERE tbl = " + Quote(pSchema.Name) + " AND col = " + Quote(c.Name) + ")"))
                        + " WHERE rowid = NEW.rowid; UPDATE __vdb_identity SET next = next + step WHERE tbl = " + Quote(pSchema.Name) + "; END");
                // An identity keeps its column unique by itself, so its unique index is not
                // enforced while it lasts.
                foreach (VistaDBIndex _Index in pSchema.Indexes.FindAll(i => i.Columns.All(c => pSchema.Find(c) != null)))
                    pConnection.Query("CREATE " + (_Index.Unique && _Index.Columns.All(c => !pSchema.Find(c).Identity) ? "UNIQUE " : "")
                        + "INDEX [__vdb_" + pSchema.Name + "_" + _Index.Name + "] ON " + _Name + " (" + string.Join(", ", _Index.Columns.Select(c => "[" + c + "]")) + ")");
                using (MemoryStream _Stream = new MemoryStream())
                {
                    new BinaryFormatter().Serialize(_Stream, pSchema);
                    pConnection.Query("INSERT OR REPLACE INTO __vdb_schema (name, data) VALUES (@p0, @p1)", pSchema.Name, _Stream.ToArray());
                }
                pConnection.Query("COMMIT");
            }
            catch (Exception)
            {
                pConnection.Query("ROLLBACK");
                throw;
            }
            foreach (VistaDBColumn _Column in pSchema.Columns)
            {
                _Column.SourceName = _Column.Name;
                _Column.IdentityReset = false;
            }
        }

        internal static void Drop(VistaDBConnection pConnection, string pName)
        {
            pConnection.Query("DROP TABLE [" + pName + "]");
            pConnection.Query("DELETE FROM __vdb_schema WHERE name = @p0", pName);
            pConnection.Query("DELETE FROM __vdb_identity WHERE tbl = @p0", pName);
        }

        /// <summary>
        /// Carries out CREATE TABLE, ALTER TABLE ... ADD and CREATE INDEX through the schema;
        /// false for any other statement.
        /// </summary>
        internal static bool RunDefinition(VistaDBConnection pConnection, string pSql)
        {
            Match _Match;
            VistaDBTableSchema _Schema;
            if ((_Match = Regex.Match(pSql, @"^\s*create\s+table\s+\[?(\w+)\]?\s*\((.*)\)\s*$", Sql.Options)).Success)
            {
                _Schema = new VistaDBTableSchema { Name = _Match.Groups[1].Value };
                _Schema.AddColumns(_Match.Groups[2].Value);
                Write(pConnection, _Schema, null);
                return true;
            }
            if ((_Match = Regex.Match(pSql, @"^\s*alter\s+table\s+\[?(\w+)\]?\s+add\s+constraint\s+\[?(\w+)\]?\s+primary\s+key\s+\w*\s*\((.*)\)\s*$", Sql.Options)).Success)
            {
                _Schema = Load(pConnection, _Match.Groups[1].Value);
                _Schema.DefineIndex(_Match.Groups[2].Value, _Match.Groups[3].Value, true, true);
            }
            else if ((_Match = Regex.Match(pSql, @"^\s*alter\s+table\s+\[?(\w+)\]?\s+add\s+(.*)$", Sql.Options)).Success)
            {
                _Schema = Load(pConnection, _Match.Groups[1].Value);
                _Schema.AddColumns(_Match.Groups[2].Value);
            }
            else if ((_Match = Regex.Match(pSql, @"^\s*create\s+(unique\s+)?index\s+\[?(\w+)\]?\s+on\s+\[?(\w+)\]?\s*\((.*)\)\s*$", Sql.Options)).Success)
            {
                _Schema = Load(pConnection, _Match.Groups[3].Value);
                _Schema.DefineIndex(_Match.Groups[2].Value, _Match.Groups[4].Value, false, _Match.Groups[1].Success);
            }
            else
            {
                return false;
            }
            Write(pConnection, _Schema, _Schema.Name);
            return true;
        }

        /// <summary>
        /// Column definitions such as "[Name] [nvarchar] (50) NOT NULL Default ''" or
        /// "[Id] [int] IDENTITY (1, 1) NOT NULL", separated by commas.
        /// </summary>
        void AddColumns(string pDefinitions)
        {
            foreach (string _Definition in Sql.Split(pDefinitions, ','))
            {
                Match _Match = Regex.Match(_Definition, @"^\s*\[?(\w+)\]?\s+\[?(\w+)\]?\s*(?:\(\s*(\w+)\s*\))?(.*)$", Sql.Options);
                string _Name = _Match.Groups[1].Value, _Size = _Match.Groups[3].Value, _Rest = _Match.Groups[4].Value;
                AddColumn(_Name, (VistaDBType)Enum.Parse(typeof(VistaDBType), _Match.Groups[2].Value, true),
                    _Size == "" ? 0 : string.Compare(_Size, "max", true) == 0 ? int.MaxValue : int.Parse(_Size));
                // Only IDENTITY and DEFAULT are taken from the rest of the definition; this stub
                // does not apply NOT NULL, unlike VistaDB SQL, where a NOT NULL column rejects
                // null values.
                Match _Identity = Regex.Match(_Rest, @"identity\s*\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\)", Sql.Options);
                if (_Identity.Success) DefineIdentity(_Name, _Identity.Groups[1].Value, _Identity.Groups[2].Value);
                Match _Default = Regex.Match(_Rest, @"\bdefault\s+(.*?)\s*$", Sql.Options);
                if (_Default.Success) DefineDefaultValue(_Name, _Default.Groups[1].Value, false, "");
            }
        }
    }
}
