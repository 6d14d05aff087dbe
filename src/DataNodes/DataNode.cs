using System;
using System.Collections.Generic;
using System.Data;

namespace MELNORA.DataNodes
{
    public class DataNode
    {
        /// <summary>
        /// Ids in ParentNodeIds refer to this value on other nodes, not to object references.
        /// </summary>
        public int NodeId;
        //list of parent nodes - note that a node can have multiple parents
        public List<int> ParentNodeIds = new List<int>();
        //list of child nodes
        public List<DataNode> ChildNodes = new List<DataNode>();
        //concept id of attribute definition, normally used for nodes that represent concepts
        public int ConceptNodeId;
        //true if the node is a subclass node that does not have an institution id
        //defined, thus it is inferred from the node is the subclass of
        public bool IsInferred;
        /// <summary>
        /// Stays -1 until a level is assigned; nothing in this class sets it.
        /// </summary>
        public int MaxLevel = -1;
        //stores the row from the 'entity' node datatable so that any attributes (including
        //the 'dspace' record of the attribute can be comparied to one another to determin data aggregation
        //for equivalent entities or duplicate entity merging
        public DataRow DataRow;

        public DataNode(int nodeId)
        {
            NodeId = nodeId;
        }

        //shortcut to create a datanode with a parent id
        public DataNode(int nodeId, int parentId, DataRow dataRow)
            : this(nodeId)
        {
            // A node built this way starts with exactly one parent; further parents come through
            // AddParentNodeId, which does not skip duplicates.
            ParentNodeIds.Add(parentId);
            DataRow = dataRow;
        }

        //in the case it has multiple parents, can add them later
        //this sets the information about the child node
        public void AddParentNodeId(int parentNodeId)
        {
            this.ParentNodeIds.Add(parentNodeId);
        }

        /// <summary>
        /// Orders by the string form of a column, so numbers compare as text: "10" sorts before
        /// "9". Both nodes need a non-null DataRow that has sortField.
        /// </summary>
        public int CompareTo(DataNode dataNode, string sortField)
        {
            return DataRow[sortField].ToString().CompareTo(dataNode.DataRow[sortField].ToString());
        }
    }
}
