/*
 * A saved view that pairs a TableView with a description and the file it was loaded from or saved
 * to. Its title comes from that file name without the extension, or "New View" when there is no
 * file. CompareTo orders views by file path, ignoring case. The path is not serialized with the
 * view, so after loading it must be set again, or the view will show as new.
 */
using System;
using System.IO;

namespace EvlaVia.BookCore.Book.View
{
        [Serializable]
        public class View : BaseObject, IComparable
        {
                TableView _TableView;
                string _Description = "";
                /// <summary>
                /// Left out of serialization, so a deserialized view has a null path; GetTitle
                /// treats null and empty alike.
                /// </summary>
                [NonSerialized]
                string _FileFullName = "";


                public View()
                {
                }

                public TableView TableView
                {
                        get { return _TableView; }
                        set { _TableView = value; }
                }

                public string Description
                {
                        get { return _Description; }
                        set { _Description = value; }
                }

                public string FileFullName
                {
                        get { return _FileFullName; }
                        set { _FileFullName = value; }
                }

                /// <summary>
                /// Strips only the last extension from the file name. For
                /// "C:\Views\sales.report.vw" the name is "sales.report.vw", the last dot is at 12,
                /// and the title is "sales.report". A name like ".hidden" has its dot at 0, which
                /// fails the &gt; 0 test, so the whole name is kept.
                /// </summary>
                public string GetTitle()
                {
                        string sTitle = "New View";
                        if (!string.IsNullOrEmpty(FileFullName))
                        {
                                FileInfo oInfo = new FileInfo(FileFullName);
                                string sFile = oInfo.Name;
                                if (sFile.LastIndexOf(".") > 0)
                                {
                                        sTitle = sFile.Substring(0, sFile.LastIndexOf("."));
                                }
                                else
                                {
                                        sTitle = sFile;
                                }
                        }
                        return sTitle;
                }

                public override string ToString()
                {
                        return GetTitle();
                }

                #region IComparable Members

                /// <summary>
                /// Null or non-View arguments return -1, so this view sorts before them. Otherwise
                /// the paths are compared case-insensitively, so two views whose paths differ only
                /// in case compare equal.
                /// </summary>
                public int CompareTo(object obj)
                {
                        if (obj == null)
                                return -1;
                        if (!(obj is View))
                                return -1;
                        View oView = obj as View;
                        return String.Compare(this.FileFullName, oView.FileFullName, true);
                }

                #endregion
        }
}
