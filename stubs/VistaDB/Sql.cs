// VistaDB stand-in (stubs/VistaDB): own code written from the core's calls, not the maker's
// library. Turns the SQL that the core sends into SQLite's, and values into the .NET types of
// their columns' declared types.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace VistaDB
{
    /// <summary>
    /// Rewrites T-SQL text for SQLite: it drops [dbo]., turns #[ into [, adds from after a bare
    /// delete, moves select top N to a trailing limit and quotes the part name of DATEPART or
    /// DATENAME. It also turns DateTime, bool and decimal values into text, integer and double.
    /// ReadAll copies a reader into a DataTable whose columns are typed by their "VDB_" declared
    /// type; a column without one takes the single type its non-null values share, or object if
    /// they differ or are all null. DATEPART, DATENAME and the VDBDATE collation read their dates
    /// through ToDate.
    /// </summary>
    internal static class Sql
    {
        internal const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Splits on the separator where it stands outside quotes, brackets and parentheses.
        /// </summary>
        internal static List<string> Split(string pText, char pSeparator)
        {
            List<string> _Parts = new List<string>();
            int _Depth = 0, _Start = 0;
            bool _Quoted = false;
            for (int i = 0; i < pText.Length; i++)
            {
                char _Char = pText[i];
                if (_Char == '\'') _Quoted = !_Quoted;
                else if (_Quoted) continue;
                else if (_Char == '(' || _Char == '[') _Depth++;
                else if (_Char == ')' || _Char == ']') _Depth--;
                else if (_Depth == 0 && _Char == pSeparator)
                {
                    _Parts.Add(pText.Substring(_Start, i - _Start));
                    _Start = i + 1;
                }
            }
            _Parts.Add(pText.Substring(_Start));
            return _Parts.FindAll(p => p.Trim().Length > 0);
        }

        /// <summary>
        /// [dbo]. goes, #[Column] is [Column], select top N is a limit, delete T is delete from
        /// T, and DATEPART and DATENAME take their part as text.
        /// </summary>
        internal static string Translate(string pStatement)
        {
            string _Sql = Regex.Replace(pStatement, @"\[dbo\]\.", "", Options).Replace("#[", "[");
            _Sql = Regex.Replace(_Sql, @"\b(DATEPART|DATENAME)\s*\(\s*(\w+)\s*,", "$1('$2',", Options);
            _Sql = Regex.Replace(_Sql, @"^\s*delete\s+(?!from\b)", "delete from ", Options);
            Match _Top = Regex.Match(_Sql, @"^\s*select\s+top\s+(\d+)\s+(.*)$", Options);
            return _Top.Success ? "select " + _Top.Groups[2].Value + " limit " + _Top.Groups[1].Value : _Sql;
        }

        internal static object ToSqlite(object pValue)
        {
            if (pValue == null) return DBNull.Value;
            if (pValue is DateTime) return ((DateTime)pValue).ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF", Invariant);
            if (pValue is bool) return (bool)pValue ? 1L : 0L;
            if (pValue is decimal) return Convert.ToDouble(pValue);
            return pValue;
        }

        internal static Type NetType(VistaDBType pType)
        {
            switch (pType)
            {
                case VistaDBType.Int: return typeof(int);
                case VistaDBType.BigInt: return typeof(long);
                case VistaDBType.SmallInt: return typeof(short);
                case VistaDBType.TinyInt: return typeof(byte);
                case VistaDBType.Bit: return typeof(bool);
                case VistaDBType.Decimal: case VistaDBType.Money: case VistaDBType.SmallMoney: return typeof(decimal);
                case VistaDBType.Float: return typeof(double);
                case VistaDBType.DateTime: case VistaDBType.SmallDateTime: case VistaDBType.Timestamp: return typeof(DateTime);
                case VistaDBType.Image: return typeof(byte[]);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// A value that does not convert to its column's type reads as null.
        /// </summary>
        static object ToNet(object pValue, Type pType)
        {
            if (pValue is DBNull || pType == null || pValue.GetType() == pType) return pValue;
            try
            {
                return Convert.ChangeType(pValue, pType, Invariant);
            }
            catch (Exception)
            {
                return DBNull.Value;
            }
        }

        /// <summary>
        /// Reads every row at once, so that no statement stays open between calls.
        /// </summary>
        internal static DataTable ReadAll(SqliteDataReader pReader)
        {
            int _Count = pReader.FieldCount;
            Type[] _Types = new Type[_Count];
            for (int i = 0; i < _Count; i++)
            {
                string _Declared = pReader.GetDataTypeName(i) ?? "";
                if (_Declared.StartsWith("VDB_", StringComparison.OrdinalIgnoreCase))
                    _Types[i] = NetType((VistaDBType)Enum.Parse(typeof(VistaDBType), _Declared.Substring(4), true));
            }
            List<object[]> _Rows = new List<object[]>();
            while (pReader.Read())
            {
                object[] _Row = new object[_Count];
                for (int i = 0; i < _Count; i++) _Row[i] = ToNet(pReader.GetValue(i), _Types[i]);
                _Rows.Add(_Row);
            }
            DataTable _Table = new DataTable();
            for (int i = 0; i < _Count; i++)
            {
                Type _Type = _Types[i];
                foreach (object[] _Row in _Rows)
                {
                    if (!(_Row[i] is DBNull) && _Types[i] == null)
                        _Type = _Type == null || _Type == _Row[i].GetType() ? _Row[i].GetType() : typeof(object);
                }
                string _Name = pReader.GetName(i);
                for (int n = 1; _Table.Columns.Contains(_Name); n++) _Name = pReader.GetName(i) + n;
                _Table.Columns.Add(_Name, _Type ?? typeof(object));
            }
            foreach (object[] _Row in _Rows) _Table.Rows.Add(_Row);
            return _Table;
        }

        static DateTime? ToDate(object pValue)
        {
            DateTime _Date;
            if (pValue is DateTime) return (DateTime)pValue;
            if (pValue is string && DateTime.TryParse((string)pValue, Invariant, DateTimeStyles.None, out _Date)) return _Date;
            return null;
        }

        [SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
        internal class DatePart : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? _Date = ToDate(args[1]);
                if (_Date == null) return null;
                switch (args[0].ToString().ToLowerInvariant())
                {
                    case "year": return _Date.Value.Year;
                    case "month": return _Date.Value.Month;
                    case "day": return _Date.Value.Day;
                    default: return null;
                }
            }
        }

        [SqliteFunction(Name = "DATENAME", Arguments = 2, FuncType = FunctionType.Scalar)]
        internal class DateName : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                DateTime? _Date = ToDate(args[1]);
                if (_Date == null) return null;
                string _Part = args[0].ToString().ToLowerInvariant();
                if (_Part == "weekday") return Invariant.DateTimeFormat.GetDayName(_Date.Value.DayOfWeek);
                if (_Part == "month") return Invariant.DateTimeFormat.GetMonthName(_Date.Value.Month);
                return null;
            }
        }

        /// <summary>
        /// The collation of date columns: two texts that both read as dates compare as dates.
        /// </summary>
        [SqliteFunction(Name = "VDBDATE", FuncType = FunctionType.Collation)]
        internal class DateCollation : SqliteFunction
        {
            public override int Compare(string param1, string param2)
            {
                DateTime? _First = ToDate(param1), _Second = ToDate(param2);
                if (_First != null && _Second != null) return _First.Value.CompareTo(_Second.Value);
                return string.CompareOrdinal(param1, param2);
            }
        }
    }
}
