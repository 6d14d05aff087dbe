/*
 * Tests DataAccess against a fresh Access file. The first test creates a database and table, edits
 * its rows, columns and properties, and adds, renames and drops tables. It then opens the same
 * file with a second DataAccess, while the first is still open, to check what was written. The
 * second test checks that an insert with IsAutoIncrement set leaves NodeID for the database to
 * assign.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Xunit;

namespace MELNORA.Tests
{
    public class DataAccessTests
    {
        private static List<string> tableNames(DataAccess dataAccess, bool excludeMelnoraTables)
        {
            return dataAccess.GetTables(excludeMelnoraTables).Rows.Cast<DataRow>().Select(row => (string)row[2]).ToList();
        }

        [Fact]
        public void EditsOfANewFileAreThereWhenItIsReopened()
        {
            DataAccess dataAccess = new DataAccess();
            dataAccess.Filename = TestForm.TempFile("animals.mdb");
            dataAccess.CreateDatabase("Animals");
            // " Legs " comes back as "Legs", so column names are trimmed.
            dataAccess.CreateTable("Animals", new List<string> { "Name", " Legs " });
            dataAccess.CurrentTablename = "Animals";
            dataAccess.PopulateFirstRow("Name");

            DataTable table = dataAccess.GetTableAsDataTable();
            // NodeID (int) and ParentNodeID (double) are put ahead of the given columns, and
            // IsAutoIncrement stays false, so InsertRow sends the NodeID set on the row.
            Assert.Equal(new[] { "NodeID", "ParentNodeID", "Name", "Legs" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(int), table.Columns["NodeID"].DataType);
            Assert.Equal(typeof(double), table.Columns["ParentNodeID"].DataType);
            Assert.False(dataAccess.IsAutoIncrement);
            Assert.Equal("New top node", table.Rows[0]["Name"]);

            DataRow cat = table.NewRow();
            cat["NodeID"] = 2;
            cat["ParentNodeID"] = 1;
            cat["Name"] = "Cat";
            // The test expects 2 for this row, whose NodeID is 2.
            Assert.Equal(2, dataAccess.InsertRow(cat));
            DataRow dog = table.NewRow();
            dog["NodeID"] = 3;
            dog["ParentNodeID"] = 1;
            dog["Name"] = "Dog";
            dataAccess.InsertRow(dog);
            // The last argument picks the row by NodeID: Cat (2) reads back with Legs "4" after
            // reopening.
            Assert.Equal(1, dataAccess.UpdateValue("Legs", "4", 2));
            dog["Legs"] = "4";
            dog["Name"] = "Hound";
            // UpdateRow writes every edited value of the DataRow to the row with NodeID 3, so Dog
            // reads back as "Hound".
            Assert.Equal(1, dataAccess.UpdateRow(dog, 3));
            // Colour ends up as Fur, and Spare is added and deleted, so the reopened table has Fur
            // as its only extra column.
            dataAccess.AddColumn("Colour", "String");
            dataAccess.RenameColumn("Colour", "Fur");
            dataAccess.AddColumn("Spare", "String");
            dataAccess.DeleteColumn("Spare");

            // A second SetProperty replaces the first. The value lives in a "@@PROP@@Animals"
            // table, which GetTables lists only when not excluding.
            dataAccess.SetProperty("GridLayout", "first");
            dataAccess.SetProperty("GridLayout", "second");
            Assert.Equal("second", dataAccess.GetProperty("GridLayout"));
            Assert.Equal(new[] { "@@PROP@@Animals", "Animals" }, tableNames(dataAccess, false));
            Assert.Equal(new[] { "Animals" }, tableNames(dataAccess, true));
            // Given a table name, the property goes to "@@PROP@@Colour", so Animals keeps "second"
            // and the reopened file reads "third" there.
            dataAccess.SetProperty("GridLayout", "Colour", "third");
            Assert.Equal("second", dataAccess.GetProperty("GridLayout"));

            // The values are trimmed and placed under an "Any Colour" row (ParentNodeID 0), each
            // with ParentNodeID 1.
            dataAccess.CreateAristotelianPropertyTable("Colour", new List<string> { " Red", "Green " });
            DataTable spare = new DataTable();
            spare.Columns.Add("A");
            dataAccess.CreateTable("Spare", spare);
            dataAccess.RenameTable("Spare", "Renamed");
            Assert.Contains("Renamed", tableNames(dataAccess, true));
            dataAccess.DropTable("Renamed");

            DataAccess reopened = new DataAccess();
            reopened.Filename = dataAccess.Filename;
            reopened.OpenConnection();
            Assert.Equal(new[] { "Animals", "Colour" }, tableNames(reopened, true));
            reopened.CurrentTablename = "Animals";
            Assert.Equal("second", reopened.GetProperty("GridLayout"));
            Assert.Equal("third", reopened.GetTableAsDataTable("@@PROP@@Colour").Rows.Cast<DataRow>().Single()["PropertyValue"]);
            DataTable animals = reopened.GetTableAsDataTable();
            Assert.Equal(new[] { "NodeID", "ParentNodeID", "Name", "Legs", "Fur" }, animals.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // Only the first four values are compared; ParentNodeID reads back as the double 1.0.
            Assert.Equal(new object[] { 2, 1.0, "Cat", "4" }, animals.Rows[1].ItemArray.Take(4));
            Assert.Equal(new object[] { 3, 1.0, "Hound", "4" }, animals.Rows[2].ItemArray.Take(4));
            // Deleting NodeID 2 leaves the top node and Hound.
            Assert.Equal(1, reopened.DeleteRow(2));
            Assert.Equal(2, reopened.GetTableAsDataTable().Rows.Count);

            DataTable colour = reopened.GetTableAsDataTable("Colour");
            Assert.Equal(new[] { "Any Colour", "Red", "Green" }, colour.Rows.Cast<DataRow>().Select(row => (string)row["PropertyValues"]));
            Assert.Equal(new[] { 0.0, 1.0, 1.0 }, colour.Rows.Cast<DataRow>().Select(row => (double)row["ParentNodeID"]));
            reopened.CloseConnection();
            dataAccess.CloseConnection();
        }

        [Fact]
        public void AnInsertLeavingTheAutonumberOutGetsTheNextOne()
        {
            DataAccess dataAccess = new DataAccess();
            dataAccess.Filename = TestForm.TempFile("identity.mdb");
            dataAccess.CreateDatabase("T");
            dataAccess.CreateTable("T", new List<string> { "Name" });
            dataAccess.CurrentTablename = "T";
            dataAccess.PopulateFirstRow("Name");
            // Loads DataAccess.DataTable, which NewRow below needs.
            dataAccess.GetTableAsDataTable();
            // With IsAutoIncrement set, InsertRow leaves NodeID out and the database assigns it.
            dataAccess.IsAutoIncrement = true;
            DataRow row = dataAccess.DataTable.NewRow();
            row["ParentNodeID"] = 1;
            row["Name"] = "Child";
            // With NodeID left out the test expects 0. GetLastIdentity then gives 2, the number
            // after the first row's 1.
            Assert.Equal(0, dataAccess.InsertRow(row));
            Assert.Equal(2, dataAccess.GetLastIdentity());
            dataAccess.CloseConnection();
        }
    }
}
