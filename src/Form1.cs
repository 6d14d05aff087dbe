/*
 * Runs a two-pane editor in which each pane shows one table of a database file through its own
 * DataAccess, table list and grid. Menu items and grid events gather their input and call public
 * methods that take a pane index. Most of those methods wrap their work in run, so an exception
 * becomes a message and the window stays open. Moving to another table always goes through
 * leaveTable first, which ends a pending edit and saves the layout of the table being left.
 * showTable then binds the new DataTable and loads its layout and SKOS details. Rows carry a
 * NodeID and a ParentNodeID, which adding, copying and the hierarchy view all rely on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MELNORA.DataNodes;
using MELNORA.Owl.AristotelianOwl;
using MELNORA.Owl.Skos;
using Telerik.WinControls.UI;

namespace MELNORA
{
    /// <summary>
    /// The main window: two panes side by side, each showing one table of a database file. Each
    /// menu item gathers its input and calls one of the public methods below, which act on a pane
    /// by its index (Side.Left or Side.Right); an action that fails shows its message.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// createPane fills this array at the indexes the constructor's loop passes it, from
        /// Side.Left to Side.Right.
        /// </summary>
        public Side[] Sides = new Side[2];
        /// <summary>
        /// This is the pane whose table list, find box or grid last took focus. Every menu item
        /// acts on this pane.
        /// </summary>
        private int activeSide = Side.Left;

        public Form1()
        {
            Text = "MELNORA";
            Size = new Size(1100, 650);
            // Two columns of equal width, one for each pane.
            TableLayoutPanel panes = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 1 };
            panes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            panes.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            for (int side = Side.Left; side <= Side.Right; side++)
            {
                // createPane also stores the new Side in Sides, so Sides is complete once this
                // loop ends.
                panes.Controls.Add(createPane(side), side, 0);
            }
            Controls.Add(panes);
            // The menu is added after the filled panel so that the docked menu takes the top edge
            // and the panes fill the rest.
            Controls.Add(createMenu());
            // On closing, each pane saves the layout of its shown table and closes its connection.
            FormClosing += (sender, e) =>
            {
                foreach (Side side in Sides)
                {
                    leaveTable(side);
                    side.DataAccess.CloseConnection();
                }
            };

            // An unlicenced copy only gets a message here; the window opens all the same.
            if (!Utils.IsLicenced())
            {
                ShowMessage("This copy of MELNORA is not licenced. Enter a licence key from the Help menu.");
            }
        }

        /// <summary>
        /// Builds one pane and its Side. Every handler captures this pane's index, so it acts on
        /// its own pane whichever pane is active.
        /// </summary>
        private Control createPane(int index)
        {
            Side side = new Side();
            Sides[index] = side;
            // The title changes to the database file's name once setDataAccess gives the pane a
            // database.
            side.GroupBox = new GroupBox { Dock = DockStyle.Fill, Text = "No database" };
            side.ComboBoxTables = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 200, Location = new Point(6, 3) };
            TextBox findBox = new TextBox { Width = 150, Location = new Point(215, 3) };
            side.LabelFoundCounts = new Label { AutoSize = true, Location = new Point(372, 6) };
            side.RadGridView = new RadGridView { Dock = DockStyle.Fill, AllowDrop = true };
            // CustomGridBehavior holds the selected rows that a drop onto the other pane reads
            // back.
            side.RadGridView.GridBehavior = new CustomGridBehavior();

            side.ComboBoxTables.SelectedIndexChanged += (sender, e) =>
            {
                string tableName = (string)side.ComboBoxTables.SelectedItem;
                // showTable sets SelectedItem, which raises this event too. The name check stops
                // that from loading the same table a second time.
                if (tableName != null && tableName != side.DataAccess.CurrentTablename)
                {
                    ShowTable(index, tableName);
                }
            };
            // The search runs again on every keystroke.
            findBox.TextChanged += (sender, e) => Find(index, findBox.Text);
            // The edited row and column name go to UpdateCell, which writes the new value to the
            // file under the row's NodeID.
            side.RadGridView.CellEndEdit += (sender, e) =>
                UpdateCell(index, ((DataRowView)side.RadGridView.Rows[e.RowIndex].DataBoundItem).Row, ((DataGridView)side.RadGridView).Columns[e.ColumnIndex].Name);
            // A drag starts once a press on a row has moved the mouse beyond the system's drag size.
            Rectangle dragStart = Rectangle.Empty;
            // A press on a row keeps a drag-size rectangle centred on the press point. For
            // example, a 4 by 4 drag size and a press at (100, 50) give a rectangle from (98, 48).
            // A press off the rows gives a RowIndex below zero and clears the rectangle, so no
            // drag starts.
            side.RadGridView.MouseDown += (sender, e) =>
                dragStart = side.RadGridView.HitTest(e.X, e.Y).RowIndex < 0 ? Rectangle.Empty
                    : new Rectangle(new Point(e.X - SystemInformation.DragSize.Width / 2, e.Y - SystemInformation.DragSize.Height / 2), SystemInformation.DragSize);
            side.RadGridView.MouseMove += (sender, e) =>
            {
                if (e.Button == MouseButtons.Left && dragStart != Rectangle.Empty && !dragStart.Contains(e.X, e.Y))
                {
                    // The rectangle is cleared first so that the rest of this press cannot start a
                    // second drag.
                    dragStart = Rectangle.Empty;
                    // The drag carries only this pane's index as text. The rows themselves are
                    // read from that pane when they are dropped.
                    side.RadGridView.DoDragDrop(index.ToString(), DragDropEffects.Copy);
                }
            };
            // Only a drag from the other pane is accepted. Text equal to this pane's own index is
            // refused, so rows are never dropped onto their own grid.
            side.RadGridView.DragEnter += (sender, e) =>
                e.Effect = e.Data.GetDataPresent(DataFormats.Text) && (string)e.Data.GetData(DataFormats.Text) != index.ToString() ? DragDropEffects.Copy : DragDropEffects.None;
            side.RadGridView.DragDrop += (sender, e) =>
            {
                // This text is the source pane's index, set by the MouseMove handler above.
                int fromIndex = int.Parse((string)e.Data.GetData(DataFormats.Text));
                Point point = side.RadGridView.PointToClient(new Point(e.X, e.Y));
                int rowIndex = side.RadGridView.HitTest(point.X, point.Y).RowIndex;
                // The drop must land on a row, which becomes the parent of the copied rows. A drop
                // anywhere else copies nothing.
                if (rowIndex >= 0)
                {
                    // Null entries in the source pane's selection are skipped, and each remaining
                    // grid row is unwrapped to its DataRow.
                    List<DataRow> rows = ((CustomGridBehavior)Sides[fromIndex].RadGridView.GridBehavior).SelectedRows
                        .Where(row => row != null).Select(row => ((DataRowView)row.DataBoundItem).Row).ToList();
                    CopyRows(fromIndex, rows, index, ((DataRowView)side.RadGridView.Rows[rowIndex].DataBoundItem).Row);
                }
            };
            // Focus on any of these controls makes this pane the one the menu acts on.
            foreach (Control control in new Control[] { side.ComboBoxTables, findBox, side.RadGridView })
            {
                control.Enter += (sender, e) => activeSide = index;
            }

            Panel top = new Panel { Dock = DockStyle.Top, Height = 30 };
            top.Controls.AddRange(new Control[] { side.ComboBoxTables, findBox, side.LabelFoundCounts });
            side.GroupBox.Controls.Add(side.RadGridView);
            side.GroupBox.Controls.Add(top);
            return side.GroupBox;
        }

        /// <summary>
        /// Each menu item asks for its input, stops when a dialog returns null, and passes the
        /// active pane's index to a public method.
        /// </summary>
        private MenuStrip createMenu()
        {
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("&New database...", null, (s, e) =>
            {
                string fileName = saveFileName("Database files|*.mdb;*.db|All files|*.*");
                // Each prompt runs only if the step before it returned a value. A cancel anywhere
                // leaves columns null, and nothing is created.
                string tableName = fileName == null ? null : prompt("Name of the first table:", "");
                string columns = tableName == null ? null : prompt("Column names, separated by commas:", "");
                if (columns != null)
                {
                    // splitList drops blank entries. If no column name is left, columnNames[0] in
                    // NewDatabase throws, and run shows the message.
                    NewDatabase(activeSide, fileName, tableName, splitList(columns));
                }
            });
            file.DropDownItems.Add("&Open database...", null, (s, e) =>
            {
                string fileName = openFileName("Database files|*.mdb;*.db|All files|*.*");
                if (fileName != null) OpenDatabase(activeSide, fileName);
            });
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("Import &SKOS...", null, (s, e) =>
            {
                string fileName = openFileName("SKOS files|*.rdf;*.owl;*.xml|All files|*.*");
                if (fileName != null) ImportSkos(activeSide, fileName);
            });
            file.DropDownItems.Add("Import &Aristotelian OWL...", null, (s, e) =>
            {
                string fileName = openFileName("OWL files|*.owl;*.rdf|All files|*.*");
                if (fileName != null) ImportAristotelianOwl(activeSide, fileName);
            });
            // This item edits the column-to-SKOS-field map of the active pane's shown table.
            file.DropDownItems.Add("SKOS &mapping...", null, (s, e) => editSkosMapping(activeSide));
            file.DropDownItems.Add("&Export table as SKOS...", null, (s, e) =>
            {
                string fileName = saveFileName("SKOS files|*.rdf|All files|*.*");
                if (fileName != null) ExportSkos(activeSide, fileName);
            });
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());

            ToolStripMenuItem edit = new ToolStripMenuItem("&Edit");
            edit.DropDownItems.Add("&Add row", null, (s, e) => AddRow(activeSide));
            edit.DropDownItems.Add("&Delete selected rows", null, (s, e) => DeleteSelectedRows(activeSide));
            edit.DropDownItems.Add(new ToolStripSeparator());
            // A cancelled prompt gives null and an empty one gives empty text; AddColumn ignores
            // both.
            edit.DropDownItems.Add("Add &column...", null, (s, e) => AddColumn(activeSide, prompt("Name of the new column:", "")));
            edit.DropDownItems.Add("&Rename column...", null, (s, e) =>
            {
                // The column of the current cell is offered as the default.
                string oldName = prompt("Column to rename:", currentColumnName(activeSide));
                if (oldName != null) RenameColumn(activeSide, oldName, prompt("New name of column '" + oldName + "':", oldName));
            });
            edit.DropDownItems.Add("D&elete column...", null, (s, e) => DeleteColumn(activeSide, prompt("Column to delete:", currentColumnName(activeSide))));
            edit.DropDownItems.Add(new ToolStripSeparator());
            // The current table name is offered as the default.
            edit.DropDownItems.Add("Re&name table...", null, (s, e) => RenameTable(activeSide, prompt("New name of the table:", Sides[activeSide].DataAccess.CurrentTablename)));
            edit.DropDownItems.Add("Delete &table", null, (s, e) => DeleteTable(activeSide));
            edit.DropDownItems.Add("New &property table...", null, (s, e) =>
            {
                string name = prompt("Name of the property:", "");
                string values = name == null ? null : prompt("Values of '" + name + "', separated by commas:", "");
                // Only a named property gets its values prompt. Blank values are dropped by
                // splitList.
                if (values != null) CreatePropertyTable(activeSide, name, splitList(values));
            });

            ToolStripMenuItem view = new ToolStripMenuItem("&View");
            view.DropDownItems.Add("&Fit to width", null, (s, e) => ToggleFitToWidth(activeSide));
            view.DropDownItems.Add("&Hierarchy", null, (s, e) => ToggleHierarchy(activeSide));

            ToolStripMenuItem help = new ToolStripMenuItem("&Help");
            help.DropDownItems.Add("Check for &updates", null, (s, e) => CheckForUpdates());
            help.DropDownItems.Add("&Licence key...", null, (s, e) =>
            {
                string key = prompt("Licence key:", "");
                if (key != null) EnterLicenceKey(key);
            });

            menu.Items.AddRange(new ToolStripItem[] { file, edit, view, help });
            return menu;
        }

        // What the menu items do

        public void OpenDatabase(int index, string fileName)
        {
            // The new DataAccess replaces the pane's only after its connection has opened. A file
            // that fails to open leaves the pane as it was.
            run(() =>
            {
                DataAccess dataAccess = new DataAccess();
                dataAccess.Filename = fileName;
                dataAccess.OpenConnection();
                setDataAccess(index, dataAccess);
            });
        }

        public void NewDatabase(int index, string fileName, string tableName, List<string> columnNames)
        {
            // Creates the file and its first table, puts a first row into it through the first
            // column, then shows the table.
            run(() =>
            {
                DataAccess dataAccess = new DataAccess();
                dataAccess.Filename = fileName;
                dataAccess.CreateDatabase(tableName);
                // CreateTable opens the connection itself.
                dataAccess.CreateTable(tableName, columnNames);
                // PopulateFirstRow is given no table name, so CurrentTablename is set just for
                // this call. It is cleared again so that showTable finds no current table and has
                // no layout to save.
                dataAccess.CurrentTablename = tableName;
                // columnNames needs at least one entry here.
                dataAccess.PopulateFirstRow(columnNames[0]);
                dataAccess.CurrentTablename = null;
                setDataAccess(index, dataAccess);
                showTable(index, tableName);
            });
        }

        /// <summary>
        /// Shows a table of the pane's database with its saved layout and SKOS details, after
        /// saving the layout of the table it leaves.
        /// </summary>
        public void ShowTable(int index, string tableName)
        {
            run(() => showTable(index, tableName));
        }

        public void AddRow(int index)
        {
            run(() =>
            {
                Side side = Sides[index];
                GridViewRowInfo current = side.RadGridView.CurrentRow;
                // The new row goes under the current row's NodeID. With no current row it goes to
                // the top level, with ParentNodeID 0.
                int parentNodeId = current == null ? 0 : Convert.ToInt32(((DataRowView)current.DataBoundItem).Row["NodeID"]);
                insertChildRow(side, parentNodeId, null);
            });
        }

        /// <summary>
        /// Writes a cell edited in the grid to the file; the grid has already changed the row of
        /// DataAccess.DataTable.
        /// </summary>
        public void UpdateCell(int index, DataRow row, string columnName)
        {
            run(() => Sides[index].DataAccess.UpdateValue(columnName, row[columnName], Convert.ToInt32(row["NodeID"])));
        }

        public void DeleteSelectedRows(int index)
        {
            run(() =>
            {
                DataAccess dataAccess = Sides[index].DataAccess;
                // The NodeIDs are read first, because each delete takes its row out of the grid.
                foreach (int nodeId in Sides[index].RadGridView.SelectedRows.Select(row => Convert.ToInt32(((DataRowView)row.DataBoundItem).Row["NodeID"])).ToList())
                {
                    // Each row is deleted from the file first, then from the in-memory DataTable.
                    dataAccess.DeleteRow(nodeId);
                    dataAccess.DeleteDataTableRow(nodeId);
                }
                // This commits the DataTable's pending changes, which the file already holds.
                dataAccess.DataTable.AcceptChanges();
            });
        }

        /// <summary>
        /// Copies rows of one pane into the other pane's table as children of targetRow: the
        /// values of the columns with the same name, under new NodeIDs.
        /// </summary>
        public void CopyRows(int fromIndex, List<DataRow> rows, int toIndex, DataRow targetRow)
        {
            run(() =>
            {
                foreach (DataRow row in rows)
                {
                    // Each row becomes a child of targetRow, in list order. insertChildRow copies
                    // only the columns the two tables share.
                    insertChildRow(Sides[toIndex], Convert.ToInt32(targetRow["NodeID"]), row);
                }
            });
        }

        public void AddColumn(int index, string columnName)
        {
            // A null name from a cancelled prompt, or an empty name, is ignored.
            if (string.IsNullOrEmpty(columnName)) return;
            run(() =>
            {
                // New columns are always added with the type "String".
                Sides[index].DataAccess.AddColumn(columnName, "String");
                // reloadTable saves the layout and binds the table again, so the grid shows the
                // new column.
                reloadTable(index);
            });
        }

        public void RenameColumn(int index, string oldColumnName, string newColumnName)
        {
            // Nothing happens unless both names are given.
            if (string.IsNullOrEmpty(oldColumnName) || string.IsNullOrEmpty(newColumnName)) return;
            run(() =>
            {
                Sides[index].DataAccess.RenameColumn(oldColumnName, newColumnName);
                // Binding the table again brings the renamed column into the grid.
                reloadTable(index);
            });
        }

        public void DeleteColumn(int index, string columnName)
        {
            if (string.IsNullOrEmpty(columnName)) return;
            run(() =>
            {
                Sides[index].DataAccess.DeleteColumn(columnName);
                // The saved column order then leaves the column out too.
                ((DataGridView)Sides[index].RadGridView).Columns.Remove(columnName);
                // The table is bound again so the grid matches the file.
                reloadTable(index);
            });
        }

        public void RenameTable(int index, string newTableName)
        {
            if (string.IsNullOrEmpty(newTableName)) return;
            run(() =>
            {
                DataAccess dataAccess = Sides[index].DataAccess;
                // The layout is saved under the old name before the rename.
                leaveTable(Sides[index]);
                // The table's companion table is named "@@PROP@@" followed by the table name. It
                // is renamed along with the table when it exists.
                string propertiesTableName = "@@PROP@@" + dataAccess.CurrentTablename;
                dataAccess.RenameTable(dataAccess.CurrentTablename, newTableName);
                if (dataAccess.TableExists(propertiesTableName)) dataAccess.RenameTable(propertiesTableName, "@@PROP@@" + newTableName);
                // This is cleared because the old name no longer exists. showTable then has
                // nothing to save.
                dataAccess.CurrentTablename = null;
                refreshTables(index);
                showTable(index, newTableName);
            });
        }

        public void DeleteTable(int index)
        {
            run(() =>
            {
                DataAccess dataAccess = Sides[index].DataAccess;
                dataAccess.DropTable(dataAccess.CurrentTablename);
                // The companion "@@PROP@@" table is dropped with the table.
                dataAccess.DropTable("@@PROP@@" + dataAccess.CurrentTablename);
                // With no current table, no layout is saved when the pane next moves to a table.
                dataAccess.CurrentTablename = null;
                // The grid is unbound so it no longer shows the dropped rows.
                Sides[index].RadGridView.DataSource = null;
                refreshTables(index);
            });
        }

        public void CreatePropertyTable(int index, string propertyName, List<string> propertyValues)
        {
            if (string.IsNullOrEmpty(propertyName)) return;
            run(() =>
            {
                // The new table is named after the property, which is why showTable below opens it
                // by that name.
                Sides[index].DataAccess.CreateAristotelianPropertyTable(propertyName, propertyValues);
                refreshTables(index);
                showTable(index, propertyName);
            });
        }

        /// <summary>
        /// Imports a SKOS file as a table named after the file; the pane takes the reader's
        /// details, and the SKOS details are kept with the table.
        /// </summary>
        public void ImportSkos(int index, string fileName)
        {
            run(() =>
            {
                SkosReader reader = new SkosReader();
                DataTable dataTable = reader.ReadFile(fileName);
                // The table is named after the file without folder or extension, so birds.rdf
                // gives birds.
                importTable(index, Path.GetFileNameWithoutExtension(fileName), dataTable, reader.SkosDetails, reader.OntologyDetails);
            });
        }

        /// <summary>
        /// Imports an Aristotelian OWL file as a table named after the file, its parents from the
        /// reasoner when it is present.
        /// </summary>
        public void ImportAristotelianOwl(int index, string fileName)
        {
            run(() =>
            {
                AristotelianOwlReader reader = new AristotelianOwlReader();
                if (Utils.IsReasonerPresent())
                {
                    // The reasoner is given the full path of the file.
                    reader.RunReasoner(Path.GetFullPath(fileName));
                }
                reader.ReadFile(fileName);
                // The reader's results are keyed by the file name exactly as given. An OWL import
                // starts with empty SKOS details.
                importTable(index, Path.GetFileNameWithoutExtension(fileName), reader.AllOntologyDetails[fileName].DataTable, new SkosDetails(), reader.OntologyDetails);
            });
        }

        /// <summary>
        /// Maps the current table's columns to SKOS fields ("skos:prefLabel" or, with a language,
        /// "skos:prefLabel@en") and keeps the map with the table.
        /// </summary>
        public void SetSkosMapping(int index, Dictionary<string, string> columnToSkosFieldMap)
        {
            run(() =>
            {
                Sides[index].SkosDetails.ColumnToSkosFieldMap = columnToSkosFieldMap;
                // The details are stored as XML under the property "SkosDetails". showTable reads
                // them back the next time the table is shown.
                Sides[index].DataAccess.SetProperty("SkosDetails", Sides[index].SkosDetails.ToXmlString());
            });
        }

        public void ExportSkos(int index, string fileName)
        {
            run(() =>
            {
                Side side = Sides[index];
                // The ontology details take the pane's current DataTable, so edits made in the
                // grid are exported.
                side.OntologyDetails.DataTable = side.DataAccess.DataTable;
                SkosValidator validator = new SkosValidator(side.OntologyDetails, side.SkosDetails);
                // Both checks run before anything is written. If either one throws, the export
                // stops and run shows its message.
                validator.ValidateExportFields();
                validator.ValidateSkosIDs(false);
                SkosWriter writer = new SkosWriter();
                // The writer is given this assembly's version and the website address from the
                // settings.
                writer.MelnoraVersion = currentVersion();
                writer.MelnoraUrl = new Uri(Properties.Settings.Default.PurchaseMELNORAWebsite);
                writer.SkosDetails = side.SkosDetails;
                writer.OntologyDetails = side.OntologyDetails;
                writer.WriteFile(fileName);
            });
        }

        public void ToggleFitToWidth(int index)
        {
            Side side = Sides[index];
            side.FitToWidthMode = !side.FitToWidthMode;
            // Fill stretches the columns across the grid; None leaves each column at its own
            // width.
            side.RadGridView.MasterTemplate.AutoSizeColumnsMode = side.FitToWidthMode ? GridViewAutoSizeColumnsMode.Fill : GridViewAutoSizeColumnsMode.None;
        }

        /// <summary>
        /// Shows the rows as a tree under their parents, or flat again. A cycle is reported and
        /// the pane stays flat.
        /// </summary>
        public void ToggleHierarchy(int index)
        {
            run(() =>
            {
                Side side = Sides[index];
                // RootRows is rebuilt each time the pane enters tree mode and stays empty while
                // the pane is flat.
                side.RootRows.Clear();
                if (side.HierarchyMode)
                {
                    // Removing the self-reference relation shows the rows flat again.
                    side.RadGridView.Relations.Clear();
                    side.HierarchyMode = false;
                    return;
                }
                // TreeBuilder runs before the relation is added. If it throws, run shows the
                // message and the pane stays flat.
                new TreeBuilder(side.DataAccess.DataTable, null);
                // Each row's ParentNodeID names its parent's NodeID.
                side.RadGridView.Relations.AddSelfReference(side.RadGridView.MasterTemplate, "NodeID", "ParentNodeID");
                foreach (GridViewRowInfo row in side.RadGridView.Rows)
                {
                    // Rows whose ParentNodeID is 0 form the top level.
                    if (Convert.ToInt32(((DataRowView)row.DataBoundItem).Row["ParentNodeID"]) == 0)
                    {
                        side.RootRows.Add(row);
                    }
                }
                side.HierarchyMode = true;
            });
        }

        /// <summary>
        /// Selects the rows with a cell that contains the text, whatever its case, and shows how
        /// many there are; empty text clears both.
        /// </summary>
        public void Find(int index, string text)
        {
            Side side = Sides[index];
            DataGridView grid = side.RadGridView;
            // SearchingFlag stays set while this method changes the selection and is cleared at
            // the end.
            side.SearchingFlag = true;
            grid.ClearSelection();
            int found = 0;
            if (text != "")
            {
                foreach (DataGridViewRow row in grid.Rows)
                {
                    // A row matches when any non-null cell contains the text as a substring,
                    // ignoring case. For example, "ow" matches a cell holding "Owl".
                    if (row.Cells.Cast<DataGridViewCell>().Any(cell => cell.Value != null && cell.Value.ToString().IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        row.Selected = true;
                        found++;
                    }
                }
            }
            // For example, three matching rows show "3 found".
            side.LabelFoundCounts.Text = text == "" ? "" : found + " found";
            side.SearchingFlag = false;
        }

        public void CheckForUpdates()
        {
            run(() =>
            {
                // An empty answer means the check could not be made.
                string latestVersion = Utils.GetLatestVersion(currentVersion()).Trim();
                if (latestVersion == "")
                {
                    ShowMessage("The check for updates could not be made.");
                }
                else if (new Version(latestVersion) > new Version(currentVersion()))
                {
                    ShowMessage("A newer version of MELNORA is out: " + latestVersion + ".");
                }
                else
                {
                    ShowMessage("This is the latest version of MELNORA.");
                }
            });
        }

        /// <summary>
        /// Saves a valid licence key; an invalid one is refused.
        /// </summary>
        public void EnterLicenceKey(string key)
        {
            if (Utils.IsLicenceKeyValid(key))
            {
                Utils.SaveLicenceKey(key);
                ShowMessage("The licence key is saved.");
            }
            else
            {
                ShowMessage("The licence key is not valid.");
            }
        }

        /// <summary>
        /// Shows an action's message or error.
        /// </summary>
        protected virtual void ShowMessage(string text)
        {
            MessageBox.Show(this, text, "MELNORA");
        }

        // Helpers

        private void run(Action action)
        {
            // Every action that goes through here ends at its first exception, and only the
            // message is shown. Steps already done are not undone.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ShowMessage(ex.Message);
            }
        }

        private void setDataAccess(int index, DataAccess dataAccess)
        {
            Side side = Sides[index];
            // The old table's layout is saved and the old connection is closed before the new
            // DataAccess takes over the pane.
            leaveTable(side);
            side.DataAccess.CloseConnection();
            side.DataAccess = dataAccess;
            // The grid is unbound, so the new database shows no table until one is picked from the
            // list.
            side.RadGridView.DataSource = null;
            side.GroupBox.Text = Utils.GetAbbreviatedFileName(dataAccess.Filename);
            refreshTables(index);
        }

        private void refreshTables(int index)
        {
            Side side = Sides[index];
            side.ComboBoxTables.Items.Clear();
            foreach (DataRow table in side.DataAccess.GetTables(true).Rows)
            {
                // Column 2 of each row that GetTables returns is taken as the table name.
                side.ComboBoxTables.Items.Add((string)table[2]);
            }
        }

        private void leaveTable(Side side)
        {
            // Nothing is saved when no table is shown.
            if (side.DataAccess.CurrentTablename != null)
            {
                // A cell still being edited is written to the table it belongs to.
                side.RadGridView.EndEdit();
                side.SaveTableProperties();
            }
        }

        private void showTable(int index, string tableName)
        {
            Side side = Sides[index];
            leaveTable(side);
            // CurrentTablename is set first because GetTableAsDataTable and the property reads
            // below take no table name.
            side.DataAccess.CurrentTablename = tableName;
            // A table always opens flat.
            side.HierarchyMode = false;
            side.RootRows.Clear();
            side.RadGridView.DataSource = side.DataAccess.GetTableAsDataTable();
            side.LoadTableProperties();
            string skosDetails = side.DataAccess.GetProperty("SkosDetails");
            // A table with no stored details gets empty ones.
            side.SkosDetails = skosDetails == null ? new SkosDetails() : SkosDetails.Deserialize(skosDetails);
            // This keeps the list in step with the grid. Its handler sees that the name is already
            // current and does nothing.
            side.ComboBoxTables.SelectedItem = tableName;
        }

        /// <summary>
        /// Shows the current table again, with its layout, after its columns changed.
        /// </summary>
        private void reloadTable(int index)
        {
            string tableName = Sides[index].DataAccess.CurrentTablename;
            leaveTable(Sides[index]);
            // Clearing the name keeps showTable from saving the layout a second time.
            Sides[index].DataAccess.CurrentTablename = null;
            showTable(index, tableName);
        }

        private void importTable(int index, string tableName, DataTable dataTable, SkosDetails skosDetails, Owl.OntologyDetails ontologyDetails)
        {
            Side side = Sides[index];
            // The table and its rows are written to the file before it is shown.
            side.DataAccess.CreateTable(tableName, dataTable, true);
            side.DataAccess.PopulateFromDataTable(tableName, dataTable);
            refreshTables(index);
            showTable(index, tableName);
            // showTable has just loaded the stored SKOS details. The reader's details are set
            // after it so they win, and are then stored.
            side.SkosDetails = skosDetails;
            side.OntologyDetails = ontologyDetails;
            side.DataAccess.SetProperty("SkosDetails", skosDetails.ToXmlString());
        }

        /// <summary>
        /// Adds a row under parentNodeId, with the values of the columns of source that the table
        /// shares, and its NodeID the autonumber or else the next free one.
        /// </summary>
        private void insertChildRow(Side side, int parentNodeId, DataRow source)
        {
            DataAccess dataAccess = side.DataAccess;
            DataTable dataTable = dataAccess.DataTable;
            DataRow row = dataTable.NewRow();
            foreach (DataColumn column in dataTable.Columns)
            {
                // Columns at ordinals 0 and 1 are never copied. Only later columns whose names the
                // source table also has take its values.
                if (source != null && column.Ordinal > 1 && source.Table.Columns.Contains(column.ColumnName))
                {
                    row[column] = source[column.ColumnName];
                }
            }
            row["ParentNodeID"] = parentNodeId;
            // With an autonumber column, the file assigns the NodeID on insert and it is read
            // back. Otherwise the next free NodeID is worked out before the insert.
            if (dataAccess.IsAutoIncrement)
            {
                dataAccess.InsertRow(row);
                row["NodeID"] = dataAccess.GetLastIdentity();
            }
            else
            {
                // For example, NodeIDs 1, 2 and 5 give 6, and an empty table gives 1.
                row["NodeID"] = dataTable.Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r["NodeID"])).DefaultIfEmpty(0).Max() + 1;
                dataAccess.InsertRow(row);
            }
            // The row is added to the in-memory DataTable last, once it has its NodeID.
            dataAccess.InsertDataTableRow(row);
        }

        private string currentVersion()
        {
            // The version comes from this assembly, as text such as 1.2.0.0.
            return typeof(Form1).Assembly.GetName().Version.ToString();
        }

        private string currentColumnName(int index)
        {
            DataGridViewCell cell = ((DataGridView)Sides[index].RadGridView).CurrentCell;
            // Returns empty text when no cell is current, so the prompt starts blank.
            return cell == null ? "" : cell.OwningColumn.Name;
        }

        private static List<string> splitList(string list)
        {
            // For example, "Red, ,Blue " gives Red and Blue.
            return list.Split(',').Select(item => item.Trim()).Where(item => item != "").ToList();
        }

        // Input dialogs

        private string openFileName(string filter)
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = filter })
            {
                // Returns null when cancelled; every caller stops on null.
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        private string saveFileName(string filter)
        {
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = filter })
            {
                return dialog.ShowDialog(this) == DialogResult.OK ? dialog.FileName : null;
            }
        }

        /// <summary>
        /// Asks for one line of text; null when cancelled.
        /// </summary>
        private string prompt(string question, string value)
        {
            using (Form dialog = new Form { Text = "MELNORA", Width = 420, Height = 140, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                TextBox textBox = new TextBox { Text = value, Left = 10, Top = 30, Width = 385 };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 240, Top = 60 };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Left = 320, Top = 60 };
                dialog.Controls.AddRange(new Control[] { new Label { Text = question, Left = 10, Top = 8, AutoSize = true }, textBox, ok, cancel });
                // These make Enter act as OK and Escape act as Cancel.
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                return dialog.ShowDialog(this) == DialogResult.OK ? textBox.Text : null;
            }
        }

        /// <summary>
        /// A dialog with a SKOS field and a language for each column of the current table.
        /// </summary>
        private void editSkosMapping(int index)
        {
            Side side = Sides[index];
            // There is nothing to map until a table is shown.
            if (side.DataAccess.DataTable == null) return;
            // The empty first entry means the column is not mapped.
            string[] fields = { "", "skos:ID", "skos:prefLabel", "skos:altLabel", "skos:definition", "dc:source", "rdfs:comment", "rdfs:seeAlso" };
            using (Form dialog = new Form { Text = "SKOS mapping", Width = 520, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent })
            {
                Dictionary<string, ComboBox[]> choices = new Dictionary<string, ComboBox[]>();
                int top = 10;
                foreach (DataColumn column in side.DataAccess.DataTable.Columns)
                {
                    string mapped;
                    side.SkosDetails.ColumnToSkosFieldMap.TryGetValue(column.ColumnName, out mapped);
                    // A stored value splits at '@' into field and language. For example,
                    // "skos:prefLabel@en" gives skos:prefLabel and en, and an unmapped column
                    // gives a single empty part.
                    string[] fieldAndLanguage = (mapped ?? "").Split('@');
                    ComboBox field = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 200, Top = top, Width = 150 };
                    field.Items.AddRange(fields);
                    field.SelectedItem = fieldAndLanguage[0];
                    ComboBox language = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = 360, Top = top, Width = 130 };
                    foreach (ComboBoxItem item in Utils.GetLanguagesForComboBox())
                    {
                        language.Items.Add(item);
                        // The stored language is preselected. With no language suffix, the item
                        // whose value is "DEFAULT" is preselected instead.
                        if ((string)item.Value == (fieldAndLanguage.Length > 1 ? fieldAndLanguage[1] : "DEFAULT")) language.SelectedItem = item;
                    }
                    dialog.Controls.AddRange(new Control[] { new Label { Text = column.ColumnName, Left = 10, Top = top + 3, Width = 185 }, field, language });
                    choices.Add(column.ColumnName, new ComboBox[] { field, language });
                    // Each column takes a row 30 pixels high, and the dialog's height follows the
                    // number of columns.
                    top += 30;
                }
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Left = 415, Top = top + 5 };
                dialog.Controls.Add(ok);
                dialog.AcceptButton = ok;
                dialog.Height = top + 80;
                // Closing the dialog without OK keeps the old mapping.
                if (dialog.ShowDialog(this) != DialogResult.OK) return;

                Dictionary<string, string> map = new Dictionary<string, string>();
                foreach (KeyValuePair<string, ComboBox[]> choice in choices)
                {
                    string field = (string)choice.Value[0].SelectedItem;
                    ComboBoxItem language = (ComboBoxItem)choice.Value[1].SelectedItem;
                    // Columns left on the empty field are left out of the new map.
                    if (!string.IsNullOrEmpty(field))
                    {
                        // The DEFAULT language, or no language chosen, stores the bare field. Any
                        // other language stores field@language.
                        map.Add(choice.Key, language == null || (string)language.Value == "DEFAULT" ? field : field + "@" + language.Value);
                    }
                }
                // The new map replaces the old one in full and is stored with the table.
                SetSkosMapping(index, map);
            }
        }
    }
}
