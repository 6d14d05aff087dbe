using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace MELNORA
{
    /// <summary>
    /// State for one of the two editor panes, indexed by Left and Right.
    /// </summary>
    public class Side
    {
        public static int Left = 0, Right = 1;

        public DataAccess DataAccess;

        public Owl.Skos.SkosDetails SkosDetails;
        public Owl.OntologyDetails OntologyDetails;

        public RadGridView RadGridView;
        public List<GridViewRowInfo> RootRows;
        public GroupBox GroupBox;
        public Label LabelFoundCounts;
        public ComboBox ComboBoxTables;

        public bool HierarchyMode;
        public bool FitToWidthMode;
        public bool SearchingFlag;

        public Side()
        {
            DataAccess = new DataAccess();
            RootRows = new List<GridViewRowInfo>();
            OntologyDetails = new Owl.OntologyDetails();
            SkosDetails = new Owl.Skos.SkosDetails();
        }

        public bool HasData
        {
            get
            {
                return this.RadGridView.Rows.Count > 0;
            }
        }

        /// <summary>
        /// Layout loads first, then column order, because the saved layout does not carry column
        /// order.
        /// </summary>
        public void LoadTableProperties()
        {
            DataAccess.ClearAllProperties();
            if (DataAccess.DbConnection != null)
            {
                string prop = DataAccess.GetProperty("GridLayout");
                if (prop != null)
                {
                    MemoryStream stream = new MemoryStream(Utils.StringToByteArray(prop));
                    this.RadGridView.LoadLayout(stream);
                }

                // Now, lets get Column Order, which must be handled separately, because this 
                // library does not support writing it to layouts
                string columnOrderProp = DataAccess.GetProperty("ColumnOrder");
                if (columnOrderProp != null)
                {
                    SerializableDictionary<string, int> columnOrder = new SerializableDictionary<string, int>();
                    columnOrder.ReadXml(columnOrderProp);
                    // A Move renumbers other columns, so the columns are placed in the order of their
                    // saved indexes, which leaves those placed before where they are.
                    foreach (GridViewDataColumn column in this.RadGridView.Columns.Cast<GridViewDataColumn>().OrderBy(savedColumn => columnOrder.ContainsKey(savedColumn.Name) ? columnOrder[savedColumn.Name] : int.MaxValue))
                    {
                        // If we do not have a matching index, we need to move this item.
                        // This is surprisingly not a very intensive command.
                        if (columnOrder.ContainsKey(column.Name) && column.Index != columnOrder[column.Name]) 
                        {
                            this.RadGridView.Columns.Move(column.Index, columnOrder[column.Name]);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Both layout and column order are stored as properties of the current table connection;
        /// nothing is saved when there is none.
        /// </summary>
        public void SaveTableProperties()
        {
            if (DataAccess.DbConnection != null)
            {
                // For whatever reason, if we are in fit-to-width mode, it fails to save the column layout properly
                // so we will do this conversion here.
                this.RadGridView.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.None;
                MemoryStream stream = new MemoryStream();

                // Set the stream position to 0 before copying to another object
                this.RadGridView.SaveLayout(stream);
                // SaveLayout leaves the position at the end; without rewinding, Read would return
                // nothing.
                stream.Position = 0;

                // Read the data from our stream into a byte array
                byte[] buffer = new byte[Convert.ToInt32(stream.Length)];
                stream.Read(buffer, 0, buffer.Length);

                // Convert the byte array to a string, even though this conversion does
                // not always work well for serializing byte data via XML, this does work in this case.
                string layout = Utils.ByteArrayToString(buffer);

                // Set the grid layout for this table.  This should be serializable, but since we are
                // dealing with byte streams, we must first convert back to byte arrays.
                DataAccess.SetProperty("GridLayout", layout);

                // Now return back to the original mode, so the condition of the screen is as it was before.
                if (FitToWidthMode)
                {
                    this.RadGridView.MasterTemplate.AutoSizeColumnsMode = Telerik.WinControls.UI.GridViewAutoSizeColumnsMode.Fill;
                }


                // Now, lets save Column Order, which must be handled separately, because this 
                // library does not support writing it to layouts
                SerializableDictionary<string, int> columnOrder = new SerializableDictionary<string, int>();
                foreach (GridViewDataColumn column in this.RadGridView.Columns)
                {
                    // Column names must be unique here, or Add throws on a repeated key.
                    columnOrder.Add(column.Name, column.Index);
                }
                DataAccess.SetProperty("ColumnOrder", columnOrder.ToXmlString());
            }
        }
    }
}
