// Stand-in for the OwlDotNetApi library (namespace OwlDotNetApi), which no package registry
// serves: only the members that OwlReader, SkosReader and AristotelianOwlReader call. The RDF/XML
// file is parsed by dotNetRdf; each resource, blank node and literal becomes a node and each
// triple an edge from its subject (ParentNode) to its object (ChildNode), named by its predicate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using VDS.RDF;
using VDS.RDF.Parsing;
using VDS.RDF.Parsing.Handlers;

namespace OwlDotNetApi
{
    public interface IOwlParser
    {
        IOwlGraph ParseOwl(string fileName);
    }

    public interface IOwlGraph
    {
        OwlNodeCollection Nodes { get; }
        IOwlEdgeCollection Edges { get; }
        /// <summary>
        /// "xmlns:prefix" (or "xmlns" for the default namespace) to the namespace URI, as the
        /// file declares them.
        /// </summary>
        IDictionary NameSpaces { get; }
    }

    public interface IOwlNode
    {
        string ID { get; }
        string LangID { get; }
        IOwlEdgeCollection ChildEdges { get; }
        IOwlEdgeCollection ParentEdges { get; }
    }

    public interface IOwlEdge
    {
        string ID { get; }
        string LangID { get; }
        IOwlNode ChildNode { get; }
        IOwlNode ParentNode { get; }
    }

    public interface IOwlEdgeList : IEnumerable
    {
    }

    public interface IOwlEdgeCollection : IEnumerable
    {
        /// <summary>
        /// The edges named edgeId, or null when there are none.
        /// </summary>
        IOwlEdgeList this[string edgeId] { get; }
        bool Contains(string edgeId);
        int Count { get; }
    }

    public class OwlNode : IOwlNode
    {
        private OwlEdgeCollection childEdges = new OwlEdgeCollection();
        private OwlEdgeCollection parentEdges = new OwlEdgeCollection();

        public OwlNode(string id, string langId)
        {
            ID = id;
            LangID = langId;
        }

        public string ID { get; private set; }
        public string LangID { get; private set; }
        public IOwlEdgeCollection ChildEdges { get { return childEdges; } }
        public IOwlEdgeCollection ParentEdges { get { return parentEdges; } }

        internal static OwlEdge Link(OwlNode parent, string edgeId, OwlNode child)
        {
            OwlEdge edge = new OwlEdge(edgeId, parent, child);
            parent.childEdges.Add(edge);
            child.parentEdges.Add(edge);
            return edge;
        }
    }

    /// <summary>
    /// A node typed by a class outside the RDF, RDFS and OWL vocabularies, such as skos:Concept.
    /// </summary>
    public class OwlIndividual : OwlNode
    {
        public OwlIndividual(string id) : base(id, "") { }
    }

    /// <summary>
    /// A node typed owl:Restriction.
    /// </summary>
    public class OwlRestriction : OwlNode
    {
        public OwlRestriction(string id) : base(id, "") { }
    }

    /// <summary>
    /// An rdf:first/rdf:rest list, enumerating its member nodes in order.
    /// </summary>
    public class OwlCollection : OwlNode, IEnumerable
    {
        internal List<IOwlNode> Members = new List<IOwlNode>();

        public OwlCollection(string id) : base(id, "") { }

        public IEnumerator GetEnumerator()
        {
            return Members.GetEnumerator();
        }
    }

    public class OwlEdge : IOwlEdge
    {
        public OwlEdge(string id, IOwlNode parentNode, IOwlNode childNode)
        {
            ID = id;
            ParentNode = parentNode;
            ChildNode = childNode;
        }

        public string ID { get; private set; }
        /// <summary>
        /// The language of the literal the edge leads to.
        /// </summary>
        public string LangID { get { return ChildNode.LangID; } }
        public IOwlNode ChildNode { get; private set; }
        public IOwlNode ParentNode { get; private set; }
    }

    public class OwlEdgeList : List<OwlEdge>, IOwlEdgeList
    {
    }

    public class OwlEdgeCollection : IOwlEdgeCollection
    {
        private List<OwlEdge> edges = new List<OwlEdge>();
        private Dictionary<string, OwlEdgeList> edgesById = new Dictionary<string, OwlEdgeList>();

        internal void Add(OwlEdge edge)
        {
            edges.Add(edge);
            if (!edgesById.ContainsKey(edge.ID))
            {
                edgesById.Add(edge.ID, new OwlEdgeList());
            }
            edgesById[edge.ID].Add(edge);
        }

        public IOwlEdgeList this[string edgeId]
        {
            get { return Contains(edgeId) ? edgesById[edgeId] : null; }
        }

        public bool Contains(string edgeId)
        {
            return edgesById.ContainsKey(edgeId);
        }

        public int Count { get { return edges.Count; } }

        public IEnumerator GetEnumerator()
        {
            return edges.GetEnumerator();
        }
    }

    /// <summary>
    /// The graph's nodes by ID in file order; the indexer gives null for an unknown ID.
    /// </summary>
    public class OwlNodeCollection
    {
        internal Dictionary<string, OwlNode> Nodes = new Dictionary<string, OwlNode>();

        public IOwlNode this[string id]
        {
            get
            {
                OwlNode node;
                Nodes.TryGetValue(id, out node);
                return node;
            }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return Nodes.GetEnumerator();
        }
    }

    public class OwlGraph : IOwlGraph
    {
        private OwlNodeCollection nodes = new OwlNodeCollection();
        private OwlEdgeCollection edges = new OwlEdgeCollection();
        private OrderedDictionary nameSpaces = new OrderedDictionary();

        public OwlNodeCollection Nodes { get { return nodes; } }
        public IOwlEdgeCollection Edges { get { return edges; } }
        public IDictionary NameSpaces { get { return nameSpaces; } }

        internal void AddNameSpace(string prefix, Uri namespaceUri)
        {
            nameSpaces[prefix == "" ? "xmlns" : "xmlns:" + prefix] = namespaceUri.AbsoluteUri;
        }

        internal void AddNode(OwlNode node)
        {
            nodes.Nodes.Add(node.ID, node);
        }

        internal void AddEdge(OwlNode parent, string edgeId, OwlNode child)
        {
            edges.Add(OwlNode.Link(parent, edgeId, child));
        }
    }

    public class OwlXmlParser : IOwlParser
    {
        private const string rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        private static readonly string[] vocabularies = { rdf, "http://www.w3.org/2000/01/rdf-schema#", "http://www.w3.org/2002/07/owl#" };

        private List<Triple> triples = new List<Triple>();
        private OwlGraph graph = new OwlGraph();

        public IOwlGraph ParseOwl(string fileName)
        {
            triples.Clear();
            graph = new OwlGraph();
            new RdfXmlParser().Load(new TripleHandler(this), fileName);

            foreach (Triple triple in triples)
            {
                string predicate = ((IUriNode)triple.Predicate).Uri.AbsoluteUri;
                if (predicate != rdf + "first" && predicate != rdf + "rest")
                {
                    graph.AddEdge(getNode(triple.Subject), predicate, getNode(triple.Object));
                }
            }
            return graph;
        }

        /// <summary>
        /// The node for an RDF term, made on first sight. A literal's ID is its text followed by
        /// "@lang" or by "^^" and its datatype; the head of an rdf:first/rdf:rest list becomes one
        /// OwlCollection holding the list's members.
        /// </summary>
        private OwlNode getNode(INode term)
        {
            string id = term is IUriNode ? ((IUriNode)term).Uri.AbsoluteUri : term.ToString();
            string langId = "";
            ILiteralNode literal = term as ILiteralNode;
            if (literal != null)
            {
                langId = literal.Language ?? "";
                id = literal.Value;
                if (langId != "")
                {
                    id += "@" + langId;
                }
                else if (literal.DataType != null && literal.DataType.AbsoluteUri != XmlSpecsHelper.XmlSchemaDataTypeString)
                {
                    id += "^^" + literal.DataType.AbsoluteUri;
                }
            }
            OwlNode node = (OwlNode)graph.Nodes[id];
            if (node != null)
            {
                return node;
            }

            List<string> types = objectsOf(term, rdf + "type");
            if (objectsOf(term, rdf + "first").Count > 0)
            {
                OwlCollection collection = new OwlCollection(id);
                graph.AddNode(collection);
                INode cell = term;
                while (cell != null && objectsOf(cell, rdf + "first").Count > 0)
                {
                    collection.Members.Add(getNode(objectTerm(cell, rdf + "first")));
                    cell = objectTerm(cell, rdf + "rest");
                }
                return collection;
            }
            if (types.Contains("http://www.w3.org/2002/07/owl#Restriction"))
            {
                node = new OwlRestriction(id);
            }
            else if (types.Exists(type => Array.TrueForAll(vocabularies, vocabulary => !type.StartsWith(vocabulary))))
            {
                node = new OwlIndividual(id);
            }
            else
            {
                node = new OwlNode(id, langId);
            }
            graph.AddNode(node);
            return node;
        }

        private INode objectTerm(INode subject, string predicate)
        {
            Triple triple = triples.Find(t => t.Subject.Equals(subject) && ((IUriNode)t.Predicate).Uri.AbsoluteUri == predicate);
            return triple == null ? null : triple.Object;
        }

        private List<string> objectsOf(INode subject, string predicate)
        {
            return triples.FindAll(t => t.Subject.Equals(subject) && ((IUriNode)t.Predicate).Uri.AbsoluteUri == predicate)
                .ConvertAll(t => t.Object.ToString());
        }

        /// <summary>
        /// Keeps the triples in file order and hands the namespace declarations to the graph.
        /// </summary>
        private class TripleHandler : BaseRdfHandler
        {
            private OwlXmlParser parser;

            public TripleHandler(OwlXmlParser parser)
            {
                this.parser = parser;
            }

            public override bool AcceptsAll { get { return true; } }

            protected override bool HandleNamespaceInternal(string prefix, Uri namespaceUri)
            {
                parser.graph.AddNameSpace(prefix, namespaceUri);
                return true;
            }

            protected override bool HandleTripleInternal(Triple t)
            {
                parser.triples.Add(t);
                return true;
            }

            protected override bool HandleQuadInternal(Triple t, IRefNode graph)
            {
                return HandleTripleInternal(t);
            }
        }
    }
}
