/*
 * Wraps a FileInfo, given directly or built from a path, and gives the file's name with its final
 * extension cut off. ToString returns that same name, so a list of these objects shows bare file
 * names.
 */
using System;
using System.IO;

namespace EvlaVia.BookCore.Book
{
    /// <summary>
    /// 書本檔案資訊
    /// </summary>
    public class BookFileInfo
    {
        #region 欄位
        private FileInfo _FileInfo;
        #endregion
        #region 屬性
        /// <summary>
        /// FileInfo
        /// </summary>
        public FileInfo FileInfo
        {
            get { return _FileInfo; }
        }
        #endregion

        #region 建構函式
        /// <summary>
        /// 建立BookFileInfo物件
        /// </summary>
        /// <param name="pFilePath"></param>
        public BookFileInfo(string pFilePath)
        {
            _FileInfo = new FileInfo(pFilePath);
        }

        /// <summary>
        /// 建立BookFileInfo物件
        /// </summary>
        /// <param name="pFileInfo"></param>
        public BookFileInfo(FileInfo pFileInfo)
        {
            _FileInfo = pFileInfo;
        }
        #endregion

        /// <summary>
        /// 去掉副檔名的名稱
        /// </summary>
        public string NameWithExtension
        {
            get
            {
                //設定預設值
                string RetStr = "";

                // A null FileInfo can only come from the FileInfo constructor, and it yields the
                // empty default.
                if (_FileInfo != null)
                {
                    string name = _FileInfo.Name;

                    if (!string.IsNullOrEmpty(_FileInfo.Extension))
                    {
                        int tempIndex = name.LastIndexOf('.');
                        // The name is cut at the last dot only when that dot is past the first
                        // character. "report.v2.txt" gives "report.v2", while ".config", whose dot
                        // is at index 0, is returned whole.
                        if (tempIndex > 0)
                        {
                            RetStr = name.Substring(0, tempIndex);
                        }
                        else
                        {
                            RetStr = name;
                        }
                    }
                    else
                    {
                        RetStr = name;
                    }
                }

                return RetStr;
            }
        }
        #region 必需要實做的函式
        /// <summary>
        /// 文字敘述
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return this.NameWithExtension;
        }

        #endregion     
    }
}
