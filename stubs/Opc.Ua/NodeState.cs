// Stand-in for the OPC UA .NET SDK (Opc.Ua): the node classes Garrolor's node manager builds its
// address space from. They keep what is set on them; a write or call goes through the node's
// handlers the way the SDK runs them.
using System;
using System.Collections.Generic;

namespace Opc.Ua
{
    public interface INodeIdFactory
    {
        NodeId New(ISystemContext context, NodeState node);
    }

    public interface ISystemContext
    {
        INodeIdFactory NodeIdFactory { get; }

        object SystemHandle { get; }
    }

    public interface IReference
    {
        NodeId ReferenceTypeId { get; }

        bool IsInverse { get; }

        ExpandedNodeId TargetId { get; }
    }

    public class NodeStateReference : IReference
    {
        public NodeStateReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            ReferenceTypeId = referenceTypeId;
            IsInverse = isInverse;
            TargetId = targetId;
        }

        public NodeId ReferenceTypeId { get; }

        public bool IsInverse { get; }

        public ExpandedNodeId TargetId { get; }
    }

    [Flags]
    public enum NodeStateChangeMasks
    {
        None = 0,
        Children = 1,
        Value = 8
    }

    public delegate void NodeStateChangedHandler(ISystemContext context, NodeState node, NodeStateChangeMasks changes);

    public delegate ServiceResult NodeValueEventHandler(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp);

    public delegate ServiceResult NodeValueSimpleEventHandler(ISystemContext context, NodeState node, ref object value);

    public delegate ServiceResult GenericMethodCalledEventHandler(ISystemContext context, MethodState method, IList<object> inputArguments, IList<object> outputArguments);

    public abstract class NodeState
    {
        private readonly List<BaseInstanceState> children = new List<BaseInstanceState>();
        private readonly List<IReference> references = new List<IReference>();

        public NodeId NodeId { get; set; }

        public QualifiedName BrowseName { get; set; }

        public LocalizedText DisplayName { get; set; }

        public string SymbolicName { get; set; }

        public NodeStateChangeMasks ChangeMasks { get; protected set; }

        public event NodeStateChangedHandler StateChanged;

        /// <summary>
        /// With no nodeId and assignNodeIds set, the id comes from the context's NodeIdFactory.
        /// </summary>
        public void Create(ISystemContext context, NodeId nodeId, QualifiedName browseName, LocalizedText displayName, bool assignNodeIds)
        {
            BrowseName = browseName;
            SymbolicName = SymbolicName ?? browseName.Name;
            DisplayName = displayName ?? browseName.Name;
            NodeId = nodeId ?? (assignNodeIds ? context.NodeIdFactory.New(context, this) : null);
        }

        public void AddReference(NodeId referenceTypeId, bool isInverse, ExpandedNodeId targetId)
        {
            references.Add(new NodeStateReference(referenceTypeId, isInverse, targetId));
        }

        public void GetReferences(ISystemContext context, IList<IReference> result)
        {
            foreach (IReference reference in references)
            {
                result.Add(reference);
            }
        }

        public void AddChild(BaseInstanceState child)
        {
            child.Parent = this;
            children.Add(child);
            ChangeMasks |= NodeStateChangeMasks.Children;
        }

        public virtual void GetChildren(ISystemContext context, IList<BaseInstanceState> result)
        {
            foreach (BaseInstanceState child in children)
            {
                result.Add(child);
            }
        }

        public BaseInstanceState FindChild(ISystemContext context, QualifiedName browseName)
        {
            List<BaseInstanceState> all = new List<BaseInstanceState>();
            GetChildren(context, all);
            return all.Find(child => Equals(child.BrowseName, browseName));
        }

        /// <summary>
        /// Reports the changes since the last call through StateChanged, then forgets them.
        /// </summary>
        public void ClearChangeMasks(ISystemContext context, bool includeChildren)
        {
            if (ChangeMasks != NodeStateChangeMasks.None)
            {
                StateChanged?.Invoke(context, this, ChangeMasks);
                ChangeMasks = NodeStateChangeMasks.None;
            }
            if (includeChildren)
            {
                List<BaseInstanceState> all = new List<BaseInstanceState>();
                GetChildren(context, all);
                foreach (BaseInstanceState child in all)
                {
                    child.ClearChangeMasks(context, true);
                }
            }
        }
    }

    public class BaseInstanceState : NodeState
    {
        public BaseInstanceState(NodeState parent)
        {
            Parent = parent;
        }

        public NodeState Parent { get; set; }

        public NodeId ReferenceTypeId { get; set; }

        public NodeId TypeDefinitionId { get; set; }
    }

    public class BaseObjectState : BaseInstanceState
    {
        public BaseObjectState(NodeState parent) : base(parent)
        {
        }
    }

    public class BaseVariableState : BaseInstanceState
    {
        private object value;

        public BaseVariableState(NodeState parent) : base(parent)
        {
        }

        public object Value
        {
            get { return value; }
            set
            {
                this.value = value;
                ChangeMasks |= NodeStateChangeMasks.Value;
            }
        }

        public NodeId DataType { get; set; } = DataTypeIds.BaseDataType;

        public int ValueRank { get; set; } = ValueRanks.Scalar;

        public ReadOnlyList<uint> ArrayDimensions { get; set; }

        public byte AccessLevel { get; set; } = AccessLevels.CurrentRead;

        public byte UserAccessLevel { get; set; } = AccessLevels.CurrentRead;

        public NodeValueEventHandler OnWriteValue;

        public NodeValueSimpleEventHandler OnSimpleWriteValue;

        /// <summary>
        /// Refused unless both access levels allow writing, and refused as a type mismatch when
        /// an array is written to a Scalar variable or a scalar to a variable of ValueRank 1 or
        /// more. OnWriteValue, then OnSimpleWriteValue, see the new value first; it is stored only
        /// when they return Good. An exception in a handler comes back as a bad result and the
        /// value stays.
        /// </summary>
        public ServiceResult WriteValue(ISystemContext context, object newValue)
        {
            if ((AccessLevel & UserAccessLevel & AccessLevels.CurrentWrite) == 0)
            {
                return StatusCodes.BadNotWritable;
            }
            // Only scalar versus array is checked here. A value of another data type, such as text
            // written to a Double variable, is stored, where the SDK answers BadTypeMismatch.
            if ((ValueRank == ValueRanks.Scalar && newValue is Array) || (ValueRank >= ValueRanks.OneDimension && !(newValue is Array)))
            {
                return StatusCodes.BadTypeMismatch;
            }
            try
            {
                StatusCode statusCode = StatusCodes.Good;
                DateTime timestamp = DateTime.UtcNow;
                ServiceResult result = OnWriteValue?.Invoke(context, this, NumericRange.Empty, null, ref newValue, ref statusCode, ref timestamp);
                if (!ServiceResult.IsGood(result))
                {
                    return result;
                }
                result = OnSimpleWriteValue?.Invoke(context, this, ref newValue);
                if (!ServiceResult.IsGood(result))
                {
                    return result;
                }
            }
            catch (Exception e)
            {
                return new ServiceResult(StatusCodes.BadUnexpectedError, e.Message);
            }
            Value = newValue;
            ClearChangeMasks(context, false);
            return ServiceResult.Good;
        }
    }

    public class PropertyState : BaseVariableState
    {
        public PropertyState(NodeState parent) : base(parent)
        {
        }
    }

    public class PropertyState<T> : PropertyState
    {
        public PropertyState(NodeState parent) : base(parent)
        {
        }

        public new T Value
        {
            get { return base.Value is T typed ? typed : default(T); }
            set { base.Value = value; }
        }
    }

    public class DataItemState : BaseVariableState
    {
        public DataItemState(NodeState parent) : base(parent)
        {
        }
    }

    public class Argument
    {
        public string Name { get; set; }

        public LocalizedText Description { get; set; }

        public NodeId DataType { get; set; }

        public int ValueRank { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }

    public class MethodState : BaseInstanceState
    {
        public MethodState(NodeState parent) : base(parent)
        {
        }

        public PropertyState<Argument[]> InputArguments { get; set; }

        public PropertyState<Argument[]> OutputArguments { get; set; }

        public bool Executable { get; set; }

        public bool UserExecutable { get; set; }

        public GenericMethodCalledEventHandler OnCallMethod;

        /// <summary>
        /// The argument lists are children of the method, ahead of any others.
        /// </summary>
        public override void GetChildren(ISystemContext context, IList<BaseInstanceState> result)
        {
            if (InputArguments != null)
            {
                result.Add(InputArguments);
            }
            if (OutputArguments != null)
            {
                result.Add(OutputArguments);
            }
            base.GetChildren(context, result);
        }

        /// <summary>
        /// Runs OnCallMethod with the outputs sized to OutputArguments; an exception comes back
        /// as a bad result.
        /// </summary>
        public ServiceResult Call(ISystemContext context, IList<object> inputArguments, IList<object> outputArguments)
        {
            if (!Executable || !UserExecutable || OnCallMethod == null)
            {
                return StatusCodes.BadNotExecutable;
            }
            outputArguments.Clear();
            for (int i = 0; i < (OutputArguments?.Value?.Length ?? 0); i++)
            {
                outputArguments.Add(null);
            }
            try
            {
                // Input arguments reach OnCallMethod unchecked in count and type. The SDK refuses
                // too few, too many or mistyped inputs against InputArguments before calling the
                // handler.
                return OnCallMethod(context, this, inputArguments, outputArguments);
            }
            catch (Exception e)
            {
                return new ServiceResult(StatusCodes.BadUnexpectedError, e.Message);
            }
        }
    }
}
