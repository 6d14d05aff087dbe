/*
 * Reads an OWL file into a flat DataTable in which each row pairs a class node with one of its
 * parent node ids. ReadFile parses the file and logs object-property details. Then, once per file,
 * it calls GetDataTableStructure to assign integer node ids and collect column names, and
 * PopulateDataTable to add the rows. The sorted table is stored in AllOntologyDetails. The
 * structure pass must run first: it resets the URI-to-id pairs and excludeColumnNames that the
 * Process methods read, and it creates every column those methods write to.
 * GetAristotelianProperties and DetermineExpression turn owl:equivalentClass restrictions into
 * property columns whose values are short text expressions built with |, & and ~.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using MELNORA.DataNodes;

namespace MELNORA.Owl.AristotelianOwl
{

    class AristotelianOwlReader : OwlReader
    {

        #region "Owl Reader Implementation"
        /// <summary>
        /// Renders an anonymous class node as text. Members of owl:unionOf are joined with |,
        /// members of owl:intersectionOf with &amp;, and each owl:complementOf member is prefixed
        /// with ~, with members joined by &amp;~. A member with more than one child edge is treated
        /// as another anonymous expression, rendered recursively and wrapped in parentheses. Any
        /// other member is written as its short-namespace ID.
        /// </summary>
        public string DetermineExpression(OwlDotNetApi.IOwlNode node)
        {
            string returnString = "";

            // owl:unionOf
            OwlDotNetApi.IOwlNode unionOfNode = FollowFirstEdge(node, "owl:unionOf");
            if (unionOfNode != null)
            {
                if (unionOfNode is OwlDotNetApi.OwlCollection)
                {
                    // Example: a union of a:X, a:Y and an anonymous node whose intersection is a:P
                    // and a:Q builds a:X, then a:X|a:Y, then a:X|a:Y|(a:P&a:Q).
                    foreach (OwlDotNetApi.IOwlNode memberNode in (OwlDotNetApi.OwlCollection)unionOfNode)
                    {
                        if (memberNode.ChildEdges.Count > 1)
                        {
                            returnString = (returnString == "" ? "" : returnString + "|") + "(" + DetermineExpression(memberNode) + ")";
                        }

                        else if (returnString == "")
                        {
                            returnString = OntologyDetails.NameSpaces.ConvertToShortNameSpace(memberNode.ID);
                        }
                        else
                        {
                            returnString = returnString + "|" + OntologyDetails.NameSpaces.ConvertToShortNameSpace(memberNode.ID);
                        }
                    }
                }
                else
                {
                    // A single non-collection target replaces whatever text exists at this point
                    // instead of being appended to it.
                    returnString = OntologyDetails.NameSpaces.ConvertToShortNameSpace(unionOfNode.ID);
                }
            }

            // owl:intersectionOf
            OwlDotNetApi.IOwlNode intersectionOfNode = FollowFirstEdge(node, "owl:intersectionOf");
            if (intersectionOfNode != null)
            {
                if (intersectionOfNode is OwlDotNetApi.OwlCollection)
                {
                    foreach (OwlDotNetApi.IOwlNode memberNode in (OwlDotNetApi.OwlCollection)intersectionOfNode)
                    {
                        if (memberNode.ChildEdges.Count > 1)
                        {
                            // If a union was rendered above, intersection members are appended to
                            // that text with &, so both edges end up in one flat string with no
                            // grouping.
                            returnString = (returnString == "" ? "" : returnString + "&") + "(" + DetermineExpression(memberNode) + ")";
                        }
                        else if (returnString == "")
                        {
                            returnString = OntologyDetails.NameSpaces.ConvertToShortNameSpace(memberNode.ID);
                        }
                        else
                        {
                            returnString = returnString + "&" + OntologyDetails.NameSpaces.ConvertToShortNameSpace(memberNode.ID);
                        }
                    }
                }
                else
                {
                    returnString = OntologyDetails.NameSpaces.ConvertToShortNameSpace(intersectionOfNode.ID);
                }
            }

            // owl:complementOf
            OwlDotNetApi.IOwlNode complementOfNode = FollowFirstEdge(node, "owl:complementOf");
            if (complementOfNode != null)
            {
                if (complementOfNode is OwlDotNetApi.OwlEdgeList)
                {
                    OwlDotNetApi.OwlEdgeList edgeList = (OwlDotNetApi.OwlEdgeList)complementOfNode;
                    foreach (OwlDotNetApi.IOwlNode memberNode in edgeList)
                    {
                        if (memberNode.ChildEdges.Count > 1)
                        {
                            // Members a:X then a:Y give ~a:X&~a:Y, and a nested member gives ~( …
                            // ) around its recursive rendering.
                            returnString = (returnString == "" ? "~(" : returnString + "&~(") + DetermineExpression(memberNode) + ")";
                        }
                        else if (returnString == "")
                        {
                            returnString = "~" + OntologyDetails.NameSpaces.ConvertToShortNameSpace(memberNode.ID);
                        }
                        else
                        {
                            returnString = returnString + "&~" + OntologyDetails.NameSpaces.ConvertToShortNameSpace(memberNode.ID);
                        }
                    }
                }
                else
                {
                    returnString = "~" + OntologyDetails.NameSpaces.ConvertToShortNameSpace(complementOfNode.ID);
                }
            }

            // An empty result means none of the three edges was found, or only collections with no
            // members were; callers get an exception rather than an empty string.
            if (returnString == "")
            {
                throw new Exception("Unable to parse OWL expression");
            }

            return returnString;
        }

        /// <summary>
        /// Parses the file, records its ontology details and returns that ontology's URI. The table
        /// for a file is built only while its stored DataTable is null, so reading the same file
        /// again reuses the earlier table.
        /// </summary>
        public Uri ReadFile(string filename)
        {
            Console.WriteLine("Owl.ReadFile");

            OwlDotNetApi.IOwlParser owlParser = new OwlDotNetApi.OwlXmlParser();

            Console.WriteLine("Parsing:" + filename + "...");

            OwlDotNetApi.IOwlGraph graph = null;

            // Only a NullReferenceException from parsing or from GetOntologyDetails is wrapped
            // with the file name; any other exception propagates unchanged.
            try
            {
                 graph = owlParser.ParseOwl(filename);
                 OntologyDetails = GetOntologyDetails(filename, graph);
            }

            catch (NullReferenceException ex)
            {
                throw new Exception("Unable to parse '" + filename + "'.  Please ensure it is a valid Aristotelian OWL file.", ex);
            }

            Console.WriteLine("Parsed.");
            // The owl and rdf prefixes are resolved to full namespace URIs because graph.Edges is
            // looked up by full URI, e.g. the rdf namespace followed by "type".
            string owlNameSpaceUri = OntologyDetails.NameSpaces.GetNameSpaceUri("owl").AbsoluteUri;
            string rdfNameSpaceUri = OntologyDetails.NameSpaces.GetNameSpaceUri("rdf").AbsoluteUri;

            // Diagnostic pass only: each subject typed owl:ObjectProperty has its range, label and
            // functional flag written to the console. Nothing here changes the table.
            if (graph.Edges.Contains(rdfNameSpaceUri + "type"))
            {
                foreach (OwlDotNetApi.IOwlEdge edge in graph.Edges[rdfNameSpaceUri + "type"])
                {
                    if (edge.ChildNode.ID == owlNameSpaceUri + "ObjectProperty")
                    {
                        OwlDotNetApi.IOwlNode domainNode = FollowFirstEdge(edge.ParentNode, "rdfs:domain");
                        OwlDotNetApi.IOwlNode rangeNode = FollowFirstEdge(edge.ParentNode, "rdfs:range");
                        OwlDotNetApi.IOwlNode labelNode = FollowFirstEdge(edge.ParentNode, "rdfs:label");
                        if (rangeNode == null)
                            Console.WriteLine("\n*** RANGE NOT DEFINED ****\n");
                        else
                            Console.WriteLine("range:" + rangeNode.ID);
                        if (labelNode != null)
                            Console.WriteLine("label:" + labelNode.ID);
                        Console.WriteLine("func:" + IsRdfType(edge.ParentNode, "owl:FunctionalProperty"));
                    }
                }
            }

            if (AllOntologyDetails[filename].DataTable == null)
            {
                Console.WriteLine("Structure for:" + filename);
                DataTable dataTable = GetDataTableStructure(graph);
                PopulateDataTable(dataTable, graph);
                // Re-sort by UID just as a matter of preference.
                dataTable.DefaultView.Sort = dataTable.Columns[2].ColumnName + " ASC";
                // Column 2 is rdfs:label@en when any node produced that column, otherwise NodeURI.
                // All columns hold strings, so the sort is textual. ToTable copies the rows in
                // view order into a new table, and that new table is the one stored.
                dataTable = dataTable.DefaultView.ToTable();
                AllOntologyDetails[filename].DataTable = dataTable;
            }

            return AllOntologyDetails[filename].OntologyUri;
        }

        /// <summary>
        /// Collects restrictions from the node's owl:equivalentClass intersection. An individual
        /// member supplies BaseClassUri. Each owl:Restriction that has owl:onProperty adds one
        /// property, keyed by the property's short name. owl:someValuesFrom takes precedence;
        /// owl:allValuesFrom is read only when it is absent, and a restriction with neither adds
        /// nothing. A node without owl:equivalentClass returns an empty list with BaseClassUri left
        /// unset.
        /// </summary>
        public AristotelianPropertyList GetAristotelianProperties(OwlDotNetApi.OwlNode node)
        {
            AristotelianPropertyList retValue = new AristotelianPropertyList();
            OwlDotNetApi.IOwlNode equivalentClassNode = FollowFirstEdge(node, "owl:equivalentClass");
            if (equivalentClassNode != null)
            {
                // The cast assumes the equivalent class is defined by an owl:intersectionOf list; one
                // with none, such as a union, gives no properties.
                OwlDotNetApi.OwlCollection intersectionOf = (OwlDotNetApi.OwlCollection)FollowFirstEdge(equivalentClassNode, "owl:intersectionOf");
                if (intersectionOf == null)
                    return retValue;
                foreach (OwlDotNetApi.IOwlNode intersection in intersectionOf)
                {
                    // The OwlIndividual case is how a named class inside the intersection is
                    // recognised here. If several appear, the last one sets BaseClassUri.
                    if (intersection is OwlDotNetApi.OwlIndividual)
                    {
                        retValue.BaseClassUri = OntologyDetails.NameSpaces.ConvertToShortNameSpace(intersection.ID);
                    }
                    else if (intersection is OwlDotNetApi.OwlRestriction)
                    {
                        // owl:onProperty && (owl:someValuesFrom || owl:allValuesFrom)
                        OwlDotNetApi.IOwlNode onPropertyNode = FollowFirstEdge(intersection, "owl:onProperty");
                        OwlDotNetApi.IOwlNode someValuesFromNode = FollowFirstEdge(intersection, "owl:someValuesFrom");

                        if (onPropertyNode != null)
                        {
                            if (someValuesFromNode != null)
                            {
                                // A value node with more than one child edge is an anonymous class
                                // expression and goes through DetermineExpression; otherwise its
                                // short ID is used as the value.
                                if (someValuesFromNode.ChildEdges.Count > 1)
                                {
                                    retValue.AddProperty(OntologyDetails.NameSpaces.ConvertToShortNameSpace(onPropertyNode.ID), DetermineExpression(someValuesFromNode));
                                }
                                else
                                {
                                    retValue.AddProperty(OntologyDetails.NameSpaces.ConvertToShortNameSpace(onPropertyNode.ID), OntologyDetails.NameSpaces.ConvertToShortNameSpace(someValuesFromNode.ID));
                                }
                            }
                            else
                            {
                                OwlDotNetApi.IOwlNode allValuesFromNode = FollowFirstEdge(intersection, "owl:allValuesFrom");
                                if (allValuesFromNode != null)
                                {
                                    if (allValuesFromNode.ChildEdges.Count > 1)
                                    {
                                        retValue.AddProperty(OntologyDetails.NameSpaces.ConvertToShortNameSpace(onPropertyNode.ID), DetermineExpression(allValuesFromNode));
                                    }
                                    else
                                    {
                                        retValue.AddProperty(OntologyDetails.NameSpaces.ConvertToShortNameSpace(onPropertyNode.ID), OntologyDetails.NameSpaces.ConvertToShortNameSpace(allValuesFromNode.ID));
                                    }
                                }
                            }
                        }
                    }
                }
                // Logged after the loop, so it appears once for each equivalent class that has an
                // intersection list.
                Console.WriteLine("inter=" + intersectionOf.ID);
            }

            return retValue;
        }

        /// <summary>
        /// Builds the empty table shape. As a side effect, it clears and reassigns the
        /// URI-to-node-id pairs and replaces excludeColumnNames for the whole graph. Ids start at 1
        /// and follow the graph's node enumeration order; 0 is used by the Process methods as the
        /// root. Entity classes, enumerated classes and object properties all receive ids, but only
        /// the two class kinds contribute columns.
        /// </summary>
        public DataTable GetDataTableStructure(OwlDotNetApi.IOwlGraph graph)
        {
            DataTable returnTable = new DataTable();
            
            List<String> columnNames = new List<string>();

            OntologyDetails.ClearUriNodeIdPairs();
            
            int nodeId = 1;

            excludeColumnNames = new List<string>();
                excludeColumnNames.Add("rdfs:subClassOf");
                excludeColumnNames.Add("owl:unionOf");

            IDictionaryEnumerator enumerator;
            enumerator = (IDictionaryEnumerator)graph.Nodes.GetEnumerator();

            while (enumerator.MoveNext())
            {
                OwlDotNetApi.OwlNode graphNode = (OwlDotNetApi.OwlNode)graph.Nodes[enumerator.Key.ToString()];
                if (graphNode != null)
                {
                    List<String> types = GetRdfTypes(graphNode);

                    // Entity class is tested before enumerated class here, while PopulateDataTable
                    // tests enumerated class first. A node carrying both types therefore gets
                    // entity columns but is filled as an enumerated class.
                    if (types.Contains("matcherOntology:PrimaryEntityClass"))
                    {
                        // nodeId advances only when the pair call returns true, so a false return
                        // does not use up an id.
                        if (OntologyDetails.AddUriNodeIdPair(graphNode.ID, nodeId))
                            nodeId++;

                        AristotelianPropertyList aristotelianProperties = GetAristotelianProperties(graphNode);

                        // BaseClassUri is added for every entity class, even one whose properties
                        // set none, so ProcessPrimaryEntityClass can always write that column.
                        if (!columnNames.Contains("BaseClassUri"))
                            columnNames.Add("BaseClassUri");

                        foreach (string propertyName in aristotelianProperties.Properties.Keys)
                        {
                            if (!columnNames.Contains(propertyName))
                                columnNames.Add(propertyName);
                        }

                        OwlDotNetApi.IOwlEdgeCollection childEdges = graphNode.ChildEdges;
                        if (childEdges != null)
                        {
                            foreach (OwlDotNetApi.OwlEdge edge in childEdges)
                            {
                                string edgeUri = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);
                                if (!excludeColumnNames.Contains(edgeUri))
                                {
                                    // Column names follow the same rule the Process methods use. A
                                    // language-tagged edge becomes name@lang, e.g. rdfs:label
                                    // tagged fr becomes rdfs:label@fr, and an untagged rdfs:label
                                    // is filed under rdfs:label@en.
                                    string langId = edge.LangID;
                                    if (langId != null && langId != "")
                                    {
                                        edgeUri = edgeUri + "@" + langId;
                                    }
                                    else if (edgeUri.StartsWith("rdfs:label"))
                                    {
                                        edgeUri = edgeUri + "@en";
                                    }
                                    // Names are kept in first-seen order without duplicates, so
                                    // the final column order depends on the order in which nodes
                                    // are enumerated.
                                    if (!columnNames.Contains(edgeUri))
                                        columnNames.Add(edgeUri);
                                }
                            }
                        }
                    }
                    else if (types.Contains("matcherOntology:PrimaryEnumeratedClass"))
                    {
                        if (OntologyDetails.AddUriNodeIdPair(graphNode.ID, nodeId))
                            nodeId++;

                        OwlDotNetApi.IOwlEdgeCollection childEdges = graphNode.ChildEdges;
                        if (childEdges != null)
                        {
                            foreach (OwlDotNetApi.OwlEdge edge in childEdges)
                            {
                                string edgeUri = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);
                                if (!excludeColumnNames.Contains(edgeUri))
                                {
                                    string langId = edge.LangID;
                                    if (langId != null && langId != "")
                                    {
                                        edgeUri = edgeUri + "@" + langId;
                                    }
                                    else if (edgeUri.StartsWith("rdfs:label"))
                                    {
                                        edgeUri = edgeUri + "@en";
                                    }
                                    if (!columnNames.Contains(edgeUri))
                                        columnNames.Add(edgeUri);
                                }
                            }
                        }
                    }
                    else if (types.Contains("owl:ObjectProperty"))
                    {
                        // Object properties get an id but add no columns, and in PopulateDataTable
                        // they add no rows.
                        if (OntologyDetails.AddUriNodeIdPair(graphNode.ID, nodeId))
                            nodeId++;
                    }
                }
            }


            // Fixed leading columns are NodeID, ParentNodeID, then rdfs:label@en when present,
            // then NodeURI. The label is removed from the list so it is not added a second time.
            // Columns.Add(string) creates string columns, so ids are stored as text.
            returnTable.Columns.Add("NodeID");
            returnTable.Columns.Add("ParentNodeID");
            if (columnNames.Contains("rdfs:label@en"))
            {
                returnTable.Columns.Add("rdfs:label@en");
                columnNames.Remove("rdfs:label@en");
            }
            returnTable.Columns.Add("NodeURI");

            foreach (string columnName in columnNames)
            {
                returnTable.Columns.Add(columnName);
            }

            return returnTable;
        }

        /// <summary>
        /// Same table shape as GetDataTableStructure, but it considers only enumerated classes,
        /// tested with IsRdfType. Entity classes and object properties get neither ids nor columns,
        /// and no BaseClassUri column is created.
        /// </summary>
        public DataTable GetDataTableStructureFromPropertyFile(OwlDotNetApi.IOwlGraph graph)
        {
            DataTable returnTable = new DataTable();

            List<String> columnNames = new List<string>();

            int nodeId = 1;
            OntologyDetails.ClearUriNodeIdPairs();

            excludeColumnNames = new List<string>();
            excludeColumnNames.Add("rdfs:subClassOf");
            excludeColumnNames.Add("owl:unionOf");

            IDictionaryEnumerator enumerator;
            enumerator = (IDictionaryEnumerator)graph.Nodes.GetEnumerator();

            while (enumerator.MoveNext())
            {
                OwlDotNetApi.OwlNode graphNode = (OwlDotNetApi.OwlNode)graph.Nodes[enumerator.Key.ToString()];
                if (graphNode != null)
                {
                    if (IsRdfType(graphNode, "matcherOntology:PrimaryEnumeratedClass"))
                    {
                        if (OntologyDetails.AddUriNodeIdPair(graphNode.ID, nodeId))
                            nodeId++;
                        OwlDotNetApi.IOwlEdgeCollection childEdges = graphNode.ChildEdges;
                        if (childEdges != null)
                        {
                            foreach (OwlDotNetApi.OwlEdge edge in childEdges)
                            {
                                string edgeUri = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);
                                if (!excludeColumnNames.Contains(edgeUri))
                                {
                                    string langId = edge.LangID;
                                    if (langId != null && langId != "")
                                    {
                                        edgeUri = edgeUri + "@" + langId;
                                    }
                                    else if (edgeUri.StartsWith("rdfs:label"))
                                    {
                                        edgeUri = edgeUri + "@en";
                                    }
                                    if (!columnNames.Contains(edgeUri))
                                        columnNames.Add(edgeUri);
                                }
                            }
                        }
                    }
                }
            }

            returnTable.Columns.Add("NodeID");
            returnTable.Columns.Add("ParentNodeID");
            if (columnNames.Contains("rdfs:label@en"))
            {
                returnTable.Columns.Add("rdfs:label@en");
                columnNames.Remove("rdfs:label@en");
            }
            returnTable.Columns.Add("NodeURI");

            foreach (string columnName in columnNames)
            {
                returnTable.Columns.Add(columnName);
            }

            return returnTable;
        }

        /// <summary>
        /// Only logs the property's short name; no row is added for object properties.
        /// </summary>
        public void ProcessObjectProperty(DataTable dataTable, OwlDotNetApi.OwlNode node)
        {
            Console.WriteLine("ProcessObjectProperty: " + OntologyDetails.NameSpaces.ConvertToShortNameSpace(node.ID));
        }

        /// <summary>
        /// Fills a template row from the node's edges and then adds one copy per parent id, so a
        /// class with two parents yields two rows that differ only in ParentNodeID. When
        /// inferredChildToParents is null, parents come from rdfs:subClassOf edges; otherwise they
        /// come from that map, and unmapped nodes go under root 0. Unlike
        /// ProcessPrimaryEntityClass, a node that ends up with no parent ids adds no row.
        /// </summary>
        public void ProcessPrimaryEnumeratedClass(DataTable dataTable, OwlDotNetApi.OwlNode node)
        {
            // The id must already have been assigned by the structure pass over the same graph.
            DataNode dataNode = new DataNode(OntologyDetails.GetNodeIdForUri(node.ID));
            DataRow dataRow = dataTable.NewRow();
            dataRow["NodeID"] = dataNode.NodeId;
            dataRow["NodeURI"] = OntologyDetails.NameSpaces.ConvertToShortNameSpace(node.ID);

            OwlDotNetApi.IOwlEdgeCollection childEdges = node.ChildEdges;

            if (childEdges != null)
            {
                foreach (OwlDotNetApi.OwlEdge edge in childEdges)
                {
                    string edgeUri = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);
                    if (edgeUri == "rdfs:subClassOf")
                    {
                        if (inferredChildToParents == null)
                        {
                            // owl:Thing maps to root id 0, which is added once even if several
                            // edges point to it. Any other superclass is looked up by its URI.
                            if (edge.ChildNode.ID == "http://www.w3.org/2002/07/owl#Thing")
                            {
                                dataRow["ParentNodeID"] = 0;
                                if (!dataNode.ParentNodeIds.Contains(0))
                                    dataNode.ParentNodeIds.Add(0);
                            }
                            else
                            {
                                dataRow["ParentNodeID"] = OntologyDetails.GetNodeIdForUri(edge.ChildNode.ID);
                                dataNode.ParentNodeIds.Add(OntologyDetails.GetNodeIdForUri(edge.ChildNode.ID));
                            }
                        }
                    }
                    else if (!excludeColumnNames.Contains(edgeUri))
                    {
                        // Every column written below must exist in the table, since DataRow's
                        // string indexer throws for an unknown column name. The name is therefore
                        // built exactly as in the structure pass.
                        string edgeColName = edgeUri;
                        string langId = edge.LangID;
                        string edgeValue = edge.ChildNode.ID;
                        if (langId != null && langId != "")
                        {
                            edgeColName = edgeColName + "@" + langId;
                            // Strips a trailing @lang from the literal. For tag en and value
                            // Colour@en, Substring(0, 9 - 2 - 1) gives Colour.
                            if (edgeValue.EndsWith("@" + langId))
                            {
                                edgeValue = edgeValue.Substring(0, edgeValue.Length - langId.Length - 1);
                            }
                        }
                        else if (edgeColName.StartsWith("rdfs:label"))
                        {
                            edgeColName = edgeColName + "@en";
                        }

                        edgeValue = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edgeValue);
                        // Only the rdf:type owl:Class edge is skipped; other rdf:type values are
                        // still written. Where several edges map to one column, the last one
                        // written wins.
                        if (!(edgeColName == "rdf:type" && edgeValue == "owl:Class"))
                        {
                            // Drops a datatype suffix, so 5^^xsd:int becomes 5.
                            if (edgeValue.Contains("^^"))
                                edgeValue = edgeValue.Substring(0, edgeValue.IndexOf("^^"));
                            dataRow[edgeColName] = edgeValue;
                        }
                    }
                }
            }

            // With an inferred map, the asserted subClassOf edges above were ignored, and parents
            // come only from the map.
            if (inferredChildToParents != null)
            {
                if (inferredChildToParents.ContainsKey(node.ID))
                {
                    foreach (string parentUri in inferredChildToParents[node.ID])
                    {
                        dataNode.ParentNodeIds.Add(OntologyDetails.GetNodeIdForUri(parentUri));
                    }
                }
                else
                {
                    dataNode.ParentNodeIds.Add(0);
                }
            }

            foreach (int parentNodeId in dataNode.ParentNodeIds)
            {
                DataRow newRow = dataTable.NewRow();
                // ItemArray copies every template value into the new row, and only ParentNodeID is
                // then overwritten.
                newRow.ItemArray = dataRow.ItemArray;
                newRow["ParentNodeID"] = parentNodeId;
                dataTable.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Works like ProcessPrimaryEnumeratedClass, but first writes the Aristotelian property
        /// values and BaseClassUri into the template row. It also always adds at least one row, by
        /// falling back to root 0.
        /// </summary>
        public void ProcessPrimaryEntityClass(DataTable dataTable, OwlDotNetApi.OwlNode node)
        {
            DataNode dataNode = new DataNode(OntologyDetails.GetNodeIdForUri(node.ID));
            DataRow dataRow = dataTable.NewRow();
            dataRow["NodeID"] = dataNode.NodeId;
            dataRow["NodeURI"] = OntologyDetails.NameSpaces.ConvertToShortNameSpace(node.ID);

            AristotelianPropertyList aristotelianProperties = GetAristotelianProperties(node);

            foreach (string propertyName in aristotelianProperties.Properties.Keys)
            {
                // These property columns exist because GetDataTableStructure collected the same
                // names from GetAristotelianProperties for this node.
                dataRow[propertyName] = aristotelianProperties.Properties[propertyName];
            }
            dataRow["BaseClassUri"] = aristotelianProperties.BaseClassUri;

            OwlDotNetApi.IOwlEdgeCollection childEdges = node.ChildEdges;

            if (childEdges != null)
            {
                foreach (OwlDotNetApi.OwlEdge edge in childEdges)
                {
                    string edgeUri = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edge.ID);
                    // Asserted superclasses are read only when no inferred map is set. With a map,
                    // these edges add neither a column nor a parent.
                    if (edgeUri == "rdfs:subClassOf")
                    {
                        if (inferredChildToParents == null)
                        {
                            if (edge.ChildNode.ID == "http://www.w3.org/2002/07/owl#Thing")
                            {
                                dataRow["ParentNodeID"] = 0;
                                if (!dataNode.ParentNodeIds.Contains(0))
                                    dataNode.ParentNodeIds.Add(0);
                            }
                            else
                            {
                                dataRow["ParentNodeID"] = OntologyDetails.GetNodeIdForUri(edge.ChildNode.ID);
                                dataNode.ParentNodeIds.Add(OntologyDetails.GetNodeIdForUri(edge.ChildNode.ID));
                            }
                        }
                    }
                    else if (!excludeColumnNames.Contains(edgeUri))
                    {
                        string edgeColName = edgeUri;
                        string langId = edge.LangID;
                        string edgeValue = edge.ChildNode.ID;
                        if (langId != null && langId != "")
                        {
                            edgeColName = edgeColName + "@" + langId;
                            if (edgeValue.EndsWith("@" + langId))
                            {
                                edgeValue = edgeValue.Substring(0, edgeValue.Length - langId.Length - 1);
                            }
                        }
                        else if (edgeColName.StartsWith("rdfs:label"))
                        {
                            edgeColName = edgeColName + "@en";
                        }

                        edgeValue = OntologyDetails.NameSpaces.ConvertToShortNameSpace(edgeValue);
                        if (!(edgeColName == "rdf:type" && edgeValue == "owl:Class"))
                        {
                            if (edgeValue.Contains("^^"))
                                edgeValue = edgeValue.Substring(0, edgeValue.IndexOf("^^"));
                            dataRow[edgeColName] = edgeValue;
                        }
                    }
                }
            }

            if (inferredChildToParents != null)
            {
                if (inferredChildToParents.ContainsKey(node.ID))
                {
                    foreach (string parentUri in inferredChildToParents[node.ID])
                    {
                        dataNode.ParentNodeIds.Add(OntologyDetails.GetNodeIdForUri(parentUri));
                    }
                }
                else
                {
                    dataNode.ParentNodeIds.Add(0);
                }
            }

            if (dataNode.ParentNodeIds.Count == 0)
            {
                // No parent found: attach the node to the root.
                dataNode.ParentNodeIds.Add(0);
            }

            // Each parent id yields its own row; all of these rows share NodeID and every other
            // column value.
            foreach (int parentNodeId in dataNode.ParentNodeIds)
            {
                DataRow newRow = dataTable.NewRow();
                newRow.ItemArray = dataRow.ItemArray;
                newRow["ParentNodeID"] = parentNodeId;
                dataTable.Rows.Add(newRow);
            }
        }

        /// <summary>
        /// Dispatches each graph node by rdf:type: enumerated class first, then entity class, then
        /// object property. Nodes of any other type add nothing. The table must come from
        /// GetDataTableStructure on the same graph so that ids and columns match.
        /// </summary>
        public void PopulateDataTable(DataTable dataTable, OwlDotNetApi.IOwlGraph graph)
        {

            IDictionaryEnumerator enumerator;
            enumerator = (IDictionaryEnumerator)graph.Nodes.GetEnumerator();

            while (enumerator.MoveNext())
            {
                // Each key is looked up in graph.Nodes and cast to OwlNode; a null entry is
                // skipped.
                OwlDotNetApi.OwlNode graphNode = (OwlDotNetApi.OwlNode)graph.Nodes[enumerator.Key.ToString()];
                if (graphNode != null)
                {
                    List<String> types = GetRdfTypes(graphNode);

                    if (types.Contains("matcherOntology:PrimaryEnumeratedClass"))
                    {
                        ProcessPrimaryEnumeratedClass(dataTable, graphNode);
                    }
                    else if (types.Contains("matcherOntology:PrimaryEntityClass"))
                    {
                        ProcessPrimaryEntityClass(dataTable, graphNode);
                    }
                    else if (types.Contains("owl:ObjectProperty"))
                    {
                        ProcessObjectProperty(dataTable, graphNode);
                    }
                }
            }
        }

        #endregion
    }

}
