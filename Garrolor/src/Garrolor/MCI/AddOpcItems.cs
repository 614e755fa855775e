using Garrolor.MCI.Properties;
using Opc.Ua;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;


namespace Garrolor.MCI
{
    /// <summary>
    /// Builds the OPC UA object node and its property nodes for the node manager.
    /// </summary>
    internal static class AddOpcItems
    {
        /// <summary>
        /// Keys are integer data type codes; both 1 and 2 widen to Int16, 5 and 6 to UInt16, and 12
        /// and 14 both map to String. A code not listed here makes the lookup in CreateNode throw
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, NodeId> MciOpcDataTypeConversion = new Dictionary<int, NodeId>()
            {
                            { 1, Opc.Ua.DataTypeIds.Int16 },
                            { 2, Opc.Ua.DataTypeIds.Int16 },
                            { 3, Opc.Ua.DataTypeIds.Int32 },
                            { 4, Opc.Ua.DataTypeIds.Int64 },
                            { 5, Opc.Ua.DataTypeIds.UInt16 },
                            { 6, Opc.Ua.DataTypeIds.UInt16 },
                            { 7, Opc.Ua.DataTypeIds.UInt32 },
                            { 8, Opc.Ua.DataTypeIds.UInt64 },
                            { 9, Opc.Ua.DataTypeIds.Float },
                            { 10, Opc.Ua.DataTypeIds.Double },
                            { 11, Opc.Ua.DataTypeIds.Boolean },
                            { 12, Opc.Ua.DataTypeIds.String },
                            { 13, Opc.Ua.DataTypeIds.DateTime },
                            { 14, Opc.Ua.DataTypeIds.String }
             };

        /// <summary>
        /// Returns the root "Node" object with one "Properties" child holding a property per entry
        /// of nodeList. Node ids are strings in the manager's namespace, so two entries with the
        /// same Id get the same NodeId.
        /// </summary>
        internal static BaseObjectState CreateNode(MciOpcNodeManager nodeManager, IList<IReference> references, string parentName, List<OpcNodeFrameworkItem> nodeList)
        {
            // Despite its name this is the namespace index, shared by every node created here.
            ushort nodeId = nodeManager.NamespaceIndex;

            // create the object.
            var machine = new BaseObjectState(null)
            {
                NodeId = new NodeId("Node", nodeId),
                BrowseName = new QualifiedName("Node", nodeId),
                DisplayName = "Node",
                TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType
            };

            // add a default reference to the parent item.
            machine.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);

            // create a inverse reference from the parent item.
            references.Add(new NodeStateReference(Opc.Ua.ReferenceTypeIds.Organizes, false, machine.NodeId));

            // The fixed ids "Node" and "Properties" mean only one such tree can exist per
            // namespace.
            BaseObjectState VariableGroup = new BaseObjectState(null)
            {
                NodeId = new NodeId("Properties", nodeId),
                BrowseName = new QualifiedName("Properties", nodeId),
                DisplayName = "Properties",
                TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType
            };

            machine.AddChild(VariableGroup);

            //they are necessary to populate an address space
            foreach (var node in nodeList)
            {

                // Every property is scalar, even when the initial value is an array.
                PropertyState node1 = new PropertyState(VariableGroup)
                {
                    NodeId = new NodeId(node.Id, nodeId),
                    BrowseName = new QualifiedName(node.Id, nodeId),
                    DisplayName = node.Id,
                    TypeDefinitionId = VariableTypeIds.PropertyType,
                    ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty,
                    DataType = MciOpcDataTypeConversion[node.DataType],
                    Value = node.InitialDataValue,
                    ValueRank = ValueRanks.Scalar
                };


                // An empty nodeList leaves "Properties" with no children.
                VariableGroup.AddChild(node1);
            }

            // The reference from the Objects folder was only added to the caller's list, so the
            // caller must pass that list to the folder for the node to be browsable.
            return machine;
        }
    }
}
