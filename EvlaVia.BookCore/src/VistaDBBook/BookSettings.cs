/*
 * Reads and writes rows of the _settings table, each row one key with a string value and a binary
 * value, scoped by SET_TBL_Index and SET_FieldName. Index 0 holds the book's own settings. A
 * table's index with an empty field name holds that table's settings, and with a field name that
 * field's. Index -1 with an empty field name holds custom book-wide entries such as the "$_pass"
 * password entries. Every public method borrows the BookDB's shared BookSQL with its connection
 * opened; loads merge rows into objects, and saves update or insert one row per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvlaVia.BookCore.BookException;
using EvlaVia.BookCore.Book;
using VistaDB;
using VistaDB.DDA;
using System.Data;

namespace EvlaVia.BookCore.VistaDBBook
{
    public static class BookSettings
    {
        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal: O'Neil becomes
        /// O''Neil, and null becomes an empty string.
        /// </summary>
        private static string QuoteValue(string pValue)
        {
            return pValue == null ? "" : pValue.Replace("'", "''");
        }

        /* Object's setting methods ----------------------------------*/
        public static List<SettingKeyPair> LoadCustomSettings(BookDB pBookDB, string pKey)
        { 
            List<SettingKeyPair> keyPairs = new List<SettingKeyPair>();
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                DataTable table = new DataTable();
                // Matches the key exactly; an empty string value leaves StringValue as "" and a
                // NULL binary value leaves BinaryValue null.
                bookSql.FillDataTable(string.Format("select * from _settings where SET_TBL_Index = -1 and SET_FieldName ='' and SET_Key = '{0}'", QuoteValue(pKey)), table);

                foreach (DataRow row in table.Rows)
                {
                    SettingKeyPair keyPair = new SettingKeyPair("", null);
                    if (string.IsNullOrEmpty((string)row["SET_StringValue"]) == false)
                    {
                        keyPair.StringValue = (string)row["SET_StringValue"];
                    }

                    if (row.IsNull("SET_BinaryValue") == false)
                    {
                        keyPair.BinaryValue = row["SET_BinaryValue"] as byte[];
                    }

                    keyPairs.Add(keyPair);
                }
            }
            return keyPairs;
        }

        public static Dictionary<string, List<SettingKeyPair>> LoadCustomPatternSettings(BookDB pBookDB, string pPattern)
        {
            Dictionary<string, List<SettingKeyPair>> keyPairsByKey = new Dictionary<string, List<SettingKeyPair>>();
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                DataTable table = new DataTable();
                // LIKE lets the pattern use the % and _ wildcards, so rows under several keys can
                // be returned; they are grouped by their actual key.
                bookSql.FillDataTable(string.Format("select * from _settings where SET_TBL_Index = -1 and SET_FieldName ='' and SET_Key like '{0}'", QuoteValue(pPattern)), table);

                foreach (DataRow row in table.Rows)
                {
                    string strKey = (string)row["SET_Key"];

                    if (keyPairsByKey.ContainsKey(strKey) == false)
                    {
                        keyPairsByKey[strKey] = new List<SettingKeyPair>();
                    }

                    SettingKeyPair keyPair = new SettingKeyPair("", null);
                    if (string.IsNullOrEmpty((string)row["SET_StringValue"]) == false)
                    {
                        keyPair.StringValue = (string)row["SET_StringValue"];
                    }

                    if (row.IsNull("SET_BinaryValue") == false)
                    {
                        keyPair.BinaryValue = row["SET_BinaryValue"] as byte[];
                    }

                    keyPairsByKey[strKey].Add(keyPair);
                }
            }
            return keyPairsByKey;
        }

        public static void LoadBookSettings(Book.Book pBook, BookDB pBookDB)
        {
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                // Book-level rows are all rows with index 0, whatever their field name.
                LoadSettings(pBook, "select * from _settings where SET_TBL_Index = 0", bookSql);

                // Each table then loads its own rows and its fields' rows, so the book's Tables
                // and their Fields must already be filled for these settings to be read.
                foreach (int index in pBook.Tables.Keys)
                {
                    LoadTableSettings(pBook.Tables[index], bookSql);
                }
            }

        }

        public static void LoadTableSettings(Table pTable, BookSQL pBookSql)
        {
            LoadSettings(pTable, string.Format("select * from _settings where SET_TBL_Index = {0} and SET_FieldName = ''", pTable.Index), pBookSql);

            foreach (string strName in pTable.Fields.Keys)
            {
                Field field = pTable.Fields[strName];
                LoadSettings(field, string.Format("select * from _settings where SET_TBL_Index = {0} and SET_FieldName = '{1}'", pTable.Index, QuoteValue(strName)), pBookSql);
            }
        }

        private static void LoadSettings(BaseSettingsObject pBaseSettings, string pStatement, BookSQL pBookSql)
        {
            DataTable table = new DataTable();
            pBookSql.FillDataTable(pStatement, table);

            // Rows are merged into the existing dictionaries rather than replacing them: an empty
            // string value keeps any string setting already held for that key, and a NULL binary
            // keeps the existing binary setting.
            foreach (DataRow row in table.Rows)
            {
                if (string.IsNullOrEmpty((string)row["SET_StringValue"]) == false)
                {
                    pBaseSettings.StringSettings[(string)row["SET_Key"]] = (string)row["SET_StringValue"];
                }

                if (row.IsNull("SET_BinaryValue") == false)
                {
                    pBaseSettings.BinarySettings[(string)row["SET_Key"]] = row["SET_BinaryValue"] as byte[];
                }
            }
        }

        public static void SaveCustomSettings(BookDB pBookDB, string pKey, List<SettingKeyPair> pValue)
        {
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                // Only the key goes into the SQL text; the string and binary values are bound as
                // parameters.
                string strFullStatement = "insert into _settings (SET_TBL_Index, SET_FieldName, SET_Key, SET_StringValue, SET_BinaryValue) values (-1, '', '{0}', @StringValue, @BinaryValue)";
                
                // Each pair becomes a new row without deleting existing ones, which is why
                // SetPassword clears $_pass first.
                foreach (SettingKeyPair value in pValue)
                {
                    VistaDB.Provider.VistaDBCommand command =
                        new VistaDB.Provider.VistaDBCommand(
                            string.Format(strFullStatement, QuoteValue(pKey)),
                            bookSql.Connection
                            );

                    command.Parameters.Add("@StringValue", value.StringValue);
                    command.Parameters.Add("@BinaryValue", value.BinaryValue);

                    bookSql.ExecuteCommand(new BookSQLCommand(command, false));
                }
            }
        }

        public static void SaveBookSettings(Book.Book pBook, BookDB pBookDB, bool pIgnoreTableSettings)
        {
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                // The book's own settings are written at index 0 with an empty field name.
                SaveSettings(pBook, 0, "", bookSql);

                // With pIgnoreTableSettings true, only the book-level rows are written.
                if (pIgnoreTableSettings == false)
                {
                    foreach (int index in pBook.Tables.Keys)
                    {
                        SaveTableSettings(pBook.Tables[index], bookSql);
                    }
                }
            }
            
        }

        public static void SaveTableSettings(Table pTable, BookSQL pBookSql)
        {
            SaveSettings(pTable, pTable.Index, "", pBookSql);

            foreach (string strName in pTable.Fields.Keys)
            {
                Field field = pTable.Fields[strName];
                SaveSettings(field, pTable.Index, strName, pBookSql);
            }
        }

        private static void SaveSettings(BaseSettingsObject pBaseSettings, int pTableIndex, string pFieldName, BookSQL pBookSql)
        {
            // String and binary settings are merged into one pair per key because each key is one
            // row; a key present only in BinarySettings gets an empty string value.
            Dictionary<string, SettingKeyPair> keyPairs = new Dictionary<string,SettingKeyPair>();

            foreach (string strKey in pBaseSettings.StringSettings.Keys)
            {
                keyPairs[strKey] = new SettingKeyPair(pBaseSettings.StringSettings[strKey], null);
            }

            foreach (string strKey in pBaseSettings.BinarySettings.Keys)
            {
                if (keyPairs.ContainsKey(strKey))
                {
                    keyPairs[strKey].BinaryValue = pBaseSettings.BinarySettings[strKey];            
                }
                else
                {
                    keyPairs[strKey] = new SettingKeyPair("", pBaseSettings.BinarySettings[strKey]);
                }
            }

            // For example, StringSettings {Description} plus BinarySettings {private_key = null}
            // give two rows: Description with a null binary value, and private_key with an empty
            // string value.
            foreach (string strKey in keyPairs.Keys)
            {
                string strStringValue = keyPairs[strKey].StringValue;
                byte[] binaryValue = keyPairs[strKey].BinaryValue;

                string strDefaultStatement = "insert into _settings (SET_TBL_Index, SET_FieldName, SET_Key, SET_StringValue, SET_BinaryValue) values ({0}, '{1}', '{2}', @StringValue, @BinaryValue)";
                string strUpdateStatement = "update _settings set SET_StringValue = @StringValue, SET_BinaryValue = @BinaryValue where SET_TBL_Index = {0} and SET_FieldName = '{1}' and SET_Key = '{2}'";

                DataTable table = new DataTable();
                // An existing row with the same index, field name and key turns the insert into an
                // update, so saving twice does not duplicate rows; keys removed from the object
                // stay in the table.
                pBookSql.FillDataTable(string.Format("select SET_TBL_Index, SET_FieldName from _settings where SET_TBL_Index = {0} and SET_FieldName = '{1}' and SET_Key = '{2}'", pTableIndex, QuoteValue(pFieldName), QuoteValue(strKey)), table);

                if (table.Rows.Count > 0)
                {
                    strDefaultStatement = strUpdateStatement;
                }

                VistaDB.Provider.VistaDBCommand command = 
                    new VistaDB.Provider.VistaDBCommand(
                        string.Format(strDefaultStatement, pTableIndex, QuoteValue(pFieldName), QuoteValue(strKey)),
                        pBookSql.Connection
                        );

                command.Parameters.Add("@StringValue", strStringValue);
                command.Parameters.Add("@BinaryValue", binaryValue);

                pBookSql.ExecuteCommand(new BookSQLCommand(command, false));
            }
        }

        private static void SaveSettingNative(IVistaDBTable pVistaDBTable, int pTableIndex, string pFieldName, string pKey, string pStringValue, byte[] pBinaryValue)
        {
            pVistaDBTable.ResetFilter();
            pVistaDBTable.SetFilter(string.Format("SET_TBL_Index = {0} and SET_FieldName = '{1}' and SET_Key = '{2}'", pTableIndex, QuoteValue(pFieldName), QuoteValue(pKey)), false);
            pVistaDBTable.First();

            if (pVistaDBTable.EndOfTable)
            {
                pVistaDBTable.Insert();
                pVistaDBTable.PutInt32("SET_TBL_Index", pTableIndex);
                pVistaDBTable.PutString("SET_FieldName", pFieldName);
                pVistaDBTable.PutString("SET_Key", pKey);
            }

            pVistaDBTable.PutString("SET_StringValue", pStringValue);
            pVistaDBTable.PutBinary("SET_BinaryValue", pBinaryValue);
            pVistaDBTable.Post();
        }

        public static void RemoveCustomSettings(BookDB pBookDB, string pPattern)
        {
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                // Matches the key with =, whereas RemoveCustomPatternSettings uses LIKE.
                bookSql.ExecuteCommand(string.Format("delete from _settings where SET_TBL_Index = -1 and SET_FieldName ='' and SET_Key = '{0}'", QuoteValue(pPattern)));
            }
        }

        public static void RemoveCustomPatternSettings(BookDB pBookDB, string pPattern)
        {
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                bookSql.ExecuteCommand(string.Format("delete from _settings where SET_TBL_Index = -1 and SET_FieldName ='' and SET_Key like '{0}'", QuoteValue(pPattern)));
            }
        }

        public static void RemoveCustomSettingsByStringValue(BookDB pBookDB, string pPattern, string pStringValue)
        {
            using (BookSQL bookSql = pBookDB.GetBookSql(true))
            {
                // Both key and string value must match, so among $_pass entries this can delete
                // one user's row and leave the others.
                bookSql.ExecuteCommand(string.Format("delete from _settings where SET_TBL_Index = -1 and SET_FieldName ='' and SET_Key = '{0}' and SET_StringValue = '{1}'", QuoteValue(pPattern), QuoteValue(pStringValue)));
            }
        }

        /// <summary>
        /// One row's payload: StringValue holds the text, or the user name for $_pass entries, and
        /// BinaryValue holds the bytes, or that user's password hash.
        /// </summary>
        public class SettingKeyPair
        {
            public byte[] BinaryValue = null;
            public string StringValue = "";

            public SettingKeyPair(string pStringValue, byte[] pBinaryValue)
            { 
                StringValue = pStringValue; 
                BinaryValue = pBinaryValue;
            }
        }
    }
}
