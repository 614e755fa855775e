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
        /// Keys are integer data type codes; both Int8 and Int16 widen to Int16, UInt8 and UInt16 to
        /// UInt16, and String and Text both map to String. A code not listed here makes the lookup
        /// in CreateNode throw KeyNotFoundException.
        /// </summary>
        private static Dictionary<int, NodeId> MciOpcDataTypeConversion = new Dictionary<int, NodeId>()
            {
                            { (int)MCIDataType.Int8, Opc.Ua.DataTypeIds.Int16 },
                            { (int)MCIDataType.Int16, Opc.Ua.DataTypeIds.Int16 },
                            { (int)MCIDataType.Int32, Opc.Ua.DataTypeIds.Int32 },
                            { (int)MCIDataType.Int64, Opc.Ua.DataTypeIds.Int64 },
                            { (int)MCIDataType.UInt8, Opc.Ua.DataTypeIds.UInt16 },
                            { (int)MCIDataType.UInt16, Opc.Ua.DataTypeIds.UInt16 },
                            { (int)MCIDataType.UInt32, Opc.Ua.DataTypeIds.UInt32 },
                            { (int)MCIDataType.UInt64, Opc.Ua.DataTypeIds.UInt64 },
                            { (int)MCIDataType.Float, Opc.Ua.DataTypeIds.Float },
                            { (int)MCIDataType.Double, Opc.Ua.DataTypeIds.Double },
                            { (int)MCIDataType.Boolean, Opc.Ua.DataTypeIds.Boolean },
                            { (int)MCIDataType.String, Opc.Ua.DataTypeIds.String },
                            { (int)MCIDataType.DateTime, Opc.Ua.DataTypeIds.DateTime },
                            { (int)MCIDataType.Text, Opc.Ua.DataTypeIds.String }
             };

        /// <summary>
        /// Returns the root "Node" object with one "Properties" child holding a property per entry
        /// of nodeList. Node ids are strings in the manager's namespace, so two entries with the
        /// same Id get the same NodeId.
        /// </summary>
        internal static BaseObjectState CreateNode(MciOpcNodeManager nodeManager, IList<IReference> references, string parentName, List<OpcNodeFrameworkItem> nodeList)
        {
            // The namespace index, shared by every node created here.
            ushort namespaceIndex = nodeManager.NamespaceIndex;

            // create the object.
            var machine = new BaseObjectState(null)
            {
                NodeId = new NodeId("Node", namespaceIndex),
                BrowseName = new QualifiedName("Node", namespaceIndex),
                DisplayName = "Node",
                TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType
            };

            // add a default reference to the parent item.
            machine.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);

            // create a inverse reference from the parent item.
            references.Add(new NodeStateReference(Opc.Ua.ReferenceTypeIds.Organizes, false, machine.NodeId));

            // The fixed ids "Node" and "Properties" mean only one such tree can exist per
            // namespace.
            BaseObjectState variableGroup = new BaseObjectState(null)
            {
                NodeId = new NodeId("Properties", namespaceIndex),
                BrowseName = new QualifiedName("Properties", namespaceIndex),
                DisplayName = "Properties",
                TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType
            };

            machine.AddChild(variableGroup);

            //they are necessary to populate an address space
            foreach (var node in nodeList)
            {

                // Every property is scalar, even when the initial value is an array.
                PropertyState property = new PropertyState(variableGroup)
                {
                    NodeId = new NodeId(node.Id, namespaceIndex),
                    BrowseName = new QualifiedName(node.Id, namespaceIndex),
                    DisplayName = node.Id,
                    TypeDefinitionId = VariableTypeIds.PropertyType,
                    ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty,
                    DataType = MciOpcDataTypeConversion[node.DataType],
                    Value = node.InitialDataValue,
                    ValueRank = ValueRanks.Scalar
                };


                // An empty nodeList leaves "Properties" with no children.
                variableGroup.AddChild(property);
            }

            // The reference from the Objects folder was only added to the caller's list, so the
            // caller must pass that list to the folder for the node to be browsable.
            return machine;
        }
    }
}
