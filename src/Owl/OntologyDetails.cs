using System;
using System.Collections.Generic;
using System.Data;

namespace MELNORA.Owl
{
    /// <summary>
    /// What is known of one ontology file: its URI, namespaces, header values, the table built
    /// from it and the node ID given to each resource URI.
    /// </summary>
    public class OntologyDetails
    {
        public Uri OntologyUri;
        public DataTable DataTable;
        public NameSpaceCollection NameSpaces;
        /// <summary>
        /// Prefix to namespace URI, written as the DOCTYPE's entities.
        /// </summary>
        public Dictionary<string, string> DocTypes = new Dictionary<string, string>();
        public OwlElement Title;
        public OwlElement Creator;
        public string Language;
        public string VersionInfo;
        public Uri Identifier;
        public string XsltIncludeUrl;

        private Dictionary<string, int> uriNodeIdPairs = new Dictionary<string, int>();

        /// <summary>
        /// Knows the namespaces the readers look up before any file is read.
        /// </summary>
        public OntologyDetails()
        {
            NameSpaces = new NameSpaceCollection();
            NameSpaces.AddNameSpace("rdf", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
            NameSpaces.AddNameSpace("rdfs", "http://www.w3.org/2000/01/rdf-schema#");
            NameSpaces.AddNameSpace("owl", "http://www.w3.org/2002/07/owl#");
            NameSpaces.AddNameSpace("xsd", "http://www.w3.org/2001/XMLSchema#");
            NameSpaces.AddNameSpace("skos", "http://www.w3.org/2004/02/skos/core#");
            NameSpaces.AddNameSpace("dc", "http://purl.org/dc/elements/1.1/");
            SetDocTypesToNameSpaces();
        }

        /// <summary>
        /// The file name and graph identify the source only; the details keep its URI and table.
        /// </summary>
        public OntologyDetails(string fileName, Uri ontologyUri, OwlDotNetApi.IOwlGraph graph, DataTable dataTable) : this()
        {
            OntologyUri = ontologyUri;
            DataTable = dataTable;
        }

        public void SetDocTypesToNameSpaces()
        {
            DocTypes.Clear();
            foreach (NameSpace ns in NameSpaces)
            {
                DocTypes[ns.ShortName] = ns.Uri.AbsoluteUri;
            }
        }

        public void ClearUriNodeIdPairs()
        {
            uriNodeIdPairs.Clear();
        }

        /// <summary>
        /// False when the URI already has an ID.
        /// </summary>
        public bool AddUriNodeIdPair(string uri, int nodeId)
        {
            if (uriNodeIdPairs.ContainsKey(uri))
            {
                return false;
            }
            uriNodeIdPairs.Add(uri, nodeId);
            return true;
        }

        /// <summary>
        /// 0, the root, for owl:Thing and for any URI that has no ID.
        /// </summary>
        public int GetNodeIdForUri(string uri)
        {
            int nodeId;
            uriNodeIdPairs.TryGetValue(uri, out nodeId);
            return nodeId;
        }
    }
}
