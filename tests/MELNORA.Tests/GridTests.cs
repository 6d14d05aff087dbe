/*
 * Tests the grid in a side pane in two ways. A column layout saved through the side must come back
 * after the data source is replaced. A mouse press, with or without Control, must record the right
 * rows in the custom grid behavior. Real presses are sent as screen input through the external
 * xdotool program, and the message loop is then pumped so the shown window handles them before the
 * test reads the result. Each test builds its own animals database in a TestForm and disposes it
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace MELNORA.Tests
{
    public class GridTests
    {
        private static DataGridViewColumn column(Side side, string name)
        {
            // The cast lets the standard column collection be indexed by name; that indexer gives
            // null for a name the grid does not have.
            return ((DataGridView)side.RadGridView).Columns[name];
        }

        [Fact]
        public void ALayoutSavedThroughSideKeepsWidthVisibilityAndOrder()
        {
            using (TestForm form = new TestForm())
            {
                MainWindowTests.NewAnimals(form);
                Side side = form.Sides[Side.Left];
                column(side, "Name").Width = 150;
                column(side, "Legs").Visible = false;
                // The first move brings the last column to the front and the second brings the new
                // last column to second place, which yields the order Legs, Name, NodeID,
                // ParentNodeID asserted after loading.
                side.RadGridView.Columns.Move(3, 0);
                side.RadGridView.Columns.Move(3, 1);
                side.SaveTableProperties();

                // Rebinding resets the layout, as the next assertion shows with NodeID back at
                // display index 0, so the later checks prove that LoadTableProperties restores the
                // saved state.
                side.RadGridView.DataSource = side.DataAccess.GetTableAsDataTable();
                Assert.Equal(0, column(side, "NodeID").DisplayIndex);
                side.LoadTableProperties();
                Assert.Equal(150, column(side, "Name").Width);
                Assert.False(column(side, "Legs").Visible);
                Assert.Equal(new[] { "Legs", "Name", "NodeID", "ParentNodeID" }, side.RadGridView.Columns.Cast<Telerik.WinControls.UI.GridViewDataColumn>().Select(c => c.Name));
            }
        }

        private static void xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            // Pumping events 20 times with 20 ms sleeps, about 400 ms in all, gives the window
            // time to receive and handle the input that xdotool sent from outside the process.
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        private static void press(DataGridView grid, int rowIndex, bool control)
        {
            // The point is 5 pixels right and down from the top-left corner of the cell in column
            // 2, so the pointer lands inside the cell rather than on its border.
            Point cell = grid.PointToScreen(grid.GetCellDisplayRectangle(2, rowIndex, false).Location + new Size(5, 5));
            xdotool("mousemove " + cell.X + " " + cell.Y);
            // Control is held down across both the mouse down and the mouse up so that the grid
            // sees a control-click.
            if (control) xdotool("keydown ctrl");
            xdotool("mousedown 1");
            xdotool("mouseup 1");
            if (control) xdotool("keyup ctrl");
        }

        private static IEnumerable<int> pressedRows(Side side)
        {
            DataGridView grid = side.RadGridView;
            // Each recorded row is matched to the grid row bound to the same item, and the indexes
            // are sorted so the assertions do not depend on the order of recording.
            return ((CustomGridBehavior)side.RadGridView.GridBehavior).SelectedRows.Select(row => grid.Rows.Cast<DataGridViewRow>().First(r => r.DataBoundItem == row.DataBoundItem).Index).OrderBy(i => i);
        }

        [Fact]
        public void APressRecordsTheRowPressedAndAControlPressAlsoTheRowsSelectedBeforeIt()
        {
            using (TestForm form = new TestForm())
            {
                MainWindowTests.NewAnimals(form);
                form.AddRow(Side.Left);
                form.AddRow(Side.Left);
                form.AddRow(Side.Left);
                Side side = form.Sides[Side.Left];
                DataGridView grid = side.RadGridView;
                // The current cell starts on row 0, so the press on row 2 is a move to another
                // row.
                grid.CurrentCell = grid.Rows[0].Cells[2];
                press(grid, 2, false);
                Assert.Equal(new[] { 2 }, pressedRows(side));

                // Rows 0 to 2 are selected by code before the control-press on row 3, so the
                // expected record is all four rows.
                grid.ClearSelection();
                for (int i = 0; i < 3; i++)
                {
                    grid.Rows[i].Selected = true;
                }
                press(grid, 3, true);
                Assert.Equal(new[] { 0, 1, 2, 3 }, pressedRows(side));
            }
        }
    }
}
