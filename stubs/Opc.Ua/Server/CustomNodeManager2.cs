// Stand-in for the OPC UA .NET SDK's server side (Opc.Ua.Server): the host that loads Garrolor's
// node manager. Only what the node manager and its start call: the server's namespace table, the
// system context, and the node manager base that keeps the predefined nodes by NodeId.
using System;
using System.Collections.Generic;

namespace Opc.Ua.Server
{
    public interface IServerInternal
    {
        NamespaceTable NamespaceUris { get; }
    }

    /// <summary>
    /// The plain server the start creates.
    /// </summary>
    public class ServerInternalData : IServerInternal
    {
        public NamespaceTable NamespaceUris { get; } = new NamespaceTable();
    }

    public class ServerSystemContext : ISystemContext
    {
        public INodeIdFactory NodeIdFactory { get; set; }

        public object SystemHandle { get; set; }
    }

    public class CustomNodeManager2 : INodeIdFactory, IDisposable
    {
        private readonly Dictionary<NodeId, NodeState> predefinedNodes = new Dictionary<NodeId, NodeState>();

        public CustomNodeManager2(IServerInternal server, ApplicationConfiguration configuration)
        {
            Server = server;
            SystemContext = new ServerSystemContext { NodeIdFactory = this };
        }

        public IServerInternal Server { get; }

        public ServerSystemContext SystemContext { get; }

        public object Lock { get; } = new object();

        public ushort NamespaceIndex { get; private set; }

        protected void SetNamespaces(params string[] namespaceUris)
        {
            NamespaceIndex = Server.NamespaceUris.GetIndexOrAppend(namespaceUris[0]);
            for (int i = 1; i < namespaceUris.Length; i++)
            {
                Server.NamespaceUris.GetIndexOrAppend(namespaceUris[i]);
            }
        }

        public virtual NodeId New(ISystemContext context, NodeState node)
        {
            return node.NodeId;
        }

        /// <summary>
        /// Nothing to load: this program builds its address space in code.
        /// </summary>
        protected virtual void LoadPredefinedNodes(ISystemContext context, IDictionary<NodeId, IList<IReference>> externalReferences)
        {
        }

        public virtual void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
        }

        public virtual void DeleteAddressSpace()
        {
            lock (Lock)
            {
                predefinedNodes.Clear();
            }
        }

        /// <summary>
        /// The node and its children become findable by NodeId; a node without one gets it from
        /// the NodeIdFactory.
        /// </summary>
        protected void AddPredefinedNode(ISystemContext context, NodeState node)
        {
            if (node.NodeId == null)
            {
                node.NodeId = context.NodeIdFactory.New(context, node);
            }
            predefinedNodes[node.NodeId] = node;
            List<BaseInstanceState> children = new List<BaseInstanceState>();
            node.GetChildren(context, children);
            foreach (BaseInstanceState child in children)
            {
                AddPredefinedNode(context, child);
            }
        }

        public NodeState Find(NodeId nodeId)
        {
            lock (Lock)
            {
                predefinedNodes.TryGetValue(nodeId, out NodeState node);
                return node;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
