/*
 * Drives a TestForm through the row, column and table edits of its two sides. It then checks the
 * grid, the side's DataTable and, by reopening the file, what was written. form.Messages collects
 * what the form reports and must stay empty unless an edit is refused. Each test starts from
 * MainWindowTests.NewAnimals, which makes the Animals file on the left side with its "New top
 * node" row.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MELNORA.Tests
{
    public class EditTests
    {
        /// <summary>
        /// Reads the DataRow behind the grid row at index through its DataRowView.
        /// </summary>
        private static DataRow row(Side side, int index)
        {
            return ((DataRowView)side.RadGridView.Rows[index].DataBoundItem).Row;
        }

        /// <summary>
        /// Values are turned into strings, so numbers are compared as text, such as "1" and "0".
        /// </summary>
        private static List<string> names(Side side, string column)
        {
            return side.DataAccess.DataTable.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToList();
        }

        [Fact]
        public void AddedAndEditedRowsAreThereAfterReopening()
        {
            string fileName;
            using (TestForm form = new TestForm())
            {
                fileName = MainWindowTests.NewAnimals(form);
                Side left = form.Sides[Side.Left];
                // The added rows reopen with ParentNodeID 1, under the top node, and with NodeIDs
                // 2 and 3.
                form.AddRow(Side.Left);
                ((DataGridView)left.RadGridView).CurrentCell = ((DataGridView)left.RadGridView).Rows[0].Cells[2];
                form.AddRow(Side.Left);
                DataRow cat = row(left, 1);
                cat["Name"] = "Cat";
                // UpdateCell writes the edited Name to the file; reopened, row 1 reads "Cat".
                form.UpdateCell(Side.Left, cat, "Name");
            }
            // A second form opens the same file, so what it reads came from the file, not from the
            // first form's table.
            using (TestForm form = new TestForm())
            {
                form.OpenDatabase(Side.Left, fileName);
                form.ShowTable(Side.Left, "Animals");
                DataTable table = form.Sides[Side.Left].DataAccess.DataTable;
                Assert.Equal(new object[] { 1, 0.0, "New top node" }, table.Rows[0].ItemArray.Take(3));
                Assert.Equal(new object[] { 2, 1.0, "Cat" }, table.Rows[1].ItemArray.Take(3));
                Assert.Equal(new object[] { 3, 1.0 }, table.Rows[2].ItemArray.Take(2));
                Assert.Empty(form.Messages);
            }
        }

        [Fact]
        public void SelectedRowsAreDeletedFromTheFileAndTheGrid()
        {
            using (TestForm form = new TestForm())
            {
                string fileName = MainWindowTests.NewAnimals(form);
                form.AddRow(Side.Left);
                form.AddRow(Side.Left);
                Side left = form.Sides[Side.Left];
                ((DataGridView)left.RadGridView).ClearSelection();
                ((DataGridView)left.RadGridView).Rows[1].Selected = true;
                form.DeleteSelectedRows(Side.Left);
                Assert.Equal(2, left.RadGridView.Rows.Count);
                ((DataGridView)left.RadGridView).Rows[0].Selected = true;
                ((DataGridView)left.RadGridView).Rows[1].Selected = true;
                form.DeleteSelectedRows(Side.Left);
                Assert.Equal(0, left.RadGridView.Rows.Count);
                // The right side opens the same file and finds no rows, so the deletions reached
                // the file.
                form.OpenDatabase(Side.Right, fileName);
                form.ShowTable(Side.Right, "Animals");
                Assert.Empty(names(form.Sides[Side.Right], "NodeID"));
                Assert.Empty(form.Messages);
            }
        }

        [Fact]
        public void RowsDroppedOnTheOtherPaneAreCopiedUnderTheRowDroppedOn()
        {
            using (TestForm form = new TestForm())
            {
                string fileName = MainWindowTests.NewAnimals(form);
                Side left = form.Sides[Side.Left];
                form.AddRow(Side.Left);
                form.AddRow(Side.Left);
                // The names are set on the DataRows only; CopyRows takes DataRows, not grid cells.
                row(left, 1)["Name"] = "Cat";
                row(left, 2)["Name"] = "Dog";
                form.NewDatabase(Side.Right, TestForm.TempFile("pets.mdb"), "Pets", new List<string> { "Name", "Owner" });
                Side right = form.Sides[Side.Right];

                // Cat and Dog go under the right table's top row: they get new NodeIDs 2 and 3 and
                // ParentNodeID 1, and their Names are copied into Pets, which has no Legs column.
                form.CopyRows(Side.Left, new List<DataRow> { row(left, 1), row(left, 2) }, Side.Right, row(right, 0));
                Assert.Equal(new[] { "New top node", "Cat", "Dog" }, names(right, "Name"));
                Assert.Equal(new[] { "1", "2", "3" }, names(right, "NodeID"));
                Assert.Equal(new[] { "0", "1", "1" }, names(right, "ParentNodeID"));
                Assert.Equal(3, right.RadGridView.Rows.Count);
            }
        }

        [Fact]
        public void ColumnAndTableEditsShowInTheGridAndTheTableList()
        {
            using (TestForm form = new TestForm())
            {
                MainWindowTests.NewAnimals(form);
                Side left = form.Sides[Side.Left];
                form.AddColumn(Side.Left, "Colour");
                form.RenameColumn(Side.Left, "Colour", "Fur");
                // Columns are enumerated in display order, and the added column comes last.
                Assert.Equal(new[] { "NodeID", "ParentNodeID", "Name", "Legs", "Fur" }, left.RadGridView.Columns.Cast<Telerik.WinControls.UI.GridViewDataColumn>().Select(c => c.Name));
                form.DeleteColumn(Side.Left, "Legs");
                Assert.Equal(4, left.RadGridView.Columns.Cast<object>().Count());

                ((DataGridView)left.RadGridView).Columns["Fur"].Width = 150;
                form.RenameTable(Side.Left, "Beasts");
                Assert.Equal(new object[] { "Beasts" }, left.ComboBoxTables.Items.Cast<object>());
                Assert.Equal("Beasts", left.DataAccess.CurrentTablename);
                Assert.Equal(150, ((DataGridView)left.RadGridView).Columns["Fur"].Width);
                Assert.DoesNotContain("@@PROP@@Animals", left.DataAccess.GetTables(false).Rows.Cast<DataRow>().Select(r => (string)r[2]));

                // The new property table is shown on the left side, so names reads its rows: "Any
                // Colour" at ParentNodeID 0, with the values under it.
                form.CreatePropertyTable(Side.Left, "Colour", new List<string> { "Red", "Green" });
                Assert.Equal(new[] { "Any Colour", "Red", "Green" }, names(left, "PropertyValues"));
                Assert.Equal(new[] { "0", "1", "1" }, names(left, "ParentNodeID"));

                // Deleting the shown Colour table also drops its "@@PROP@@" table, and the list
                // keeps only Beasts.
                form.DeleteTable(Side.Left);
                Assert.Equal(new object[] { "Beasts" }, left.ComboBoxTables.Items.Cast<object>());
                Assert.DoesNotContain("@@PROP@@Colour", left.DataAccess.GetTables(false).Rows.Cast<DataRow>().Select(r => (string)r[2]));
                Assert.Empty(form.Messages);
            }
        }

        [Fact]
        public void AnEmptyNameDoesNothingAndARefusedOneIsReported()
        {
            using (TestForm form = new TestForm())
            {
                MainWindowTests.NewAnimals(form);
                // Empty names change nothing and report nothing: the table keeps NodeID,
                // ParentNodeID, Name and Legs. Deleting a missing column gives exactly one
                // message.
                form.AddColumn(Side.Left, "");
                form.RenameTable(Side.Left, "");
                form.CreatePropertyTable(Side.Left, "", new List<string> { "Red" });
                Assert.Empty(form.Messages);
                Assert.Equal(4, form.Sides[Side.Left].RadGridView.Columns.Cast<object>().Count());
                form.DeleteColumn(Side.Left, "Missing");
                Assert.Single(form.Messages);
            }
        }
    }
}
