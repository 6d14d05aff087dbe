/*
 * Unit tests of the ontology layer without the window. They cover namespace prefix conversion,
 * URI-to-node-id registration, rendering class expressions read from an OWL file, building a tree
 * from NodeID and ParentNodeID rows, and the reasoner's error message. The tree helper builds the
 * minimal table that TreeBuilder reads, with names chosen so that sorting by name reverses the row
 * order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MELNORA.DataNodes;
using MELNORA.Owl;
using MELNORA.Owl.AbstractOwl;
using MELNORA.Owl.AristotelianOwl;
using Xunit;

namespace MELNORA.Tests
{
    public class OwlTests
    {
        [Fact]
        public void NamesConvertBetweenShortLongAndEntityForms()
        {
            // A new namespace collection already knows skos and dc, as the assertions below show;
            // only ex is added here.
            NameSpaceCollection nameSpaces = new OntologyDetails().NameSpaces;
            nameSpaces.AddNameSpace("ex", "http://example.org/animals#");
            Assert.Equal("skos:prefLabel", nameSpaces.ConvertToShortNameSpace("http://www.w3.org/2004/02/skos/core#prefLabel"));
            Assert.Equal("ex:cat", nameSpaces.ConvertToShortNameSpace(new Uri("http://example.org/animals#cat")));
            // A URI with no known prefix, and a prefix with no known namespace, are returned
            // unchanged.
            Assert.Equal("http://other.org/x", nameSpaces.ConvertToShortNameSpace("http://other.org/x"));
            Assert.Equal("http://www.w3.org/2004/02/skos/core#prefLabel", nameSpaces.ConvertToLongNameSpace("skos:prefLabel"));
            Assert.Equal("no:such", nameSpaces.ConvertToLongNameSpace("no:such"));
            // The entity form "&ex;c1" is used for resources in written RDF; a full URI is left as
            // it is.
            Assert.Equal("&ex;c1", nameSpaces.ConvertShortNameToDocType("ex:c1"));
            Assert.Equal("http://example.org/animals#cat", nameSpaces.ConvertShortNameToDocType("http://example.org/animals#cat"));
            Assert.True(nameSpaces.NameSpaceExistsForShortName("dc"));
            Assert.False(nameSpaces.NameSpaceExistsForShortName("no"));
        }

        [Fact]
        public void EachUriKeepsTheFirstNodeIdItIsGiven()
        {
            OntologyDetails ontologyDetails = new OntologyDetails();
            // The first id given for a URI is kept. A repeat returns false and does not replace
            // it.
            Assert.True(ontologyDetails.AddUriNodeIdPair("http://example.org/animals#cat", 1));
            Assert.False(ontologyDetails.AddUriNodeIdPair("http://example.org/animals#cat", 2));
            Assert.Equal(1, ontologyDetails.GetNodeIdForUri("http://example.org/animals#cat"));
            // An unregistered URI, such as owl:Thing, gives 0, and so does a URI after the pairs
            // are cleared.
            Assert.Equal(0, ontologyDetails.GetNodeIdForUri("http://www.w3.org/2002/07/owl#Thing"));
            ontologyDetails.ClearUriNodeIdPairs();
            Assert.Equal(0, ontologyDetails.GetNodeIdForUri("http://example.org/animals#cat"));
            Assert.Equal("http://www.w3.org/2002/07/owl#", ontologyDetails.DocTypes["owl"]);
        }

        [Fact]
        public void ClassExpressionsRenderAsUnionIntersectionAndComplement()
        {
            string fileName = TestForm.DataFile("expressions.owl");
            AristotelianOwlReader reader = new AristotelianOwlReader();
            OwlDotNetApi.IOwlGraph graph = new OwlDotNetApi.OwlXmlParser().ParseOwl(fileName);
            // The reader's details come from the same file and graph before any expression is
            // rendered.
            reader.OntologyDetails = reader.GetOntologyDetails(fileName, graph);
            // Union renders as "|", intersection as "&" and complement as "~", and a nested
            // expression is put in parentheses.
            Assert.Equal("ex:A|ex:B", reader.DetermineExpression(graph.Nodes["http://example.org/ex#AOrB"]));
            Assert.Equal("ex:A&ex:B", reader.DetermineExpression(graph.Nodes["http://example.org/ex#AAndB"]));
            Assert.Equal("~ex:C", reader.DetermineExpression(graph.Nodes["http://example.org/ex#NotC"]));
            Assert.Equal("ex:A|(ex:B&ex:C)", reader.DetermineExpression(graph.Nodes["http://example.org/ex#AOrBAndC"]));
            Assert.Equal("ex:A&(ex:B|ex:C)", reader.DetermineExpression(graph.Nodes["http://example.org/ex#AAndBOrC"]));
            Assert.Equal(new Uri("http://example.org/ex"), reader.OntologyDetails.OntologyUri);
        }

        /// <summary>
        /// The arguments come in NodeID, ParentNodeID pairs. NodeID is a string column and
        /// ParentNodeID a double column. Names run n10, n8, n6 and so on by row, so sorting by name
        /// puts later rows first.
        /// </summary>
        private static DataTable tree(params object[] nodeAndParentIds)
        {
            DataTable table = new DataTable();
            table.Columns.Add("NodeID");
            table.Columns.Add("ParentNodeID", typeof(double));
            table.Columns.Add("Name");
            for (int i = 0; i < nodeAndParentIds.Length; i += 2)
            {
                table.Rows.Add(nodeAndParentIds[i], nodeAndParentIds[i + 1], "n" + (10 - i));
            }
            return table;
        }

        [Fact]
        public void TheTreeLinksEveryParentOfANode()
        {
            // NodeID "4" appears twice, with parents 2 and 3, which gives one node with two
            // parents and four nodes in all.
            Dictionary<int, DataNode> nodes = new TreeBuilder(tree("1", 0, "2", 1, "3", 1, "4", 2, "4", 3), "Name").Tree.DataNodes;
            Assert.Equal(4, nodes.Count);
            Assert.Equal(new[] { 2, 3 }, nodes[4].ParentNodeIds);
            // Node 2 is named n8 and node 3 is named n6, so ordering the children by Name lists
            // node 3 first.
            Assert.Equal(new[] { nodes[3], nodes[2] }, nodes[1].ChildNodes);
            Assert.Equal(new[] { nodes[4] }, nodes[3].ChildNodes);
            // Node 4 sits at level 2 under either parent, and its siblings' parents are at levels
            // 0 and 1.
            Assert.Equal(new[] { 0, 1, 1, 2 }, new[] { nodes[1].MaxLevel, nodes[2].MaxLevel, nodes[3].MaxLevel, nodes[4].MaxLevel });
        }

        [Fact]
        public void ACycleRaisesCycleException()
        {
            // Node 2's parent is 3 and node 3's parent is 2, so no root is reached and TreeBuilder
            // throws even with no name column.
            Assert.Contains("cycle", Assert.Throws<CycleException>(() => new TreeBuilder(tree("1", 0, "2", 3, "3", 2), null)).Message);
        }

        [Fact]
        public void AFailingReasonerGivesItsMessage()
        {
            // The reasoner is given a file URI that does not exist, and the thrown message must
            // name that file.
            Exception failure = Assert.Throws<Exception>(() => new ReasonerManager().GetInferredChildToParents(new List<string> { new Uri(TestForm.TempFile("missing.owl")).AbsoluteUri }));
            Assert.Contains("missing.owl", failure.Message);
        }
    }
}
