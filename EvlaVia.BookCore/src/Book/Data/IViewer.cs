/*
 * Contract for a viewer bound to BaseData that can reload its data, run actions named by string
 * and take a preset DataSet.
 */
using System.Windows.Forms;
using EvlaVia.BookCore.Common;
using System.Data;




namespace EvlaVia.BookCore.Book.Data
{
        public interface IViewer
        {
                BaseData BaseData { get; set; }

                void RefreshData();
                bool PerformAction(string pAction);
                DataSet PresetDataSet { get; set; }

        }
}
