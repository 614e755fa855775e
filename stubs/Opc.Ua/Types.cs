// Stand-in for the OPC UA .NET SDK (Opc.Ua), which no registry serves. Only the types and members
// that Garrolor's node manager and its start call: node ids, names, texts and status codes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;

namespace Opc.Ua
{
    /// <summary>
    /// A numeric (boxed uint) or string identifier in a namespace; equal ids are equal keys.
    /// </summary>
    public class NodeId
    {
        public NodeId(uint value) : this(value, 0)
        {
        }

        public NodeId(uint value, ushort namespaceIndex)
        {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
        }

        public NodeId(string value, ushort namespaceIndex)
        {
            Identifier = value;
            NamespaceIndex = namespaceIndex;
        }

        public object Identifier { get; }

        public ushort NamespaceIndex { get; }

        public static implicit operator NodeId(uint value)
        {
            return new NodeId(value);
        }

        public override bool Equals(object obj)
        {
            return obj is NodeId other && other.NamespaceIndex == NamespaceIndex && Equals(other.Identifier, Identifier);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(NamespaceIndex, Identifier);
        }

        public override string ToString()
        {
            string id = (Identifier is uint ? "i=" : "s=") + Identifier;
            return NamespaceIndex == 0 ? id : "ns=" + NamespaceIndex + ";" + id;
        }
    }

    public class ExpandedNodeId
    {
        public ExpandedNodeId(uint value, string namespaceUri)
        {
            Identifier = value;
            NamespaceUri = namespaceUri;
        }

        public ExpandedNodeId(NodeId nodeId)
        {
            Identifier = nodeId.Identifier;
            NamespaceIndex = nodeId.NamespaceIndex;
        }

        public object Identifier { get; }

        public ushort NamespaceIndex { get; }

        public string NamespaceUri { get; }

        public static implicit operator ExpandedNodeId(NodeId nodeId)
        {
            return new ExpandedNodeId(nodeId);
        }
    }

    public class QualifiedName
    {
        public QualifiedName(string name) : this(name, 0)
        {
        }

        public QualifiedName(string name, ushort namespaceIndex)
        {
            Name = name;
            NamespaceIndex = namespaceIndex;
        }

        public string Name { get; }

        public ushort NamespaceIndex { get; }

        public static implicit operator QualifiedName(string name)
        {
            return new QualifiedName(name);
        }

        public override bool Equals(object obj)
        {
            return obj is QualifiedName other && other.Name == Name && other.NamespaceIndex == NamespaceIndex;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Name, NamespaceIndex);
        }

        public override string ToString()
        {
            return NamespaceIndex + ":" + Name;
        }
    }

    public class LocalizedText
    {
        public LocalizedText(string text)
        {
            Text = text;
        }

        public string Text { get; }

        public static implicit operator LocalizedText(string text)
        {
            return new LocalizedText(text);
        }

        public override string ToString()
        {
            return Text;
        }
    }

    public struct Variant
    {
        public object Value { get; set; }
    }

    public struct NumericRange
    {
        public static readonly NumericRange Empty = new NumericRange();
    }

    public class ReadOnlyList<T> : ReadOnlyCollection<T>
    {
        public ReadOnlyList(IList<T> list) : base(list)
        {
        }
    }

    /// <summary>
    /// Namespace URIs by index; index 0 is the OPC UA namespace, 1 the server's own.
    /// </summary>
    public class NamespaceTable
    {
        /// <summary>
        /// The SDK's NamespaceTable constructor starts with only the OPC UA namespace. This stub
        /// also starts with the server's URI at index 1, so the first new URI appended gets index
        /// 2.
        /// </summary>
        private readonly List<string> uris = new List<string> { "http://opcfoundation.org/UA/", "urn:localhost:MciOpcServer" };

        public ushort GetIndexOrAppend(string uri)
        {
            if (!uris.Contains(uri))
            {
                uris.Add(uri);
            }
            return (ushort)uris.IndexOf(uri);
        }
    }

    public struct StatusCode
    {
        public StatusCode(uint code)
        {
            Code = code;
        }

        public uint Code { get; }

        public static implicit operator StatusCode(uint code)
        {
            return new StatusCode(code);
        }

        /// <summary>
        /// The symbolic name from StatusCodes, e.g. "BadNotWritable".
        /// </summary>
        public override string ToString()
        {
            foreach (FieldInfo field in typeof(StatusCodes).GetFields())
            {
                if ((uint)field.GetValue(null) == Code)
                {
                    return field.Name;
                }
            }
            return "0x" + Code.ToString("X8");
        }
    }

    public static class StatusCodes
    {
        public const uint Good = 0;
        public const uint BadUnexpectedError = 0x80010000;
        public const uint BadNodeIdUnknown = 0x80340000;
        public const uint BadNotWritable = 0x803B0000;
        public const uint BadTypeMismatch = 0x80740000;
        public const uint BadArgumentsMissing = 0x80760000;
        public const uint BadNotExecutable = 0x81110000;
    }

    public class ServiceResult
    {
        public static readonly ServiceResult Good = new ServiceResult(StatusCodes.Good);

        public ServiceResult(StatusCode statusCode, string message = null)
        {
            StatusCode = statusCode;
            Message = message;
        }

        public StatusCode StatusCode { get; }

        public string Message { get; }

        public static implicit operator ServiceResult(uint code)
        {
            return new ServiceResult(code);
        }

        public static implicit operator ServiceResult(StatusCode code)
        {
            return new ServiceResult(code);
        }

        public static bool IsGood(ServiceResult result)
        {
            return result == null || (result.StatusCode.Code & 0xC0000000) == 0;
        }

        public override string ToString()
        {
            return Message == null ? StatusCode.ToString() : StatusCode + " (" + Message + ")";
        }
    }

    public static class Utils
    {
        public static void SilentDispose(object target)
        {
            try
            {
                (target as IDisposable)?.Dispose();
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Ids built from names: a segment's own name, or a component's path below its parent's id.
    /// </summary>
    public static class ModelUtils
    {
        public static NodeId ConstructIdForSegment(string segment, ushort namespaceIndex)
        {
            return new NodeId(segment, namespaceIndex);
        }

        public static NodeId ConstructIdForComponent(NodeState component, ushort namespaceIndex)
        {
            string name = component.SymbolicName ?? component.BrowseName.Name;
            NodeState parent = (component as BaseInstanceState)?.Parent;
            if (parent?.NodeId != null)
            {
                name = parent.NodeId.Identifier + "_" + name;
            }
            return new NodeId(name, namespaceIndex);
        }
    }

    /// <summary>
    /// This stand-in's configuration is built in code and holds no extensions.
    /// </summary>
    public class ApplicationConfiguration
    {
        public T ParseExtension<T>()
        {
            // This stub always gives default(T), which is null for a class. The SDK reads the
            // matching extension from the loaded configuration and gives default only when none is
            // found.
            return default(T);
        }
    }
}
