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
                side.RadGridView.Columns.Move(0, 3);
                side.SaveTableProperties();

                side.RadGridView.DataSource = side.DataAccess.GetTableAsDataTable();
                Assert.Equal(0, column(side, "NodeID").DisplayIndex);
                side.LoadTableProperties();
                Assert.Equal(150, column(side, "Name").Width);
                Assert.False(column(side, "Legs").Visible);
                Assert.Equal(new[] { "ParentNodeID", "Name", "Legs", "NodeID" }, side.RadGridView.Columns.Cast<Telerik.WinControls.UI.GridViewDataColumn>().Select(c => c.Name));
            }
        }

        private static void xdotool(string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
        }

        [Fact]
        public void AControlPressKeepsTheRowsSelectedBeforeIt()
        {
            using (TestForm form = new TestForm())
            {
                MainWindowTests.NewAnimals(form);
                form.AddRow(Side.Left);
                form.AddRow(Side.Left);
                form.AddRow(Side.Left);
                Side side = form.Sides[Side.Left];
                DataGridView grid = side.RadGridView;
                grid.ClearSelection();
                for (int i = 0; i < 3; i++)
                {
                    grid.Rows[i].Selected = true;
                }
                Point cell = grid.PointToScreen(grid.GetCellDisplayRectangle(2, 3, false).Location + new Size(5, 5));
                xdotool("mousemove " + cell.X + " " + cell.Y);
                xdotool("keydown ctrl");
                xdotool("mousedown 1");
                xdotool("mouseup 1");
                xdotool("keyup ctrl");

                List<Telerik.WinControls.UI.GridViewRowInfo> pressed = ((CustomGridBehavior)side.RadGridView.GridBehavior).SelectedRows;
                Assert.Equal(new[] { 0, 1, 2 }, pressed.Select(row => grid.Rows.Cast<DataGridViewRow>().First(r => r.DataBoundItem == row.DataBoundItem).Index).OrderBy(i => i));
            }
        }
    }
}
