/*
 * Tests view features of a side: fit-to-width, the hierarchy display with its indentation and
 * cycle report, case-insensitive find, the update check against a local HTTP server, and licence
 * key entry. animalsWithTwoChildren builds the shared fixture, the top node plus two added rows.
 * Results are read from grid state, side flags and form.Messages.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;

namespace MELNORA.Tests
{
    public class ViewTests
    {
        private static TestForm animalsWithTwoChildren()
        {
            TestForm form = new TestForm();
            MainWindowTests.NewAnimals(form);
            // The current cell is set back on the top row before the second add, so both new rows
            // are children of the top node, which the hierarchy test relies on.
            form.AddRow(Side.Left);
            ((DataGridView)form.Sides[Side.Left].RadGridView).CurrentCell = ((DataGridView)form.Sides[Side.Left].RadGridView).Rows[0].Cells[2];
            form.AddRow(Side.Left);
            return form;
        }

        [Fact]
        public void FitToWidthFillsThePaneAndSurvivesALayoutSave()
        {
            using (TestForm form = animalsWithTwoChildren())
            {
                Side left = form.Sides[Side.Left];
                form.ToggleFitToWidth(Side.Left);
                Assert.True(left.FitToWidthMode);
                left.SaveTableProperties();
                // Saving the layout must not drop Fill mode, and toggling again switches the
                // columns back to no automatic sizing.
                Assert.Equal(GridViewAutoSizeColumnsMode.Fill, left.RadGridView.MasterTemplate.AutoSizeColumnsMode);
                form.ToggleFitToWidth(Side.Left);
                Assert.Equal(GridViewAutoSizeColumnsMode.None, left.RadGridView.MasterTemplate.AutoSizeColumnsMode);
            }
        }

        [Fact]
        public void TheHierarchyShowsChildrenUnderTheirParentAndACycleIsReported()
        {
            using (TestForm form = animalsWithTwoChildren())
            {
                Side left = form.Sides[Side.Left];
                // NodeID 2 moves under 3, so the tree is 1, 3 under it, 2 under that.
                left.DataAccess.DataTable.Rows[1]["ParentNodeID"] = 3;
                form.ToggleHierarchy(Side.Left);
                Assert.True(left.HierarchyMode);
                Assert.Single(left.RootRows);
                DataGridView grid = left.RadGridView;
                // In hierarchy mode each child row follows its parent, so node 2 now comes after
                // node 3.
                Assert.Equal(new[] { 1, 3, 2 }, grid.Rows.Cast<DataGridViewRow>().Select(row => (int)((DataRowView)row.DataBoundItem)["NodeID"]));
                // Indentation grows by 16 pixels per level: 0 for the root, 16 for node 3 and 32
                // for node 2.
                Assert.Equal(new[] { 0, 16, 32 }, Enumerable.Range(0, 3).Select(i => levelPadding(grid, i)));

                form.ToggleHierarchy(Side.Left);
                Assert.False(left.HierarchyMode);
                // Making node 1 a child of node 2 closes the loop 1, 3, 2, 1, so hierarchy mode
                // stays off and a single message about the cycle is shown.
                left.DataAccess.DataTable.Rows[0]["ParentNodeID"] = 2;
                form.ToggleHierarchy(Side.Left);
                Assert.False(left.HierarchyMode);
                Assert.Contains("cycle", form.Messages.Single());
            }
        }

        private static int levelPadding(DataGridView grid, int rowIndex)
        {
            // The protected OnCellFormatting is called through reflection with a fresh style for
            // column 2, and the left padding set by the formatting handler is read back.
            DataGridViewCellFormattingEventArgs e = new DataGridViewCellFormattingEventArgs(2, rowIndex, null, typeof(string), new DataGridViewCellStyle());
            typeof(DataGridView).GetMethod("OnCellFormatting", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(grid, new object[] { e });
            return e.CellStyle.Padding.Left;
        }
    
        [Fact]
        public void FindSelectsTheRowsHoldingATextWhateverItsCase()
        {
            using (TestForm form = animalsWithTwoChildren())
            {
                Side left = form.Sides[Side.Left];
                left.DataAccess.DataTable.Rows[1]["Name"] = "Top cat";
                // "TOP" matches "New top node" and "Top cat" regardless of case, so two rows are
                // selected. SearchingFlag is cleared once the search is done, and empty text
                // clears both the count and the selection.
                form.Find(Side.Left, "TOP");
                Assert.Equal("2 found", left.LabelFoundCounts.Text);
                Assert.Equal(2, ((DataGridView)left.RadGridView).SelectedRows.Count);
                Assert.False(left.SearchingFlag);
                form.Find(Side.Left, "");
                Assert.Equal("", left.LabelFoundCounts.Text);
                Assert.Empty(((DataGridView)left.RadGridView).SelectedRows);
            }
        }

        /// <summary>
        /// Points the update check at a local server that answers the given version once.
        /// </summary>
        private static void checkWithServerAnswering(TestForm form, string version)
        {
            HttpListener listener = new HttpListener();
            // The port is picked at random from 20000 to 39999, since Next excludes its upper
            // bound.
            string prefix = "http://127.0.0.1:" + new Random().Next(20000, 40000) + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            // The server thread answers exactly one request with the version text and then ends,
            // so Join returns only after the check has been served.
            Thread server = new Thread(() =>
            {
                HttpListenerContext context = listener.GetContext();
                byte[] answer = System.Text.Encoding.UTF8.GetBytes(version);
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
            server.Start();
            // The setting is given without its trailing slash, which is the form in which it is
            // stored here.
            Properties.Settings.Default["PurchaseMELNORAWebsite"] = prefix.TrimEnd('/');
            form.CheckForUpdates();
            server.Join();
            listener.Stop();
        }

        [Fact]
        public void TheUpdateCheckSaysWhetherANewerVersionIsOut()
        {
            using (TestForm form = new TestForm())
            {
                // A server answering "9.0" gives the newer-version message and one answering "0.5"
                // gives the latest-version message. An address where the request fails gives the
                // third message.
                checkWithServerAnswering(form, "9.0");
                checkWithServerAnswering(form, "0.5");
                Properties.Settings.Default["PurchaseMELNORAWebsite"] = "http://127.0.0.1:9";
                form.CheckForUpdates();
                Assert.Equal(new[] { "A newer version of MELNORA is out: 9.0.", "This is the latest version of MELNORA.", "The check for updates could not be made." }, form.Messages);
            }
        }

        [Fact]
        public void AMadeUpLicenceKeyIsRefusedAndNotSaved()
        {
            using (TestForm form = new TestForm())
            {
                // A made-up key is refused with a message, and no licence.key file may appear in
                // the base directory.
                form.EnterLicenceKey("ABCD-1234-EFGH");
                Assert.Equal(new[] { "The licence key is not valid." }, form.Messages);
                Assert.False(File.Exists(AppDomain.CurrentDomain.BaseDirectory + "licence.key"));
            }
        }
    }
}
