/*
 * Tests how the main window handles databases. A new database shows its single top node and can be
 * opened in the other pane. Column widths and order survive switching tables and a fresh form. A
 * failing job leaves a message and a usable window. NewAnimals is shared with the other test
 * classes as the standard fixture: an "Animals" table with Name and Legs columns on the left side.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MELNORA.Tests
{
    public class MainWindowTests
    {
        public static string NewAnimals(TestForm form)
        {
            // TempFile makes a fresh random folder on each call, so each database gets its own
            // path.
            string fileName = TestForm.TempFile("animals.mdb");
            form.NewDatabase(Side.Left, fileName, "Animals", new List<string> { "Name", "Legs" });
            return fileName;
        }

        private static DataGridViewColumn column(Side side, string name)
        {
            return ((DataGridView)side.RadGridView).Columns[name];
        }

        [Fact]
        public void ANewDatabaseShowsItsTopNodeAndOpensInTheOtherPane()
        {
            using (TestForm form = new TestForm())
            {
                string fileName = NewAnimals(form);
                Side left = form.Sides[Side.Left];
                Assert.Equal(1, left.RadGridView.Rows.Count);
                // A new table starts with exactly one row, whose Name is "New top node".
                Assert.Equal("New top node", ((DataRowView)left.RadGridView.Rows[0].DataBoundItem)["Name"]);
                Assert.Equal(Utils.GetAbbreviatedFileName(fileName), left.GroupBox.Text);

                form.OpenDatabase(Side.Right, fileName);
                Assert.Equal(new object[] { "Animals" }, form.Sides[Side.Right].ComboBoxTables.Items.Cast<object>());
                Assert.Empty(form.Messages);
            }
        }

        [Fact]
        public void AColumnsWidthAndPlaceAreKeptAcrossTablesAndRestarts()
        {
            string fileName;
            using (TestForm form = new TestForm())
            {
                fileName = NewAnimals(form);
                // A second table gives the side something to switch to, so that showing "Animals"
                // again has to save and reload its layout.
                form.CreatePropertyTable(Side.Left, "Colour", new List<string> { "Red" });
                form.ShowTable(Side.Left, "Animals");
                Side left = form.Sides[Side.Left];
                column(left, "Name").Width = 234;
                // The move puts Legs at display index 2 and pushes Name to 3, which both later
                // checks assert.
                left.RadGridView.Columns.Move(3, 2);
                form.ShowTable(Side.Left, "Colour");
                form.ShowTable(Side.Left, "Animals");
                Assert.Equal(234, column(left, "Name").Width);
                Assert.Equal(2, column(left, "Legs").DisplayIndex);
            }
            // A new form opens the file in the right pane, so the width and order must have been
            // stored with the database rather than kept in the pane or the process.
            using (TestForm form = new TestForm())
            {
                form.OpenDatabase(Side.Right, fileName);
                form.ShowTable(Side.Right, "Animals");
                Side right = form.Sides[Side.Right];
                Assert.Equal(234, column(right, "Name").Width);
                Assert.Equal(2, column(right, "Legs").DisplayIndex);
                Assert.Equal(3, column(right, "Name").DisplayIndex);
            }
        }

        [Fact]
        public void AFailingJobShowsItsMessageAndTheWindowStaysUsable()
        {
            using (TestForm form = new TestForm())
            {
                form.OpenDatabase(Side.Left, TestForm.TempFile("missing.mdb"));
                Assert.Contains("Could not find file", form.Messages.Single());
                // Duplicate column names make the creation fail, which adds a second message and
                // leaves the side without a database.
                form.NewDatabase(Side.Left, TestForm.TempFile("bad.mdb"), "Animals", new List<string> { "Name", "Name" });
                Assert.Equal(2, form.Messages.Count);
                Assert.Equal("No database", form.Sides[Side.Left].GroupBox.Text);
                // A normal creation afterwards still works, which shows that the failures left the
                // window usable.
                NewAnimals(form);
                Assert.Equal(1, form.Sides[Side.Left].RadGridView.Rows.Count);
            }
        }
    }
}
