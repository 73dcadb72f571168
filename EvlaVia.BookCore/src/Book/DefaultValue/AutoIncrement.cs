/*
 * Builds a default text from a pattern in three passes. First, {@name} markers take values a
 * FieldRequest subscriber may supply. Next, each unescaped {d: or {n: marker is renumbered into a
 * string.Format placeholder. Last, the placeholders are filled with one timestamp and with numbers
 * asked of NumberRequest subscribers. GetResult resolves ResetPattern first, without number
 * requests, and hands that text to every number request made for DefaultPattern. GetString and
 * OnMatch share the match counter, the kind list and the scanned text through instance fields,
 * which GetString resets on each call.
 */
using System;
using System.Collections.Generic;

namespace EvlaVia.BookCore.Book.DefaultValue
{
    [Serializable]
    public class AutoIncrement : BaseSettingsObject, IDefault<string>
    {

        #region Member definition
        /// <summary>
        /// Kind of value a counted marker is filled with: Timestamp markers get the shared
        /// DateTime, NumberIncrement markers a requested number, and Static an empty string.
        /// </summary>
        public enum ResultType
        {
            Static,
            Timestamp,
            NumberIncrement
        }
        #endregion
        #region Member event

        /// <summary>
        /// Raised once per counted {n: marker; a subscriber writes the number into Number, while
        /// IsPeek and ResetPattern carry what GetString was given.
        /// </summary>
        public class NumberRequestArgs : EventArgs
        {
            public bool IsPeek = false;
            /// <summary>
            /// A subscriber that leaves Number untouched makes the marker format as 1.
            /// </summary>
            public decimal Number = 1;
            public string ResetPattern = "";
            public NumberRequestArgs(bool pIsPeek, string pResetPattern)
            {
                IsPeek = pIsPeek;
                ResetPattern = pResetPattern;
            }
        }

        public class FieldRequestArgs : EventArgs
        {
            public Dictionary<string, string> FieldValueList = new Dictionary<string, string>();

            public FieldRequestArgs() { }

            /// <summary>
            /// Copies the entries into this instance's own dictionary, so a subscriber editing
            /// FieldValueList changes the copy and not the source.
            /// </summary>
            public FieldRequestArgs(Dictionary<string, string> pFieldValueList)
            {
                FieldValueList.Clear();
                foreach (string _Key in pFieldValueList.Keys)
                {
                    FieldValueList.Add(_Key, pFieldValueList[_Key]);
                }
            }
        }

        /// <summary>
        /// Both handler fields start with a do-nothing delegate, so they are non-null before
        /// anything subscribes and stay so after every added handler is removed. They are not
        /// marked NonSerialized, so they are written out with the object.
        /// </summary>
        EventHandler<NumberRequestArgs> NumberRequestHandler = delegate(object sender, NumberRequestArgs e)
        {
            return;
        };
        EventHandler<FieldRequestArgs> FieldRequestHandler = delegate(object sender, FieldRequestArgs e)
        {
            return;
        };
        public event EventHandler<NumberRequestArgs> NumberRequest
        {
            add
            {
                NumberRequestHandler += value;
            }
            remove
            {
                NumberRequestHandler -= value;
            }
        }
        public event EventHandler<FieldRequestArgs> FieldRequest
        {
            add
            {
                FieldRequestHandler += value;
            }
            remove
            {
                FieldRequestHandler -= value;
            }
        }

        #endregion

        #region Member variant

        private string _DefaultPattern = "";
        public string DefaultPattern
        {
            get { return _DefaultPattern; }
            set
            {
                _DefaultPattern = value;
            }
        }
        /// <summary>
        /// Expanded without number requests; the result reaches subscribers as
        /// NumberRequestArgs.ResetPattern, e.g. "{d:yyyyMM}" gives the current year and month.
        /// </summary>
        private string _ResetPattern = "";
        public string ResetPattern
        {
            get { return _ResetPattern; }
            set
            {
                _ResetPattern = value;
            }
        }
        /// <summary>
        /// Scratch state shared by GetString and OnMatch: kinds of counted markers in placeholder
        /// order, the text being scanned, the kind for the next match, and the next placeholder
        /// index.
        /// </summary>
        private List<ResultType> _MainResultTypeList = new List<ResultType>();
        private string _CurrentPattern = "";
        private ResultType _CurrentType = ResultType.Static;
        private int _MatchCounter = 0;
        private Dictionary<string, string> _FieldValueList = new Dictionary<string, string>();
        public Dictionary<string, string> FieldValueList
        {
            get { return _FieldValueList; }
            set
            {
                _FieldValueList = value;
            }
        }
        #endregion


        #region Publics

        public AutoIncrement() { }

        #endregion

        #region Privates
/// <summary>
/// Gets the t0 parse string.
/// </summary>
/// <param name="pPattern">The p pattern.</param>
/// <param name="pIsPeek">if set to <c>true</c> [p is peek].</param>
/// <param name="pResetPattern">The p reset pattern.</param>
/// <param name="pDateTime">The p date time.</param>
/// <param name="pNumberRequest">The p number request.</param>
/// <param name="pFieldRequest">The p field request.</param>
/// <returns></returns>
        private string GetString(string pPattern, bool pIsPeek, string pResetPattern, DateTime pDateTime, EventHandler<NumberRequestArgs> pNumberRequest, EventHandler<FieldRequestArgs> pFieldRequest)
        {
            // Stays the answer only when no field handler is given and the pattern is null or
            // empty; every other path assigns it again.
            string _Result = pPattern;
            string _Middle = pPattern;
            

            // Reset matched counter and pattern result type.
            _MatchCounter = 0;
            _MainResultTypeList.Clear();
            
            // Field markers are replaced before counted markers are scanned, so a field value that
            // contains {d: or {n: is expanded as well.
            if (pFieldRequest != null)
            {
                FieldRequestArgs _FieldRequestArgs = new FieldRequestArgs(FieldValueList);
                pFieldRequest(this, _FieldRequestArgs);
                foreach (string _Key in _FieldRequestArgs.FieldValueList.Keys)
                {
                    string _Value = _FieldRequestArgs.FieldValueList[_Key];
                    // Example: with FieldValueList {"Code": "A7"}, "{@Code}-{n:000}" becomes
                    // "A7-{n:000}".
                    _Middle = _Middle.Replace("{@" + _Key + "}", _Value);
                }
                _Result = _Middle;
            }
            if (!string.IsNullOrEmpty(_Middle))
            {
                System.Text.RegularExpressions.MatchEvaluator _MatchEvaluator = OnMatch;
                _CurrentPattern = _Middle;
                _CurrentType = ResultType.Timestamp;
                // OnMatch reads the character before each match from _CurrentPattern, so it must
                // hold the text this Replace scans; "{d:yyyy}-{d:MM}" becomes "{0:yyyy}-{1:MM}".
                System.Text.RegularExpressions.Regex _TimestampRegex = new System.Text.RegularExpressions.Regex(@"{d:");
                _Middle = _TimestampRegex.Replace(_Middle, _MatchEvaluator);
                _CurrentPattern = _Middle;
                _CurrentType = ResultType.NumberIncrement;
                // Number markers are scanned second, so their indices follow all timestamp
                // indices: "{n:000}/{d:yy}" becomes "{1:000}/{0:yy}" with kinds [Timestamp,
                // NumberIncrement].
                System.Text.RegularExpressions.Regex _RequestRegex = new System.Text.RegularExpressions.Regex(@"{n:");
                _Middle = _RequestRegex.Replace(_Middle, _MatchEvaluator);

                // With no counted marker, string.Format is not called and any braces are returned
                // as they stand.
                if (_MainResultTypeList.Count > 0)
                {
                    List<object> _FormatValues = new List<object>();
                    foreach (ResultType _Type in _MainResultTypeList)
                    {
                        switch (_Type)
                        {
                            case ResultType.Static:
                                _FormatValues.Add("");
                                break;
                            case ResultType.Timestamp:
                                _FormatValues.Add(pDateTime);
                                break;
                            case ResultType.NumberIncrement:
                                // Without a number handler, as when ResetPattern is expanded, each
                                // number marker formats as 0.
                                if (pNumberRequest == null)
                                {
                                    _FormatValues.Add(0);
                                }
                                else
                                {
                                    // A fresh request is raised per number marker, so two {n:
                                    // markers ask twice and may get different numbers.
                                    NumberRequestArgs _NumberRequestArgs = new NumberRequestArgs(pIsPeek, pResetPattern);
                                    pNumberRequest(this, _NumberRequestArgs);
                                    _FormatValues.Add(_NumberRequestArgs.Number);
                                }
                                break;
                            default:
                                _FormatValues.Add("");
                                break;
                        }

                    }
                    // A marker kept literal by a backslash has its braces doubled, so that string.Format writes it as it stands.
                    _Middle = System.Text.RegularExpressions.Regex.Replace(_Middle, @"\\\{[dn]:[^{}]*\}", _Match => _Match.Value.Replace("{", "{{").Replace("}", "}}"));
                    // Format throws on any other unmatched brace, such as a {@name} left without a
                    // value; GetResult then falls back to the raw pattern.
                    _Result = string.Format(_Middle, _FormatValues.ToArray());
                }
                else
                {
                    _Result = _Middle;
                }
            }
            return _Result;
        }

        /// <summary>
        /// Returns "{" plus the next index plus ":", so "{d:" becomes "{0:" and the format text
        /// after it is kept as written.
        /// </summary>
        private string OnMatch(System.Text.RegularExpressions.Match pMatch)
        {
            string _Result = "{" + _MatchCounter.ToString() + ":";
            bool _Skip = false;
            if (pMatch.Index > 0)
            {
                // A backslash just before the marker leaves it unchanged and uncounted;
                // pMatch.Index points into the text being replaced, which _CurrentPattern holds.
                if (_CurrentPattern[pMatch.Index - 1] == '\\')
                {
                    _Result = pMatch.Value;
                    _Skip = true;
                }
            }
            // The counter and the kind list advance together, so placeholder N lines up with entry
            // N of _MainResultTypeList.
            if (!_Skip)
            {
                _MatchCounter++;
                _MainResultTypeList.Add(_CurrentType);
            }
            return _Result;
        }

        #endregion
        public string GetResult(bool pIsPeek)
        {
            string _Result = "";

            // A single timestamp is used for both expansions, so {d: markers in the reset text and
            // in the result agree even across a clock tick.
            DateTime _DateTime = DateTime.Now;
            string _ResetPattern = "";
            try
            {
                // The reset pattern never asks for numbers; if its expansion throws, its raw text
                // is used as the reset value.
                _ResetPattern = GetString(ResetPattern, true, "", _DateTime, null, FieldRequestHandler);
            }
            catch (Exception)
            {
                _ResetPattern = ResetPattern;
            }
            try
            {
                // Any exception, including one thrown by a subscriber, makes the raw
                // DefaultPattern the result.
                _Result = GetString(DefaultPattern, pIsPeek, _ResetPattern, _DateTime, NumberRequestHandler, FieldRequestHandler);
            }
            catch (Exception)
            {
                _Result = DefaultPattern;
            }
            return _Result;
        }
    }
}
