namespace Garrolor.MCI
{
    #region DataTypes Class
    #if (!OPCUA_EXCLUDE_DataTypes)
    /// <summary>
    /// A class that declares constants for all DataTypes in the Model Design.
    /// </summary>
    /// <remarks>
    /// This enumeration is generated from the model design.
    /// </remarks>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Opc.Ua.ModelCompiler", "1.0.0.0")]
    public static partial class DataTypes
    {
        /// <summary>
        /// The identifier for the ControllerDataType DataType.
        /// </summary>
        public const uint ControllerDataType = 1;
    }
    #endif
    #endregion
}
