using System;
using System.Collections.Generic;
using System.Data;

namespace MELNORA.DataNodes
{
    /// <summary>
    /// Builds a Tree from a table whose rows carry NodeID and ParentNodeID (Int32, Double or
    /// text). A node that stands in several rows, one per parent, gets every parent; ParentNodeID
    /// 0 is the root. Children are ordered by sortField when one is given.
    /// </summary>
    public class TreeBuilder
    {
        public Tree Tree = new Tree();

        public TreeBuilder(DataTable dataTable, string sortField)
        {
            foreach (DataRow row in dataTable.Rows)
            {
                int nodeId = Convert.ToInt32(row["NodeID"]);
                int parentId = Convert.ToInt32(row["ParentNodeID"]);
                DataNode dataNode;
                if (Tree.DataNodes.TryGetValue(nodeId, out dataNode))
                {
                    dataNode.AddParentNodeId(parentId);
                }
                else
                {
                    Tree.DataNodes.Add(nodeId, new DataNode(nodeId, parentId, row));
                }
            }

            foreach (DataNode dataNode in Tree.DataNodes.Values)
            {
                foreach (int parentId in dataNode.ParentNodeIds)
                {
                    DataNode parentNode;
                    if (Tree.DataNodes.TryGetValue(parentId, out parentNode))
                    {
                        parentNode.ChildNodes.Add(dataNode);
                    }
                }
                setMaxLevel(dataNode, new List<int>());
            }

            if (sortField != null)
            {
                foreach (DataNode dataNode in Tree.DataNodes.Values)
                {
                    dataNode.ChildNodes.Sort((first, next) => first.CompareTo(next, sortField));
                }
            }
        }

        /// <summary>
        /// A node's level is one more than its deepest parent's; a node whose parents are the
        /// root, or not in the table, is at level 0. Meeting a node again on the way up is a cycle.
        /// </summary>
        private int setMaxLevel(DataNode dataNode, List<int> path)
        {
            if (path.Contains(dataNode.NodeId))
            {
                throw new CycleException("The rows form a cycle through NodeID " + dataNode.NodeId + ".");
            }
            if (dataNode.MaxLevel < 0)
            {
                path.Add(dataNode.NodeId);
                int level = 0;
                foreach (int parentId in dataNode.ParentNodeIds)
                {
                    DataNode parentNode;
                    if (Tree.DataNodes.TryGetValue(parentId, out parentNode))
                    {
                        level = Math.Max(level, setMaxLevel(parentNode, path) + 1);
                    }
                }
                path.Remove(dataNode.NodeId);
                dataNode.MaxLevel = level;
            }
            return dataNode.MaxLevel;
        }
    }
}
