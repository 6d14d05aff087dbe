/*
 * Tests SKOS import and export and the import of an Aristotelian OWL file, all driven through a
 * shown TestForm, and tests SkosValidator directly on a hand-built table. Each import reads a file
 * from the test Data folder into a database and shows a new table named after the file, such as
 * "animals" or "zoo". Exports are then checked as raw text, as parsed XML, or by importing them
 * into the other side and comparing concept strings. Failures surface as entries in form.Messages
 * rather than as exceptions, so most tests assert that this list is empty.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using MELNORA.Owl.Skos;
using Xunit;

namespace MELNORA.Tests
{
    public class ImportExportTests
    {
        /// <summary>
        /// Each concept as "id|en label|fr label|alternative labels|parent id".
        /// </summary>
        private static List<string> concepts(Side side)
        {
            // NodeIDs are mapped to SKOS ids so that a parent is shown by its SKOS id. A parent of
            // "0" becomes empty, and the two alternative label columns are joined. For example,
            // altLabel "Kitty" and altLabel1 "Puss" give "KittyPuss". The list is sorted so that
            // the row order does not affect the comparison.
            DataTable table = side.DataAccess.DataTable;
            Dictionary<string, string> ids = table.Rows.Cast<DataRow>().ToDictionary(row => row["NodeID"].ToString(), row => (string)row["SkosNodeID"]);
            return table.Rows.Cast<DataRow>().Select(row => string.Join("|", row["SkosNodeID"], row["skos:prefLabel@en"], row["skos:prefLabel@fr"],
                row["skos:altLabel"].ToString() + row["skos:altLabel1"], row["ParentNodeID"].ToString() == "0" ? "" : ids[row["ParentNodeID"].ToString()])).OrderBy(c => c).ToList();
        }

        private static TestForm importAnimals()
        {
            TestForm form = new TestForm();
            // The starting database holds only a "Start" table with a Name column, so the imported
            // concepts must arrive in the new table created by the import.
            form.NewDatabase(Side.Left, TestForm.TempFile("start.mdb"), "Start", new List<string> { "Name" });
            form.ImportSkos(Side.Left, TestForm.DataFile("animals.rdf"));
            return form;
        }

        [Fact]
        public void ASkosFileImportsAndItsExportImportsTheSame()
        {
            using (TestForm form = importAnimals())
            {
                Side left = form.Sides[Side.Left];
                Assert.Equal("animals", left.DataAccess.CurrentTablename);
                List<string> imported = concepts(left);
                // The root concept has an empty last field because its ParentNodeID is 0.
                Assert.Equal(new[] { "ex:animal|Animal|Animal||", "ex:cat|Cat|Chat|KittyPuss|ex:animal", "ex:dog|Dog|Chien||ex:animal" }, imported);
                // The import itself maps SkosNodeID to skos:ID, and that mapping is what later
                // exports depend on.
                Assert.Equal("skos:ID", left.SkosDetails.ColumnToSkosFieldMap["SkosNodeID"]);

                string exported = TestForm.TempFile("animals.rdf");
                form.ExportSkos(Side.Left, exported);
                string text = File.ReadAllText(exported);
                // Resources are written in entity form (&ex;animal), the form that
                // ConvertShortNameToDocType produces.
                Assert.Contains("<skos:broader rdf:resource=\"&ex;animal\" />", text);
                Assert.Contains("<skos:narrower rdf:resource=\"&ex;cat\" />", text);
                Assert.Contains("<skos:topConceptOf rdf:resource=\"\"/>", text);

                // Importing the export into a second database on the right side must give the same
                // concept strings, so nothing is lost in the round trip.
                form.NewDatabase(Side.Right, TestForm.TempFile("again.mdb"), "Start", new List<string> { "Name" });
                form.ImportSkos(Side.Right, exported);
                Assert.Equal(imported, concepts(form.Sides[Side.Right]));
                // The top concept read back is the full URI, expanded from the ex prefix.
                Assert.Equal("http://example.org/animals#animal", form.Sides[Side.Right].SkosDetails.TopConcept.AbsoluteUri);
                Assert.Empty(form.Messages);
            }
        }

        [Fact]
        public void AFileWithoutIdentifierImportsAndItsTextExportsAsWritten()
        {
            string fileName = TestForm.TempFile("pets.rdf");
            // The derived file has no dc:identifier, a title with an escaped ampersand and no
            // language, and an alternative label that contains "@". The export must still parse as
            // XML, with the title unescaped and the label text written unchanged.
            File.WriteAllText(fileName, File.ReadAllText(TestForm.DataFile("animals.rdf"))
                .Replace("<dc:identifier>http://example.org/animals</dc:identifier>", "")
                .Replace("<dc:title xml:lang=\"en\">Animals</dc:title>", "<dc:title>Cats &amp; Dogs</dc:title>")
                .Replace("<skos:altLabel>Kitty</skos:altLabel>", "<skos:altLabel>kitty@example.org</skos:altLabel>"));
            using (TestForm form = new TestForm())
            {
                form.NewDatabase(Side.Left, TestForm.TempFile("start.mdb"), "Start", new List<string> { "Name" });
                form.ImportSkos(Side.Left, fileName);
                // Without an identifier, the table name still comes from the file name, so
                // pets.rdf gives "pets".
                Assert.Equal("pets", form.Sides[Side.Left].DataAccess.CurrentTablename);
                string exported = TestForm.TempFile("pets.rdf");
                form.ExportSkos(Side.Left, exported);
                Assert.Empty(form.Messages);
                XmlDocument document = new XmlDocument();
                document.Load(exported);
                Assert.Equal("Cats & Dogs", document.GetElementsByTagName("dc:title")[0].InnerText);
                Assert.Contains("<skos:altLabel>kitty@example.org</skos:altLabel>", File.ReadAllText(exported));
            }
        }

        [Fact]
        public void TheColumnMappingIsKeptWithTheTableAcrossRestarts()
        {
            string fileName;
            Dictionary<string, string> map;
            using (TestForm form = importAnimals())
            {
                map = new Dictionary<string, string>(form.Sides[Side.Left].SkosDetails.ColumnToSkosFieldMap);
                // The French preferred label column is remapped to a French alternative label, and
                // the file name is kept so that a fresh form can reopen the same database.
                map["skos:prefLabel@fr"] = "skos:altLabel@fr";
                form.SetSkosMapping(Side.Left, map);
                fileName = form.Sides[Side.Left].DataAccess.Filename;
            }
            using (TestForm form = new TestForm())
            {
                // In a new form the mapping is expected to come back from the database with the
                // table, and the export then writes "Chat" as a French altLabel.
                form.OpenDatabase(Side.Left, fileName);
                form.ShowTable(Side.Left, "animals");
                Assert.Equal(map, form.Sides[Side.Left].SkosDetails.ColumnToSkosFieldMap);
                string exported = TestForm.TempFile("again.rdf");
                form.ExportSkos(Side.Left, exported);
                Assert.Empty(form.Messages);
                XmlDocument document = new XmlDocument();
                document.Load(exported);
                Assert.Contains("<skos:altLabel xml:lang=\"fr\">Chat</skos:altLabel>", File.ReadAllText(exported));
            }
        }

        [Fact]
        public void ATableWithNoSkosIdIsNotExported()
        {
            using (TestForm form = importAnimals())
            {
                // The mapping lacks any skos:ID column, so the export stops with a message and
                // writes no file.
                form.SetSkosMapping(Side.Left, new Dictionary<string, string> { { "skos:prefLabel@en", "skos:prefLabel@en" } });
                string exported = TestForm.TempFile("none.rdf");
                form.ExportSkos(Side.Left, exported);
                Assert.Equal(new[] { "A column must be mapped to 'skos:ID'" }, form.Messages);
                Assert.False(File.Exists(exported));
            }
        }

        [Fact]
        public void AnAristotelianFileImportsWithItsParentsFromTheReasoner()
        {
            using (TestForm form = new TestForm())
            {
                MainWindowTests.NewAnimals(form);
                // The OWL import runs on an existing database made by NewAnimals and adds a "zoo"
                // table, with parents taken from the reasoner.
                form.ImportAristotelianOwl(Side.Left, TestForm.DataFile("zoo.owl"));
                Assert.Empty(form.Messages);
                DataTable table = form.Sides[Side.Left].DataAccess.DataTable;
                Assert.Equal("zoo", form.Sides[Side.Left].DataAccess.CurrentTablename);
                DataRow animal = table.Select("NodeURI = 'ex:Animal'").Single();
                DataRow bird = table.Select("NodeURI = 'ex:Bird'").Single();
                // ParentNodeID holds doubles and NodeID holds ints, so the root's parent is 0.0
                // and the bird's parent is compared with the animal's NodeID cast to double.
                Assert.Equal(0.0, animal["ParentNodeID"]);
                Assert.Equal((double)(int)animal["NodeID"], bird["ParentNodeID"]);
                Assert.Equal("Bird", bird["rdfs:label@en"]);
                Assert.Equal("ex:Two", bird["ex:hasLegs"]);
                Assert.Equal("ex:Animal", bird["BaseClassUri"]);
            }
        }

        [Fact]
        public void TheValidatorRefusesRepeatedMappingsAndBadIdsAndCorrectsOnlyRepeatedIds()
        {
            // The table has one "Id" column and two rows with the same id, which are used first
            // for the uniqueness check.
            DataTable table = new DataTable();
            table.Columns.Add("Id");
            table.Rows.Add("ex:a");
            table.Rows.Add("ex:a");
            Owl.OntologyDetails ontologyDetails = new Owl.OntologyDetails { DataTable = table };
            SkosDetails skosDetails = new SkosDetails();
            SkosValidator validator = new SkosValidator(ontologyDetails, skosDetails);

            skosDetails.ColumnToSkosFieldMap = new Dictionary<string, string> { { "Id", "skos:ID" }, { "A", "skos:prefLabel@en" }, { "B", "skos:prefLabel@en" } };
            // Two columns mapped to prefLabel in the same language are refused, and so are two
            // columns mapped to skos:ID.
            Assert.Contains("no more than one value of skos:prefLabel per language", Assert.Throws<SkosValidationException>(() => validator.ValidateExportFields()).Message);
            skosDetails.ColumnToSkosFieldMap = new Dictionary<string, string> { { "Id", "skos:ID" }, { "Other", "skos:ID" } };
            Assert.Equal("Only 1 column must be mapped to 'skos:ID'", Assert.Throws<SkosValidationException>(() => validator.ValidateExportFields()).Message);

            skosDetails.ColumnToSkosFieldMap = new Dictionary<string, string> { { "Id", "skos:ID" }, { "A", "skos:prefLabel@en" }, { "B", "skos:prefLabel@fr" } };
            validator.ValidateExportFields();
            // The field mapping passes, so the failure comes from the ids themselves. With
            // correction off, the repeated id is an error, then "a b" fails as a URI, and a DBNull
            // value passes the related-values check.
            Assert.Contains("must be unique", Assert.Throws<SkosValidationException>(() => validator.ValidateSkosIDs(false)).Message);
            table.Rows[1]["Id"] = "a b";
            Assert.Contains("must be a valid URI", Assert.Throws<SkosValidationException>(() => validator.ValidateSkosIDs(false)).Message);
            Assert.Contains("must be a valid URI", Assert.Throws<SkosValidationException>(() => validator.ValidateSkosRelatedValues("Id", table)).Message);
            table.Rows[1]["Id"] = System.DBNull.Value;
            validator.ValidateSkosRelatedValues("Id", table);

            // With a namespace and an identifier set, correction turns the ids "ex:a", "ex:b",
            // "ex:b" into "ex:a", "ex:b1", "ex:b". The earlier of the two repeated rows gets the
            // numeric suffix, and the unique id is left alone.
            ontologyDetails.NameSpaces.AddNameSpace("ex", "http://example.org/ex#");
            ontologyDetails.Identifier = new System.Uri("http://example.org/ex#");
            table.Rows[1]["Id"] = "ex:b";
            table.Rows.Add("ex:b");
            validator.ValidateSkosIDs(true);
            Assert.Equal(new[] { "ex:a", "ex:b1", "ex:b" }, table.Rows.Cast<DataRow>().Select(row => (string)row["Id"]));
        }
    }
}
