using System.Collections.Generic;

namespace MELNORA.DataNodes
{
    /// <summary>
    /// The nodes of a table's NodeID/ParentNodeID hierarchy, keyed by NodeID.
    /// </summary>
    public class Tree
    {
        public Dictionary<int, DataNode> DataNodes = new Dictionary<int, DataNode>();
    }
}
