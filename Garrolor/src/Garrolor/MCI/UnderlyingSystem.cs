using System.Collections.Generic;
using Opc.Ua;

namespace Garrolor.MCI
{
    /// <summary>
    /// The system behind the address space: its segments, and its blocks of tags by block id.
    /// </summary>
    public class UnderlyingSystem
    {
        private readonly List<UnderlyingSystemSegment> segments = new List<UnderlyingSystemSegment>();
        private readonly Dictionary<string, UnderlyingSystemBlock> blocks = new Dictionary<string, UnderlyingSystemBlock>();

        /// <summary>
        /// The segments directly below parentId; null asks for the top-level ones.
        /// </summary>
        public IList<UnderlyingSystemSegment> FindSegments(string parentId)
        {
            return segments.FindAll(segment => segment.ParentId == parentId);
        }

        /// <summary>
        /// Null when there is no block with that id.
        /// </summary>
        public UnderlyingSystemBlock FindBlock(string blockId)
        {
            blocks.TryGetValue(blockId, out UnderlyingSystemBlock block);
            return block;
        }
    }

    public class UnderlyingSystemSegment
    {
        public string ParentId { get; set; }
    }

    public class UnderlyingSystemBlock
    {
        private readonly List<UnderlyingSystemTag> tags = new List<UnderlyingSystemTag>();

        /// <summary>
        /// Sets the named tag's value; a status code says whether the tag exists.
        /// </summary>
        public uint WriteTagValue(string tagName, object value)
        {
            UnderlyingSystemTag tag = tags.Find(t => t.Name == tagName);
            if (tag == null)
            {
                return StatusCodes.BadNodeIdUnknown;
            }
            tag.Value = value;
            return StatusCodes.Good;
        }
    }

    /// <summary>
    /// An object node for one block of the underlying system.
    /// </summary>
    public class BlockState : BaseObjectState
    {
        public BlockState(NodeState parent) : base(parent)
        {
        }
    }

    /// <summary>
    /// The node manager's configuration extension; the defaults apply when there is none.
    /// </summary>
    public class MciOpcServerConfiguration
    {
    }
}
