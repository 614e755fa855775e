namespace Garrolor.MCI
{
    #region BrowseNames Class
    #if (!OPCUA_EXCLUDE_BrowseNames)
    /// <summary>
    /// A class that declares constants for all BrowseNames in the Model Design.
    /// </summary>
    /// <remarks>
    /// This enumeration is generated from the model design.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static partial class BrowseNames
    {
        /// <summary>
        /// The BrowseName for the Application component.
        /// </summary>
        public const string App = "Application";

        /// <summary>
        /// The BrowseName for the ApplicationType component.
        /// </summary>
        public const string ApplicationType = "ApplicationType";

        /// <summary>
        /// The BrowseName for the MCI_BinarySchema component.
        /// </summary>
        public const string MCI_BinarySchema = "Garrolor.MCI";

        /// <summary>
        /// The BrowseName for the MCI_XmlSchema component.
        /// </summary>
        public const string MCI_XmlSchema = "Garrolor.MCI";

        /// <summary>
        /// The BrowseName for the ControllerDataType component.
        /// </summary>
        public const string ControllerDataType = "ControllerDataType";

        /// <summary>
        /// The BrowseName for the FlowTo component.
        /// </summary>
        public const string FlowTo = "FlowTo";

        /// <summary>
        /// The BrowseName for the GenericStateType component.
        /// </summary>
        public const string GenericStateType = "GenericStateType";

        /// <summary>
        /// The BrowseName for the Machine1 component.
        /// </summary>
        public const string Machine1 = "Machine #1";

        /// <summary>
        /// The BrowseName for the MciType component.
        /// </summary>
        public const string MciType = "MciType";

        /// <summary>
        /// The BrowseName for the SignalTo component.
        /// </summary>
        public const string SignalTo = "SignalTo";

        /// <summary>
        /// The BrowseName for the State component.
        /// </summary>
        public const string State = "State";

        /// <summary>
        /// The BrowseName for the StateType component.
        /// </summary>
        public const string StateType = "StateType";

        /// <summary>
        /// The BrowseName for the StateValue component.
        /// </summary>
        public const string StateValue = "StateValue";
    }
    #endif
    #endregion
}
