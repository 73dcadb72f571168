/*
 * Holds the lookup settings of one Field: whether lookup is on, an optional external book file,
 * the source table index, a plain and an advanced filter, and the key field used to match. It also
 * holds a field-to-field mapping collection and per-field replacement expressions. Each property
 * reads or writes its backing field directly with no checks. The owner is fixed at construction,
 * so a Lookup built with the parameterless constructor has no Field. The class is marked
 * Serializable, so runtime serialization includes every private field, the owning Field among
 * them. BaseStringSettings and BaseBinarySettings add nothing to BaseCollectionObject beyond
 * fixing its value type to string or byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// 查尋設定
    /// </summary>
    [Serializable]
    public class Lookup : BaseSettingsObject
    {
        #region 欄位

        /// <summary>
        /// 啟用查詢
        /// </summary>
        private bool _Enabled = false;

        /// <summary>
        /// 檔案路徑
        /// </summary>
        private string _FilePath = "";

        /// <summary>
        /// 來源索引
        /// </summary>
        private int _TableIndex = 0;

        /// <summary>
        /// 啟用篩選器
        /// </summary>
        private bool _FilterEnabled = false;

        /// <summary>
        /// 篩選語法
        /// </summary>
        private string _FilterString = "";

        /// <summary>
        /// 用來查詢的鍵值欄位
        /// </summary>
        private string _LookupKeyField = "";
        
        /// <summary>
        /// 所屬欄位
        /// </summary>
        private Field _Owner = null;

        /// <summary>
        /// 欄位清單
        /// </summary>
        private BaseCollectionObject<string, string> _FieldMappings =
            new BaseCollectionObject<string, string>();

        /// <summary>
        /// 取代指定欄位設定
        /// </summary>
        private Dictionary<string, LookupReplacement> _ReplacementList =
            new Dictionary<string, LookupReplacement>();

        /// <summary>
        /// 進階篩選器啟用
        /// </summary>
        private bool _AdvanceFilterEnabled = false;

        /// <summary>
        /// 篩選器
        /// </summary>
        private string _AdvanceFilter = "";
        #endregion

        #region 建構函式

        /// <summary>
        /// 建立Lookup物件
        /// </summary>
        public Lookup()
        { }

        /// <summary>
        /// 建立Lookup物件
        /// </summary>
        /// <param name="Owner">查詢的所屬欄位</param>
        public Lookup(Field Owner)
        {
            // Owner has no setter, so this constructor is the only place it is assigned; ToString
            // falls back to an empty name when it stays null.
            _Owner = Owner;
        }
              
        #endregion

        #region FieldMappings
        /// <summary>
        /// 取得欄位的轉換
        /// </summary>
        public BaseCollectionObject<string, string> FieldMappings
        {
            get { return _FieldMappings; }
            // Only derived classes and code in the same assembly can replace the whole mapping
            // collection; other callers can only change its contents.
            protected internal set { _FieldMappings = value; }
        }
        #endregion

        #region 公用屬性
        /// <summary>
        ///  Enabled
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set { _Enabled = value; }
        }

        /// <summary>
        /// 外部書本啟用
        /// </summary>
        public bool ExternalBookEnabled
        {
            // This value is derived, not stored. Any path other than the empty string counts as an
            // external book, so a null FilePath also makes it true.
            get { return this.FilePath != ""; }
        }
       
        /// <summary>
        /// 取代指定欄位的設定
        /// </summary>
        public Dictionary<string, LookupReplacement> ReplacementList
        {
            get { return _ReplacementList; }
            // The setter stores the given dictionary as is, including null. Entries are keyed by
            // string and each holds a field name plus its expression.
            set { _ReplacementList = value; }
        }

        /// <summary>
        /// 啟用進階篩選
        /// </summary>
        public bool AdvanceFilterEnabled
        {
            get { return _AdvanceFilterEnabled; }
            set { _AdvanceFilterEnabled = value; }
        }
        /// <summary>
        /// 進階篩選器
        /// </summary>
        public string AdvanceFilter
        {
            get { return _AdvanceFilter; }
            set { _AdvanceFilter = value; }
        }

        /// <summary>
        /// 檔案路徑
        /// </summary>
        public string FilePath
        {
            get { return _FilePath; }
            set { _FilePath = value; }
        }

        /// <summary>
        /// 來源索引        
        /// </summary>
        public int TableIndex
        {
            // The value is stored without range checking; nothing here ties it to an existing
            // table.
            get { return _TableIndex; }
            set { _TableIndex = value; }
        }
        #endregion

        #region 篩選屬性

        /// <summary>
        /// 啟用篩選器
        /// </summary>
        public bool FilterEnabled
        {
            get
            {
                return _FilterEnabled;
            }
            set
            {
                _FilterEnabled = value;
            }
        }

        /// <summary>
        /// 篩選語法
        /// </summary>
        public string FilterString
        {
            get
            {
                return _FilterString;
            }
            set
            {
                _FilterString = value;
            }
        }

        /// <summary>
        /// 用來查詢的鍵值欄位
        /// </summary>
        public string LookupKeyField
        {
            get
            {
                return _LookupKeyField;
            }
            set
            {
                _LookupKeyField = value;
            }
        }
        #endregion

        #region 所屬物件
        /// <summary>
        /// 所屬欄位
        /// </summary>
        public Field Owner
        {
            get { return _Owner; }
        }
        #endregion

        #region 多型的兩個函式
        /// <summary>
        /// 一般字串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Uses "{0} [{1}]", so an owner named Price with key field ID prints "Price [ID]".
            return this.ToString("{0} [{1}]");
        }

        /// <summary>
        /// 可回傳定義字串
        /// </summary>
        /// <param name="pFormat">格式字串，{0}為表格名稱，{1}為欄位名稱</param>
        /// <returns>字串</returns>
        public string ToString(string pFormat)
        {         
            if (Owner == null)
            {
                // Without an owner the first slot is blank, so the default format gives " [ID]"
                // for key field ID.
                return string.Format(pFormat, "", this.LookupKeyField);
            }

            // The first placeholder receives the owning Field's Name. pFormat may only use {0} and
            // {1}, because string.Format throws FormatException for a higher index.
            return string.Format(pFormat, Owner.Name, this.LookupKeyField);
        }
        #endregion
        #region 子類別
        /// <summary>
        /// LookupReplacement
        /// </summary>
        [Serializable]
        public class LookupReplacement
        {
            /// <summary>
            /// 取代的欄位名稱
            /// </summary>
            public string FieldName ="";

            /// <summary>
            /// 欄位進階篩選
            /// </summary>
            public string Expression = "";

            /// <summary>
            /// 建立LookupReplacement物件
            /// </summary>
            /// <param name="pFieldName">取代的欄位名稱</param>
            /// <param name="pExpression">欄位進階篩選</param>
            public LookupReplacement(string pFieldName, string pExpression)
            {
                // Both values are stored as given, so a null argument replaces the empty-string
                // defaults.
                this.FieldName = pFieldName;
                this.Expression = pExpression;
            }

        }
        #endregion
    }

    /// <summary>
    /// 字串式樣物件
    /// </summary>
    [Serializable]
    public class BaseStringSettings : BaseCollectionObject<string, string>
    {
        /// <summary>
        /// 建立BaseStringSettings物件
        /// </summary>
        public BaseStringSettings() { }
    }

    /// <summary>
    /// 物件式樣的一種
    /// </summary>
    [Serializable]
    public class BaseBinarySettings : BaseCollectionObject<string, byte[]>
    {
        /// <summary>
        /// 建立BaseBinarySettings物件
        /// </summary>
        public BaseBinarySettings() { }
    }
}
