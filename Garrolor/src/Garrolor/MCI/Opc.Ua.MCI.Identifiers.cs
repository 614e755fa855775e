using System;
using Opc.Ua;
using Opc.Ua.Server;

//
// C# AddressSpaces may optionally define constants for any NodeIds that appear in the address space.
// You are free to decide if the constants are appropriate or if the string representations should be used directly
// in your code.
//
namespace Garrolor.MCI
{
    #region ObjectType Identifiers

    /// <summary>
    /// A class that declares constants for all ObjectTypes in the Model Design.
    /// </summary>
    /// <exclude />
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static class ObjectTypeIds
    {


        /// <summary>
        /// The identifier for the Generic Variable Type Object Type.
        /// </summary>
        public static readonly ExpandedNodeId GenericStateType = new ExpandedNodeId(170, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Application State Object Type.
        /// </summary>
        public static readonly ExpandedNodeId StateType = new ExpandedNodeId(177, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Template Object Type.
        /// </summary>
        public static readonly ExpandedNodeId ApplicationType = new ExpandedNodeId(178, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MciType Object Type.
        /// </summary>
        public static readonly ExpandedNodeId MciType = new ExpandedNodeId(186, "http://opcfoundation.org/Garrolor/MCI");

    }
    #endregion

    #region Object Identifiers

    /// <summary>
    /// A class that declares constants for all Objects in the Model Design.
    /// </summary>
    /// <exclude />
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static class ObjectIds
    {

        /// <summary>
        /// The identifier for the Application State Instance.
        /// </summary>
        public static readonly ExpandedNodeId ApplicationType_State = new ExpandedNodeId(179, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Folder Instance.
        /// </summary>
        public static readonly ExpandedNodeId MciType_App = new ExpandedNodeId(187, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Folder State Instance.
        /// </summary>
        public static readonly ExpandedNodeId MciType_App_State = new ExpandedNodeId(188, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Machine1 Instance.
        /// </summary>
        public static readonly ExpandedNodeId Machine1 = new ExpandedNodeId(196, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Machine1_App_0 Instance.
        /// </summary>
        public static readonly ExpandedNodeId Machine1_App = new ExpandedNodeId(197, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Machine1_App_0_State Instance.
        /// </summary>
        public static readonly ExpandedNodeId Machine1_App_State = new ExpandedNodeId(198, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Control_DataType_Encoding_DefaultBinary Object.
        /// </summary>
        public static readonly ExpandedNodeId ControllerDataType_Encoding_DefaultBinary = new ExpandedNodeId(153, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Control_DataType_Encoding_DefaultXml Object.
        /// </summary>
        public static readonly ExpandedNodeId ControllerDataType_Encoding_DefaultXml = new ExpandedNodeId(161, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Control_DataType_Encoding_DefaultJson Object.
        /// </summary>
        public static readonly ExpandedNodeId ControllerDataType_Encoding_DefaultJson = new ExpandedNodeId(169, "http://opcfoundation.org/Garrolor/MCI");

    }
    #endregion

    #region ReferenceType Identifiers

    /// <summary>
    /// A class that declares constants for all ReferenceTypes in the Model Design.
    /// </summary>
    /// <exclude />
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static class ReferenceTypeIds
    {
        /// <summary>
        /// The identifier for the FlowTo ReferenceType.
        /// </summary>
        public static readonly ExpandedNodeId FlowTo = new ExpandedNodeId(2, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the SignalTo ReferenceType.
        /// </summary>
        public static readonly ExpandedNodeId SignalTo = new ExpandedNodeId(3, "http://opcfoundation.org/Garrolor/MCI");

    }
    #endregion

    #region Variable Identifiers

    /// <summary>
    /// A class that declares constants for all Variables in the Model Design.
    /// </summary>
    /// <exclude />
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static class VariableIds
    {

        /// <summary>
        /// The identifier for the Generic Variable Type StateValue Variable.
        /// </summary>
        public static readonly ExpandedNodeId GenericStateType_StateValue = new ExpandedNodeId(171, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Generic Variable Type StateValue_EURange Property.
        /// </summary>
        public static readonly ExpandedNodeId GenericStateType_StateValue_EURange = new ExpandedNodeId(175, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Application State StateValue Variable.
        /// </summary>
        public static readonly ExpandedNodeId ApplicationType_State_StateValue = new ExpandedNodeId(180, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Application State StateValue_EURange Property.
        /// </summary>
        public static readonly ExpandedNodeId ApplicationType_State_StateValue_EURange = new ExpandedNodeId(184, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MciType_App_State StateValue Instance.
        /// </summary>
        public static readonly ExpandedNodeId MciType_App_State_StateValue = new ExpandedNodeId(189, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MciType_App_State_StateValue EURange Instance.
        /// </summary>
        public static readonly ExpandedNodeId MciType_App_State_StateValue_EURange = new ExpandedNodeId(193, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MciType_App_State_Value Instance.
        /// </summary>
        public static readonly ExpandedNodeId MciType_App_State_Value = new ExpandedNodeId(195, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Machine1_App_State_StateValue Instance.
        /// </summary>
        public static readonly ExpandedNodeId Machine1_App_State_StateValue = new ExpandedNodeId(199, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Machine1_App_State_StateValue_EURange Instance.
        /// </summary>
        public static readonly ExpandedNodeId Machine1_App_State_StateValue_EURange = new ExpandedNodeId(203, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the Machine1_App_State_Value Instance.
        /// </summary>
        public static readonly ExpandedNodeId Machine1_App_State_Value = new ExpandedNodeId(205, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_BinarySchema Variable.
        /// </summary>
        public static readonly ExpandedNodeId MCI_BinarySchema = new ExpandedNodeId(154, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_BinarySchema_NamespaceUri Property.
        /// </summary>
        public static readonly ExpandedNodeId MCI_BinarySchema_NamespaceUri = new ExpandedNodeId(156, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_BinarySchema_Deprecated Property.
        /// </summary>
        public static readonly ExpandedNodeId MCI_BinarySchema_Deprecated = new ExpandedNodeId(157, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_BinarySchema_ControllerDataType Property.
        /// </summary>
        public static readonly ExpandedNodeId MCI_BinarySchema_ControllerDataType = new ExpandedNodeId(158, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_XmlSchema Variable.
        /// </summary>
        public static readonly ExpandedNodeId MCI_XmlSchema = new ExpandedNodeId(162, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_XmlSchema_NamespaceUri Property.
        /// </summary>
        public static readonly ExpandedNodeId MCI_XmlSchema_NamespaceUri = new ExpandedNodeId(164, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_XmlSchema_Deprecated Property.
        /// </summary>
        public static readonly ExpandedNodeId MCI_XmlSchema_Deprecated = new ExpandedNodeId(165, "http://opcfoundation.org/Garrolor/MCI");


        /// <summary>
        /// The identifier for the MCI_XmlSchema_ControllerDataType Property.
        /// </summary>
        public static readonly ExpandedNodeId MCI_XmlSchema_ControllerDataType = new ExpandedNodeId(166, "http://opcfoundation.org/Garrolor/MCI");

    }

    #endregion

    #region DataType Identifiers
    #if (!OPCUA_EXCLUDE_DataTypeIds)

    /// <summary>
    /// A class that declares constants for all DataTypes in the Model Design.
    /// </summary>
    /// <exclude />
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static class DataTypeIds
    {
        /// <summary>
        /// The identifier for the Controller_DataType DataType, which is a Structure.
        /// </summary>
        public static readonly ExpandedNodeId ControllerDataType = new ExpandedNodeId(1, "http://opcfoundation.org/Garrolor/MCI");

    }
    #endif
    #endregion

}
