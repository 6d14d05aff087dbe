using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using OwlDotNetApi;
using MELNORA.DataNodes;
using MELNORA.Owl;

namespace MELNORA.Owl.Skos
{
    /// <summary>
    /// Builds a DataTable from a SKOS file: one row per concept per parent, so a concept with two
    /// broader links appears twice.
    /// </summary>
    public class SkosReader : OwlReader
    {
        public SkosDetails SkosDetails;

        public SkosReader()
        {
            SkosDetails = new SkosDetails();
        }

        /// <summary>
        /// True only when the node carries an rdf:type of skos:Concept; other individuals are
        /// skipped by both table passes.
        /// </summary>
        public bool IsSkosConcept(OwlNode node)
        {
            return IsRdfType(node, "skos:Concept");
        }

        /// <summary>
        /// Column pass: the column set is the union of the edge names across all concepts, so a
        /// property used by a single concept still gets a column.
        /// </summary>
        public DataTable GetDataTableStructure(IOwlGraph graph)
        {
            DataTable dataTable = new DataTable();
            List<string> columnNames = new List<string>();

            // When we re-parse the data, we'll want to keep all ID's the same, so lets clear out the last ids
            OntologyDetails.ClearUriNodeIdPairs();

            // This is the basic starting node that all other nodes for this instance of the file will use.
            int nodeId = 1;

            // This is a list of terms that are used by the program and therefore are not to be imported into the database.
            excludeColumnNames = new List<string>();
            // These edges become tree structure or are implied by the written output, not grid
            // columns; PopulateDataTable relies on this same list.
            excludeColumnNames.Add("skos:topConceptOf");
            excludeColumnNames.Add("skos:hasTopConcept");
            excludeColumnNames.Add("skos:narrower");
            excludeColumnNames.Add("skos:broader");
            excludeColumnNames.Add("rdf:type");

            // The graph is keyed by URI string; iteration order here decides which concept gets
            // which NodeID.
            System.Collections.IDictionaryEnumerator enumerator = (System.Collections.IDictionaryEnumerator)graph.Nodes.GetEnumerator();
            // Enumerate through each item in this dependentGraph.
            while (enumerator.MoveNext())
            {
                OwlNode node = (OwlNode)graph.Nodes[enumerator.Key.ToString()];
                OwlIndividual individual = node as OwlIndividual;
                // Only individuals that are skos:Concepts are used.
                if (individual != null && IsSkosConcept(node))
                {
                    // Pair the node's ID with its node id.  Built-in logic determines if this is a new pairing, 
                    // or if this UID already has been paired.  Returns True if this was a new pairing.
                    if (OntologyDetails.AddUriNodeIdPair(node.ID, nodeId))
                        nodeId++;

                    // Lets parse this node for all of the child nodes, where each child
                    // node is a column in our skos table.
                    IOwlEdgeCollection edges = node.ChildEdges;

                    // Go over each child edge.
                    if (edges != null)
                    {
                        // Reset per concept, so a concept holding two edges with the same name and
                        // language gets numbered extra columns, e.g. two untagged skos:altLabel
                        // become skos:altLabel and skos:altLabel1.
                        List<string> duplicateColumnNameCheck = new List<string>();
                        foreach (OwlEdge edge in edges)
                        {
                            // We don't store the uble qualified name, but rather use a shorter version if possible.
                            string shortName = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);

                            // We only add titles that are not in our internally excluded list.
                            if (!excludeColumnNames.Contains(shortName))
                            {
                                string language = edge.LangID;
                                string columnName = shortName;

                                if (language == null || language == "")
                                {
                                    columnName = shortName;
                                    // An untagged prefLabel is filed under the English column so
                                    // it shares the column that is placed first in the table.
                                    if (shortName == "skos:prefLabel") columnName = shortName + "@en";
                                }
                                else
                                    columnName = shortName + "@" + language;

                                // The map keeps the unnumbered name, so skos:altLabel1 still
                                // writes back as skos:altLabel.
                                string rawColumnName = columnName;
                                if (duplicateColumnNameCheck.Contains(columnName))
                                    columnName = getRepeatedColumnName(duplicateColumnNameCheck, shortName, language);
                                duplicateColumnNameCheck.Add(columnName);

                                // We only want to add columns that have nto been added yet.
                                if (!columnNames.Contains(columnName))
                                {
                                    columnNames.Add(columnName);
                                    // Only the first occurrence is mapped; Add would throw on a
                                    // repeated key, and the columnNames check keeps that from
                                    // happening.
                                    SkosDetails.ColumnToSkosFieldMap.Add(columnName, rawColumnName);
                                }
                            }
                        }
                    }
                }
            }

            // Let's toss some basic stuff into our data table.
            dataTable.Columns.Add("NodeID", System.Type.GetType("System.Int32"));
            // ParentNodeID 0 marks a top concept; a concept with neither broader nor topConceptOf
            // never sets it.
            dataTable.Columns.Add("ParentNodeID", System.Type.GetType("System.Int32"));
            if (columnNames.Contains("skos:prefLabel@en"))
            {
                // Pulled out so it lands at index 2, the column ReadFile sorts on.
                dataTable.Columns.Add("skos:prefLabel@en");
                columnNames.Remove("skos:prefLabel@en");
            }
            dataTable.Columns.Add("SkosNodeID");
            // This mapping is what the writer uses to find the concept-ID column by its skos:ID
            // field.
            SkosDetails.ColumnToSkosFieldMap.Add("SkosNodeID", "skos:ID");

            // Sort the columns so they appear in the table so all of the Skos items are in front...
            // Sort them so all the 'dc' fields come first
            // Then sort them so all the 'skos' attributes come first.
            columnNames.Sort();
            // After the alphabetic sort, skos: columns are moved to the front in their sorted
            // order; the rest stay sorted behind them.
            List<string> skosNameSpaceFields = new List<string>();
            foreach (string shortName in columnNames)
            {
                if (shortName.StartsWith("skos:"))
                {
                    skosNameSpaceFields.Add(shortName);
                }
            }
            int i = 0;
            foreach (string skosNameSpaceField in skosNameSpaceFields)
            {
                columnNames.Remove(skosNameSpaceField);
                // Removing and reinserting at i keeps the skos: block in alphabetic order, e.g.
                // [dc:a, skos:b, skos:c] becomes [skos:b, skos:c, dc:a].
                columnNames.Insert(i, skosNameSpaceField);
                i++;
            }

            // Now lets add the columns we found to the data table
            foreach (string columnName in columnNames)
            {
                dataTable.Columns.Add(columnName);
            }

            return dataTable;
        }

        /// <summary>
        /// Finds the lowest free suffix starting at 1; with a language the number goes before the
        /// tag, e.g. skos:altLabel2@fr.
        /// </summary>
        private string getRepeatedColumnName(List<string> columnNames, string shortName, string language)
        {
            int intColNameIdx = 1;
            if (language == null || language == "")
            {
                while (columnNames.Contains(shortName + intColNameIdx))
                {
                    intColNameIdx++;
                }
                return shortName + intColNameIdx;
            }
            while (columnNames.Contains(shortName + intColNameIdx + "@" + language))
            {
                intColNameIdx++;
            }
            return shortName + intColNameIdx + "@" + language;

        }


        /// <summary>
        /// Row pass: must run after GetDataTableStructure, which assigns node IDs and fills
        /// excludeColumnNames.
        /// </summary>
        public void PopulateDataTable(DataTable dataTable, IOwlGraph graph)
        {
            // Lets parse this node for all of the child nodes, where each child
            // node is a column in our dataset.
            System.Collections.IDictionaryEnumerator enumerator = (System.Collections.IDictionaryEnumerator)graph.Nodes.GetEnumerator();
            // Enumerate through each item in this dependentGraph.
            while (enumerator.MoveNext())
            {
                OwlNode node = (OwlNode)graph.Nodes[enumerator.Key.ToString()];
                OwlIndividual individual = node as OwlIndividual;
                // Only individuals that are skos:Concepts are used.
                if (individual != null && IsSkosConcept(node))
                {
                    // The URI-to-ID pairs built in the structure pass keep IDs stable, so broader
                    // links resolve to the same numbers.
                    DataNode dataNode = new DataNode(OntologyDetails.GetNodeIdForUri(node.ID));

                    // Create a new data row
                    DataRow dataRow = dataTable.NewRow();
                    dataRow["NodeID"] = dataNode.NodeId;
                    // Be sure to store the SKOS ID in the database
                    dataRow["SkosNodeID"] = OntologyDetails.NameSpaces.ConvertToShortNameSpace(node.ID);

                    // First lets get all of the column data
                    IOwlEdgeCollection edges = node.ChildEdges;
                    // Go over each child edge.
                    if (edges != null)
                    {
                        List<string> duplicateColumnNameCheck = new List<string>();

                        foreach (OwlEdge edge in edges)
                        {
                            // We don't store the uble qualified name, but rather use a shorter version if possible.
                            string shortName = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);

                            // The skos:topConceptOf edge signifies that this concept is the top concept.  Therefore
                            // we assign its parentNodeId to be 0, since it has no parentNode.
                            if (shortName == "skos:topConceptOf")
                            {
                                dataRow["ParentNodeID"] = 0;
                                // Add the id to the Parent Node Id list - note that this list is usually
                                // only used in the hierarchy mode.
                                dataNode.ParentNodeIds.Add(0);
                            }
                            // The skos:broader edge denotes that the concept linked to this node
                            // is the parent concept. 
                            else if (shortName == "skos:broader")
                            {
                                // The broader target may be visited later in the enumeration; its
                                // ID already exists from the structure pass.
                                dataRow["ParentNodeID"] = OntologyDetails.GetNodeIdForUri(edge.ChildNode.ID);
                                // Add the id to the Parent Node Id list - note that this list is usually
                                // only used in the hierarchy mode.
                                dataNode.ParentNodeIds.Add(OntologyDetails.GetNodeIdForUri(edge.ChildNode.ID));
                            }
                            // We only add titles that are not in our internally excluded list.
                            else if (!excludeColumnNames.Contains(shortName))
                            {
                                string language = edge.LangID;
                                string columnName = shortName;
                                string data = edge.ChildNode.ID;

                                // Set the column name to be incl. language and remove language from data
                                if (language == null || language == "")
                                {
                                    columnName = shortName;
                                    if (shortName == "skos:prefLabel") columnName = shortName + "@en";
                                }
                                else
                                {
                                    columnName = shortName + "@" + language;
                                    // The literal ID carries its language suffix, e.g. "Cat@en";
                                    // the tag is stripped since the column name now holds it.
                                    data = Utils.RemoveLanguageTag(data, language);
                                }

                                // Drops a datatype suffix, keeping only the lexical value before
                                // "^^".
                                if (data.Contains("^^"))
                                    data = data.Substring(0, data.IndexOf("^^"));

                                // Rename duplicate columns
                                if (duplicateColumnNameCheck.Contains(columnName))
                                    columnName = getRepeatedColumnName(duplicateColumnNameCheck, shortName, language);
                                duplicateColumnNameCheck.Add(columnName);

                                // Resource values are shortened to prefix form to match how IDs
                                // are shown in the grid.
                                data = OntologyDetails.NameSpaces.ConvertToShortNameSpace(data);
                                dataRow[columnName] = data;
                            }
                        }
                    }

                    // Also add the nodeId that was stored in the the prior step, so that we can
                    // link back to the matching node for parents (if we are using Hierarchy mode)
                    foreach (int parentNodeId in dataNode.ParentNodeIds)
                    {
                        // The template row is never added itself; only clones are, one per parent,
                        // so a concept with no parent link is left out of the table.
                        DataRow dataRowClone = dataTable.NewRow();
                        dataRowClone.ItemArray = dataRow.ItemArray;
                        dataRowClone["ParentNodeID"] = parentNodeId;
                        dataTable.Rows.Add(dataRowClone);
                    }
                }
            }
        }

        /// <summary>
        /// Reads scheme-level data from the node typed skos:ConceptScheme; throws when no top
        /// concept is declared.
        /// </summary>
        public SkosDetails GetSkosDetails(IOwlGraph dependentGraph)
        {
            SkosDetails skosDetails = new SkosDetails();

            // Get the Concept Scheme node.
            IOwlNode conceptSchemeNode = FollowFirstParentEdge(dependentGraph.Nodes[OntologyDetails.NameSpaces.GetNameSpaceUri("skos").AbsoluteUri + "ConceptScheme"], "rdf:type");

            // Parse the history notes that apply to this entire skos file
            foreach (IOwlNode historyNote in FollowEdge(conceptSchemeNode, "skos:historyNote"))
            {
                OwlElement owlHistoryNote = new OwlElement();
                // Language is usually the string tagged at the end, se "@en" or "@es"
                owlHistoryNote.Language =historyNote.LangID;
                // Remove our language tag from the end of the note text.
                owlHistoryNote.Text = Utils.RemoveLanguageTag(historyNote.ID, historyNote.LangID);

                // Add this label to our OwlLabels
                skosDetails.SkosHistoryNotes.Add(owlHistoryNote);
            }

            // Preferred label
            skosDetails.PreferredLabel = GetOwlElement(conceptSchemeNode, "skos:prefLabel");
            // Alternate label
            skosDetails.AlternateLabel = GetOwlElement(conceptSchemeNode, "skos:altLabel");
            // Definition
            skosDetails.Definition = GetOwlElement(conceptSchemeNode, "skos:definition");

            // Get the Top Concept
            string conceptUri = GetOwlLiteral(conceptSchemeNode, "skos:hasTopConcept");
            if (conceptUri == null)
            {
                throw new Exception("ERROR: Top concept is not defined.  Ensure 'skos:hasTopConcept' and 'skos:topConceptOf' are both defined.");
            }
            // Throws UriFormatException if the hasTopConcept value is not an absolute URI.
            skosDetails.TopConcept = new Uri(conceptUri);

            return skosDetails;
        }


        /// <summary>
        /// Order matters: ontology details set up namespaces and the ID map cleared by the
        /// structure pass, before either table pass runs.
        /// </summary>
        public DataTable ReadFile(string filename)
        {
            IOwlParser parser = new OwlDotNetApi.OwlXmlParser();
            IOwlGraph graph = null;
            try
            {
               graph = parser.ParseOwl(filename);
            }
            catch (NullReferenceException exc)
            {
                throw new Exception("Unable to parse '" + filename + "'.  Please ensure it is a valid SKOS file.", exc);
            }
            catch (Exception exc)
            {
                throw new Exception("Unable to parse '" + filename + "'.  Please ensure it is a valid SKOS file. ERROR:" + exc.Message, exc);
            }
            OntologyDetails = GetOntologyDetails(filename, graph);
            SkosDetails = GetSkosDetails(graph);
            DataTable dataTable = GetDataTableStructure(graph);
            PopulateDataTable(dataTable, graph);

            // Now lets sort the datatable so that we will know that the structure will be a correct hierarchy
            dataTable.DefaultView.Sort = dataTable.Columns[2].ColumnName + " ASC";
            // ToTable materialises the sorted view as a new table; the sort is not kept on the
            // original.
            dataTable = dataTable.DefaultView.ToTable();

            OntologyDetails.DataTable = dataTable;

            return dataTable;
        }
    }
}
