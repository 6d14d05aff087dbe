// Stand-in for the Telerik UI for WinForms grid (namespace Telerik.WinControls.UI), which cannot
// be had here: only the members that Side, CustomGridBehavior and Form1 call, on the WinForms
// DataGridView. Columns are enumerated and moved by display position; a layout carries the
// columns' widths and visibility, not their order; a self-reference relation shows the rows as
// a tree (each row under its parent, its first value cell indented by level), read-only.
// Control-click selection and moving a column by dragging its header are done here, since
// Mono's DataGridView does neither.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;

namespace Telerik.WinControls.UI
{
    public enum GridViewAutoSizeColumnsMode
    {
        None,
        Fill
    }

    public class GridViewRowInfo
    {
        internal DataGridViewRow Row;

        internal GridViewRowInfo(DataGridViewRow row)
        {
            Row = row;
        }

        /// <summary>
        /// The DataRowView the row shows.
        /// </summary>
        public object DataBoundItem
        {
            get { return Row.DataBoundItem; }
        }

        /// <summary>
        /// The same row of the grid, whichever of its GridViewRowInfo objects is asked.
        /// </summary>
        public override bool Equals(object obj)
        {
            GridViewRowInfo other = obj as GridViewRowInfo;
            return other != null && other.Row == Row;
        }

        public override int GetHashCode()
        {
            return Row.GetHashCode();
        }
    }

    public class GridViewDataColumn
    {
        internal DataGridViewColumn Column;

        internal GridViewDataColumn(DataGridViewColumn column)
        {
            Column = column;
        }

        public string Name
        {
            get { return Column.Name; }
        }

        /// <summary>
        /// The column's position as shown.
        /// </summary>
        public int Index
        {
            get { return Column.DisplayIndex; }
        }
    }

    public class GridViewRowCollection : IEnumerable
    {
        private DataGridView grid;

        internal GridViewRowCollection(DataGridView grid)
        {
            this.grid = grid;
        }

        public int Count
        {
            get { return grid.Rows.Count; }
        }

        public GridViewRowInfo this[int index]
        {
            get { return new GridViewRowInfo(grid.Rows[index]); }
        }

        public IEnumerator GetEnumerator()
        {
            return grid.Rows.Cast<DataGridViewRow>().Select(row => new GridViewRowInfo(row)).ToList().GetEnumerator();
        }
    }

    public class GridViewColumnCollection : IEnumerable
    {
        private DataGridView grid;

        internal GridViewColumnCollection(DataGridView grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// Moves the column shown at position from to position to; the columns between shift.
        /// </summary>
        public void Move(int from, int to)
        {
            List<DataGridViewColumn> order = grid.Columns.Cast<DataGridViewColumn>().OrderBy(column => column.DisplayIndex).ToList();
            DataGridViewColumn moved = order[from];
            order.RemoveAt(from);
            order.Insert(to, moved);
            SetOrder(order);
        }

        /// <summary>
        /// Mono renumbers the display indexes after each change, so each column in turn is sent
        /// past the end, which leaves them all in the given order.
        /// </summary>
        internal static void SetOrder(List<DataGridViewColumn> order)
        {
            for (int i = 0; i < order.Count; i++)
            {
                order[i].DisplayIndex = order.Count + i;
            }
        }

        /// <summary>
        /// The columns in the order shown when enumeration starts, so a Move on the way is allowed.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return grid.Columns.Cast<DataGridViewColumn>().OrderBy(column => column.DisplayIndex).Select(column => new GridViewDataColumn(column)).ToList().GetEnumerator();
        }
    }

    public class GridViewTemplate
    {
        private DataGridView grid;

        internal GridViewTemplate(DataGridView grid)
        {
            this.grid = grid;
        }

        public GridViewAutoSizeColumnsMode AutoSizeColumnsMode
        {
            get { return grid.AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill ? GridViewAutoSizeColumnsMode.Fill : GridViewAutoSizeColumnsMode.None; }
            set
            {
                grid.AutoSizeColumnsMode = value == GridViewAutoSizeColumnsMode.Fill ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
                // Mono's grid fills the width only when it lays itself out.
                grid.PerformLayout();
            }
        }
    }

    public class GridViewRelationCollection
    {
        private RadGridView grid;

        internal GridViewRelationCollection(RadGridView grid)
        {
            this.grid = grid;
        }

        /// <summary>
        /// Shows the rows as a tree: a row whose childColumnName holds another row's
        /// parentColumnName value stands under that row.
        /// </summary>
        public void AddSelfReference(GridViewTemplate template, string parentColumnName, string childColumnName)
        {
            grid.ShowTree(parentColumnName, childColumnName);
        }

        public void Clear()
        {
            grid.ShowTree(null, null);
        }
    }

    public class GridBehaviorImpl
    {
        public RadGridView GridControl { get; internal set; }

        /// <summary>
        /// Called on every mouse press; the grid handles the press here.
        /// </summary>
        public virtual bool OnMouseDown(MouseEventArgs e)
        {
            GridControl.HandleMouseDown(e);
            return true;
        }
    }

    public class BaseGridBehavior : GridBehaviorImpl
    {
    }

    public class RadGridView : DataGridView
    {
        private object dataSource;
        private GridBehaviorImpl gridBehavior;
        private Dictionary<DataRow, int> treeLevels;
        private int pressedColumn = -1;

        public RadGridView()
        {
            SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            MultiSelect = true;
            AllowUserToOrderColumns = true;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            MasterTemplate = new GridViewTemplate(this);
            Relations = new GridViewRelationCollection(this);
        }

        public GridViewTemplate MasterTemplate { get; private set; }
        public GridViewRelationCollection Relations { get; private set; }

        public new GridViewRowCollection Rows
        {
            get { return new GridViewRowCollection(this); }
        }

        public new GridViewColumnCollection Columns
        {
            get { return new GridViewColumnCollection(this); }
        }

        public new GridViewRowInfo CurrentRow
        {
            get { return base.CurrentRow == null ? null : new GridViewRowInfo(base.CurrentRow); }
        }

        public new IEnumerable<GridViewRowInfo> SelectedRows
        {
            get { return base.SelectedRows.Cast<DataGridViewRow>().Select(row => new GridViewRowInfo(row)).ToList(); }
        }

        /// <summary>
        /// The DataTable shown; setting it shows the rows flat.
        /// </summary>
        public new object DataSource
        {
            get { return dataSource; }
            set
            {
                dataSource = value;
                treeLevels = null;
                ReadOnly = false;
                base.DataSource = value;
            }
        }

        public GridBehaviorImpl GridBehavior
        {
            get { return gridBehavior; }
            set
            {
                gridBehavior = value;
                gridBehavior.GridControl = this;
            }
        }

        /// <summary>
        /// The behaviour, where there is one, handles the press.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (gridBehavior != null)
            {
                gridBehavior.OnMouseDown(e);
            }
            else
            {
                HandleMouseDown(e);
            }
        }

        /// <summary>
        /// A Control-press toggles the row pressed and keeps the other selected rows, which Mono's
        /// grid would drop.
        /// </summary>
        internal void HandleMouseDown(MouseEventArgs e)
        {
            pressColumnHeader(e);
            List<DataGridViewRow> selected = base.SelectedRows.Cast<DataGridViewRow>().ToList();
            int pressedRow = HitTest(e.X, e.Y).RowIndex;
            base.OnMouseDown(e);
            if ((ModifierKeys & Keys.Control) != 0 && pressedRow >= 0)
            {
                foreach (DataGridViewRow row in base.Rows)
                {
                    row.Selected = selected.Contains(row) != (row.Index == pressedRow);
                }
            }
        }

        /// <summary>
        /// A column header dragged onto another column's header moves its column there; a press
        /// near a header's edge resizes instead.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            HitTestInfo hit = HitTest(e.X, e.Y);
            if (pressedColumn >= 0 && hit.Type == DataGridViewHitTestType.ColumnHeader && base.Columns[hit.ColumnIndex].DisplayIndex != pressedColumn)
            {
                Columns.Move(pressedColumn, base.Columns[hit.ColumnIndex].DisplayIndex);
            }
            pressedColumn = -1;
        }

        /// <summary>
        /// A header press moves or resizes its column; the rows keep the table's order.
        /// </summary>
        protected override void OnColumnAdded(DataGridViewColumnEventArgs e)
        {
            base.OnColumnAdded(e);
            e.Column.SortMode = DataGridViewColumnSortMode.NotSortable;
        }

        private void pressColumnHeader(MouseEventArgs e)
        {
            HitTestInfo hit = HitTest(e.X, e.Y);
            pressedColumn = -1;
            if (AllowUserToOrderColumns && hit.Type == DataGridViewHitTestType.ColumnHeader)
            {
                Rectangle header = GetColumnDisplayRectangle(hit.ColumnIndex, false);
                if (e.X > header.Left + 5 && e.X < header.Right - 5)
                {
                    pressedColumn = base.Columns[hit.ColumnIndex].DisplayIndex;
                }
            }
        }

        /// <summary>
        /// Writes each column's width and visibility as XML.
        /// </summary>
        public void SaveLayout(Stream stream)
        {
            XmlWriter writer = XmlWriter.Create(stream);
            writer.WriteStartElement("GridLayout");
            foreach (DataGridViewColumn column in base.Columns)
            {
                writer.WriteStartElement("Column");
                writer.WriteAttributeString("Name", column.Name);
                writer.WriteAttributeString("Width", column.Width.ToString());
                writer.WriteAttributeString("Visible", column.Visible.ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.Flush();
        }

        public void LoadLayout(Stream stream)
        {
            XmlDocument layout = new XmlDocument();
            layout.Load(stream);
            foreach (XmlElement element in layout.DocumentElement.ChildNodes)
            {
                DataGridViewColumn column = base.Columns[element.GetAttribute("Name")];
                if (column != null)
                {
                    column.Width = int.Parse(element.GetAttribute("Width"));
                    column.Visible = bool.Parse(element.GetAttribute("Visible"));
                }
            }
        }

        /// <summary>
        /// With column names, shows a read-only copy of the table in tree order; without, the
        /// table itself. The columns keep their widths, visibility and order.
        /// </summary>
        internal void ShowTree(string parentColumnName, string childColumnName)
        {
            MemoryStream layout = new MemoryStream();
            SaveLayout(layout);
            List<string> order = Columns.Cast<GridViewDataColumn>().Select(column => column.Name).ToList();
            DataTable table = (DataTable)dataSource;
            treeLevels = null;
            ReadOnly = false;
            if (parentColumnName == null)
            {
                base.DataSource = dataSource;
            }
            else
            {
                DataTable tree = table.Clone();
                treeLevels = new Dictionary<DataRow, int>();
                List<DataRow> rows = table.Rows.Cast<DataRow>().ToList();
                foreach (DataRow row in rows.Where(row => !rows.Any(parent => parent[parentColumnName].ToString() == row[childColumnName].ToString())))
                {
                    addTreeRows(tree, rows, row, 0, parentColumnName, childColumnName);
                }
                base.DataSource = tree;
                ReadOnly = true;
            }
            layout.Position = 0;
            LoadLayout(layout);
            GridViewColumnCollection.SetOrder(order.Select(name => base.Columns[name]).ToList());
        }

        private void addTreeRows(DataTable tree, List<DataRow> rows, DataRow row, int level, string parentColumnName, string childColumnName)
        {
            tree.ImportRow(row);
            treeLevels[tree.Rows[tree.Rows.Count - 1]] = level;
            foreach (DataRow child in rows.Where(child => child[childColumnName].ToString() == row[parentColumnName].ToString()))
            {
                addTreeRows(tree, rows, child, level + 1, parentColumnName, childColumnName);
            }
        }

        /// <summary>
        /// In tree order, the first value cell of a row is indented by its level.
        /// </summary>
        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            if (treeLevels != null && e.RowIndex >= 0 && base.Columns[e.ColumnIndex].DisplayIndex == 2)
            {
                DataRowView rowView = (DataRowView)base.Rows[e.RowIndex].DataBoundItem;
                e.CellStyle.Padding = new Padding(treeLevels[rowView.Row] * 16, 0, 0, 0);
            }
        }
    }
}
