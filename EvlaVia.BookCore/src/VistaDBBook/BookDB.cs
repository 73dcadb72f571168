/*
 * Wraps one VistaDB database file that stores a book. A constructor opens it through a DDA
 * connection in non-exclusive read-only or read-write mode, and Close or Dispose releases the
 * connection, the database and the shared BookSQL helper. Table methods list tables named "Table"
 * plus an index and create, alter or drop them, refusing changes when read-only. Password methods
 * keep salted hashes in an object's "private_key" setting or as per-user "$_pass" entries, read
 * and written through BookSettings, which gets its SQL helper from GetBookSql.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvlaVia.BookCore.BookException;
using EvlaVia.BookCore.Book;
using VistaDB;
using VistaDB.DDA;
using System.Data;
using System.IO;

namespace EvlaVia.BookCore.VistaDBBook
{
    public class BookDB: IDisposable
    {
        /* Data ----------------------------------*/
        IVistaDBDDA _DDA;
        /// <summary>
        /// _DDA and _DB stay null when the constructor's check fails, and Close resets them to
        /// null; most methods test _DB and fall back to null, an empty value or no action.
        /// </summary>
        IVistaDBDatabase _DB;
        bool _IsReadOnly;
        /// <summary>
        /// Created lazily by GetBookSql and shared by every caller until Close.
        /// </summary>
        BookSQL _BookSql;

        /* Book DB methods ----------------------------------*/
        public static bool PackBook(string pFileFullName, bool pBackup, GaugeHookInfo pEvent)
        {
            // PackBook opens a connection of its own, independent of any open BookDB, and opens
            // the file with the default password.
            IVistaDBDDA DDA = VistaDBEngine.Connections.OpenDDA();
            if (DDA != null)
            {
                try
                {
                    DDA.PackDatabase(pFileFullName, Book.Book.DefaultPassword, pBackup, pEvent);

                    return true;
                }
                catch (Exception oException)
                {
                    // Any failure is rethrown as PackBookException holding the file name, with the
                    // original as inner exception; the finally block disposes the connection on
                    // both paths.
                    throw new PackBookException(oException, pFileFullName);
                }
                finally
                {
                    DDA.Dispose();
                }
            }
            else
            {
                // false means only that no DDA connection could be obtained.
                return false;
            }
        }

        private static void OnPacking(IVistaDBHookInfo hookInfo)
        { 
        }

        public void Dispose()
        {
            Close();
            // Close has already released everything, so finalization is suppressed to avoid
            // running Close again from the finalizer.
            GC.SuppressFinalize(this);
        }

        /* ----------------------------------*/
        private string _FileFullName = "";



        /* Book DB exceptions ----------------------------------*/
        public class PackBookException : BaseException
        {
            /// <summary>
            /// The path that failed to pack; the message and inner exception come from the original
            /// error.
            /// </summary>
            public string FileFullName = "";

            public PackBookException(Exception pException, string pFileFullname)
                : base(pException.Message, pException)
            { FileFullName = pFileFullname; }
        }

        public class WriteBookException : BaseException
        {
            public WriteBookException(Exception pException, string pReason)
                : base(pException.Message, pException)
            { Reason = pReason; }
        }

        public class OpenBookException : BaseException
        {
            public OpenBookException(Exception pException, string pReason)
                : base(pException.Message, pException)
            { Reason = pReason; }
        }

        public class WriteTableException : BaseException
        {
            /// <summary>
            /// Identify the table whose write failed, alongside the Reason passed in.
            /// </summary>
            public int TableIndex = 0;
            public string TableTitle = "";

            public WriteTableException(Exception pException, int pTableIndex, string pTableTitle, string pReason)
                : base(pException.Message, pException)
            { TableIndex = pTableIndex; TableTitle = pTableTitle; Reason = pReason; }
        }

        public class OpenTableException : BaseException
        {
            public int TableIndex = 0;
            public string TableTitle = "";

            public OpenTableException(Exception pException, int pTableIndex, string pTableTitle, string pReason)
                : base(pException.Message, pException)
            { TableIndex = pTableIndex; TableTitle = pTableTitle; Reason = pReason; }
        }

        public class ReadonlyException : BaseException
        {
            public ReadonlyException(Exception pException, string pReason)
                : base(pException.Message, pException)
            { Reason = pReason; }
        }

        public class InvalidPasswordException : BaseException
        {
            public InvalidPasswordException(Exception pException, string pReason)
                : base(pException.Message, pException)
            { Reason = pReason; }
        }

        class PackingArgs : EventArgs
        {
            public Int32 Progress;
            public string TableName = "";

            public PackingArgs(int pProgress, string pTableName)
            { Progress = pProgress; TableName = pTableName; }
        }

        public enum DBFileType
        {
            Unknown,
            LatestVersion,
            OldVersion,
            NonVistaDB
        }
        private delegate void PackingHandler(object sender, PackingArgs e);

        private const string DECORATION_INFO = "REPLACE-WITH-DECORATION-KEY";

        /// <summary>
        /// Static, so one UpdateInfo call applies to every BookDB created afterwards in the
        /// process.
        /// </summary>
        private static string Info = ""; 
        public static void UpdateInfo(string pInfo)
        {
            Info = pInfo;
        }

        public static bool IsOk()
        {
            // Case-sensitive comparison against DECORATION_INFO, the same test the constructor
            // applies.
            return (string.Compare(Info, DECORATION_INFO, false) == 0);
        }

        public BookDB(string pFileFullName, string pPassword)
            : this(pFileFullName, pPassword, false)
        {
        }

        public BookDB(string pFileFullName, string pPassword, bool pIsReadOnly)
        {
            // If Info does not match, nothing is opened: _DB stays null, FileFullName stays "" and
            // each database method takes its null-database branch.
            if (string.Compare(Info, DECORATION_INFO, false) == 0)
            {
                _DDA = VistaDBEngine.Connections.OpenDDA();

                // Both modes are non-exclusive, so other connections may open the same file; the
                // read-only flag is also passed to OpenTable and checked by the schema-changing
                // methods.
                if (pIsReadOnly)
                {
                    _DB = _DDA.OpenDatabase(pFileFullName, VistaDBDatabaseOpenMode.NonexclusiveReadOnly, pPassword);
                }
                else
                {
                    _DB = _DDA.OpenDatabase(pFileFullName, VistaDBDatabaseOpenMode.NonexclusiveReadWrite, pPassword);
                }

                _FileFullName = pFileFullName;
                _IsReadOnly = pIsReadOnly;
            }
        }

        // Destructor
        ~BookDB()
        {
            // Runs only when Dispose was not called, since Dispose suppresses finalization.
            Close();
        }

        public string FileFullName
        {
            get
            {
                return _FileFullName;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return _IsReadOnly;
            }
        }

        public String Description
        {
            get
            {
                if (_DB != null)
                {
                    // A null description from the database is reported as an empty string.
                    return _DB.Description == null ? "" : _DB.Description;
                }

                return "";
            }
            set
            {
                if (_DB != null)
                {
                    _DB.Description = value;
                }
            }
        }

        public BookSQL GetBookSql(bool pOpen)
        {
            // One BookSQL per BookDB: repeated calls return the same instance, opening its
            // connection only when pOpen is true.
            if (_BookSql == null)
            {
                _BookSql = new BookSQL(this);
            }

            if (pOpen == true)
            {
                _BookSql.OpenConnection();
            }

            return _BookSql;
        }





        /* Book DB settings method ----------------------------------*/
        public bool SetPassword(BaseSettingsObject pSettingObject, string pOldPassword, string pNewPassword)
        {
            // The old password must verify first; when no private_key is stored, CheckPassword
            // accepts any old password.
            if (CheckPassword(pSettingObject, pOldPassword))
            {
                // A null second argument makes HashPassword draw a fresh salt, giving 16 salt
                // bytes plus 32 hash bytes, which Base64 turns into a 64-character string.
                string strValue = Convert.ToBase64String(HashPassword(pNewPassword, null));

                pSettingObject.StringSettings["private_key"] = strValue;
                // The binary copy of private_key is cleared so the Base64 string alone holds the
                // password.
                pSettingObject.BinarySettings["private_key"] = null;
                return true;
            }

            return false;
        }

        public bool SetPassword(Book.Book pBook, string pUser, string pOldPassword, string pPassword)
        {
            // The user's current password must verify first; with no $_pass entries at all the
            // check passes.
            if (CheckPassword(pUser, pOldPassword))
            {
                byte[] hashData = HashPassword(pPassword, null);
                string strPattern = "$_pass";

                List<BookSettings.SettingKeyPair> settings = new List<BookSettings.SettingKeyPair>();
                // The entry stores the user name as its string value and the salted hash as its
                // binary value.
                settings.Add(new BookSettings.SettingKeyPair(pUser, hashData));
                // Every $_pass row is deleted before saving, so only this user's entry remains
                // afterwards; an empty new password leaves no entry, and CheckPassword then
                // accepts any user.
                BookSettings.RemoveCustomSettings(this, strPattern);

                if (string.IsNullOrEmpty(pPassword) == false)
                {
                    BookSettings.SaveCustomSettings(this, strPattern, settings);
                }

                return true;
            }

            return false;
        }

        public bool CheckPassword(BaseSettingsObject pSettingObject, string pPassword)
        {
            // An absent or empty stored value means no password is set and any input passes.
            string strOldValue = pSettingObject.StringSettings["private_key", ""];
            if (string.IsNullOrEmpty(strOldValue))
            {
                return true;
            }

            byte[] oldData = Convert.FromBase64String(strOldValue);
            // The decoded bytes pick the scheme in HashPassword, and the Base64 of the recomputed
            // bytes must equal the stored text exactly, case included.
            return (string.Compare(strOldValue, Convert.ToBase64String(HashPassword(pPassword, oldData)), false) == 0);
        }

        public bool CheckPassword(string pUser, string pPassword)
        {
            string strPattern = "$_pass";

            // Rows are grouped by their stored key and only the "$_pass" group is scanned.
            Dictionary<string, List<BookSettings.SettingKeyPair>> settings = BookSettings.LoadCustomPatternSettings(this, strPattern);

            if (settings.Count > 0)
		    {
                List<BookSettings.SettingKeyPair> pairs = settings[strPattern];
                foreach (BookSettings.SettingKeyPair pair in pairs)
                { 
                    // User names compare case-insensitively and the first matching entry decides;
                    // if no entry matches, the result is false.
                    if (string.Compare(pair.StringValue, pUser, true) == 0)
                    {
                        byte[] data = pair.BinaryValue;
                        // A user entry with no hash, null or empty, accepts any password;
                        // otherwise the hash is recomputed with the stored salt and compared.
                        if(data != null)
                        {
                            string strOldValue = Convert.ToBase64String(data);

                            if (string.IsNullOrEmpty(strOldValue))
                            {
                                return true;
                            }

                            return (string.Compare(strOldValue, Convert.ToBase64String(HashPassword(pPassword, data)), false) == 0);
                        }
                        else
                        {
                            return true;
                        }
                    }
                }

                return false;
		    }
		    
            // No $_pass entries means the book has no per-user passwords, so every check passes.
            return true;
        }

        // A password is kept as a random salt and its PBKDF2 hash. Given a stored value, the
        // password is hashed as that value was: with its salt, or, for a 16-byte value written
        // by an earlier version, as the MD5 hash that it is.
        private static byte[] HashPassword(string pPassword, byte[] pStoredData)
        {
            // For a stored 48-byte value the first 16 bytes are reused as salt and the result is
            // again 48 bytes, so the two Base64 strings line up for comparison.
            if (pStoredData != null && pStoredData.Length == 16)
            {
                return System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(pPassword));
            }

            byte[] salt = new byte[16];
            if (pStoredData != null && pStoredData.Length > 16)
            {
                Array.Copy(pStoredData, salt, 16);
            }
            else
            {
                System.Security.Cryptography.RandomNumberGenerator.Create().GetBytes(salt);
            }

            // Changing the iteration count, salt length, algorithm or 32-byte output would make
            // every stored salted hash fail to verify.
            using (System.Security.Cryptography.Rfc2898DeriveBytes pbkdf2 = new System.Security.Cryptography.Rfc2898DeriveBytes(Encoding.UTF8.GetBytes(pPassword), salt, 100000, System.Security.Cryptography.HashAlgorithmName.SHA256))
            {
                return salt.Concat(pbkdf2.GetBytes(32)).ToArray();
            }
        }

        /// <summary>
        /// Protected only when a $_pass entry belongs to a user named "default", compared
        /// case-insensitively; other users' entries alone do not count.
        /// </summary>
        public bool IsProtectedBook()
        {
            string strPattern = "$_pass";
            Dictionary<string, List<BookSettings.SettingKeyPair>> settings = BookSettings.LoadCustomPatternSettings(this, strPattern);

            if (settings.Count > 0)
            {
                List<BookSettings.SettingKeyPair> pairs = settings[strPattern];
                foreach (BookSettings.SettingKeyPair pair in pairs)
                {
                    string strDefaultKey = "default";
                    if (string.Compare(pair.StringValue, strDefaultKey, true) == 0)
                    {
                        return true;
                    }
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Same rule as Book.GetTitle applied to the opened path; after Close the path is empty, so
        /// the title becomes "New Book".
        /// </summary>
        public string GetTitle()
        {
            string strValue = "New Book";
            if (FileFullName != "")
            {
                FileInfo file = new FileInfo(FileFullName);
                string strFileName = file.Name;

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

        /* Table schema methods ----------------------------------*/
        public void Close()
        {
            // Each resource is released only if present and every field is then reset, so a second
            // Close does nothing further.
            if (_DDA != null)
            {
                _DDA.Dispose();
            }

            if (_DB != null)
            {
                _DB.Close();
            }

            if (_BookSql != null)
            {
                _BookSql.CloseConnection();
            }

            _DDA = null;
            _DB = null;
            _BookSql = null;
            _FileFullName = "";
        }

        public bool FindTableIndex(int pIndex)
        {
            // Names compare case-insensitively, so index 3 matches "TABLE3".
            foreach (string strName in _DB.EnumTables())
            {
                if (string.Compare(strName, "Table" + pIndex, true) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        public int GetNewTableIndex()
        {
            // The list is sorted ascending, so the result is one past the highest index: with
            // Table1 and Table3 it returns 4, and with no numbered tables it returns 1.
            List<int> list = GetAllTablesIndex();
            if (list.Count <= 0)
            {
                return 1;
            }
            else
            {
                return list[list.Count - 1] + 1;
            }
        }

        public List<int> GetAllTablesIndex()
        {
            List<int> list = new List<int>();

            foreach (string strName in _DB.EnumTables())
            {
                // Only names starting with "Table" in any case whose remainder parses as an
                // integer are counted: "Table12" gives 12 and "TableOld" is skipped.
                if (strName.StartsWith("Table", StringComparison.OrdinalIgnoreCase))
                {
                    int index = 0;
                    if (int.TryParse(strName.Substring("Table".Length), out index))
                    {
                        list.Add(index);
                    }
                }
            }

            list.Sort();
            return list;
        }

        public List<string> GetAllTablesName()
        {
            List<string> list = new List<string>();

            foreach (string strName in _DB.EnumTables())
            {
                if (strName.StartsWith("Table", StringComparison.OrdinalIgnoreCase))
                {
                    // Unlike GetAllTablesIndex, names whose suffix is not a number are kept too.
                    list.Add(strName);
                }
            }

            // This is a string sort, so "Table10" comes before "Table2".
            list.Sort();
            return list;
        }

        public IVistaDBTableSchema OpenTableSchema(string pTableName)
        {
            if (_DB == null)
            {
		        return null;
            }

            // The name must appear in the database's table list; otherwise null is returned
            // instead of calling VistaDB.
            if (_DB.EnumTables().Contains(pTableName))
            {
		        return _DB.TableSchema(pTableName);
            }
            else
            {
                return null;
            }
        }

        public IVistaDBTable OpenTable(string pTableName)
        {
            if (_DB == null)
            {
                return null;
            }

            if (_DB.EnumTables().Contains(pTableName))
            {
                // The book's read-only flag is passed on, so tables opened from a read-only book
                // are read-only too.
                return _DB.OpenTable(pTableName, false, IsReadOnly);
            }
            else
            {
                return null;
            }
        }

        public IVistaDBTable CreateTable(IVistaDBTableSchema pTableSchema)
        {
            if (_DB == null)
            {
                return null;
            }

            // A read-only book rejects schema changes with ReadonlyException; with no open
            // database the call has already returned null.
            if (IsReadOnly)
            {
                throw new ReadonlyException(new Exception("The book is readonly!"), "");
            }

            return _DB.CreateTable(pTableSchema, false, IsReadOnly);
        }

        public void AlterTable(string pOriginalTableName, IVistaDBTableSchema pTableSchema)
        {
            if (_DB == null)
            {
                return;
            }

            // Same order as CreateTable: no database means no action, and a read-only book throws
            // ReadonlyException.
            if (IsReadOnly)
            {
                throw new ReadonlyException(new Exception("The book is readonly!"), "");
            }

            _DB.AlterTable(pOriginalTableName, pTableSchema);
        }

        public void DropTable(string pTableName)
        {
            if (_DB == null)
            {
                return;
            }

            if (IsReadOnly)
            {
                throw new ReadonlyException(new Exception("The book is readonly!"), "");
            }

            _DB.DropTable(pTableName);
        }

        public IVistaDBTableSchema NewTableSchema(string pTableName)
        {
            if (_DB == null)
            {
                return null;
            }

            // Only builds a schema object; nothing is written until it is passed to CreateTable or
            // AlterTable.
            return _DB.NewTable(pTableName);
        }


    }
}
