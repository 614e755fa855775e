namespace Garrolor.MCI
{
    #region Variables Class
    #if (!OPCUA_EXCLUDE_Variables)
    /// <summary>
    /// A class that declares constants for all Variables in the Model Design.
    /// </summary>
    /// <remarks>
    /// This enumeration is generated from the model design.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static partial class Variables
    {
        /// <summary>
        /// The identifier for the GenericStateType_StateValue Variable.
        /// </summary>
        public const uint GenericStateType_StateValue = 171;

        /// <summary>
        /// The identifier for the GenericStateType_StateValue_EURange Variable.
        /// </summary>
        public const uint GenericStateType_StateValue_EURange = 175;

        /// <summary>
        /// The identifier for the ApplicationType_State_StateValue Variable.
        /// </summary>
        public const uint ApplicationType_State_StateValue = 180;

        /// <summary>
        /// The identifier for the ApplicationType_State_StateValue_EURange Variable.
        /// </summary>
        public const uint ApplicationType_State_StateValue_EURange = 184;

        /// <summary>
        /// The identifier for the MciType_App_State_StateValue Variable.
        /// </summary>
        public const uint MciType_App_State_StateValue = 189;

        /// <summary>
        /// The identifier for the MciType_App_State_StateValue_EURange Variable.
        /// </summary>
        public const uint MciType_App_State_StateValue_EURange = 193;

        /// <summary>
        /// The identifier for the MciType_App_State_Value Variable.
        /// </summary>
        public const uint MciType_App_State_Value = 195;

        /// <summary>
        /// The identifier for the Machine1_App_State_StateValue Variable.
        /// </summary>
        public const uint Machine1_App_State_StateValue = 199;

        /// <summary>
        /// The identifier for the Machine1_App_State_StateValue_EURange Variable.
        /// </summary>
        public const uint Machine1_App_State_StateValue_EURange = 203;

        /// <summary>
        /// The identifier for the Machine1_App_State_Value Variable.
        /// </summary>
        public const uint Machine1_App_State_Value = 205;

        /// <summary>
        /// The identifier for the MCI_BinarySchema Variable.
        /// </summary>
        public const uint MCI_BinarySchema = 154;

        /// <summary>
        /// The identifier for the MCI_BinarySchema_NamespaceUri Variable.
        /// </summary>
        public const uint MCI_BinarySchema_NamespaceUri = 156;

        /// <summary>
        /// The identifier for the MCI_BinarySchema_Deprecated Variable.
        /// </summary>
        public const uint MCI_BinarySchema_Deprecated = 157;

        /// <summary>
        /// The identifier for the MCI_BinarySchema_ControllerDataType Variable.
        /// </summary>
        public const uint MCI_BinarySchema_ControllerDataType = 158;

        /// <summary>
        /// The identifier for the MCI_XmlSchema Variable.
        /// </summary>
        public const uint MCI_XmlSchema = 162;

        /// <summary>
        /// The identifier for the MCI_XmlSchema_NamespaceUri Variable.
        /// </summary>
        public const uint MCI_XmlSchema_NamespaceUri = 164;

        /// <summary>
        /// The identifier for the MCI_XmlSchema_Deprecated Variable.
        /// </summary>
        public const uint MCI_XmlSchema_Deprecated = 165;

        /// <summary>
        /// The identifier for the MCI_XmlSchema_ControllerDataType Variable.
        /// </summary>
        public const uint MCI_XmlSchema_ControllerDataType = 166;
    }
    #endif
    #endregion
}
