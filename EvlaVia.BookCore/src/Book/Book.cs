/*
 * Models a book in memory: a file path, a set of tables keyed by their integer index, and a
 * description kept in the inherited string settings. Static helpers classify names as system
 * tables or fields. AddNewTable builds a Table tied to this book and files it under its index.
 * GetTitle and ToString derive a display name from the file path.
 */
using System;

using System.Xml.Serialization;
using System.IO;
using EvlaVia.BookCore.BookException;

namespace EvlaVia.BookCore.Book
{
    [Serializable]
    public class Book : BaseSettingsObject
    {
        /* Constant ----------------------------------*/

        internal static readonly string FieldSchemaTableName = "_fields";
        /// <summary>
        /// Both schema table names start with an underscore, so IsSystemTable reports them as
        /// system tables.
        /// </summary>
        internal static readonly string TableSchemaTableName = "_tables";
        /// <summary>
        /// The filter templates are filled through string.Format; for example FieldTableFilter with
        /// 3 and "Amount" gives "INF_TBL_Index = 3 and INF_FieldName = 'Amount'".
        /// </summary>
        internal static readonly string BookTableFilter = "TBL_Index = {0}";
        internal static readonly string BookChildTableFilter = "TBL_ParentIndex = {0}";
        internal static readonly string FieldTableFilter = "INF_TBL_Index = {0} and INF_FieldName = '{1}'";
        public static readonly string AutoIDFieldName = "_auto_id";
        public static readonly string AutoIDParentFieldName = "_auto_id_parent";
        internal static readonly string DefaultPassword = "";
        /// <summary>
        /// With index 4 this yields "Table4", the same "Table" plus number naming that BookDB's
        /// GetAllTablesIndex parses back into an index.
        /// </summary>
        internal static readonly string DefaultTableName = "Table{0}";
        internal static readonly int MaxTableNameSize = 255;
        internal static readonly int MaxFieldNameSize = 255;
        internal static readonly string LatestDataVersion = "1.2";

        /* Properties ----------------------------------*/
        private string _FileFullName = "";
        private BaseCollectionObject<int, Table> _Tables = new BaseCollectionObject<int, Table>();

        /// <summary>
        /// The full file path of the book table schema is saved to
        /// </summary>
        public string FileFullName
        {
            get
            {
                return _FileFullName;
            }
            set
            {
                _FileFullName = value;
            }
        }

        /// <summary>
        /// All the tables in the book
        /// </summary>
        public BaseCollectionObject<int, Table> Tables
        {
            get
            {
                return _Tables;
            }
            set
            {
                _Tables = value;
            }
        }

        public string Description
        {
            get 
            {
                // Read and written under the "Description" key, so it travels with the object's
                // other string settings; "" is the fallback when the key is absent.
                return StringSettings["Description", ""];
            }
            set
            {
                StringSettings["Description"] = value;
            }
        }

        /* System structure methods ----------------------------------*/

        public static bool IsSystemTable(string oTableName)
        {
            // Any name beginning with "_" counts, which includes "_fields" and "_tables".
            return oTableName.StartsWith("_");
        }

        public static bool IsSystemField(string oFieldName)
        {
            //_auto_id means the autoincrement field in book table
            if (oFieldName == AutoIDFieldName || oFieldName == AutoIDParentFieldName)
            {
                return true;
            }

            return false;
        }

        /* Book methods ----------------------------------*/

        public Table AddNewTable(string pCaption, int pIndex)
        {
            Table table = new Table(this);
            table.Caption = pCaption;
            table.Index = pIndex;
            // The table is keyed by the index just set on it, so Tables[pIndex] returns it
            // afterwards.
            Tables[table.Index] = table;

            return table;
        }

        public string GetTitle()
        {
            string strValue = "New Book";
            if (FileFullName != "")
            {
                FileInfo file = new FileInfo(FileFullName);
                string strFileName = file.Name;

                // Only a dot after the first character strips an extension: "report.v2.book" gives
                // "report.v2", while ".hidden" has its dot at position 0 and is returned whole;
                // with no path the title stays "New Book".
                if (strFileName.LastIndexOf(".") > 0)
                {
                    strValue = strFileName.Substring(0, strFileName.LastIndexOf("."));
                }
                else
                {
                    strValue = strFileName;
                }
            }

            return strValue;
        }

        public override string ToString()
        {
            return GetTitle();
        }

    }



}
