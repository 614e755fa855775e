/*
 * Builds and maintains an OPC UA address space under an "MCI" object in the Objects folder, on top
 * of the stack's CustomNodeManager2. CreateAddressSpace makes that root and a demo "Example"
 * object with properties and two methods. If a device file and a birth file exist in the common
 * application data folder, it then replays the birth metrics into nodes. AddANode and
 * AddATemplateNode first call deviceStructure to get a device object with "-Properties" and
 * "-Commands" folders, then add property nodes beneath it. Dictionaries keyed "device.metric" or
 * "device.template.metric" keep the created nodes, so a repeated birth reuses them and
 * SetPropertyValue and SetPropertyTemplateValue can find nodes to update. Writes to command nodes
 * and calls on command methods walk up to the device under "MCI" and send the command through
 * MciMqtt. The builders parent devices to mciNode, which CreateAddressSpace sets, so they need it
 * to have run first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.Xml.Serialization;
using Opc.Ua;
using Opc.Ua.Server;
using System.Diagnostics;
using System.Linq;
using Newtonsoft.Json.Linq;
using garrolor.mci.opc.server.mqtt;

namespace Garrolor.MCI
{
    /// <summary>
    /// A node manager for a server that exposes several variables.
    /// </summary>
    public class MciOpcNodeManager : CustomNodeManager2
    {
        /// <summary>
        /// The demo "Example" object under the MCI root. createExampleMethod, createExampleMethod2,
        /// SetNewValue and UpdateExampleData all attach to it or read its children, so it must be
        /// built before any of them runs.
        /// </summary>
        Opc.Ua.BaseObjectState exampleNode;
        /// <summary>
        /// The "MCI" root object, set in CreateAddressSpace. Every device node and the NDATA folder
        /// become its children. The upward walks in the command handlers stop at the node whose
        /// parent has this browse name, and that node is taken as the device.
        /// </summary>
        Opc.Ua.BaseObjectState mciNode;
        
        public Opc.Ua.BaseObjectState trigger = null;

        /// <summary>
        /// Holds the reference table the server passed to CreateAddressSpace, including the list
        /// for the Objects folder that the MCI root was added to.
        /// </summary>
        internal IDictionary<NodeId, IList<IReference>> externalReferences = null;

        private Dictionary<string, JToken> methodCallJsonData = new Dictionary<string, JToken>();

        /// <summary>
        /// Int32 "Data" property of the demo object. UpdateExampleData rewrites it from
        /// exampleDataCounter.
        /// </summary>
        PropertyState dataProperty = null;
        /// <summary>
        /// String "Echo" property of the demo object. Writes to it go to OnWritePropertyTagValue,
        /// which only logs them because the name holds no "Run_".
        /// </summary>
        PropertyState echoProperty = null;

        /// <summary>
        /// Post-incremented in UpdateExampleData, so the first call writes 1 to Data, the next
        /// writes 2, and so on.
        /// </summary>
        private int exampleDataCounter = 1;
        /// <summary>
        /// Two-dimensional "ExampleArray" property. UpdateExampleData casts its Value back to
        /// double[,], so any value stored here must stay a two-dimensional double array.
        /// </summary>
        PropertyState exampleArray = null;
        #region Array of JSON types calls

        /// <summary>
        /// "MethodState" property of the demo object. OnStart writes it under Lock with the last
        /// initial state it received.
        /// </summary>
        PropertyState<UInt32> m_stateNode = null;
        /// <summary>
        /// Last initial and final states accepted by OnStart, which copies them into its output
        /// arguments.
        /// </summary>
        UInt32 m_state;
        UInt32 m_finalState;

        /// <summary>
        /// Device object per device name. deviceStructure consults it so each name gets at most one
        /// device node under MCI.
        /// </summary>
        private Dictionary<string, Opc.Ua.BaseObjectState> mciDeviceToOpcNode = new Dictionary<string, BaseObjectState>();
        
        /// <summary>
        /// The "&lt;device&gt;-Properties" folder per device name. It is the parent of simple
        /// property nodes and of property-type template objects.
        /// </summary>
        private Dictionary<string, Opc.Ua.BaseObjectState> mciDevicePropertiesToOpcNode = new Dictionary<string, BaseObjectState>();

        /// <summary>
        /// The "&lt;device&gt;-Commands" folder per device name. It is the parent of command
        /// property nodes, template command objects and every method made by createMethod.
        /// </summary>
        private Dictionary<string, Opc.Ua.BaseObjectState> mciDeviceCommandsToOpcNode = new Dictionary<string, BaseObjectState>();

        private Dictionary<string, Opc.Ua.PropertyState> mciMetricToOpcNode = new Dictionary<string, PropertyState>();

        /// <summary>
        /// Simple property nodes keyed "device.metric". AddANode fills it, and SetPropertyValue
        /// looks keys up in it to push new values.
        /// </summary>
        private Dictionary<string, Opc.Ua.PropertyState> mciPropertyToOpcNode = new Dictionary<string, PropertyState>();

        /// <summary>
        /// Simple command nodes keyed "device.metric". OnCommandMethodCall checks this map to
        /// decide between a simple send and a template send.
        /// </summary>
        private Dictionary<string, Opc.Ua.PropertyState> mciCommandToOpcNode = new Dictionary<string, PropertyState>();

        //
        // Template items
        //
        private Dictionary<String, Opc.Ua.BaseObjectState> mciTemplateToOpcNode = new Dictionary<string, BaseObjectState>();

        /// <summary>
        /// Child nodes of template objects keyed "device.template.metric". It also holds the
        /// "device.template.RunCommand" entry for each Run_ flag, and AddATemplateNode tests that
        /// entry to avoid making a second flag and method.
        /// </summary>
        private Dictionary<String, Opc.Ua.PropertyState> mciTemplateMetricToOpcNode = new Dictionary<string, PropertyState>();

        /// <summary>
        /// Template objects of property type keyed "device.template", placed under the device's
        /// Properties folder.
        /// </summary>
        private Dictionary<String, Opc.Ua.BaseObjectState> mciTemplatePropertyToOpcNode = new Dictionary<string, BaseObjectState>();

        /// <summary>
        /// Template objects of command type keyed "device.template", placed under the device's
        /// Commands folder.
        /// </summary>
        private Dictionary<String, Opc.Ua.BaseObjectState> mciTemplateCommandToOpcNode = new Dictionary<string, BaseObjectState>();

        #endregion
        /// <summary>
        /// Server settings read from the application configuration extension. A new default
        /// instance is used when the extension is absent.
        /// </summary>
        private MciOpcServerConfiguration m_configuration;
        private UInt32 m_nodeIdCounter;
        private Timer m_simulationTimer;
        /// <summary>
        /// The UnderlyingSystem instance that UpdateTag looks blocks up in. The constructor also
        /// stores it as the system context's handle.
        /// </summary>
        private UnderlyingSystem m_system;
        /// <summary>
        /// Block states by NodeId. DeleteAddressSpace clears them.
        /// </summary>
        private Dictionary<NodeId, BlockState> m_blocks;
        int counter = 0;
        #region Constructors, Destructor, Initialization
        /// <summary>
        /// Initializes the node manager.
        /// </summary>
        public MciOpcNodeManager(
                    IServerInternal server,
                    ApplicationConfiguration configuration)
            :
                base(server, configuration)
        {
            // update the node id factory.
            SystemContext.NodeIdFactory = this;

            // set one namespace (the one at the end of the list).
            SetNamespaces("http://opcfoundation.org/Garrolor/MCI");
            // The chained assignment stores one UnderlyingSystem instance both in m_system and as
            // the context's SystemHandle, so both paths reach the same object.
            SystemContext.SystemHandle = m_system = new UnderlyingSystem();
            SystemContext.NodeIdFactory = this;
            // get the configuration for the node manager.
            m_configuration = configuration.ParseExtension<MciOpcServerConfiguration>();

            // use suitable defaults if no configuration exists.
            if (m_configuration == null)
            {
                // Without the extension, the node manager still starts, using a
                // default-constructed configuration.
                m_configuration = new MciOpcServerConfiguration();
            }
            m_blocks = new Dictionary<NodeId, BlockState>();
            /*----MCI MQTT START-----*/
            ConvertMciMetricsToOpcNodes.nodeManager = this;
            // The static nodeManager field is set on the previous line, so it already points at
            // this instance by the time MciMqttMain.Initialize receives the CreateNodes callback.
            // This happens in the constructor, before CreateAddressSpace has built mciNode.
            MciMqtt.MciMqttMain.Initialize(ConvertMciMetricsToOpcNodes.CreateNodes);
        }

        /// <summary>
        /// Frees any resources allocated for the address space.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The timer is released only on the explicit disposing path. Setting the field to null
            // afterwards makes a second Dispose skip it.
            if (disposing)
            {
                // The simulation timer must be explicitly stopped before the node manager is deleted.
                if (m_simulationTimer != null)
                {
                    Utils.SilentDispose(m_simulationTimer);
                    m_simulationTimer = null;
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region INodeIdFactory Members

        /// <summary>
        /// Creates the NodeId for the specified node.
        /// </summary>
        public override NodeId New(ISystemContext context, NodeState node)
        {
            // Called for nodes whose NodeId the stack has to assign, such as exampleVariable,
            // whose Create call passes no NodeId. The id is built from the node and this manager's
            // namespace index.
            return ModelUtils.ConstructIdForComponent(node, NamespaceIndex);
        }
        #endregion

        #region INodeManager Members
        /// <summary>
        /// Does any initialization required before the address space can be used.
        /// </summary>
        /// <remarks>
        /// The externalReferences is an out parameter that allows the node manager to link to nodes
        /// in other node managers. For example, the 'Objects' node is managed by the CoreNodeManager and
        /// should have a reference to the root folder node(s) exposed by this node manager.
        /// </remarks>
        public override void CreateAddressSpace(IDictionary<NodeId, IList<IReference>> externalReferences)
        {
            // Building the whole address space under the manager's Lock keeps other server calls
            // from seeing a half-built tree.
            lock (Lock)
            {
                this.externalReferences = externalReferences;

                // Load the template with predefined NodeIDs
                LoadPredefinedNodes(SystemContext, externalReferences);

                // The list for the Objects folder may not exist yet. Creating it and storing it
                // back into the shared dictionary lets the MCI root's forward reference be added
                // below.
                IList<IReference> references = null;

                if (!externalReferences.TryGetValue(Opc.Ua.ObjectIds.ObjectsFolder, out references))
                {
                    externalReferences[Opc.Ua.ObjectIds.ObjectsFolder] = references = new List<IReference>();
                }
                #region Demo device #1
                mciNode = new BaseObjectState(null);
                NodeId mciRoot = ModelUtils.ConstructIdForSegment("MCI", NamespaceIndex);
                mciNode.NodeId = mciRoot;
                mciNode.BrowseName = new QualifiedName("MCI", NamespaceIndex);
                mciNode.DisplayName = mciNode.BrowseName.Name;
                mciNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType;

                // IMPORTANT...add reference to the root of the example address space
                mciNode.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);
                // The MCI root gets references in both directions. The inverse Organizes on the
                // node points up to Objects, and this forward entry in the Objects list lets
                // clients browse down into MCI.
                references.Add(new NodeStateReference(Opc.Ua.ReferenceTypeIds.Organizes, false, mciRoot));

                // Registers the MCI root with the manager so it can be browsed and read.
                AddPredefinedNode(SystemContext, mciNode);

                // The demo object is parented to the MCI root and joined to it with AddChild
                // further down.
                exampleNode = new BaseObjectState(mciNode);
                exampleNode.NodeId = new NodeId("Example", NamespaceIndex);
                exampleNode.BrowseName = new QualifiedName("Example", NamespaceIndex);
                exampleNode.DisplayName = exampleNode.BrowseName.Name;
                exampleNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType;

                dataProperty = new PropertyState(exampleNode);                
                dataProperty.NodeId = new NodeId("Data", NamespaceIndex);
                dataProperty.BrowseName = new QualifiedName("Data", NamespaceIndex);
                dataProperty.DisplayName = dataProperty.BrowseName.Name;
                dataProperty.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
                dataProperty.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;                
                dataProperty.DataType = DataTypeIds.Int32;
                dataProperty.AccessLevel = AccessLevels.CurrentReadOrWrite;
                dataProperty.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                dataProperty.ValueRank = ValueRanks.Scalar;
                dataProperty.Value = 1;

                exampleNode.AddChild(dataProperty);

                exampleArray = new PropertyState(exampleNode);
                exampleArray.NodeId = new NodeId("ExampleArray", NamespaceIndex);
                exampleArray.BrowseName = new QualifiedName("ExampleArray", NamespaceIndex);
                exampleArray.DisplayName = exampleArray.BrowseName.Name;
                exampleArray.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
                exampleArray.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
                exampleArray.DataType = DataTypeIds.Double;
                exampleArray.AccessLevel = AccessLevels.CurrentReadOrWrite;
                exampleArray.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                exampleArray.ValueRank = 2; // two dimensional matrix/array
                exampleArray.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(new List<uint>(new uint[] { 6 }));
                double[,] testArray = new double[3, 6] {
                                                { 11.1234, 12.1234, 13.1234, 14.1234, 15.1234, 16.1234 },
                                                { 21.1234, 22.1234, 23.1234, 24.1234, 25.1234, 26.1234 },
                                                { 31.1234, 32.1234, 33.1234, 34.1234, 35.1234, 36.1234 } };
                // Replaces the earlier one-entry dimension list with the real shape. GetLength(0)
                // is 3 rows and GetLength(1) is 6 columns, so the dimensions become {3, 6}, which
                // matches ValueRank 2.
                exampleArray.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(new List<uint>(new uint[] { (uint)testArray.GetLength(0), (uint)testArray.GetLength(1) }));
                exampleArray.Value = testArray;
                exampleNode.AddChild(exampleArray);

                echoProperty = new PropertyState(exampleNode);
                echoProperty.NodeId = new NodeId("Echo", NamespaceIndex);
                echoProperty.BrowseName = new QualifiedName("Echo", NamespaceIndex);
                echoProperty.DisplayName = echoProperty.BrowseName.Name;
                echoProperty.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
                echoProperty.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
                echoProperty.DataType = DataTypeIds.String;
                echoProperty.AccessLevel = AccessLevels.CurrentReadOrWrite;
                echoProperty.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                echoProperty.ValueRank = ValueRanks.Scalar;
                // Routed to OnWritePropertyTagValue. Because "Echo" does not contain "Run_", that
                // handler only logs the write and returns Good, and the stack then stores the new
                // string.
                echoProperty.OnWriteValue = OnWritePropertyTagValue;
                echoProperty.Value = "Prop/State";

                exampleNode.AddChild(echoProperty);

                // The data item is made with Create rather than by setting a NodeId. Its NodeId
                // therefore comes from this manager's New method, which is registered as the
                // NodeIdFactory.
                DataItemState exampleVariable = new DataItemState(exampleNode);

                exampleVariable.DataType = DataTypeIds.Int32;
                exampleVariable.SymbolicName = "exampleVariable";
                exampleVariable.Create(SystemContext, null, new QualifiedName("exampleVariable", NamespaceIndex), null, true);
                exampleVariable.AccessLevel = AccessLevels.CurrentReadOrWrite;
                exampleVariable.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                // OnWriteTagValue returns Good without touching the value, so any Int32 written by
                // a client is accepted and stored.
                exampleVariable.OnSimpleWriteValue = this.OnWriteTagValue;
                exampleVariable.DataType = DataTypeIds.Int32;
                exampleNode.AddChild(exampleVariable);

                mciNode.AddChild(exampleNode);

                // The method builders attach the MethodState property and the two methods to
                // exampleNode. They run before exampleNode is registered, so those children are
                // already present when it is added.
                createExampleMethod();
                createExampleMethod2();

                // Registers the demo object and the children attached above. Only the MCI root and
                // this object are registered at this point in the demo block.
                AddPredefinedNode(SystemContext, exampleNode);
                #endregion
                #region Load of the JSON file

                string appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Garrolor", "Metrology Communication Interface", "opc");
                string deviceJsonFileLocation = Path.Combine(appDataPath, "MciOpcServerDeviceConfig.json");

                // Without the device file, the JSON block is skipped and only the MCI root and
                // demo nodes exist.
                if (File.Exists(deviceJsonFileLocation))
                {
                    JObject tempDevicesJson = JObject.Parse(File.ReadAllText(deviceJsonFileLocation));
                    // The device name comes from the top-level "name" token of the device file.
                    // Every dictionary key and device node built from the birth file starts with
                    // it.
                    string tempJsonDeviceName = tempDevicesJson.SelectToken("name").Value<string>();
                    
                    string dbirthJsonFileLocation = Path.Combine(appDataPath, "MciOpcServerDbirthConfig.json");

                    // The birth file is read without an existence check. If the device file exists
                    // and this file does not, ReadAllText throws and the exception leaves
                    // CreateAddressSpace.
                    JObject tempDbirthJson = JObject.Parse(File.ReadAllText(dbirthJsonFileLocation));

                    // Go through all available metrics and determine whether each one is a
                    // property or a command.
                    MciOpcMetrics mciOpcMetricsMasterList = new MciOpcMetrics();
                    mciOpcMetricsMasterList.DeviceName = tempJsonDeviceName;
                    // TypeOfMetric on the master list is used as a scratch slot. It is rewritten
                    // for each metric in the loop and copied into each metric built from it.
                    mciOpcMetricsMasterList.TypeOfMetric = MetricCategories.MetricType.Property;
                    mciOpcMetricsMasterList.Metrics = new List<MciOpcMetric>();
                    // Stored where MciMqtt reads them to send commands, as a live birth stores
                    // them; a later live birth of the device replaces them.
                    MciMqtt.MciMqtt.BIRTHMetricsJObject[tempJsonDeviceName] = new Dictionary<string, JToken>();

                    // Each entry under the birth file's "metrics" array is classified by a
                    // substring of its name. "Prop" is tested first, so a name holding both "Prop"
                    // and "NCon" becomes a property.
                    foreach (JToken tempMetric in tempDbirthJson["metrics"])
                    {
                        string metricName = tempMetric["name"].ToString();
                        // Every metric is stored before classification, so metrics skipped by the
                        // loop are still kept in the birth dictionary for that device.
                        MciMqtt.MciMqtt.BIRTHMetricsJObject[tempJsonDeviceName][metricName] = tempMetric;
                        // For example, "Prop/Speed" becomes a property. "NCon/Reset" or
                        // "DCon/Reset" becomes a command.
                        if (metricName.Contains("Prop"))
                        {
                            mciOpcMetricsMasterList.TypeOfMetric = MetricCategories.MetricType.Property;
                        }
                        else if (metricName.Contains("NCon") || metricName.Contains("DCon"))
                        {
                            mciOpcMetricsMasterList.TypeOfMetric = MetricCategories.MetricType.Command;
                        }
                        else
                        {
                            // Names with none of the three markers get no node.
                            continue;
                        }
                        // The node name is the second '/'-separated segment. "Prop/Speed" gives
                        // "Speed", and "Prop/A/B" gives "A". A name with no '/' makes index 1 out
                        // of range and throws.
                        string[] metricNameWithType = metricName.Split('/');
                        string name = metricNameWithType[1];
                        // The metric's numeric datatype code. It selects the template path below
                        // and is later passed to the converters for the OPC UA type and value
                        // rank.
                        int datatype = int.Parse(tempMetric["datatype"].ToString());
                        JToken value = tempMetric["value"];
                        var valueObject = value.ToObject<object>();
                        // A template metric carries its own "metrics" array inside "value". Each
                        // child becomes a sub-metric with its own name, value and datatype, all
                        // sharing the template's property or command category.
                        if (datatype == (int)MCIDataType.MciTemplate)
                        {
                            MciOpcTemplateMetric mciOpcTemplateMetric = new MciOpcTemplateMetric();
                            mciOpcTemplateMetric.Name = name;
                            mciOpcTemplateMetric.DeviceName = tempJsonDeviceName;
                            mciOpcTemplateMetric.TypeOfMetric = mciOpcMetricsMasterList.TypeOfMetric;
                            mciOpcTemplateMetric.JsonData = tempMetric;

                            foreach (JToken templateElementChildMetric in value["metrics"])
                            {
                                string childName = templateElementChildMetric["name"].ToString();
                                string childDataTypeString = templateElementChildMetric["datatype"].ToString();
                                int childDatatype = int.Parse(childDataTypeString);
                                JToken childValue = templateElementChildMetric["value"];
                                var childValueObject = childValue.ToObject<object>();
                                MciOpcMetric mciSubMetric = new MciOpcMetric();
                                mciSubMetric.Name = childName;
                                mciSubMetric.Value = childValueObject;
                                mciSubMetric.DataType = childDatatype;
                                mciOpcTemplateMetric.Metrics.Add(mciSubMetric);
                            }
                            // Templates are turned into nodes one at a time inside the loop.
                            // Simple metrics are collected and added in one AddANode call after
                            // the loop.
                            AddATemplateNode(mciOpcTemplateMetric);
                        }
                        else
                        {
                            MciOpcMetric mciOpcMetric = new MciOpcMetric();
                            mciOpcMetric.Name = name;
                            // Copies the category just chosen by the classification above into
                            // this metric. AddANode uses it to pick the Properties or Commands
                            // folder.
                            mciOpcMetric.TypeOfMetric = mciOpcMetricsMasterList.TypeOfMetric;
                            mciOpcMetric.Value = valueObject;
                            mciOpcMetric.DataType = datatype;

                            mciOpcMetricsMasterList.Metrics.Add(mciOpcMetric);
                        }
                    }
                    // AddANode is called only when at least one simple metric was found. This
                    // keeps a file with only templates from creating nodes twice.
                    if (mciOpcMetricsMasterList.Metrics.Count > 0)
                    {
                        AddANode(mciOpcMetricsMasterList);
                    }
                }
                #endregion
                //A test case for finding the children of a given segment.
                IList<UnderlyingSystemSegment> children = m_system.FindSegments(null);
            }
        }
  
        /// <summary>
        /// Example Method - Creates a method, adds it to a method node, returns good.
        /// </summary>
        private void createExampleMethod()
        {
            #region Method State

            // The numeric NodeIds 2, 3, 4 and 5 used here are separate from the string NodeIds
            // used elsewhere in the same namespace, because numeric and string identifiers never
            // compare equal.
            m_stateNode = new PropertyState<uint>(exampleNode);
            m_stateNode.NodeId = new NodeId(2, NamespaceIndex);
            m_stateNode.BrowseName = new QualifiedName("MethodState", NamespaceIndex);
            m_stateNode.DisplayName = m_stateNode.BrowseName.Name;
            m_stateNode.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            m_stateNode.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            m_stateNode.DataType = DataTypeIds.UInt32;
            m_stateNode.ValueRank = ValueRanks.Scalar;
            exampleNode.AddChild(m_stateNode);

            #endregion
            #region Start Method

            MethodState start = new MethodState(exampleNode);

            // The Start method declares two UInt32 inputs and two UInt32 outputs. These match the
            // two values OnStart reads and the two it fills.
            start.NodeId = new NodeId(3, NamespaceIndex);
            start.BrowseName = new QualifiedName("Start", NamespaceIndex);
            start.DisplayName = start.BrowseName.Name;
            start.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasComponent;
            start.UserExecutable = true;
            start.Executable = true;

            start.InputArguments = new PropertyState<Argument[]>(start);
            start.InputArguments.NodeId = new NodeId(4, NamespaceIndex);
            start.InputArguments.BrowseName = Opc.Ua.BrowseNames.InputArguments;
            start.InputArguments.DisplayName = start.InputArguments.BrowseName.Name;
            start.InputArguments.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            start.InputArguments.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            start.InputArguments.DataType = DataTypeIds.Argument;
            start.InputArguments.ValueRank = ValueRanks.OneDimension;
            start.InputArguments.Value = new Argument[] {
                    new Argument() { Name = "Initial State", Description = "The initialize state for the process.", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar },
                    new Argument() { Name = "Final State", Description = "The final state for the process.", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar }
                };

            start.OutputArguments = new PropertyState<Argument[]>(start);
            start.OutputArguments.NodeId = new NodeId(5, NamespaceIndex);
            start.OutputArguments.BrowseName = Opc.Ua.BrowseNames.OutputArguments;
            start.OutputArguments.DisplayName = start.OutputArguments.BrowseName.Name;
            start.OutputArguments.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            start.OutputArguments.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            start.OutputArguments.DataType = DataTypeIds.Argument;
            start.OutputArguments.ValueRank = ValueRanks.OneDimension;
            start.OutputArguments.Value = new Argument[] {
                    new Argument() { Name = "Revised Initial State", Description = "The revised initialize state for the process.", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar },
                    new Argument() { Name = "Revised Final State", Description = "The revised final state for the process.", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar }                    
                };

            exampleNode.AddChild(start);
            // The handler is set after AddChild. The method does nothing when called until this
            // assignment is made.
            start.OnCallMethod = new GenericMethodCalledEventHandler(OnStart);

            #endregion
        }
        /// <summary>
        /// Example Method - Creates a method, adds it to a method node, returns good.
        /// </summary>
        private void createExampleMethod2()
        {
            #region ExampleMethod2

            MethodState start = new MethodState(exampleNode);

            start.NodeId = new NodeId("ExampleMethod2", NamespaceIndex);
            start.BrowseName = new QualifiedName("ExampleMethod2", NamespaceIndex);
            start.DisplayName = start.BrowseName.Name;
            start.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasComponent;
            start.UserExecutable = true;
            start.Executable = true;

            start.InputArguments = new PropertyState<Argument[]>(start);
            start.InputArguments.NodeId = new NodeId("ExampleMethod2_args", NamespaceIndex);
            start.InputArguments.BrowseName = Opc.Ua.BrowseNames.InputArguments;
            start.InputArguments.DisplayName = start.InputArguments.BrowseName.Name;
            start.InputArguments.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            start.InputArguments.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            start.InputArguments.DataType = DataTypeIds.Argument;
            start.InputArguments.ValueRank = ValueRanks.OneDimension;
            start.InputArguments.Value = new Argument[] {
                    new Argument() { Name = "ExampleMethod2_args_A", Description = "Description: ExampleMethod2_args_A", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar },
                    new Argument() { Name = "B", Description = "B", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar }
                };

            start.OutputArguments = new PropertyState<Argument[]>(start);
            start.OutputArguments.NodeId = new NodeId("ExampleMethod2_outargs", NamespaceIndex);
            start.OutputArguments.BrowseName = Opc.Ua.BrowseNames.OutputArguments;
            start.OutputArguments.DisplayName = start.OutputArguments.BrowseName.Name;
            start.OutputArguments.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            start.OutputArguments.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            start.OutputArguments.DataType = DataTypeIds.Argument;
            start.OutputArguments.ValueRank = ValueRanks.OneDimension;
            start.OutputArguments.Value = new Argument[] {
                    new Argument() { Name = "ExampleMethod2_outargs_A", Description = "Description: ExampleMethod2_outargs_A", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar },
                    new Argument() { Name = "B", Description = "B", DataType = DataTypeIds.UInt32, ValueRank = ValueRanks.Scalar }
                };

            exampleNode.AddChild(start);
            // Shares the OnStart handler, which needs two UInt32 inputs, A and B, and fills two
            // UInt32 outputs.
            start.OnCallMethod = new GenericMethodCalledEventHandler(OnStart);

            #endregion
        }
        /// <summary>
        /// Adds a method named "&lt;command&gt;_Method" under parentNode with one input argument
        /// per command metric, each named "&lt;name&gt;_arg". For example, command "Reset" with one
        /// metric "Reset" gives method "Reset_Method" with argument "Reset_arg".
        /// OnCommandMethodCall strips both suffixes to get the names back, so the two must change
        /// together.
        /// </summary>
        private void createMethod(NodeState parentNode, MciCommandMetrics command)
        {
            #region Method Setup

            MethodState createMethod = new MethodState(parentNode);

            createMethod.NodeId = new NodeId(command.Name + "_Method", NamespaceIndex);
            createMethod.BrowseName = new QualifiedName(command.Name + "_Method", NamespaceIndex);
            createMethod.DisplayName = createMethod.BrowseName.Name;
            createMethod.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasComponent;
            createMethod.UserExecutable = true;
            createMethod.Executable = true;

            createMethod.InputArguments = new PropertyState<Argument[]>(createMethod);
            createMethod.InputArguments.NodeId = new NodeId(command.Name + "_MethodArgs", NamespaceIndex);
            createMethod.InputArguments.BrowseName = Opc.Ua.BrowseNames.InputArguments;
            createMethod.InputArguments.DisplayName = createMethod.InputArguments.BrowseName.Name;
            createMethod.InputArguments.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            createMethod.InputArguments.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            createMethod.InputArguments.DataType = DataTypeIds.Argument;
            createMethod.InputArguments.ValueRank = ValueRanks.OneDimension;

            // The array has one slot per command metric, filled in list order. OnCommandMethodCall
            // relies on that order to pair each input value with its declared argument.
            Argument[] arguments = new Argument[command.metrics.Count];

            int ii = 0;
            foreach (MciCommand comm in command.metrics)
            {

                arguments[ii] = new Argument();
                arguments[ii].Name = comm.name + "_arg";
                arguments[ii].Description = comm.name + " Command Argument";
                // The argument's OPC UA type and value rank come from the metric's numeric
                // datatype code via MciOpcConverters.
                arguments[ii].DataType = MciOpcConverters.GetOpcDataTypeFromSparkplug(comm.datatype);
                arguments[ii].ValueRank = MciOpcConverters.ValueRank(comm.datatype);
                ii += 1;
            }

            createMethod.InputArguments.Value = arguments;

            #endregion

            parentNode.AddChild(createMethod);
            // Every method made here is handled by OnCommandMethodCall. No output arguments are
            // declared.
            createMethod.OnCallMethod = new GenericMethodCalledEventHandler(OnCommandMethodCall);
            AddPredefinedNode(SystemContext, createMethod);
        }
        /// <summary>
        /// Rebuilds the metric name from the method's browse name and pairs each input value with
        /// the argument declared at the same index. It then finds the device by walking up to the
        /// child of "MCI" and sends either a simple or a template command. It returns Good in every
        /// path, including when the method has no parent and nothing is sent.
        /// </summary>
        public ServiceResult OnCommandMethodCall(
           ISystemContext context,
           MethodState method,
           IList<object> inputArguments,
           IList<object> outputArguments)
        {
            // Replace removes every "_Method" in the name. "Reset_Method" gives "Reset", and for a
            // template method it gives the template name.
            string metricName = method.BrowseName.Name.Replace("_Method", "");

            // get the parent's node
            if (method.Parent != null)
            {
                MciCommandMetrics command = new MciCommandMetrics();
                command.metrics = new List<MciCommand>();

                int idx = 0;
                // Each value is matched by position to InputArguments. The argument name loses its
                // "_arg" suffix, so "X_arg" becomes metric "X".
                foreach (object inputValue in inputArguments)
                {
                    Opc.Ua.Argument arg = method.InputArguments.Value[idx];
                    string argName = arg.Name.Replace("_arg", "");
                    // The datatype sent here is the OPC UA numeric identifier of the argument
                    // type, for example 6 for Int32. Convert.ToInt32 needs the identifier to be
                    // numeric.
                    //  Add as a command back.  this uses a custom command class instead of the base shared class
                    command.metrics.Add(new MciCommand() { name = argName, value = inputValue, datatype = Convert.ToInt32(arg.DataType.Identifier) });

                    idx++;
                }

                // Methods sit in the device's Commands folder, so the walk starts there. For
                // "Dev1-Commands" under "Dev1" under "MCI", it stops at "Dev1".
                Opc.Ua.BaseObjectState deviceNode = (Opc.Ua.BaseObjectState)method.Parent;

                while (deviceNode.Parent.BrowseName.Name != "MCI")
                {
                    deviceNode = (Opc.Ua.BaseObjectState)deviceNode.Parent;
                }
                // A simple command's method sends its one argument, as a write to its property does.
                if (mciCommandToOpcNode.TryGetValue(deviceNode.BrowseName.Name + "." + metricName, out PropertyState simpleCommand))
                {
                    // Only the first input value is sent, as a write to the matching command
                    // property would send it.
                    runSimpleCommand(context, simpleCommand, inputArguments[0]);
                }
                else
                {
                    // Any name not found among simple commands is sent as a template command. The
                    // command holds every input argument with its OPC UA type identifier, and
                    // ConvertDataValue is passed along for converting the values.
                    MciMqtt.MciMqtt.SendTemplateCommand(deviceNode.BrowseName.Name, metricName, command, MciOpcConverters.ConvertDataValue);
                }
            }
            // The call reports success without waiting for any reply from the device.
            return ServiceResult.Good;
        }
        /// <summary>
        /// An example method that takes two unsigned integer as input and returns them.
        /// </summary>
        public ServiceResult OnStart(
            ISystemContext context,
            MethodState method,
            IList<object> inputArguments,
            IList<object> outputArguments)
        {
            // Fewer than two inputs fails with BadArgumentsMissing. Two inputs that are not both
            // boxed UInt32 values fail with BadTypeMismatch, because the as-casts then yield null.
            if (inputArguments.Count < 2)
            {
                return StatusCodes.BadArgumentsMissing;
            }
            UInt32? state = inputArguments[0] as UInt32?;
            UInt32? finalState = inputArguments[1] as UInt32?;

            if (state == null || finalState == null)
            {
                return StatusCodes.BadTypeMismatch;
            }

            // Both Start and ExampleMethod2 reach this point, so a call to either updates the same
            // fields and the same MethodState node.
            m_state = state.Value;
            m_finalState = finalState.Value;

            // set output parameter.
            outputArguments[0] = m_state;
            outputArguments[1] = m_finalState;

            // save current state
            lock (Lock)
            {
                // The node is changed under Lock, and ClearChangeMasks then reports the new value
                // to subscribed clients.
                m_stateNode.Value = m_state;
                m_stateNode.ClearChangeMasks(SystemContext, true);
            }
            return ServiceResult.Good;
        }

        #endregion
        /// <summary>
        /// Finds a direct child of exampleNode by browse name in this namespace, for example
        /// "Data", and stores the given int as its value. A name with no such child leaves newNode
        /// null, and the cast on the assignment then throws.
        /// </summary>
        public void SetNewValue(string name, int value)
        {
            QualifiedName qualifiedName = new QualifiedName(name, NamespaceIndex);

            Opc.Ua.BaseInstanceState newNode = exampleNode.FindChild(SystemContext, qualifiedName);

            List<Opc.Ua.BaseInstanceState> nodes = new List<BaseInstanceState>();

            exampleNode.GetChildren(SystemContext, nodes);

            // GetChildren returns children in the order they were added. The first is
            // dataProperty, so this cast holds.
            PropertyState newPropertyState = (PropertyState)nodes[0];

            ((BaseVariableState)newNode).Value = value;

            // Passing true clears change masks on exampleNode and its children, so the changed
            // child reaches subscribers.
            exampleNode.ClearChangeMasks(SystemContext, true);
        }
        /// <summary>
        /// Advances the demo data on each call: Data takes the next counter value, cell [0,1] gains
        /// 10, and one fixed row is appended to the matrix. On the first call the 3x6 array becomes
        /// 4x6, cell [0,1] goes from 12.1234 to 22.1234, and the dimensions become {4, 6}.
        /// </summary>
        public void UpdateExampleData()
        {
            dataProperty.Value = exampleDataCounter++;
            dataProperty.ClearChangeMasks(SystemContext, true);

            // This is the array object held by Value, so the += changes it in place before it is
            // copied into the larger array.
            double[,] dataList = (double[,])exampleArray.Value;
            dataList[0, 1] += 10;

            // Column count does not change
            double[,] tempArray = new double[dataList.GetLength(0) + 1, dataList.GetLength(1)];

            // Add previous tags and values
            for (int i = 0; i < dataList.GetLength(0); i++)
            {
                for (int j = 0; j < dataList.GetLength(1); j++)
                {
                    tempArray[i, j] = dataList[i, j];
                }
            }

            // The appended row has six values, matching the column count. It is written to the
            // last row index, which is the old row count.
            double[] newRow = new double[] { 911.1234, 912.1234, 913.1234, 914.1234, 915.1234, 916.1234 };

            for (int i = 0; i < newRow.Length; i++)
            {
                tempArray[tempArray.GetLength(0) - 1, i] = newRow[i];
            }

            // Dimensions are refreshed from the new array so they match the value clients will
            // read.
            exampleArray.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(new List<uint>(new uint[] { (uint)tempArray.GetLength(0), (uint)tempArray.GetLength(1) }));

            exampleArray.Value = tempArray;

            exampleArray.ClearChangeMasks(SystemContext, true);
        }
        /// <summary>
        /// Pushes a new value to a simple property node found by "device.metric". For example,
        /// device "Dev1" and metric "Speed" look up "Dev1.Speed". Unknown keys are ignored without
        /// any error.
        /// </summary>
        public void SetPropertyValue(string deviceName, string metricName, object value)
        {
            string merge = deviceName + "." + metricName;

            if (mciPropertyToOpcNode.ContainsKey(merge))
            {
                PropertyState node = mciPropertyToOpcNode[merge];

                System.Diagnostics.Debug.WriteLine("SetPropertyValue: " + merge);
                if (metricName == "State")
                {
                    System.Diagnostics.Debug.WriteLine("SetPropertyValue: " + merge);
                }

                // The value is converted to the node's declared type, which is read as a uint
                // identifier, so that type's identifier must be numeric. The value rank passed is
                // always scalar.
                dynamic tempValue = MciOpcConverters.ConvertDataValue(value, (uint)node.DataType.Identifier, ValueRanks.Scalar);               
                node.Value = tempValue;
                
                // Array results are given two dimensions from GetLength(0) and GetLength(1), so an
                // array value here must be two-dimensional.
                if (node.Value.GetType().IsArray)
                {
                    List<uint> arrayDimensions = new List<uint>();
                    arrayDimensions.Add((uint)tempValue.GetLength(0));
                    arrayDimensions.Add((uint)tempValue.GetLength(1));
                    node.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(arrayDimensions);
                }
                Debug.WriteLine("SetPropertyValue: " + String.Format("{0}", node.Value));

                // Reports the new value to subscribed clients.
                node.ClearChangeMasks(SystemContext, true);
                
            }
        }
        /// <summary>
        /// Same update as SetPropertyValue, but for a child of a template object. The key has three
        /// parts, for example "Dev1.Move.X".
        /// </summary>
        public void SetPropertyTemplateValue(string deviceName, string metricName, string propertyName, object value)
        {
            string merge = deviceName + "." + metricName + "." + propertyName;

            if (mciTemplateMetricToOpcNode.ContainsKey(merge))
            {
                PropertyState node = mciTemplateMetricToOpcNode[merge];

                System.Diagnostics.Debug.WriteLine("SetPropertyValue: " + merge);

                dynamic tempValue = MciOpcConverters.ConvertDataValue(value, (uint)node.DataType.Identifier, ValueRanks.Scalar);
                node.Value = tempValue;

                if (node.Value.GetType().IsArray)
                {
                    List<uint> arrayDimensions = new List<uint>();
                    arrayDimensions.Add((uint)tempValue.GetLength(0));
                    arrayDimensions.Add((uint)tempValue.GetLength(1));
                    node.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(arrayDimensions);
                }
                Debug.WriteLine("SetPropertyValue: " + String.Format("{0}", node.Value));

                node.ClearChangeMasks(SystemContext, true);
            }
        }
        /// <summary>
        /// Makes sure the device object and its "-Properties" and "-Commands" folders exist,
        /// creating only what is missing. Calling it again for the same name changes nothing. For
        /// "Dev1", it gives "Dev1" under MCI with children "Dev1-Properties" and "Dev1-Commands".
        /// </summary>
        private void deviceStructure(string deviceName)
        {
            Opc.Ua.BaseObjectState deviceNode = null;
            //Device-Prop-Cmds-Mets
            if (mciDeviceToOpcNode.ContainsKey(deviceName))
            {
                deviceNode = mciDeviceToOpcNode[deviceName];
            }
            else
            {
                //If Device is not in the master list, add a node and all its children.
                deviceNode = new BaseObjectState(mciNode);
                // The device NodeId comes from its name alone, so device names must be unique
                // within this namespace.
                deviceNode.NodeId = ModelUtils.ConstructIdForSegment(deviceName, NamespaceIndex);
                deviceNode.BrowseName = new QualifiedName(deviceName, NamespaceIndex);
                deviceNode.DisplayName = deviceNode.BrowseName.Name;
                deviceNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType;

                // IMPORTANT...add reference to the root of the example address space
                deviceNode.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);
                mciNode.AddChild(deviceNode);

                AddPredefinedNode(SystemContext, deviceNode);

                mciDeviceToOpcNode.Add(deviceName, deviceNode);
            }

            //Test for properties attachment            
            if (!mciDevicePropertiesToOpcNode.ContainsKey(deviceName))
            {
                // The folders are checked apart from the device, so one missing folder is added
                // even to an existing device.
                string propName = deviceName + "-Properties";
                Opc.Ua.BaseObjectState propertiesNode = new BaseObjectState(deviceNode);
                propertiesNode.NodeId = ModelUtils.ConstructIdForSegment(propName, NamespaceIndex);
                propertiesNode.BrowseName = new QualifiedName(propName, NamespaceIndex);
                propertiesNode.DisplayName = propertiesNode.BrowseName.Name;
                propertiesNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.FolderType;
                deviceNode.AddChild(propertiesNode);
                AddPredefinedNode(SystemContext, propertiesNode);
                mciDevicePropertiesToOpcNode.Add(deviceName, propertiesNode);
            }
            //Test for commands attachment
            if (!mciDeviceCommandsToOpcNode.ContainsKey(deviceName))
            {
                string commandsName = deviceName + "-Commands";
                Opc.Ua.BaseObjectState commandsNode = new BaseObjectState(deviceNode);
                commandsNode.NodeId = ModelUtils.ConstructIdForSegment(commandsName, NamespaceIndex);
                commandsNode.BrowseName = new QualifiedName(commandsName, NamespaceIndex);
                commandsNode.DisplayName = commandsNode.BrowseName.Name;
                commandsNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.FolderType;
                deviceNode.AddChild(commandsNode);
                AddPredefinedNode(SystemContext, commandsNode);
                mciDeviceCommandsToOpcNode.Add(deviceName, commandsNode);
            }
        }
        /// <summary>
        /// Adds one property node per simple metric, placed in the device's Properties or Commands
        /// folder according to its category. An existing node for "device.metric" is reused
        /// unchanged, so this method never updates values; that is the job of SetPropertyValue.
        /// </summary>
        internal void AddANode(MciOpcMetrics mciOpcMetrics)
        {
            deviceStructure(mciOpcMetrics.DeviceName);

            Opc.Ua.BaseObjectState currentDeviceNode = null;
            Opc.Ua.PropertyState currentNode = null;
            Dictionary<string, Opc.Ua.PropertyState> currentMciToOpcCategoryNode = null;
            foreach (MciOpcMetric mciOpcMetric in mciOpcMetrics.Metrics)
            {
                //Node for holding the actual opcUAchild pieces.
                switch (mciOpcMetric.TypeOfMetric)
                {
                    // The category picks both the lookup dictionary and the parent folder.
                    // Commands go to mciCommandToOpcNode, which OnCommandMethodCall uses to
                    // recognise simple commands.
                    case MetricCategories.MetricType.Property:
                        currentMciToOpcCategoryNode = mciPropertyToOpcNode;
                        currentDeviceNode = mciDevicePropertiesToOpcNode[mciOpcMetrics.DeviceName];
                        break;
                    case MetricCategories.MetricType.Command:
                        currentMciToOpcCategoryNode = mciCommandToOpcNode;
                        currentDeviceNode = mciDeviceCommandsToOpcNode[mciOpcMetrics.DeviceName];
                        break;
                }

                //  Check for tag to existing metric opc hierarchy
                string tempMerge = mciOpcMetrics.DeviceName + "." + mciOpcMetric.Name;

                // The key is "device.metric", for example "Dev1.Speed". A repeated birth finds the
                // node here and skips creation.
                if (currentMciToOpcCategoryNode.ContainsKey(tempMerge))
                {
                    currentNode = currentMciToOpcCategoryNode[tempMerge];
                }
                else
                {
                    // A new property node takes its type and value rank from the metric's numeric
                    // datatype code. Its initial value is converted from the birth value by
                    // MciOpcConverters.
                    currentNode = new PropertyState(currentDeviceNode);
                    // The NodeId is the bare metric name, without the device name.
                    currentNode.NodeId = new NodeId(mciOpcMetric.Name, NamespaceIndex);
                    currentNode.BrowseName = new QualifiedName(mciOpcMetric.Name, NamespaceIndex);
                    currentNode.DisplayName = mciOpcMetric.Name;

                    currentNode.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
                    currentNode.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
                    currentNode.DataType = MciOpcConverters.GetOpcDataTypeFromSparkplug(mciOpcMetric.DataType);

                    dynamic currentValue = MciOpcConverters.ConvertDataValue(mciOpcMetric.Value, MciOpcConverters.GetOpcDataTypeFromSparkplug(mciOpcMetric.DataType), MciOpcConverters.ValueRank(mciOpcMetric.DataType));

                    currentNode.Value = currentValue;
                    currentNode.ValueRank = MciOpcConverters.ValueRank(mciOpcMetric.DataType);

                    if (currentNode.Value.GetType().IsArray)
                    {
                        List<uint> arrayDimensions = new List<uint>();
                        arrayDimensions.Add((uint)currentValue.GetLength(0));
                        arrayDimensions.Add((uint)currentValue.GetLength(1));
                        currentNode.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(arrayDimensions);
                    }
                    // Only command nodes are made writable by clients.
                    if (mciOpcMetric.TypeOfMetric == MetricCategories.MetricType.Command)
                    {
                        currentNode.AccessLevel = AccessLevels.CurrentReadOrWrite;
                        currentNode.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                    }
                    currentDeviceNode.AddChild(currentNode);
                    AddPredefinedNode(SystemContext, currentNode);
                    //Try to put in place of the commands/properties part of the structure.
                    currentMciToOpcCategoryNode.Add(tempMerge, currentNode);
                    // For a command, the handler and method are attached only when the node is
                    // first created. A write to the node sends the written value, and a method
                    // named "<metric>_Method" with one argument does the same through
                    // OnCommandMethodCall.
                    if (mciOpcMetric.TypeOfMetric == MetricCategories.MetricType.Command)
                    {
                        currentNode.OnWriteValue = OnWritePropertyTagValueSimple;

                        MciCommandMetrics command = new MciCommandMetrics();
                        command.Name = mciOpcMetric.Name;
                        command.metrics = new List<MciCommand>();
                        // The method's single argument takes the metric's name and datatype. No
                        // value is needed, because createMethod reads only those two.
                        command.metrics.Add(new MciCommand() { name = mciOpcMetric.Name, datatype = mciOpcMetric.DataType });
                        createMethod(currentDeviceNode, command);
                    }
                }
            }
        }
        /// <summary>
        /// Sends the value being written as a simple command, then returns Good so the stack also
        /// stores it in the node.
        /// </summary>
        private ServiceResult OnWritePropertyTagValueSimple(ISystemContext context, NodeState node, NumericRange indexRange, QualifiedName dataEncoding, ref object value, ref StatusCode statusCode, ref DateTime timestamp)
        {
            Debug.WriteLine(String.Format("{0} = {1}", node.BrowseName, value));
            runSimpleCommand(context, node, value);
            return ServiceResult.Good;
        }
        /// <summary>
        /// Handles writes to Run_ flags and to the demo Echo property. Only a true written to a
        /// node whose browse name contains "Run_" sends anything. Writing false, or writing to any
        /// other node, just logs, and the value is stored.
        /// </summary>
        private ServiceResult OnWritePropertyTagValue(
            ISystemContext context,
            NodeState node,
            NumericRange indexRange,
            QualifiedName dataEncoding,
            ref object value,
            ref StatusCode statusCode,
            ref DateTime timestamp)
        {
            Debug.WriteLine(String.Format("{0} = {1}", node.BrowseName, value));
            // The value is cast to bool only inside this branch, so a non-Boolean value written to
            // a Run_ node throws here.
            if (node.BrowseName.ToString().Contains("Run_"))
            {
                // run the command
                if ((bool)value == true)
                {
                    // runCommand reads the sibling nodes' stored values. The flag itself is left
                    // out of the command.
                    runCommand(context, node);
                }
            }
            return ServiceResult.Good;
        }


        /// <summary>
        /// Subscribed to each template object when it is created. It only writes the node's browse
        /// name to the debug output.
        /// </summary>
        private void TemplateNode_StateChanged(ISystemContext context, NodeState node, NodeStateChangeMasks changes)
        {
            Debug.WriteLine(String.Format("Template Node State Changed: {0}", node.BrowseName));
                
        }
        /// <summary>
        /// Sends one simple command for a writable command property, carrying the value being
        /// written, which the node does not hold yet. The target device is found by walking up to
        /// the child of the "MCI" root.
        /// </summary>
        private void runSimpleCommand(ISystemContext context, NodeState node, object value)
        {         
            Opc.Ua.PropertyState currentPropertyNode = (PropertyState)node;
            Opc.Ua.BaseObjectState deviceNode = (Opc.Ua.BaseObjectState)currentPropertyNode.Parent;

            while (deviceNode.Parent.BrowseName.Name != "MCI")
            {
                deviceNode = (Opc.Ua.BaseObjectState)deviceNode.Parent;
            }
            // The node's declared type identifier is cast to uint, so it must be numeric. The
            // value passed is the one being written, not the node's stored value.
            MciMqtt.MciMqtt.SendSimpleCommand(deviceNode.BrowseName.Name, currentPropertyNode.BrowseName.Name, (uint)currentPropertyNode.DataType.Identifier, value);
        }
        /// <summary>
        /// Collects the template object's children, except the Run_ flag, with their current
        /// values, and sends them as one template command named after the template object. For
        /// template "Move" under "Dev1-Commands" with children X, Y and Run_Move, device "Dev1"
        /// receives "Move" with X and Y.
        /// </summary>
        private void runCommand(ISystemContext context, NodeState node)
        {
            //Fire Via MQTT
            Opc.Ua.PropertyState currentPropertyNode = (PropertyState)node;
            // A Run_ node without a parent sends nothing.
            if (currentPropertyNode.Parent != null)
            {
                List<Opc.Ua.BaseInstanceState> childrenNodes = new List<BaseInstanceState>();
                currentPropertyNode.Parent.GetChildren(context, childrenNodes);

                MciCommandMetrics command = new MciCommandMetrics();
                command.metrics = new List<MciCommand>();
                foreach (Opc.Ua.NodeState nodeState in childrenNodes)
                {
                    // Each child is cast to PropertyState. Template objects get only property
                    // nodes as children in AddATemplateNode.
                    Opc.Ua.PropertyState currentNode = (PropertyState)nodeState;                    
                    // Matching is by substring, so any child whose browse name contains "Run_" is
                    // left out, not only the flag.
                    if (currentNode.BrowseName.Name.Contains("Run_") == false)
                    {
                        command.metrics.Add(new MciCommand() { name = currentNode.BrowseName.Name, value = currentNode.Value, datatype = Convert.ToInt32(currentNode.DataType.Identifier) });
                        Debug.WriteLine(string.Format("Command {0}: {1} = {2}", currentPropertyNode.Parent.BrowseName, currentNode.BrowseName, currentNode.Value));
                    }
                }
                Opc.Ua.BaseObjectState deviceNode = (Opc.Ua.BaseObjectState)currentPropertyNode.Parent;

                while (deviceNode.Parent.BrowseName.Name != "MCI")
                {
                    deviceNode = (Opc.Ua.BaseObjectState)deviceNode.Parent;
                }
                // The template object's browse name is the command name, and the walk up gives the
                // device.
                MciMqtt.MciMqtt.SendTemplateCommand(deviceNode.BrowseName.Name, currentPropertyNode.Parent.BrowseName.Name, command, MciOpcConverters.ConvertDataValue);
            }
        }

        /// <summary>
        /// Simple write handler for the demo data item. It returns Good without changing the value,
        /// so the stack stores the written value.
        /// </summary>
        public ServiceResult OnWriteTagValue(
            ISystemContext context,
            NodeState node,
            ref object value)
        {
            // To return Status back to OPC Client
            return ServiceResult.Good;
        }

        
        /// <summary>
        /// Builds or reuses a template object under the device's Properties or Commands folder,
        /// then adds a property node for each new child metric. For a new command template, it also
        /// adds a writable Run_ flag and a method in the Commands folder whose arguments are the
        /// children created in this call.
        /// </summary>
        internal void AddATemplateNode(MciOpcTemplateMetric mciOpcMetrics)
        {
            deviceStructure(mciOpcMetrics.DeviceName);

            Opc.Ua.BaseObjectState currentDeviceNode = null;
            Opc.Ua.PropertyState currentNode = null;
            Dictionary<string, Opc.Ua.BaseObjectState> currentMciToOpcCategoryNode = null;
            // The category decides both the folder and which template dictionary is keyed
            // "device.template".
            switch (mciOpcMetrics.TypeOfMetric)
            {
                case MetricCategories.MetricType.Property:
                    currentMciToOpcCategoryNode = mciTemplatePropertyToOpcNode;
                    currentDeviceNode = mciDevicePropertiesToOpcNode[mciOpcMetrics.DeviceName];
                    break;
                case MetricCategories.MetricType.Command:
                    currentMciToOpcCategoryNode = mciTemplateCommandToOpcNode;
                    currentDeviceNode = mciDeviceCommandsToOpcNode[mciOpcMetrics.DeviceName];
                    break;
            }

            Opc.Ua.BaseObjectState templateNode = null;
            
            //Node for the Template Type
            if (currentMciToOpcCategoryNode.ContainsKey(mciOpcMetrics.DeviceName + "." + mciOpcMetrics.Name))
            {
                // A repeated birth reuses the template object found under "device.template".
                templateNode = currentMciToOpcCategoryNode[mciOpcMetrics.DeviceName + "." + mciOpcMetrics.Name];
            }
            else
            {
                templateNode = new BaseObjectState(currentDeviceNode);
                
                // The object's NodeId is built from the template name alone, without the device
                // name.
                templateNode.NodeId = ModelUtils.ConstructIdForSegment(mciOpcMetrics.Name, NamespaceIndex);
                templateNode.BrowseName = new QualifiedName(mciOpcMetrics.Name, NamespaceIndex);
                templateNode.DisplayName = templateNode.BrowseName.Name;
                templateNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType;
                currentDeviceNode.AddChild(templateNode);

                AddPredefinedNode(SystemContext, templateNode);

                currentMciToOpcCategoryNode.Add(mciOpcMetrics.DeviceName + "." + mciOpcMetrics.Name, templateNode);

                templateNode.StateChanged += TemplateNode_StateChanged;
            }

            MciCommandMetrics command = new MciCommandMetrics();
            command.Name = mciOpcMetrics.Name;
            command.metrics = new List<MciCommand>();

            #region Normal Metrics and Commands within a Template
            // Each child is keyed "device.template.metric". Existing children are reused
            // unchanged, and only new ones are added to the command's argument list.
            foreach (MciOpcMetric metric in mciOpcMetrics.Metrics)
            {    
                string tempMerge = mciOpcMetrics.DeviceName + "." + mciOpcMetrics.Name + "." + metric.Name;

                //Node for Prop/Cmd
                if (mciTemplateMetricToOpcNode.ContainsKey(tempMerge))
                {
                    currentNode = mciTemplateMetricToOpcNode[tempMerge];
                }
                else
                {
                    // New children take their type, value and value rank from the metric's
                    // datatype code, as simple metrics do in AddANode.
                    currentNode = new PropertyState(templateNode);
                    currentNode.NodeId = new NodeId(metric.Name, NamespaceIndex);
                    currentNode.BrowseName = new QualifiedName(metric.Name, NamespaceIndex);
                    currentNode.DisplayName = metric.Name;

                    currentNode.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
                    currentNode.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
                    currentNode.DataType = MciOpcConverters.GetOpcDataTypeFromSparkplug(metric.DataType);

                    dynamic currentValue = MciOpcConverters.ConvertDataValue(metric.Value, MciOpcConverters.GetOpcDataTypeFromSparkplug(metric.DataType), MciOpcConverters.ValueRank(metric.DataType));

                    currentNode.Value = currentValue;
                    currentNode.ValueRank = MciOpcConverters.ValueRank(metric.DataType);

                    if (currentNode.Value.GetType().IsArray)
                    {
                        List<uint> arrayDimensions = new List<uint>();
                        arrayDimensions.Add((uint)currentValue.GetLength(0));
                        arrayDimensions.Add((uint)currentValue.GetLength(1));
                        currentNode.ArrayDimensions = new Opc.Ua.ReadOnlyList<uint>(arrayDimensions);
                    }


                    if (mciOpcMetrics.TypeOfMetric == MetricCategories.MetricType.Command)
                    {
                        currentNode.AccessLevel = AccessLevels.CurrentReadOrWrite;
                        currentNode.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                    }

                    templateNode.AddChild(currentNode);
                    AddPredefinedNode(SystemContext, currentNode);
                    
                    mciTemplateMetricToOpcNode.Add(tempMerge, currentNode);

                    // Only children created here become method arguments. If a repeated birth adds
                    // a child to an existing command template, no new method includes it.
                    if (mciOpcMetrics.TypeOfMetric == MetricCategories.MetricType.Command)
                    {
                        command.metrics.Add(new MciCommand() {
                            name = metric.Name,
                            datatype = metric.DataType });
                    }
                }
            }
            #endregion
            
            // A repeated birth keeps the Run_ flag and the method made by the first one.
            bool newCommand = mciOpcMetrics.TypeOfMetric == MetricCategories.MetricType.Command && !mciTemplateMetricToOpcNode.ContainsKey(mciOpcMetrics.DeviceName + "." + mciOpcMetrics.Name + ".RunCommand");
            // The flag's NodeId is "Run_" plus the template name, but its display name is
            // "RunCommand". The "Run_" prefix in the browse name is what OnWritePropertyTagValue
            // and runCommand match on.
            if (newCommand)
            {
                PropertyState runState = new PropertyState(templateNode);

                string mergeName = mciOpcMetrics.DeviceName + "." + mciOpcMetrics.Name + ".RunCommand";

                runState.NodeId = new NodeId("Run_" + mciOpcMetrics.Name, NamespaceIndex);
                runState.BrowseName = new QualifiedName("Run_" + mciOpcMetrics.Name, NamespaceIndex);
                // Writes to the flag go to OnWritePropertyTagValue. Writing true there triggers
                // runCommand for this template.
                runState.DisplayName = "RunCommand";

                runState.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
                runState.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;

                runState.DataType = DataTypes.Boolean;
                runState.Value = false;
                runState.ValueRank = ValueRanks.Scalar;
                runState.AccessLevel = AccessLevels.CurrentReadOrWrite;
                runState.UserAccessLevel = AccessLevels.CurrentReadOrWrite;
                templateNode.AddChild(runState);
                AddPredefinedNode(SystemContext, runState);
                mciTemplateMetricToOpcNode.Add(mergeName, runState);
                //Set the case to run the command
                runState.OnWriteValue = OnWritePropertyTagValue;
            }
            // The method is attached to the Commands folder, not to the template object.
            // OnCommandMethodCall therefore starts its walk from that folder, and its name
            // "<template>_Method" gives back the template name.
            if (newCommand)
            {
                createMethod(currentDeviceNode, command);
            }
        }
        /// <summary>
        /// Adds an "NDATA" folder under the MCI root holding an "Example2" object with an Int32
        /// "Data2" property set to 123. Its NodeIds are fixed, so each call builds nodes with the
        /// same ids.
        /// </summary>
        public void AddNew()
        {
            Opc.Ua.BaseObjectState ndataNode = new BaseObjectState(mciNode);
            ndataNode.NodeId = ModelUtils.ConstructIdForSegment("NDATA", NamespaceIndex);
            ndataNode.BrowseName = new QualifiedName("NDATA", NamespaceIndex);
            ndataNode.DisplayName = ndataNode.BrowseName.Name;
            ndataNode.TypeDefinitionId = Opc.Ua.ObjectTypeIds.FolderType;

            // IMPORTANT...add reference to the root of the example address space
            ndataNode.AddReference(Opc.Ua.ReferenceTypeIds.Organizes, true, Opc.Ua.ObjectIds.ObjectsFolder);
            mciNode.AddChild(ndataNode);

            AddPredefinedNode(SystemContext, ndataNode);

            //Add a children to the nodes.

            Opc.Ua.BaseObjectState example2Node = new BaseObjectState(null);
            // The object is built with no parent and linked with AddChild to the NDATA folder
            // further down, before it is registered.
            example2Node.NodeId = new NodeId("Example2", NamespaceIndex);
            example2Node.BrowseName = new QualifiedName("Example2", NamespaceIndex);
            example2Node.DisplayName = example2Node.BrowseName.Name;
            example2Node.TypeDefinitionId = Opc.Ua.ObjectTypeIds.BaseObjectType;

            PropertyState data2Property = new PropertyState(example2Node);
            data2Property.NodeId = new NodeId("Data2", NamespaceIndex);
            data2Property.BrowseName = new QualifiedName("Data2", NamespaceIndex);
            data2Property.DisplayName = data2Property.BrowseName.Name;
            data2Property.TypeDefinitionId = Opc.Ua.VariableTypeIds.PropertyType;
            data2Property.ReferenceTypeId = Opc.Ua.ReferenceTypeIds.HasProperty;
            data2Property.DataType = DataTypeIds.Int32;
            data2Property.Value = 123;

            example2Node.AddChild(data2Property);

            ndataNode.AddChild(example2Node);

            AddPredefinedNode(SystemContext, example2Node);
        }
        /// <summary>
        /// The base class removes the nodes under Lock, and the block table is cleared in the same
        /// locked section.
        /// </summary>
        public override void DeleteAddressSpace()
        {
            lock (Lock)
            {
                base.DeleteAddressSpace();
                m_blocks.Clear();
            }
        }
        #region Private Methods
        /// <summary>
        /// Does simulation.
        /// </summary>
        private void DoSimulation(object state)
        {
        }
        #endregion
        /// <summary>
        /// Registers a node built elsewhere with this manager. No parent link is added here, so any
        /// AddChild or reference must already be set on the node.
        /// </summary>
        public void AddNewNode(BaseObjectState newNode)
        {
            AddPredefinedNode(SystemContext, newNode);
        }
        internal void UpdateNode(string id, object value)
        {
        }
        /// <summary>
        /// Finds a block of the UnderlyingSystem by id and writes a float value to one of its tags.
        /// The result of FindBlock is used without a null check.
        /// </summary>
        public void UpdateTag(string blockId, string tagId, float value)
        {
            UnderlyingSystemBlock block = m_system.FindBlock(blockId);
            block.WriteTagValue(tagId, value);
        }
    }
}
