using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using OwlDotNetApi;
using MELNORA.Owl.AbstractOwl;
using MELNORA.Owl.AristotelianOwl;

namespace MELNORA.Owl
{
    //class which manages the retrieval of the 
    //contents of an aristotelian (skos) ontology
    public class OwlReader
    {
        //exclude these managed columns from displaying in the api attribute datagrid
        protected List<string> excludeColumnNames;

        public OntologyDetails OntologyDetails;
        public Dictionary<string, OntologyDetails> AllOntologyDetails;
        //assume 1 parent per child node
        protected Dictionary<string, List<string>> inferredChildToParents;

        //empty c'tor
        public OwlReader()
        {
            OntologyDetails = new OntologyDetails();
            AllOntologyDetails = new Dictionary<string, OntologyDetails>();
        }

        //helper function used to determine human readable label in place of
        //a terse owl id.  The labels are assumed to be project specific, and
        //will need to be rewritten or maintained for each project instance
        private string GetLabel(IOwlNode node)
        {
            string labelId = "";
            IOwlEdgeList labels = node.ChildEdges["http://www.w3.org/2000/01/rdf-schema#label"];
            if (labels != null)
            {
                // Each pass overwrites labelId, so with several labels (one per language, for
                // instance) the last edge wins.
                foreach (OwlEdge labelEdge in labels)
                    labelId = labelEdge.ChildNode.ID; 
            }
            else
            {
                // When no label edge exists, the node's full id is used as its label.
                labelId = node.ID;
            }
            return labelId;
        }

        private string GetChildEdges(IOwlNode node)
        {
            string labelId = "";
            IOwlEdgeCollection childEdges = node.ChildEdges;
            if (childEdges != null)
            {
                foreach (OwlEdge childEdge in childEdges)
                {
                    // Only the last child edge's id is returned; every edge is also written to the
                    // console.
                    labelId = childEdge.ChildNode.ID;
                    System.Console.WriteLine(childEdge.ID + ": " + childEdge.ChildNode.ID);
                }
                    
            }
            else
            {
                labelId = node.ID;
            }
            return labelId;
        }

        public NameSpaceCollection GetNameSpaces(IOwlGraph graph)
        {
            NameSpaceCollection nsc = new NameSpaceCollection();
            // Only entries keyed "xmlns:prefix" become prefixes, so a default namespace declared
            // as plain "xmlns" is left out.
            foreach (System.Collections.DictionaryEntry de in graph.NameSpaces)
            {
                if (de.Key.ToString().StartsWith("xmlns:"))
                {
                    nsc.AddNameSpace(de.Key.ToString().Replace("xmlns:", ""), de.Value.ToString());
                }
            }
            return nsc;
        }

        //true if rdf type found matching url
        public bool IsRdfType(IOwlNode node, string rdfTypeName)
        {
            bool result = false;
            foreach (string rdfType in GetRdfTypes(node))
            {
                if (rdfType == rdfTypeName)
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        //all the rdftypes, some might be NamedIndividuals in addition to the
        //Aristotelian class
        public List<string> GetRdfTypes(IOwlNode node)
        {
            List<string> rdfTypes = new List<string>();
            IOwlEdgeCollection rdfEdges = node.ChildEdges;
            if (rdfEdges != null)
            {
                foreach (OwlEdge rdfEdge in rdfEdges)
                {
                    // Edge ids are shortened with the current namespace collection, so
                    // GetNameSpaces must have run on this graph first or "rdf:type" will not
                    // match.
                    string shortName = this.OntologyDetails.NameSpaces.ConvertToShortNameSpace(rdfEdge.ID);
                    if (shortName == "rdf:type")
                    {
                        rdfTypes.Add(this.OntologyDetails.NameSpaces.ConvertToShortNameSpace(rdfEdge.ChildNode.ID));
                    }
                }
            }
            return rdfTypes;
        }

        //owl edges are essentially one directional
        //this function finds all edges that match the edge uri parameter
        //and returns an edge list
        protected List<IOwlNode> FollowEdge(IOwlNode fromNode, string edgeUri)
        {
            List<IOwlNode> returnEdges = new List<IOwlNode>();
            IOwlEdgeCollection childEdges = fromNode.ChildEdges;
            if (childEdges != null)
            {
                foreach (OwlEdge childEdge in childEdges)
                {

                    //if we pass incoming uri with a prefix, we need to covert
                    //it to a full uri path to match against what the test
                    //we at least have the server nodes configured as of the 
                    //import of the XML file, so can work within the attributes
                    //collection.
                    string shortIncomingName = this.OntologyDetails.NameSpaces.ConvertToShortNameSpace(childEdge.ID);
                    // Callers pass the prefixed form, such as "dc:title", since the comparison is
                    // against the shortened edge id.
                    if (shortIncomingName == edgeUri)
                    {

                        returnEdges.Add(childEdge.ChildNode);
                    }
                }
            }
            return returnEdges;
        }

        //finds the first node element in the list
        protected IOwlNode FollowFirstEdge(IOwlNode fromNode, string edgeUri)
        {
            IOwlNode returnNode = null;
            IOwlEdgeCollection childEdges = fromNode.ChildEdges;
            if (childEdges != null)
            {
                foreach (OwlEdge childEdge in childEdges)
                {
                    string shortIncomingName = this.OntologyDetails.NameSpaces.ConvertToShortNameSpace(childEdge.ID);
                    if (shortIncomingName == edgeUri)
                    {
                        returnNode = childEdge.ChildNode;
                        break;
                    }
                }
            }
            return returnNode;
        }

        /// <summary>
        /// Walks edges pointing into the node, so it finds the subject of a triple whose object is
        /// fromNode, such as the resource typed as owl:Ontology.
        /// </summary>
        protected IOwlNode FollowFirstParentEdge(IOwlNode fromNode, string edgeUri)
        {
            IOwlNode returnNode = null;
            IOwlEdgeCollection parentEdges = fromNode.ParentEdges;
            if (parentEdges != null)
            {
                foreach (OwlEdge parentEdge in parentEdges)
                {
                    string shortIncomingName = this.OntologyDetails.NameSpaces.ConvertToShortNameSpace(parentEdge.ID);
                    if (shortIncomingName == edgeUri)
                    {
                        returnNode = parentEdge.ParentNode;
                        break;
                    }
                }
            }
            return returnNode;
        }

        //if the owl file is an aristotelian ontology, we can run the reasoner.
        //to determine which children nodes are subclasses of other parents
        public void RunReasoner(string filename)
        {
            ReasonerManager reasonerManager = new ReasonerManager();
            // filename must be an absolute path or URI; a relative path makes the Uri constructor
            // throw.
            Uri serviceUri = new Uri(filename);
            List<string> ontologyList = new List<string>();
            ontologyList.Add(serviceUri.AbsoluteUri);
            inferredChildToParents = reasonerManager.GetInferredChildToParents(ontologyList);
        }

        //returns the actual node name without any attributes
        public string GetOwlLiteral(IOwlNode node, string edgeUri)
        {
            IOwlNode outNode = FollowFirstEdge(node, edgeUri);
            if (outNode != null)
            {
                return outNode.ID;
            }
            else
            {
                return "";
            }
        }

        //same thing, but has language attribute attached for multiple 
        //language style text
        public OwlElement GetOwlElement(IOwlNode node, string edgeUri)
        {
            IOwlNode outNode = FollowFirstEdge(node, edgeUri);
            if (outNode != null)
            {
                OwlElement owlElement = new OwlElement();
                owlElement.Language = outNode.LangID;
                // Literal ids carry an "@lang" suffix; removing it leaves the plain text, so
                // "Cat@en" with LangID "en" becomes "Cat". Untagged text is kept whole.
                owlElement.Text = Utils.RemoveLanguageTag(outNode.ID, outNode.LangID);
                return owlElement;
            }
            else
            {
                return null;
            }
        }


        //loads the details about the imported ontology
        public OntologyDetails GetOntologyDetails(string fileName, IOwlGraph dependentGraph)
        {
            OntologyDetails od = null;
            IOwlParser owlParser = new OwlXmlParser();
            // Results are cached by file name, so a file is parsed only once; a different path
            // string to the same file is parsed again.
            if (AllOntologyDetails.ContainsKey(fileName))
            {
                return AllOntologyDetails[fileName];
            }
            try
            {
                //load the details about this ontology file
                string ns = this.OntologyDetails.NameSpaces.GetNameSpaceUri("owl").AbsoluteUri;
                string ns2 = this.OntologyDetails.NameSpaces.GetNameSpaceUri("rdf").AbsoluteUri;
                if (dependentGraph == null)
                {
                    dependentGraph = owlParser.ParseOwl(fileName);
                }
                // This replaces the reader's own namespaces, so later edge matching follows the
                // most recently loaded file.
                this.OntologyDetails.NameSpaces = GetNameSpaces(dependentGraph);

                // The node typed owl:Ontology gives the ontology URI; a file without one leaves
                // ontologyRoot null, which lands in the catch below.
                IOwlNode ontologyRoot = FollowFirstParentEdge(dependentGraph.Nodes[ns + "Ontology"], "rdf:type");
                Uri overrideOntologyUri = new Uri(ontologyRoot.ID);
                od = new OntologyDetails(fileName, overrideOntologyUri, dependentGraph, (DataTable)null);

                od.NameSpaces = this.OntologyDetails.NameSpaces;
                od.SetDocTypesToNameSpaces();
                od.Title = GetOwlElement(ontologyRoot, "dc:title");
                od.Language = GetOwlLiteral(ontologyRoot, "dc:language");
                // A missing dc:identifier yields "", which leaves the identifier null.
                string identifier = GetOwlLiteral(ontologyRoot, "dc:identifier");
                od.Identifier = identifier == "" ? null : new Uri(identifier);
                od.VersionInfo = GetOwlLiteral(ontologyRoot, "owl:versionInfo");
                od.Creator = GetOwlElement(ontologyRoot, "dc:creator");
            }
            catch (NullReferenceException nre)
            {
                // Only null references are turned into this message; other parse or format errors
                // pass through unchanged.
                throw new Exception("Unable to parse imported file '" + fileName + "'.  Please ensure it is a valid Aristotelian OWL file.", nre);
            }

            // The file is stored only after parsing succeeds, so a failed file is parsed again on
            // the next call.
            AllOntologyDetails.Add(fileName, od);
            return od;
        }

        //finds the actual location of the ontolgoy on the file system, taking the uri
        //as the base, and testing for the last segment (no subfolders).
        //If not found, test for all the owl files in the root folder and match the
        //ontology uri to the contents
        //if that doesn't work, we no longer have a file by that name at that location
        //so it must have been removed, and we want to reference the newer ontology
        //file.  Likely we may not have the file if not downloaded from the source
        public string FindOntologyFile(string baseFolder, Uri importOntologyUri, List<string> excludeFileList)
        {
            // Files already loaded are checked first, so no disk access is needed for a URI seen
            // before.
            foreach (string fileName in AllOntologyDetails.Keys)
            {
                if (AllOntologyDetails[fileName].OntologyUri.AbsoluteUri == importOntologyUri.AbsoluteUri)
                    return fileName; //it is the file name we found in all the known files
            }
            //try the quick and dirty last segment tactic first
            string lastSegment = importOntologyUri.Segments[importOntologyUri.Segments.Count() - 1];
            string baseFileName = baseFolder + lastSegment.Replace("/", "\\") + ".owl";
            if (File.Exists(baseFileName))
            {
                // Parsing this candidate also adds it to AllOntologyDetails and replaces the
                // reader's namespaces.
                Uri baseFileUri = GetOntologyDetails(baseFileName, null).OntologyUri;
                if (baseFileUri.AbsoluteUri == importOntologyUri.AbsoluteUri)
                {
                    return baseFileName;
                }
            }

            //try the more conservative check of scanning the folder in the
            //file system for any ontologies that match the import file    
            foreach (string fileName in Directory.GetFiles(baseFolder, "*.owl", SearchOption.TopDirectoryOnly))
            {
                // Matches full paths exactly, so excludeFileList must hold names in the same form
                // Directory.GetFiles returns.
                if (!excludeFileList.Contains(fileName))
                {
                    // Each .owl file found is parsed, cached and checked against the import URI;
                    // one that will not parse ends the whole search with an exception.
                    Uri baseFileUri = GetOntologyDetails(fileName, null).OntologyUri;
                    if (baseFileUri.AbsoluteUri == importOntologyUri.AbsoluteUri)
                    {
                        return fileName;
                    }
                }
            }

            //as the last resort, retrieve the file via HTTP to the local file system to reference
            if (importOntologyUri.Scheme.StartsWith("http"))
            {
                try
                {
                    string ontology = Utils.GetWebPageAsString(importOntologyUri.AbsoluteUri);
                    if (ontology != "")
                    {
                        lastSegment = importOntologyUri.Segments[importOntologyUri.Segments.Count() - 1];
                        string suffix = "";
                        // Tries "core.owl", then "core1.owl" up to "core9.owl", writing to the
                        // first free name so existing files are never overwritten; if all ten
                        // exist, the search falls through to return "".
                        for (int i = 1; i < 10; i++)
                        {
                            baseFileName = baseFolder + lastSegment + suffix + ".owl";
                            if (!File.Exists(baseFileName))
                            {
                                // If WriteLine throws, the writer is left unclosed because no
                                // using block wraps it.
                                StreamWriter stream = new StreamWriter(baseFileName);
                                stream.WriteLine(ontology);
                                stream.Close();
                                return baseFileName;
                            }
                            suffix = i.ToString();
                        }
                    }
                }
                catch (WebException wex)
                {
                    string message = "Attempt to download ontology from the internet failed: '" + importOntologyUri.ToString() + "'.";
                    throw new Exception(message, wex);
                }
            }

            //nope, we didn't find it.  Likely because of redundant imports to the 
            //same resource because of the manner in which the importOntologyUri
            //was constructed.
            return "";
        }
    }
}
