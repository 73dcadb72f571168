using System.Collections.Generic;
using System.Data;
using System;

namespace EvlaVia.BookCore.Book.Data
{
    /// <summary>
    /// 數據基类
    /// </summary>
    [Serializable]
    public abstract class BaseData : BaseObject, IComparable
    {
        #region 成員字段
        //不序列化標記
        [NonSerialized]
        private string _Key = "";
        //名稱
        private string _Name = "";
        //描述
        private string _Description = "";
        //設計器類型
        private string _DesignerType = "";
        //閱讀器類型
        private string _ViewerType = "";
        //設定表格序號清單
        private List<int> _TableIndexList = new List<int>();

        //數據
        private byte[] _Data;
        //屬於的主題
        [NonSerialized]
        private Book _OwnerBook;
        #endregion

        /// <summary>
        /// 初始化類型數據
        /// </summary>
        protected BaseData()
        { 
        }

        /// <summary>
        /// 比較數據項目
        /// </summary>
        /// <param name="obj">物件值</param>
        /// <returns></returns>
        public abstract int CompareTo(Object obj);
        /// <summary>
        /// 設計數據(返回設計器實例)
        /// </summary>
        /// <returns></returns>
        public abstract IDesigner DesignData();
        /// <summary>
        /// 閱讀數據(返回播放器實例)
        /// </summary>
        /// <param name="pPresetDataSet">預設置的數據集</param>
        /// <returns></returns>
        public abstract IViewer ViewData(DataSet pPresetDataSet);
        /// <summary>
        /// 保存設計數據
        /// </summary>
        /// <param name="pDesigner">指定設計器</param>
        public abstract void SaveDesignerData(IDesigner pDesigner);
        /// <summary>
        /// 關閉閱讀器
        /// </summary>
        /// <param name="pViewer">指定閱讀器</param>
        /// <param name="pData">傳出運行時數據</param>        
        public abstract void CloseViewer(IViewer pViewer, object pData);

        #region 公開屬性
        /// <summary>
        /// 數據所屬主題
        /// </summary>
        /// <value>指定資源所在主題</value>
        public Book OwnerBook
        {
            // OwnerBook is also NonSerialized and comes back null after deserialization. The
            // loading code must set the owning book again before anything relies on it.
            get { return _OwnerBook; }
            set { _OwnerBook = value; }
        }
        /// <summary>
        /// 數據項目鍵
        /// </summary>
        /// <value>指定資源項目鍵</value>
        public string Key
        {
            // Key is marked NonSerialized, so after binary deserialization this returns null
            // rather than "", because field initializers do not run then. It must be assigned
            // again after loading.
            get { return _Key; }
            set { _Key = value; }
        }
        /// <summary>
        /// 數據項目名稱
        /// </summary>
        /// <value>指定資源項目名稱</value>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }
        /// <summary>
        /// 數據項目介紹說明
        /// </summary>
        /// <value>指定資源項目介紹說明</value>
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        /// <summary>
        /// 設計器類型
        /// </summary>
        /// <value>指定資源關聯的設計器</value>
        public string DesignerType
        {
            get { return _DesignerType; }
            set { _DesignerType = value; }
        }
        /// <summary>
        /// 閱讀器類型
        /// </summary>
        /// <value>指定資源關聯的閱讀器</value>
        public string ViewerType
        {
            get { return _ViewerType; }
            set { _ViewerType = value; }
        }
        /// <summary>
        /// 使用的設定檔案序號清單
        /// </summary>
        /// <value>指定設定檔案的序號清單</value>
        public List<int> TableIndexList
        {
            // This returns the live list, not a copy, so adding or removing indexes here changes
            // this item directly.
            get { return _TableIndexList; }
            // Assigning replaces the list outright and accepts null. Code still holding the old
            // list will no longer affect this item.
            set { _TableIndexList = value; }
        }
        /// <summary>
        /// 主題數據
        /// </summary>
        /// <value>指定主題數據</value>
        public byte[] Data
        {
            // Data has no initializer, so it stays null until it is set. The array itself is
            // returned, so changing its bytes changes this item's content.
            get { return _Data; }
            set { _Data = value; }
        }
        #endregion

        #region 重載函数
        /// <summary>
        /// 返回字符串
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Display controls that call ToString show the item's Name. This returns null if Name
            // was set to null.
            return Name;
        }
        #endregion
    }
}
